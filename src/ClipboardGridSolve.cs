/*
 * Builds a level from clipboard text and treats it as solved once every grid object has been
 * clicked. It then plays a completion sequence after a short delay.
 */
using UnityEngine;
using DG.Tweening;

public class ClipboardGridSolve : Grid
{
    public override void Setup(int levelNumber = -1, int worldIndex = -1, bool pixel = false)
    {
        levelTilesData = GUIUtility.systemCopyBuffer;
        base.Setup(levelNumber, worldIndex);
    }

    protected override bool CheckIfSpeltWord(bool doCommand = true)
    {
        // Completion only needs the clicked-tile count to equal the object count; the spelled
        // letters are never compared.
        if (clickedTiles.Count == objects.Count)
        {
            foreach (GridObject go in objects)
            {
                go.Blackout(true);
                go.Drop();
            }

            // The celebration runs 0.25 seconds later, after the blackout and drop have started,
            // while true is returned at once.
            DOVirtual.DelayedCall(0.25f, () =>
            {
                currentWord = "";
                UpdateTextDisplay();

                MainAudio.instance.PlayJingle();

                foreach (GridObject go in objects)
                {
                    go.Wave();
                }

                onCompleteCallback?.Invoke();
            });
            return true;
        }

        return false;
    }
}
