/*
 * Loads a level from the system clipboard text into levelTilesData, then runs the base Grid setup
 * with no level or world index.
 */
using UnityEngine;

public class ClipboardGrid : Grid
{
    public override void Setup(int levelNumber = -1, int worldIndex = -1, bool pixel = false)
    {
        levelTilesData = GUIUtility.systemCopyBuffer;
        print(levelTilesData);
        try
        {
            base.Setup(-1, -1);
        }
        catch (System.Exception e)
        {
            throw e;
        }
    }
}
