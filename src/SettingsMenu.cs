/*
 * Drives the settings screen. It shows debug-only buttons when PersistenceSystem.DEBUG is set and
 * swaps between the PC layout and two mobile layouts when the screen size changes. On each visit
 * it refreshes the bought status of all three gameplay-settings panels, then hands the gamepad
 * cursor to this menu's hotspot group.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    public UnityEvent onClickExit;
    public UIClickable overrideDebugButton;
    public UIClickable resetAchievementsButton;
    public GameObject PCSettings;
    public GameObject MobileSettingsVertical;
    public GameObject MobileSettingsHorizontal;
    public GameplaySettings gameplaySettingsMobileHorizontal;
    public GameplaySettings gameplaySettingsMobileVertical;
    public GameplaySettings gameplaySettingsPC;
    public GamepadHotspotGroup gamepadHotspotGroup;

    // Start is called before the first frame update
    void Start()
    {
        if (PersistenceSystem.DEBUG)
        {
            // The second Show argument is the negation of overrideDebug, the same expression
            // OnClickDebugButton uses after toggling.
            overrideDebugButton.Show(true, !PersistenceSystem.instance.overrideDebug);
            overrideDebugButton.gameObject.SetActive(true);
            resetAchievementsButton.gameObject.SetActive(true);
        }
        else
        {
            overrideDebugButton.gameObject.SetActive(false);
            resetAchievementsButton.gameObject.SetActive(false);
        }

        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;
        OnScreenSizeChanged();
    }

    private void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
    }

    public void OnClickExitButton()
    {
        onClickExit.Invoke();
    }

    public void OnClickDebugButton()
    {
        // Flips the debug override, then redraws its button from the new value.
        PersistenceSystem.instance.overrideDebug = !PersistenceSystem.instance.overrideDebug;

        overrideDebugButton.Show(true, !PersistenceSystem.instance.overrideDebug);
    }

    public void OnClickResetAchievements()
    {
        MainAudio.instance.PlayReset();
        ShopManager.instance.RelockGame();
    }

    private void OnScreenSizeChanged()
    {
        // All three layouts are hidden first, so exactly one is active afterwards.
        PCSettings.SetActive(false);
        MobileSettingsHorizontal.SetActive(false);
        MobileSettingsVertical.SetActive(false);

        if (PersistenceSystem.MOBILE)
        {
            // On mobile, a camera wider than tall activates MobileSettingsVertical and any other
            // aspect activates MobileSettingsHorizontal; non-mobile always gets PCSettings.
            if (Camera.main.aspect > 1f)
            {
                MobileSettingsVertical.SetActive(true);
            }
            else
            {
                MobileSettingsHorizontal.SetActive(true);
            }
        } else
        {
            PCSettings.SetActive(true);
        }
    }

    public void Visit()
    {
        // All three panels are refreshed, not only the visible one, so a later layout switch
        // already shows current data.
        gameplaySettingsMobileHorizontal.UpdateBoughtStatus();
        gameplaySettingsMobileVertical.UpdateBoughtStatus();
        gameplaySettingsPC.UpdateBoughtStatus();
        GamepadCursorManager.instance.SetHotspotGroup(gamepadHotspotGroup);
    }
}
