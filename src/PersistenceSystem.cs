/*
 * Holds the game's persistent state: a settings record, three game save slots and the dailies
 * data, each mirrored to a JSON file under the persistent data path, with separate file names when
 * DEMO is set. Awake loads settings, then dailies, then all slots, and then applies the display
 * mode and resolution from settings; Start applies the stored language. Most setters change the
 * in-memory record and at once rewrite the matching file. Slot setters act on the slot picked by
 * settingsData.currentSaveFile. On mobile each slot save is also copied to cloud storage, and a
 * successful sync can replace a local slot with a cloud copy that has more completed levels.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using VoxelBusters.EssentialKit;
using System.Linq;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class PersistenceSystem : Singleton<PersistenceSystem>
{
    /// <summary>
    /// Debug behaviour needs both this inspector flag and the static DEBUG flag; see isDebugMode.
    /// </summary>
    public bool overrideDebug = false;
    public static bool DEBUG = false;
    /// <summary>
    /// Selects the demo file names for settings, dailies and slots.
    /// </summary>
    public static bool DEMO = false;
    public static bool SHOWCASE = false;
    /// <summary>
    /// Switches resolution handling to the live screen size and enables the cloud-save hooks.
    /// </summary>
    public static bool MOBILE = false;
    public static bool LEADERBOARD_ON = true;

    [SerializeField]
    public SettingsData settingsData = new SettingsData();

    public delegate void GraphicsChanged();

    public static event GraphicsChanged OnGraphicsChanged;

    [SerializeField]
    public GameData[] savefiles;
    [SerializeField]
    public DailiesData dailiesData;

    /// <summary>
    /// Written into the settings file on every settings save. A file holding any other value makes
    /// both settings and dailies reset on load.
    /// </summary>
    public static string saveVersion = "cerebral";
    // The version the settings file held when last read, before any save stamped the current one.
    string settingsFileVersion = saveVersion;
    public override void Awake()
    {
        base.Awake();
        // Must happen before loading, so the demo file names are used from the first read.
        if (SHOWCASE)
        {
            DEMO = true;
        }
        // Settings must load before dailies, because the dailies check reads the settings file's
        // version.
        loadSettingsFromJson();
        loadDailiesFromJson();
        loadAllGamesDataFromJson();
        // Goes through the public setters, so each call re-applies the screen mode, rewrites
        // settings and raises OnGraphicsChanged.
        PersistenceSystem.instance.UpdateDisplayMode(PersistenceSystem.instance.settingsData.graphicsDisplayMode);
        PersistenceSystem.instance.UpdateResolution(PersistenceSystem.instance.settingsData.graphicsResolution);
    }
    public void Start()
    {
        Localization.instance.setLanguage(PersistenceSystem.instance.settingsData.language);
    }

    private void OnEnable()
    {
        // Handlers attach only when MOBILE is set at enable time, and OnDisable detaches them
        // under the same check.
        if (MOBILE)
        {
            CloudServices.OnUserChange += OnUserChange;
            CloudServices.OnSavedDataChange += OnSavedDataChange;
            CloudServices.OnSynchronizeComplete += OnSynchronizeComplete;
        }
      
    }

    private void OnDisable()
    {
        if (MOBILE)
        {
            CloudServices.OnUserChange -= OnUserChange;
            CloudServices.OnSavedDataChange -= OnSavedDataChange;
            CloudServices.OnSynchronizeComplete -= OnSynchronizeComplete;
        }
    }

    private void Update()
    {
 
    }

    public void setSavefileStarted()
    {
        // Slot setters share one pattern: change the active slot, then rewrite that slot's file.
        savefiles[settingsData.currentSaveFile].startedGame = true;
        saveGameDataIntoJson(settingsData.currentSaveFile);
    }

    public void setLevelCompleted(int worldId, int levelId)
    {
        savefiles[settingsData.currentSaveFile].setLevelCompleted(worldId,levelId);
        saveGameDataIntoJson(settingsData.currentSaveFile);
    }

    public void setLevelLetDone(int worldId, int levelId)
    {
        savefiles[settingsData.currentSaveFile].setLevelLetDone(worldId, levelId);
        saveGameDataIntoJson(settingsData.currentSaveFile);
    }


    public void setWorldOlkoFound(int worldId)
    {
        // World id 100 goes to finalLevelOlko rather than through setOlkoFound. The 100% check
        // runs after the save.
        if (worldId == 100)
        {
            savefiles[settingsData.currentSaveFile].finalLevelOlko = true;
        }
        else
        {
            savefiles[settingsData.currentSaveFile].setOlkoFound(worldId);
        }
        saveGameDataIntoJson(settingsData.currentSaveFile);
        if (savefiles[settingsData.currentSaveFile].isGame100Percented())
        {
            AchievementManager.instance.UnlockAchievementByName("100%");
        }
    }

    public void saveCurrentGameDataIntoJson()
    {
        saveGameDataIntoJson(settingsData.currentSaveFile);
    }

    public bool isAnyExpansionUnlocked()
    {
        // A world counts when its id contains an "E" and it is unlocked. A slot with no worlds
        // gives false.
        for (int i = 0; i < savefiles[settingsData.currentSaveFile].worlds.Count; i++)
        {
            if(savefiles[settingsData.currentSaveFile].worlds[i].id.Contains("E") && savefiles[settingsData.currentSaveFile].worlds[i].unlocked)
            {
                return true;
            }
        }
        return false;
    }

    public void unlockWorld(int worldId)
    {
        savefiles[settingsData.currentSaveFile].unlockWorld(worldId);
        saveGameDataIntoJson(settingsData.currentSaveFile);
    }

    public void setWorldBlacked(int worldId)
    {
        savefiles[settingsData.currentSaveFile].setWorldBlacked(worldId);
        saveGameDataIntoJson(settingsData.currentSaveFile);
        if(PersistenceSystem.instance.GetGameData().isGame100Percented())
        {
            AchievementManager.instance.UnlockAchievementByName("100%");
        }
    }

    public void discoverWord(string word)
    {
        // The word is recorded in memory only; this method writes no file. Each word listed below
        // unlocks an achievement of the same name.
        savefiles[settingsData.currentSaveFile].discoverWord(word);
        if(word == "LOK")
        {
            AchievementManager.instance.UnlockAchievementByName("LOK");
        }
        if (word == "TLAK")
        {
            AchievementManager.instance.UnlockAchievementByName("TLAK");
        }
        if (word == "TA")
        {
            AchievementManager.instance.UnlockAchievementByName("TA");
            // EARLY_TA needs the current world to be 0 or 1 when TA is found.
            if (MainNavigation.instance.GetCurrentWorld() < 2 && MainNavigation.instance.GetCurrentWorld() >= 0)
            {
                AchievementManager.instance.UnlockAchievementByName("EARLY_TA");
            }
        }
        if (word == "BE")
        {
            AchievementManager.instance.UnlockAchievementByName("BE");
        }
        if (word == "LOLO")
        {
            AchievementManager.instance.UnlockAchievementByName("LOLO");
            print("LOLO AT "+MainNavigation.instance.GetCurrentWorld());
            // EARLY_LOLO needs the current world to be 0 through 5.
            if (MainNavigation.instance.GetCurrentWorld() < 6 && MainNavigation.instance.GetCurrentWorld() >= 0)
            {
                AchievementManager.instance.UnlockAchievementByName("EARLY_LOLO");
            }
        }
        if (word == "ABA")
        {
            AchievementManager.instance.UnlockAchievementByName("ABA");
        }
        if (word == "GRIVA")
        {
            AchievementManager.instance.UnlockAchievementByName("GRIVA");
        }
    }


    public bool isWordDiscovered(string word)
    {
        return savefiles[settingsData.currentSaveFile].isWordDiscovered(word);
    }

    public void setDailyDate(System.DateTime dt)
    {
        // The dailies setters hand off to dailiesData and then rewrite the dailies file.
        dailiesData.setLastDailySeenDate(dt);
        saveDailiesIntoJson();
    }

    public void setDailyLevelPlayed(System.DateTime dt, int levelId, int timeMillis)
    {
        dailiesData.setDailyLevelPlayed(dt, levelId, timeMillis);
        saveDailiesIntoJson();
    }

    public void setDailyLevelCompleted(System.DateTime dt, int levelId, int timeMillis)
    {
        dailiesData.setDailyLevelCompleted(dt, levelId, timeMillis);
        saveDailiesIntoJson();
    }

    public void saveSettingsIntoJson()
    {
        // Stamping here means every settings file written by this class carries the current
        // version, freshly reset defaults included.
        settingsData.saveVersion = saveVersion;
        string json = JsonUtility.ToJson(settingsData);
        File.WriteAllText(GetSettingsFileName(), json);
    }

    public void saveDailiesIntoJson()
    {
        // Only the inner data object is written, which is the shape loadDailiesFromJson reads
        // back.
        string json = JsonUtility.ToJson(dailiesData.data);
        File.WriteAllText(GetDailiesFileName(), json);
    }

    public bool loadSettingsFromJson()
    {
        // Returns true only when an existing file parsed and matched the current version. Every
        // other path leaves defaults in memory and on disk.
        bool usedSettings = false;
        if (File.Exists(GetSettingsFileName()))
        {
         
            try
            {
                string json = File.ReadAllText(GetSettingsFileName());
                settingsData = JsonUtility.FromJson<SettingsData>(json);
                // Kept before any reset, so loadDailiesFromJson, which runs next, still sees the
                // old version after this method rewrites the file.
                settingsFileVersion = settingsData.saveVersion;
                print("FILE VERSION: " + settingsData.saveVersion);
                print("GAME VERSION: " + saveVersion);
                print("NO KEYBOARD: " + settingsData.noKeyboard);
                if (settingsData.saveVersion != saveVersion)
                {
                    print("CLEAN SAVE BECAUSE NON COMPATIBLE");
                    settingsData = new SettingsData();
                    saveSettingsIntoJson();
                    // Returns from inside the try, so the defaults block below is skipped. The
                    // reset settings keep SettingsData's built-in resolution and language, not the
                    // detected ones.
                    return false;
                }

                // Each of these setters rewrites the settings file again. UpdateBatterySave also
                // sets the frame-rate target.
                UpdateMusicVolume(settingsData.musicVolume);
                UpdateSfxVolume(settingsData.sfxVolume);
                UpdateBrightness(settingsData.brightness);
                UpdateBatterySave(settingsData.batterySaveMode);
                usedSettings = true;
                
            }
            catch (System.Exception)
            {
                // A read or parse failure falls through to the defaults path.
                usedSettings = false;
            }
        }

        if(!usedSettings)
        {
            settingsData = new SettingsData();
            // New defaults take a size from the screen's supported list and a code from the system
            // language, then are saved with a 60 fps target.
            settingsData.graphicsResolution = GetClosestResolution();
            settingsData.language = GetSystemLanguage();
            saveSettingsIntoJson();
            Application.targetFrameRate = 60;
            return false;
        }
        return true;
    }

    public bool loadDailiesFromJson()
    {
        // Returns true only when the file existed and the settings version matched. Otherwise
        // dailies start empty and the empty data is written.
        if (File.Exists(GetDailiesFileName()))
        {
            string json = File.ReadAllText(GetDailiesFileName());
            dailiesData.data = JsonUtility.FromJson<DailyLevelsSaveData>(json);
            // Relies on loadSettingsFromJson having run first and set settingsFileVersion.
            if (settingsFileVersion != saveVersion)
            {
                print("CLEAN SAVE BECAUSE NON COMPATIBLE");
                dailiesData.data = new DailyLevelsSaveData();
                saveDailiesIntoJson();
                return false;
            }
        }
        else
        {
            dailiesData.data = new DailyLevelsSaveData();
            saveDailiesIntoJson();
            return false;
        }
        return true;
    }

    private string GetClosestResolution()
    {
        // On mobile the current screen size is used as it is. On desktop, sizes are deduplicated
        // and the last one is taken; e.g. [1280x720@60, 1920x1080@60, 1920x1080@144] becomes
        // [1280x720@60, 1920x1080@144] and gives "1920x1080".
        if (MOBILE)
        {
            return Screen.width + "x" + Screen.height;
        }
        Resolution[] resolutions = Screen.resolutions;
        List<Resolution> unique = new List<Resolution>();
        foreach (Resolution r in resolutions)
        {
            bool found = false;
            for(int i = 0; i < unique.Count; i++)
            {
                Resolution u = unique[i];
                if(u.width == r.width && u.height == r.height)
                {
                    // Of entries with equal width and height, the one with the larger refresh-rate
                    // numerator is kept in place.
                    if(r.refreshRateRatio.numerator > u.refreshRateRatio.numerator)
                    {
                        unique[i] = r;
                    }
                    found = true;
                    break;
                }
            }
            // Only a size not seen yet is added.
            if (!found) unique.Add(r);
        }

        Resolution res = unique[unique.Count-1];

        // A last entry of exactly 1920x2160 is passed over for the entry before it.
        if(res.width == 1920 && res.height == 2160)
        {
            res = unique[unique.Count - 2];
        }

        return res.width + "x" + res.height;
    }

    /// <summary>
    /// Expects "WxH". Returns true when some supported mode matches the width and height exactly,
    /// whatever its refresh rate.
    /// </summary>
    private bool CheckResolutionSupported(string resToCheck)
    {
        Resolution[] resolutions = Screen.resolutions;
        int parsedWidth = int.Parse(resToCheck.Split(char.Parse("x"))[0]);
        int parsedHeight = int.Parse(resToCheck.Split(char.Parse("x"))[1]);
        foreach (Resolution r in resolutions)
        {
            if((parsedWidth == r.width) && (parsedHeight == r.height))
            {
                return true;
            }
        }
        return false;
    }
    public void saveAllGamesDataIntoJson()
    {
        // Always the three slots 0 to 2, matching the array that loadAllGamesDataFromJson creates.
        saveGameDataIntoJson(0);
        saveGameDataIntoJson(1);
        saveGameDataIntoJson(2);
    }

    public void saveGameDataIntoJson(int index)
    {
        string json = JsonUtility.ToJson(savefiles[index]);
        File.WriteAllText(GetSaveFileName(index), json);
        if (MOBILE)
        {
            print("cloud save data " + index);
            // The cloud key "save-data-<index>" is the same one SyncFromCloud reads.
            CloudServices.SetString("save-data-" + index, json);
        }
        print("SAVE FILE "+ index);
    }



    public void loadAllGamesDataFromJson(bool reset = false)
    {
        print("LOAD");
        // The whole array is rebuilt. With reset true, every slot skips its files and is recreated
        // as an empty game and written.
        savefiles = new GameData[3];
        loadGameDataFromJson(0, reset);
        loadGameDataFromJson(1, reset);
        loadGameDataFromJson(2, reset);
    }

    /// <summary>
    /// Tries the slot's normal file, then the demo file, then a new empty game. A full build with
    /// no save of its own therefore starts from demo progress; in a DEMO build both paths are the
    /// same file.
    /// </summary>
    public void loadGameDataFromJson(int index, bool reset)
    {
        // normal save for full version
        if (File.Exists(GetSaveFileName(index)) && !reset)
        {
            string json = File.ReadAllText(GetSaveFileName(index));
            savefiles[index] = JsonUtility.FromJson<GameData>(json);
        }
        else
        if (File.Exists(GetSaveFileNameDemo(index)) && !reset)
        {
            string json = File.ReadAllText(GetSaveFileNameDemo(index));
            savefiles[index] = JsonUtility.FromJson<GameData>(json);
        }
        else
        {
            // create new save
            savefiles[index] = new GameData();
            // A new slot gets empty level and world lists and is written straight away, so the
            // file exists on the next load.
            savefiles[index].levels = new List<LevelSaveData>();
            savefiles[index].worlds = new List<WorldSaveData>();
            saveGameDataIntoJson(index);
        }

        // Covers a file that yielded null when deserialized; the slot is replaced by an empty game
        // and written.
        if (savefiles[index] == null)
        {
            savefiles[index] = new GameData();
            savefiles[index].levels = new List<LevelSaveData>();
            savefiles[index].worlds = new List<WorldSaveData>();
            saveGameDataIntoJson(index);
        }
    }

    public void UpdateSettingsFromCloud(string data)
    {
        // Replaces every setting with the given JSON and saves it; volume, graphics and language
        // are not re-applied here.
        settingsData = JsonUtility.FromJson<SettingsData>(data);
        saveSettingsIntoJson();
    }

    public GameData GetGameData()
    {
        return savefiles[settingsData.currentSaveFile];
    }

    public GameData GetGameDataForSavefile(int savefileIndex)
    {
        return savefiles[savefileIndex];
    }

    public void chooseSaveFile(int savefileIndex)
    {
        // Choosing the active slot does nothing. Only 0, 1 and 2 are accepted; any other index is
        // logged and ignored.
        if(settingsData.currentSaveFile == savefileIndex)
        {
            return;
        }
        if (savefileIndex != 0 && savefileIndex != 1 && savefileIndex != 2)
        {
            Debug.LogError("INVALID SAVEFILE INDEX: " + savefileIndex);
            return;
        }

        settingsData.currentSaveFile = savefileIndex;
        saveSettingsIntoJson();

        MainAudio.instance.PlayReset();

    }

    public void SetNewsletterDone()
    {
        settingsData.didNewsletter = true;
        saveSettingsIntoJson();
    }

    public void SetNewsletterUndone()
    {
        settingsData.didNewsletter = false;
        saveSettingsIntoJson();
    }

    public void SetGamePurchased()
    {
        settingsData.isGamePurchased = true;
        saveSettingsIntoJson();
    }

    public void UnsetGamePurchased()
    {
        settingsData.isGamePurchased = false;
        saveSettingsIntoJson();
    }


    public void SetDarkMode(bool dm)
    {
        settingsData.darkMode = dm;
        saveSettingsIntoJson();
    }

    public bool GetNewsletterDone()
    {
        return settingsData.didNewsletter;
    }

    public void UpdateMusicVolume(float value)
    {
        // Slider values are truncated, e.g. 49.9 is stored as 49.
        settingsData.musicVolume = (int)value;
        saveSettingsIntoJson();
    }
    public void UpdateSfxVolume(float value)
    {
        print("UPDATE SFX VOLUME");
        settingsData.sfxVolume = (int)value;
        saveSettingsIntoJson();
    }

    public void UpdateBrightness(float value)
    {
        settingsData.brightness = (int)value;
        saveSettingsIntoJson();
    }

    public void UpdateLanguage(string newLang)
    {
        settingsData.language = newLang;
        saveSettingsIntoJson();
    }

    public void UpdateDisplayMode(string dm)
    {
        // Applies the mode at once, using the live screen size on mobile and the stored resolution
        // on desktop. It then saves and notifies listeners.
        settingsData.graphicsDisplayMode = dm;
        print("SET DISPLAY MODE: " + dm);
        if(MOBILE)
        {
            UpdateResolutionMobile();
        }
        else
        {
            UpdateResolution();
        }
        saveSettingsIntoJson();
        if(OnGraphicsChanged != null)
        {
            OnGraphicsChanged();
        }
    }

    public void UpdateResolution(string r)
    {
        settingsData.graphicsResolution = r;
        if (MOBILE)
        {
            UpdateResolutionMobile();
        }
        else
        {
            UpdateResolution();
        }
        saveSettingsIntoJson();
        if (OnGraphicsChanged != null)
        {
            OnGraphicsChanged();
        }
    }

    private Vector2 getResolution()
    {
       
        // Reads the stored setting, not a value checked or replaced by the caller.
        string r = PersistenceSystem.instance.settingsData.graphicsResolution;
        int width = int.Parse(r.Split(char.Parse("x"))[0]);
        int height = int.Parse(r.Split(char.Parse("x"))[1]);
        return new Vector2(width, height);
    }

    private void UpdateResolutionMobile()
    {
        // Fullscreen only when the mode is "full".
        SetResolution(Screen.width, Screen.height, settingsData.graphicsDisplayMode == "full");
    }

    private void UpdateResolution()
    {
        string r = settingsData.graphicsResolution;

        // An unsupported stored size is swapped for the closest supported one, except when DEBUG
        // is set.
        if (!CheckResolutionSupported(r) && !DEBUG)
        {
            r = GetClosestResolution();
        }

        int width = int.Parse(r.Split(char.Parse("x"))[0]);
        int height = int.Parse(r.Split(char.Parse("x"))[1]);

        if (settingsData.graphicsDisplayMode == "window")
        {
            SetResolution(width, height, false);
        }
        else
        {
            // Outside window mode the width comes from the stored height times the display's
            // aspect ratio, e.g. stored "1280x720" on a 1920x1200 display gives a ratio of 1.6 and
            // 1152x720. This uses the stored string, not the fallback r.
            float ratio = Display.main.systemWidth / (float)Display.main.systemHeight;
            Vector2 res = getResolution();
            Vector2Int f = new Vector2Int((int)(res.y * ratio), (int)res.y);
            // Only "full" requests fullscreen. Any other non-window mode gets the aspect-fitted
            // size with false.
            SetResolution(f.x, f.y, settingsData.graphicsDisplayMode == "full");
        }
    }

    private void SetResolution(int x, int y, bool full)
    {
        Screen.SetResolution(x, y, full);
        print(x + "/" + y + " " + full);
    }

    public string GetSaveFileName(int index)
    {
        // In DEMO builds this and GetSaveFileNameDemo return the same path.
        if (DEMO)
        {
            return Application.persistentDataPath + "/SaveDataDemo_" + index + ".json";
        }
        else
        {
            return Application.persistentDataPath + "/SaveData_" + index + ".json";
        }
    }

    public string GetSaveFileNameDemo(int index)
    {
        return Application.persistentDataPath + "/SaveDataDemo_" + index + ".json";
    }

    public string GetSettingsFileName()
    {
        if (DEMO)
        {
            return Application.persistentDataPath + "/SettingsDataDemo.json";
        }
        else
        {
            return Application.persistentDataPath + "/SettingsData.json";
        }
    }
    public string GetDailiesFileName()
    {
        if (DEMO)
        {
            return Application.persistentDataPath + "/DailiesDataDemo.json";
        }
        else
        {
            return Application.persistentDataPath + "/DailiesData.json";
        }
    }
    public void SetDailyWorldUnlocked()
    {
        GetGameData().dailyWorldUnlocked = true;
        saveCurrentGameDataIntoJson();
    }

    public void SetSeenEditorWarning()
    {
        GetGameData().seenEditorWarning = true;
        saveCurrentGameDataIntoJson();
    }

    public void setLeaderboardMode(int mode)
    {
        dailiesData.setLeaderboardMode(mode);
        saveDailiesIntoJson();
    }

    public bool isDebugMode()
    {
        // True only when both the static DEBUG flag and the inspector overrideDebug are set.
        return DEBUG && overrideDebug;
    }

    public void setFinalLevelCompleted()
    {
        GetGameData().setFinalLevelCompleted();
        saveCurrentGameDataIntoJson();
    }

    public void setDictionaryDiscovered()
    {
        print("DICT DISCOVERED");
        GetGameData().setDictionaryDiscovered();
        saveCurrentGameDataIntoJson();
    }

    public void setSavefileUnlocked()
    {
        GetGameData().setSavefileUnlocked();
        saveCurrentGameDataIntoJson();
    }

    public void setLokboyOn(bool on = true)
    {
        GetGameData().setLokboyOn(on);
        saveCurrentGameDataIntoJson();
    }

    public void ReportGraphicsChange()
    {
        if(OnGraphicsChanged != null)
        {
            OnGraphicsChanged();
        }
    }

    public void ToggleNoKeyboard()
    {
        settingsData.noKeyboard = !settingsData.noKeyboard;
        saveSettingsIntoJson();
    }


    public void UpdateBatterySave(bool bs)
    {
        // Unlike ToggleBatterySave, this sets the flag and frame rate without writing the settings
        // file.
        settingsData.batterySaveMode = bs;

        print("UPDATE BATTERY SAVE: " + bs);
        if (settingsData.batterySaveMode)
        {
            Application.targetFrameRate = 30;
        }
        else
        {
            Application.targetFrameRate = 60;
        }
    }

    public void ToggleBatterySave()
    {
        settingsData.batterySaveMode = !settingsData.batterySaveMode;
        if (settingsData.batterySaveMode)
        {
            Application.targetFrameRate = 30;
        }
        else
        {
            Application.targetFrameRate = 60;
        }
        saveSettingsIntoJson();
    }

    string GetSystemLanguage()
    {
        // Unlisted system languages, Unknown included, fall back to "en".
        switch (Application.systemLanguage)
        {
          
            case SystemLanguage.English:
                return "en";

            // FRENCH

            case SystemLanguage.French:
                return "fr-fr";

            // GERMAN

            case SystemLanguage.German:
                return "de";

            case SystemLanguage.Spanish:
                return "es";

            case SystemLanguage.Dutch:
                return "nl";

            case SystemLanguage.Catalan:
                return "cat";

            case SystemLanguage.Slovenian:
                return "sl";

            case SystemLanguage.Italian:
                return "it";

            case SystemLanguage.Portuguese:
                return "pt-br";

            case SystemLanguage.Russian:
                return "ru";

            case SystemLanguage.ChineseSimplified:
                return "zh-cn";
            case SystemLanguage.ChineseTraditional:
                return "zh-tw";
            case SystemLanguage.Korean:
                return "ko";
            case SystemLanguage.Japanese:
                return "jp";

            default:
                return "en";
        }
    }

    private void OnSynchronizeComplete(CloudServicesSynchronizeResult result)
    {
        Debug.Log("Received synchronize finish callback.");
        Debug.Log("Status: " + result.Success.ToString());
        if(result.Success)
        {
            Debug.Log("Sync from cloud");
            // Slots are numbered 1 to 3 here; SyncFromCloud subtracts one for both the array index
            // and the cloud key.
            SyncFromCloud(1);
            SyncFromCloud(2);
            SyncFromCloud(3);
        }
    }

    private void SyncFromCloud(int which)
    {
        // A missing or unparsable cloud copy gives null and leaves the local slot as it is.
        GameData g = JsonUtility.FromJson<GameData>(CloudServices.GetString("save-data-" + (which - 1)));
        // compare count of completed levels
        if (g != null && g.getTotalCompletedLevelCount() > savefiles[which-1].getTotalCompletedLevelCount())
        {
            savefiles[which-1] = g;
        }
    }

    private void OnSavedDataChange(CloudServicesSavedDataChangeResult result)
    {
        Debug.Log("OnSavedDataChange");
    }
    private void OnUserChange(CloudServicesUserChangeResult result, Error error)
    {
        Debug.Log("OnUserChange");
    }

    public void CloudSavesSync()
    {
        // Only on mobile. The result arrives through OnSynchronizeComplete when that handler is
        // attached.
        if (MOBILE)
        {
            Debug.Log("CLOUD SYNC");
            CloudServices.Synchronize();
        }
    }

    public bool IsGamePurchased()
    {
        return settingsData.isGamePurchased;
    }
}
