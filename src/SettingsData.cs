/*
 * Serializable settings record saved as JSON; field initializers are the defaults every fresh
 * settings object starts with.
 */
using UnityEngine;
[System.Serializable]
public class SettingsData
{
    /// <summary>
    /// Empty until saveSettingsIntoJson stamps the current version.
    /// </summary>
    public string saveVersion = "";
    public int currentSaveFile = 0;
    public string language = "en";
    public bool darkMode = false;

    public int musicVolume = 50;
    public int sfxVolume = 50;
    public int brightness = 100;
    public bool batterySaveMode = false;

    public string graphicsDisplayMode = "full";
    public string graphicsResolution = "1280x720";

    public bool noKeyboard = false;
    public bool didNewsletter = false;

    public bool isGamePurchased = false;
}
