/*
 * Exercises saving and settings. Each test starts the program on a fresh temporary folder, builds
 * the scene objects it needs with Make, and acts through clicks, drags or persistence calls. It
 * then runs the program again on the same folder to check that the change came back. The field
 * initializers record static platform flags, language, screen and host state when the test class
 * is created, and Dispose restores them and resets the engine, the store answer and the Steam and
 * EssentialKit classes, so each test starts from the same globals. A nested HTTP server answers
 * the newsletter sign-up.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.Rendering.Universal;
using VoxelBusters.EssentialKit;
using Xunit;

public class PersistenceTests : IDisposable
{
    /// <summary>
    /// Captured when the test instance is created; xUnit creates one instance per test and calls
    /// Dispose after it, so the values are restored after every test.
    /// </summary>
    readonly bool mobile = PersistenceSystem.MOBILE, demo = PersistenceSystem.DEMO;
    readonly SystemLanguage language = Application.systemLanguage;
    readonly int width = Screen.width, height = Screen.height, frameRate = Application.targetFrameRate;
    readonly bool fullScreen = Screen.fullScreen;
    readonly Resolution[] resolutions = Screen.resolutions;
    /// <summary>
    /// Keeps the map object itself; the newsletter test replaces the map with a new dictionary
    /// instead of editing this one, so putting it back restores the routing.
    /// </summary>
    readonly Dictionary<string, string> hosts = UnityWebRequest.HostMap;

    public void Dispose()
    {
        Engine.Reset();
        PersistenceSystem.MOBILE = mobile; PersistenceSystem.DEMO = demo;
        Application.systemLanguage = language; Application.targetFrameRate = frameRate;
        Screen.SetResolution(width, height, fullScreen); Screen.resolutions = resolutions;
        UnityWebRequest.HostMap = hosts;
        Store.AnswerPaidForTests(false);
        SteamStandIn.Reset(); EssentialKitStandIn.Reset();
    }

    /// <summary>
    /// A new temporary directory per call, so runs never share saved files.
    /// </summary>
    static string NewFolder() => Directory.CreateTempSubdirectory("persist-").FullName;
    static PersistenceSystem Persistence => PersistenceSystem.instance;
    /// <summary>
    /// Parses the settings file straight from disk, to check what was written rather than the
    /// in-memory settings.
    /// </summary>
    static SettingsData SavedSettings() => JsonUtility.FromJson<SettingsData>(File.ReadAllText(Persistence.GetSettingsFileName()));

    // Builds an object with T as the scene would, its unset art fields (renderers, texts, colliders,
    // objects, transforms) filled with blank children, and wakes it once its fields are set.
    static T Make<T>(Action<T> set = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // The object is built inactive so that its components wake only after the fields below and
        // the caller's setter are in place.
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        T c = go.AddComponent<T>();
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            // Skips fields that are already set, and any type other than GameObject or a Component
            // that is not a MonoBehaviour; script references stay for the caller to set.
            if (f.GetValue(c) != null || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && !typeof(MonoBehaviour).IsAssignableFrom(t))) continue;
            var art = new GameObject(f.Name);
            art.transform.SetParent(go.transform, false);
            // A Transform cannot be added with AddComponent, so a Transform field takes the
            // child's own transform; other component types are added to the child. For example, a
            // null TextMeshPro field named tmp gets a child "tmp" holding a new TextMeshPro.
            f.SetValue(c, t == typeof(GameObject) ? art : t == typeof(Transform) ? art.transform : art.AddComponent(t));
        }
        set?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// The collider is what lets the clickable receive mouse events.
    /// </summary>
    static UIClickable Clickable(Transform parent = null) => Make<UIClickable>(c => c.gameObject.AddComponent<BoxCollider2D>(), parent);

    // The main menu's persistent parts that the screens call: camera, audio, navigation (idle),
    // gamepad cursor and the effects (their scene intro off).
    static MainVFX Menu()
    {
        // Tagged so that Camera.main finds it.
        Make<Camera>(c => c.tag = "MainCamera");
        Make<MainAudio>(a => { a.splash = true; a.mixer = new AudioMixer(); });
        // Navigation is left disabled so it stays idle while the screens are tested.
        Make<MainNavigation>(n => n.enabled = false);
        Make<GamepadCursorManager>(g => g.tileCursor.AddComponent<SpriteRenderer>());
        return Make<MainVFX>(v =>
        {
            // Disabled before activation so the effects' scene intro does not run.
            v.enabled = false;
            v.volume.profile.Add<ColorAdjustments>();
            v.exitButton = Clickable(v.transform);
            v.backButton = Clickable(v.transform);
        });
    }

    static CustomSlider Slider(Transform parent)
    {
        // The range runs from -1.5 to 1.5, so it does not start at zero; the tests check the ends
        // map to 0 and 1.
        CustomSlider slider = Make<CustomSlider>(s => { s.min = -1.5f; s.max = 1.5f; }, parent);
        slider.sliderHandle = Make<CustomSliderHandle>(h => h.slider = slider, slider.transform).transform;
        return slider;
    }

    // Grabs the handle and drags it with the mouse to the given screen x, then lets go.
    static void Drag(CustomSlider slider, float screenX)
    {
        // The mouse-down grabs the handle; with the button held, the next frame moves it to
        // screenX at mid-height, and the frame after the release ends the drag.
        slider.sliderHandle.SendMessage("OnMouseDown");
        Input.SetMouseButton(0, true);
        Input.mousePosition = new Vector3(screenX, Screen.height / 2f);
        Engine.RunFrame();
        Input.SetMouseButton(0, false);
        Engine.RunFrame();
    }

    static SavefileMenu Slots()
    {
        // Each of the three slots is parented under the menu and knows its index and the menu.
        SavefileMenu menu = Make<SavefileMenu>(m => m.savefiles = new List<Savefile>());
        for (int i = 0; i < 3; i++)
        {
            int index = i;
            menu.savefiles.Add(Make<Savefile>(s =>
            {
                s.savefileMenu = menu;
                s.savefileIndex = index;
                s.anims = Make<SavefileAnimations>(null, s.transform);
                s.deleteButton = Clickable(s.transform);
            }, menu.transform));
        }
        return menu;
    }

    [Fact]
    public void SlotProgressSurvivesARestartApartFromTheOtherSlotsAndIsDeletedInTwoSteps()
    {
        string folder = NewFolder();
        Program.Run(folder);
        Menu();
        // A mouse-down on slot 1 makes it the current save file before any progress is recorded.
        Slots().savefiles[1].SendMessage("OnMouseDown");
        Persistence.setSavefileStarted();
        Persistence.setLevelCompleted(0, 0);
        Persistence.discoverWord("KAL");
        // Writes the slot's data to disk so the restart below can read it.
        Persistence.saveCurrentGameDataIntoJson();

        Program.Run(folder);
        Menu();
        SavefileMenu menu = Slots();
        menu.UpdateSavefiles();
        GameData slot = Persistence.GetGameDataForSavefile(1);
        Assert.Equal(1, Persistence.settingsData.currentSaveFile);
        Assert.True(slot.startedGame && slot.isLevelCompleted(0, 0) && slot.isWordDiscovered("KAL"));
        // The slot shows one completed level, while untouched slots show "Empty".
        Assert.Equal("1", menu.savefiles[1].tmpLevels.text);
        foreach (int other in new[] { 0, 2 })
        {
            Assert.False(Persistence.GetGameDataForSavefile(other).startedGame);
            Assert.Equal(0, Persistence.GetGameDataForSavefile(other).getTotalCompletedLevelCount());
            Assert.Equal("Empty", menu.savefiles[other].tmpLevels.text);
        }

        Savefile savefile = menu.savefiles[1];
        // A confirm before any delete request leaves the progress in place.
        savefile.OnClickConfirm();
        Assert.True(slot.startedGame);
        savefile.OnClickDelete();
        // The first delete click only opens the confirmation; progress is erased by the confirm
        // that follows.
        Assert.True(savefile.confirmPack.activeSelf);
        Assert.True(slot.startedGame);
        savefile.OnClickConfirm();
        Assert.False(slot.startedGame);

        Program.Run(folder);
        // After a restart the slot still has no levels, so the deletion was saved.
        Assert.Equal(0, Persistence.GetGameDataForSavefile(1).getTotalCompletedLevelCount());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void RequiredLevelsMakeTheNextWorldUnlockableAndTheUnlockedSaveOpensEverything()
    {
        string folder = NewFolder();
        Program.Run(folder);
        Menu();
        GameData data = Persistence.GetGameData();
        int required = LevelDatabase.instance.getLevelsRequiredToUnlockNextWorld(0);
        // Index -1 stands for before the first world, and that step is always open.
        Assert.True(data.isNextWorldUnlockable(-1));
        for (int level = 0; level < required - 1; level++) Persistence.setLevelCompleted(0, level);
        // Marking the last required level only as let done is not enough; it must be completed.
        Persistence.setLevelLetDone(0, required - 1);
        Assert.False(data.isNextWorldUnlockable(0));
        Persistence.setLevelCompleted(0, required - 1);
        Assert.True(data.isNextWorldUnlockable(0));
        Assert.False(data.isWorldUnlocked(1));
        Persistence.unlockWorld(1);
        Assert.True(data.isWorldUnlocked(1));
        // Unlocking world 1 opens nothing further: world 8, the step after world 7 and the final
        // level stay locked.
        Assert.False(data.isWorldUnlocked(8) || data.isNextWorldUnlockable(7) || data.isFinalLevelUnlocked());

        GameplaySettings gameplay = Make<GameplaySettings>(g =>
        {
            g.cancelButton = Clickable(g.transform);
            g.confirmButton = Clickable(g.transform);
            g.alreadyUnlockedCancelButton = Clickable(g.transform);
            g.unlockEverythingPopup.SetActive(false);
            g.alreadyUnlockedPopup.SetActive(false);
        });
        gameplay.OnClickUnlockEverything();
        // The first click asks for confirmation in a popup and marks a dialog as open.
        Assert.True(gameplay.unlockEverythingPopup.activeSelf && MainNavigation.instance.dialogOpen);
        gameplay.ConfirmUnlockEverything();
        // Once everything is unlocked, the same button shows the already-unlocked popup instead.
        gameplay.OnClickUnlockEverything();
        Assert.True(gameplay.alreadyUnlockedPopup.activeSelf);

        Program.Run(folder);
        data = Persistence.GetGameData();
        // Checked after a restart, so the full unlock was saved: last world, a late level, the
        // last expansion and the final level.
        Assert.True(data.isWorldUnlocked(8) && data.isNextWorldUnlockable(7) && data.isLevelUnlocked(8, 5));
        Assert.True(data.isExpansionUnlocked(4) && data.isExpansionUnlockable(4) && data.isFinalLevelUnlocked());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void BirdsAndKeysUnlockTheExpansionsAtTheirCounts()
    {
        Program.Run(NewFolder());
        GameData data = Persistence.GetGameData();
        // Expansions 0 to 2 open at 3, 6 and 10 birds; expansions 3 and 4 open at 8 and 11 keys.
        int[] birdsNeeded = { 3, 6, 10 }, keysNeeded = { 8, 11 };
        for (int world = 0; world <= 10; world++)
        {
            // Checks before each find, so the checks cover every count from 0 to 10 birds.
            for (int e = 0; e < 3; e++) Assert.Equal(data.getBirdCount() >= birdsNeeded[e], data.isExpansionUnlockable(e));
            Persistence.setWorldOlkoFound(world);
        }
        for (int world = 0; world <= 12; world++)
        {
            for (int e = 0; e < 2; e++) Assert.Equal(data.getKeyCount() >= keysNeeded[e], data.isExpansionUnlockable(3 + e));
            Persistence.setWorldBlacked(world);
        }
        // The test expects twelve keys after thirteen worlds are blacked.
        Assert.Equal(12, data.getKeyCount());
    }

    [Fact]
    public void SliderReportsZeroAndOneAtItsEndsForANonZeroMin()
    {
        string folder = NewFolder();
        Program.Run(folder);
        Menu();
        AudioSettings audio = Make<AudioSettings>(a => { a.musicSlider = Slider(a.transform); a.sfxSlider = Slider(a.transform); });
        Engine.RunFrame();
        // Without any saved settings, the music volume starts at 50.
        Assert.Equal(50, Persistence.settingsData.musicVolume);

        // Dragging to the right edge gives 1, which is saved as volume 100 and sets the mixer to
        // 0; the left edge gives 0, saved as 0, with the mixer at -80.
        Drag(audio.musicSlider, Screen.width);
        Drag(audio.sfxSlider, 0);
        Assert.True(MainAudio.instance.mixer.GetFloat("musicVol", out float music) && music == 0f);
        Assert.True(MainAudio.instance.mixer.GetFloat("sfxVol", out float sfx) && sfx == -80f);

        Program.Run(folder);
        Assert.Equal((100, 0), (Persistence.settingsData.musicVolume, Persistence.settingsData.sfxVolume));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void EachSettingChangedOnItsScreenIsSavedAndComesBack()
    {
        string folder = NewFolder();
        Program.Run(folder);
        MainVFX vfx = Menu();
        GraphicsSettings graphics = Make<GraphicsSettings>(g => g.slider = Slider(g.transform));
        // The option's text and its wavy text are wired together before the option wakes.
        GraphicsOption window = Make<GraphicsOption>(o => { o.wavyText = o.tmp.gameObject.AddComponent<WavyText>(); o.wavyText.m_TextComponent = o.tmp; });
        window.Setup("window", true);
        ResolutionOptions resolution = Make<ResolutionOptions>(r => { r.upArrow = Clickable(r.transform); r.downArrow = Clickable(r.transform); });
        GameplaySettings gameplay = Make<GameplaySettings>();
        Engine.RunFrame();

        Drag(graphics.slider, 0);
        // Dragging the brightness slider to the left end sets post exposure to the slider's
        // minimum, -1.5.
        Assert.Equal(-1.5f, vfx.volume.profile.components.OfType<ColorAdjustments>().Single().postExposure.value);
        graphics.ToggleDarkMode();
        Assert.True(vfx.IsDarkMode());
        window.SendMessage("OnMouseDown");
        // One step up the resolution list picks 1280x720, which the restart applies to the screen.
        resolution.resolutionUp();
        gameplay.OnToggleNoKeyboard();
        // Battery save is expected to cap the frame rate at 30 after the restart.
        gameplay.OnToggleBatterySave();

        Program.Run(folder);
        SettingsData s = Persistence.settingsData;
        // Brightness is saved as 0 for the same left-end drag that set exposure to -1.5.
        Assert.Equal((0, true, "window", "1280x720", true, true), (s.brightness, s.darkMode, s.graphicsDisplayMode, s.graphicsResolution, s.noKeyboard, s.batterySaveMode));
        Assert.Equal((1280, 720, false, 30), (Screen.width, Screen.height, Screen.fullScreen, Application.targetFrameRate));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void DetectedResolutionSkipsRepeatedSizesBeforeTheTallFallback()
    {
        // The two 1920x2160 entries differ only in refresh rate; the detected resolution is
        // expected to be 1280x720.
        Screen.resolutions = new[] { (1280, 720, 60u), (1920, 2160, 60u), (1920, 2160, 120u) }
            .Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRateRatio = new RefreshRate { numerator = r.Item3, denominator = 1 } }).ToArray();
        Program.Run(NewFolder());
        Assert.Equal("1280x720", Persistence.settingsData.graphicsResolution);
    }

    [Fact]
    public void LanguageChosenInTheListChangesTextsAndIsSavedAndSystemLanguageIsDetected()
    {
        string folder = NewFolder();
        Program.Run(folder);
        Menu();
        GameObject prefab = Engine.NewPrefab("LanguageOption");
        LanguageOption option = prefab.AddComponent<LanguageOption>();
        prefab.AddComponent<BoxCollider2D>();
        option.tmp = new GameObject("Text").AddComponent<TextMeshPro>();
        option.tmp.transform.SetParent(prefab.transform, false);
        option.wavyText = option.tmp.gameObject.AddComponent<WavyText>();
        option.wavyText.m_TextComponent = option.tmp;
        // Each list entry is a display name and a language code separated by '#'.
        LanguageOptionList list = Make<LanguageOptionList>(l => { l.languageOptionPrefab = prefab; l.languages = new List<string> { "English#en", "Français#fr-fr" }; });
        LocalisedText text = Make<LocalisedText>(t => { t.gameObject.AddComponent<TextMeshPro>(); t.textId = "LANGUAGE"; });
        // A short run lets the list instantiate one option per language.
        Engine.RunFor(0.05f);
        LanguageOption french = list.GetComponentsInChildren<LanguageOption>().Single(o => o.langOption == "fr-fr");

        french.SendMessage("OnMouseDown");
        Engine.RunFrame();
        Assert.Equal("Français", text.GetComponent<TextMeshPro>().text);
        // The chosen option is drawn fully opaque.
        Assert.Equal(1f, french.tmp.color.a);
        // Read from the file on disk, so the choice was saved right away.
        Assert.Equal("fr-fr", SavedSettings().language);
        Assert.Empty(Engine.exceptions);
        Program.Run(folder);
        Assert.Equal("fr-fr", Localization.instance.getLanguage());

        // With no saved choice, the system language picks the game language: German maps to "de",
        // and Unknown falls back to "en".
        foreach (var (system, code) in new[] { (SystemLanguage.German, "de"), (SystemLanguage.Unknown, "en") })
        {
            Application.systemLanguage = system;
            Program.Run(NewFolder());
            Assert.Equal(code, Localization.instance.getLanguage());
        }
    }

    [Fact]
    public void DestroyedButtonsAndOptionsAreNoLongerCalledOnLanguageOrGraphicsChanges()
    {
        Program.Run(NewFolder());
        FeedbackButton feedback = Make<FeedbackButton>(f => f.gameObject.AddComponent<UIClickable>());
        LanguageOption french = Make<LanguageOption>(o => { o.gameObject.AddComponent<BoxCollider2D>(); o.wavyText = o.tmp.gameObject.AddComponent<WavyText>(); o.wavyText.m_TextComponent = o.tmp; });
        french.Setup("fr-fr", "Français");
        ResolutionDebug debug = Make<ResolutionDebug>(d => d.gameObject.AddComponent<TextMeshPro>());
        GraphicsOption window = Make<GraphicsOption>(o => { o.wavyText = o.tmp.gameObject.AddComponent<WavyText>(); o.wavyText.m_TextComponent = o.tmp; });
        window.Setup("window", true);
        Engine.RunFrame();
        // Destroy takes effect at the end of the frame, hence the frame that follows.
        foreach (Component c in new Component[] { feedback, french, debug, window }) UnityEngine.Object.Destroy(c.gameObject);
        Engine.RunFrame();

        Localization.instance.setLanguage("fr-fr");
        Persistence.UpdateDisplayMode("window");

        // The destroyed options keep the transparency they had before the changes, 0.25 for the
        // language option and 0.5 for the window option, and no exception is raised.
        Assert.Equal((0.25f, 0.5f), (french.tmp.color.a, window.tmp.color.a));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void FoundWordUnlocksItsSteamAchievementOnce()
    {
        SteamStandIn.Reset();
        Program.Run(NewFolder());
        Persistence.discoverWord("LOK");
        // Finding the same word twice stores its achievement once and lists the word once; the
        // other word adds no achievement.
        Persistence.discoverWord("LOK");
        Persistence.discoverWord("KAL");
        Assert.Equal(new[] { "LOK" }, SteamStandIn.StoredAchievements);
        Assert.Equal(new[] { "LOK", "KAL" }, Persistence.GetGameData().wordsDiscovered);
    }

    [Fact]
    public void MobileGameUnlocksOnlyWhenTheStoreAnswersPaidAndRelocks()
    {
        PersistenceSystem.MOBILE = true;
        string folder = NewFolder();
        Program.Run(folder);
        Assert.False(ShopManager.instance.IsGameUnlocked());
        // The purchase flag alone does not unlock the game on mobile.
        Persistence.SetGamePurchased();
        Persistence.setSavefileUnlocked();
        Program.Run(folder);
        ShopManager shop = ShopManager.instance;
        GameData data = Persistence.GetGameData();
        MobileDemoEnd end = Make<MobileDemoEnd>(e => e.buyButton = Make<BuyButton>(null, e.transform));
        int relocked = 0, updated = 0, unlocked = 0;
        ShopManager.RelockFullGame onRelock = () => relocked++;
        ShopManager.UpdateLockStatus onUpdate = () => updated++;
        ShopManager.UnlockFullGamePurchased onUnlock = () => unlocked++;
        // The events are static, so the counting handlers are removed in the finally block even
        // when an assertion fails.
        ShopManager.OnRelockFullGame += onRelock; ShopManager.OnUpdateLockStatus += onUpdate; ShopManager.OnUnlockFullGamePurchased += onUnlock;
        try
        {
            end.buyButton.SendMessage("OnMouseDown");
            // While the store answers not paid, buying and restoring change nothing: world 3 is
            // open, world 4 is not, the demo end stays shown and no unlock or update event is
            // raised.
            shop.RestorePurchase();
            end.UpdateMobileDemoEnd();
            Assert.True(Persistence.IsGamePurchased());
            Assert.False(shop.IsGameUnlocked() || data.isWorldUnlocked(4) || data.isExpansionUnlockable(1));
            Assert.True(data.isWorldUnlocked(3) && end.demoEnd.activeSelf && !end.world.activeSelf);
            Assert.Equal(0, unlocked + updated);

            // From here on the store answers paid, so the same buy button unlocks the game.
            Store.AnswerPaidForTests(true);
            end.buyButton.SendMessage("OnMouseDown");
            end.UpdateMobileDemoEnd();
            Assert.True(shop.IsGameUnlocked() && data.isWorldUnlocked(4) && end.world.activeSelf && !end.demoEnd.activeSelf);
            // The unlock raises the unlock event once and the status update once.
            Assert.Equal((1, 1), (unlocked, updated));

            shop.RelockGame();
            // Relocking also clears the saved purchase flag and raises one more status update.
            Assert.False(shop.IsGameUnlocked() || data.isWorldUnlocked(4) || SavedSettings().isGamePurchased);
            Assert.Equal((1, 2), (relocked, updated));
        }
        finally
        {
            ShopManager.OnRelockFullGame -= onRelock; ShopManager.OnUpdateLockStatus -= onUpdate; ShopManager.OnUnlockFullGamePurchased -= onUnlock;
        }
    }

    [Fact]
    public void MobileSlotSaveReachesTheCloudAndASyncTakesACloudSlotWithMoreLevels()
    {
        PersistenceSystem.MOBILE = true;
        EssentialKitStandIn.Reset();
        Program.Run(NewFolder());
        Persistence.setLevelCompleted(0, 0);
        // Sync pushes the local slot to the cloud under the key for slot 0.
        Persistence.CloudSavesSync();
        Assert.True(JsonUtility.FromJson<GameData>(EssentialKitStandIn.CloudValue("save-data-0")).isLevelCompleted(0, 0));

        GameData more = new GameData();
        for (int level = 0; level < 3; level++) more.setLevelCompleted(1, level);
        EssentialKitStandIn.PutInCloud("save-data-0", JsonUtility.ToJson(new GameData()));
        // Cloud slot 1 now holds three completed levels while the local slot 1 holds none; cloud
        // slot 0 holds an empty game.
        EssentialKitStandIn.PutInCloud("save-data-1", JsonUtility.ToJson(more));
        EssentialKitStandIn.SynchronizeSucceeds = false;
        Persistence.CloudSavesSync();
        // A failed synchronization leaves the local slot untouched.
        Assert.Equal(0, Persistence.GetGameDataForSavefile(1).getTotalCompletedLevelCount());

        EssentialKitStandIn.SynchronizeSucceeds = true;
        Persistence.CloudSavesSync();
        Assert.Equal(3, Persistence.GetGameDataForSavefile(1).getTotalCompletedLevelCount());
        // Local slot 0, with more levels than its empty cloud copy, is kept.
        Assert.True(Persistence.GetGameDataForSavefile(0).isLevelCompleted(0, 0));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void NewsletterSignUpSavesTheFlagOnlyOnTheServersSuccess()
    {
        using var server = new NewsletterServer();
        // The case-insensitive map sends requests for the newsletter host to the local server.
        UnityWebRequest.HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["newsletter.example"] = server.Address };
        Program.Run(NewFolder());
        NewsletterButton button = Make<NewsletterButton>(b => b.errorText.SetActive(false));
        Engine.RunFrame();

        button.SendMessage("OnMouseDown");
        Engine.RunFor(0.2f);
        // With the input field empty, the click sends nothing.
        Assert.Empty(server.posts);

        server.fails = true;
        button.inputField.text = "player@example.org";
        button.SendMessage("OnMouseDown");
        // The engine is run until the error shows; the flag stays unsaved and the address stays in
        // the field for a retry.
        LocalServer.Until(() => button.errorText.activeSelf);
        Assert.False(Persistence.GetNewsletterDone());
        Assert.Equal("player@example.org", button.inputField.text);

        server.fails = false;
        button.SendMessage("OnMouseDown");
        LocalServer.Until(() => button.thanksText.activeSelf);
        Assert.True(SavedSettings().didNewsletter);
        Assert.False(button.errorText.activeSelf);
        // Both attempts reached the server, since it records each form before deciding the answer.
        Assert.Equal(new[] { "player@example.org", "player@example.org" }, server.posts.Select(p => p["email"]));
        Assert.Empty(Engine.exceptions);
    }

    // Stand-in of the newsletter server: takes the subscribe form, answers 200 or, when told to fail, 500.
    sealed class NewsletterServer : LocalServer
    {
        /// <summary>
        /// Requests are answered on a background task, so every access to this list takes its lock.
        /// </summary>
        public readonly List<NameValueCollection> posts = new List<NameValueCollection>();
        /// <summary>
        /// Set from the test thread and read on the server's task.
        /// </summary>
        public volatile bool fails;

        protected override (int status, string body) Answer(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream);
            // The body is parsed as form fields; a request with no email field leads to a 500.
            NameValueCollection form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            lock (posts) posts.Add(form);
            bool ok = !fails && request.HttpMethod == "POST" && request.Url.AbsolutePath == "/sendy/subscribe" && !string.IsNullOrEmpty(form["email"]);
            // Only a POST to the subscribe path with a non-empty email, while not told to fail,
            // gets 200.
            return ok ? (200, "1") : (500, "error");
        }
    }
}
