/*
 * Contract for items that can be selected, clicked and unselected, report whether they are
 * selectable, and give a 2D position.
 */
using UnityEngine;


public interface GamepadHotspot
{
    void Select();
    void Click();
    void Unselect();
    bool IsSelectable();
    Vector2 GetPosition();
}
