/*
 * Forwards a mouse press on this object's collider to the assigned tile's Click.
 */
using UnityEngine;

public class DailyLevelTileCollider : MonoBehaviour
{
    public DailyLevelTile levelTile;
    private void OnMouseDown()
    {
        levelTile.Click();
    }
}
