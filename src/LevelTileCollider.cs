/*
 * Passes mouse clicks on this collider to its level tile.
 */
using UnityEngine;

public class LevelTileCollider : MonoBehaviour
{
    public LevelTile levelTile;

    private void OnMouseDown()
    {
        levelTile.Click();
    }
}
