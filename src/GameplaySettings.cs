/*
 * Drives the gameplay settings panel: it mirrors the stored no-keyboard and battery-save flags
 * onto toggle sprites, shows the purchased or not-purchased section by build type and unlock
 * state, and runs the unlock-everything confirmation popup. Shop events subscribed in Awake re-run
 * the purchase display. The toggle handlers write through PersistenceSystem first and then read
 * settingsData back, so the sprites show the stored value. Opening a popup sets MainNavigation's
 * dialogOpen flag, which option handlers check before reacting, and both closing paths clear it.
 */
using UnityEngine;

public class GameplaySettings : MonoBehaviour
{
    public GameObject unlockEverythingPopup;
    public GameObject alreadyUnlockedPopup;

    public UIClickable cancelButton;
    public UIClickable confirmButton;
    public UIClickable alreadyUnlockedCancelButton;

    public UIClickable noKeyboardToggle;
    public SpriteRenderer noKeyboardSprite;

    public SpriteRenderer batterySaveSprite1;
    public SpriteRenderer batterySaveSprite2;

    public Sprite toggleOn;
    public Sprite toggleOff;

    public GameObject ifPurchased;
    public GameObject ifNotPurchased;

    public GameObject batterySection1;
    public GameObject batterySection2;

    void Awake()
    {
        ShopManager.OnRelockFullGame += OnRelock;
        ShopManager.OnUpdateLockStatus += UpdateBoughtStatus;
    }

    private void Start()
    {
        // Initial sprite state comes from the saved settings, and the two battery sprites are kept
        // in step as a pair.
        if (PersistenceSystem.instance.settingsData.noKeyboard) noKeyboardSprite.sprite = toggleOn;
        else noKeyboardSprite.sprite = toggleOff;

        if (PersistenceSystem.instance.settingsData.batterySaveMode)
        {
            batterySaveSprite1.sprite = toggleOn;
            batterySaveSprite2.sprite = toggleOn;
        }
        else
        {
            batterySaveSprite1.sprite = toggleOff;
            batterySaveSprite2.sprite = toggleOff;
        }
    }

    public void UpdateBoughtStatus()
    {
        // There are three cases: demo builds hide both sections, mobile builds pick one by
        // ShopManager's unlock state, and other builds show the purchased section and hide both
        // battery sections.
        if (PersistenceSystem.DEMO)
        {
            ifPurchased.SetActive(false);
            ifNotPurchased.SetActive(false);
        }
        else
        {
            if (PersistenceSystem.MOBILE)
            {
                if (ShopManager.instance.IsGameUnlocked())
                {
                    ifPurchased.SetActive(true);
                    ifNotPurchased.SetActive(false);
                }
                else
                {
                    ifPurchased.SetActive(false);
                    ifNotPurchased.SetActive(true);
                }
            }
            else
            {
                ifPurchased.SetActive(true);
                ifNotPurchased.SetActive(false);
                batterySection1.SetActive(false);
                batterySection2.SetActive(false);
            }
        }
    }

    public void OnClickUnlockEverything()
    {
        // Both branches open a popup and set dialogOpen; which popup opens depends on whether the
        // save file is already marked unlocked.
        if (PersistenceSystem.instance.GetGameData().getSavefileUnlocked())
        {
            alreadyUnlockedPopup.SetActive(true);
            MainNavigation.instance.dialogOpen = true;
        }
        else
        {
            unlockEverythingPopup.SetActive(true);
            MainNavigation.instance.dialogOpen = true;
        }
    }

    public void ConfirmUnlockEverything()
    {
        unlockEverythingPopup.SetActive(false);
        MainNavigation.instance.dialogOpen = false;
        // The dialog flag is cleared before the unlock is saved, and the hover state of both popup
        // buttons is reset at once.
        PersistenceSystem.instance.setSavefileUnlocked();
        cancelButton.UnhoverInstant();
        confirmButton.UnhoverInstant();
    }

    public void CancelUnlockEverything()
    {
        // Both popups are closed because this handler serves the cancel button of either one, and
        // every popup button's hover is reset.
        unlockEverythingPopup.SetActive(false);
        alreadyUnlockedPopup.SetActive(false);
        MainNavigation.instance.dialogOpen = false;
        cancelButton.UnhoverInstant();
        confirmButton.UnhoverInstant();
        alreadyUnlockedCancelButton.UnhoverInstant();
    }

    void OnRelock()
    {
        // Only mobile builds react to a relock, and the branch matches the mobile case of
        // UpdateBoughtStatus.
        if (PersistenceSystem.MOBILE)
        {
            if (ShopManager.instance.IsGameUnlocked())
            {
                ifPurchased.SetActive(true);
                ifNotPurchased.SetActive(false);
            }
            else
            {
                ifPurchased.SetActive(false);
                ifNotPurchased.SetActive(true);
            }
        }
    }

    public void OnToggleNoKeyboard()
    {
        PersistenceSystem.instance.ToggleNoKeyboard();
        if (PersistenceSystem.instance.settingsData.noKeyboard) noKeyboardSprite.sprite = toggleOn;
        else noKeyboardSprite.sprite = toggleOff;
    }

    public void OnToggleBatterySave()
    {
        PersistenceSystem.instance.ToggleBatterySave();
        if (PersistenceSystem.instance.settingsData.batterySaveMode)
        {
            batterySaveSprite1.sprite = toggleOn;
            batterySaveSprite2.sprite = toggleOn;
        }
        else
        {
            batterySaveSprite1.sprite = toggleOff;
            batterySaveSprite2.sprite = toggleOff;
        }
    }

    public void OnRestorePurchase()
    {
        ShopManager.instance.RestorePurchase();
    }
}
