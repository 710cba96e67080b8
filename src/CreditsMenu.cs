using UnityEngine;

/// <summary>
/// The credits screen. MainNavigation.GoToCredits calls Visit, then resets the credits pan.
/// </summary>
public class CreditsMenu : MonoBehaviour
{
    public GamepadHotspotGroup gamepadHotspotGroup;

    /// <summary>
    /// Shows the screen and gives the gamepad cursor its buttons; with no group set the cursor
    /// is only hidden, so no button of the previous screen stays selectable.
    /// </summary>
    public void Visit()
    {
        gameObject.SetActive(true);
        GamepadCursorManager.instance.SetHotspotGroup(gamepadHotspotGroup);
    }
}
