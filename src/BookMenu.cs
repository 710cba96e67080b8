using UnityEngine;

/// <summary>
/// The book screen. MainNavigation.GoToBook places it and calls visit.
/// </summary>
public class BookMenu : MonoBehaviour
{
    public GamepadHotspotGroup gamepadHotspotGroup;

    /// <summary>
    /// Shows the screen and gives the gamepad cursor its buttons; with no group set the cursor
    /// is only hidden, so no button of the previous screen stays selectable.
    /// </summary>
    public void visit()
    {
        gameObject.SetActive(true);
        GamepadCursorManager.instance.SetHotspotGroup(gamepadHotspotGroup);
    }
}
