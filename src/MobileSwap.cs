/*
 * At start, activates either the mobile or the desktop variants of the main menu and settings
 * objects according to PersistenceSystem.MOBILE, so exactly one object of each pair ends up
 * active.
 */
using UnityEngine;

public class MobileSwap : MonoBehaviour
{
    public GameObject mainMenu;
    public GameObject mainMenuMobile;

    public GameObject settings;
    public GameObject settingsMobile;
    
    // Start is called before the first frame update
    void Start()
    {
        if (PersistenceSystem.MOBILE)
        {
            mainMenu.SetActive(false);
            mainMenuMobile.SetActive(true);
            settings.SetActive(false);
            settingsMobile.SetActive(true);
        }
        else
        {
            mainMenu.SetActive(true);
            mainMenuMobile.SetActive(false);
            settings.SetActive(true);
            settingsMobile.SetActive(false);
        }
    }

}
