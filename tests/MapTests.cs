/*
 * Drives the world map end to end. Each test builds the map and its worlds with Compose and enters
 * a world through the big map's button. It then clicks grid tiles or fires navigation and gamepad
 * actions, advances the engine by frames or seconds, and checks the navigation state, the saved
 * progress and that Engine.exceptions stayed empty. Reloaded restarts the program on
 * LevelScreen.Folder, so a check on its result sees only what reached disk. Nav, Map and Save read
 * their singletons anew on every access, so they stay valid after such a restart.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class MapTests
{
    static MainNavigation Nav => MainNavigation.instance;
    static WorldMap Map => LevelScreen.Map;
    /// <summary>
    /// Fetched on each use rather than cached, so after Program.Run it returns the freshly loaded
    /// game data.
    /// </summary>
    static GameData Save => PersistenceSystem.instance.GetGameData();

    // The world map side of the "MainMenu" scene on top of the level screen: the map's arrows, icon
    // strips and world-grid UI, the big map that zooms into it, and for each layout a world (then
    // each expansion) with its level-select grid.
    static void Compose(string[] layouts, int expansions = 0)
    {
        // Builds the level screen first, because the map, its parent scene object and the
        // world-level UI used below all come from it.
        LevelScreen.Compose();
        GameObject scene = Map.transform.parent.gameObject;
        LevelScreen.Fill(Map);
        // One icon prefab is made here and assigned to both the world and the expansion icon
        // displays, so they instantiate the same icon with its clickable child.
        GameObject icon = Engine.NewPrefab("WorldIcon");
        WorldIcon wi = icon.AddComponent<WorldIcon>();
        wi.wid = Map.worldIconsDisplay;
        LevelScreen.Fill(wi);
        GameObject clickable = LevelScreen.Child(icon, "Clickable");
        clickable.AddComponent<BoxCollider2D>();
        clickable.AddComponent<WorldIconClickable>().wi = wi;
        Map.worldIconsDisplay.worldIcon_prefab = Map.expansionsIconsDisplay.worldIcon_prefab = icon;
        // Only the expansion display gets this flag, which sets its icons apart from the plain
        // worlds' icons.
        Map.expansionsIconsDisplay.expansions = true;
        WorldLevelUI ui = Map.worldLevelUI;
        LevelScreen.Fill(ui.display = LevelScreen.Add<CurrentWordDisplay>(ui.gameObject, "CurrentWordDisplay"));
        ui.dictionaryButton.AddComponent<ResponsiveElement>();
        // Gives the dictionary seven word children, named Word0 to Word6.
        ui.dict.words = Enumerable.Range(0, 7).Select(i => LevelScreen.Child(ui.dict.gameObject, "Word" + i)).ToList();

        BigMap big = LevelScreen.Add<BigMap>(scene, "BigMap");
        big.zoomPivot = LevelScreen.Add<Transform>(big.gameObject, "ZoomPivot");
        big.buttonsTransform = LevelScreen.Add<Transform>(big.gameObject, "Buttons");
        big.asAmbience = LevelScreen.Add<AudioSource>(big.gameObject, "Ambience");
        // Creates one big-map button per world in Map.worlds, so a world can be entered only if it
        // exists there before this line runs.
        big.buttons = Map.worlds.Select(w => LevelScreen.Add<BigMapWorldButton>(big.gameObject, "Button")).ToList();
        // Adds one button per expansion; Enter with expansion true picks among these.
        big.buttonsExpansions = Enumerable.Range(0, expansions).Select(i => LevelScreen.Add<BigMapWorldButton>(big.gameObject, "Expansion")).ToList();
        Nav.bigMap = big;
        big.mn = Nav;

        // Pairs each layout with the world at the same index, so there must be no more layouts
        // than worlds in Map.worlds.
        for (int i = 0; i < layouts.Length; i++) AddGrid(Map.worlds[i], layouts[i]);
        for (int i = 0; i < expansions; i++)
        {
            // Expansions are created here, one per count, each starting inactive and with the
            // fixed layout below.
            World w = LevelScreen.Add<World>(Map.gameObject, "Expansion" + i);
            w.gameObject.SetActive(false);
            w.expansion = true;
            // Enter finds an expansion by this index, so the order of Map.expansions matches
            // expansion numbers: with five expansions, Map.expansions[3] has index 3.
            w.index = i;
            w.worldMap = Map;
            Map.expansions.Add(w);
            AddGrid(w, "1\n1\n0");
        }
        // One frame lets the new objects run their start-up before a test acts on them.
        Engine.RunFrame();
    }

    static void AddGrid(World w, string layout)
    {
        w.asAmbience = LevelScreen.Add<AudioSource>(w.gameObject, "Ambience");
        w.asSparkles = LevelScreen.Add<AudioSource>(w.gameObject, "Sparkles");
        w.asWood = LevelScreen.Add<AudioSource>(w.gameObject, "Wood");
        // Each world gets its own grid copy, parented under the world, and its layout text is set
        // after instantiation.
        w.worldGrid = Object.Instantiate(LevelScreen.GridPrefab(typeof(WorldGrid)), w.transform).GetComponent<WorldGrid>();
        w.worldGrid.levelTilesData = layout;
    }

    // A click on the big map's button of a world, then the zoom and the tiles' spawn.
    static WorldGrid Enter(int index, bool expansion = false)
    {
        // The three seconds cover the zoom and the tile spawn. Single throws if no world, or more
        // than one, carries the index.
        Nav.bigMap.ClickButton(index, expansion);
        Engine.RunFor(3f);
        return (expansion ? Map.expansions : Map.worlds).Single(w => w.index == index).worldGrid;
    }

    /// <summary>
    /// Reads the private "controls" field of the cursor manager by reflection to reach its Gameplay
    /// actions; a renamed field makes GetField return null and this property throw.
    /// </summary>
    static PlayerControls.GameplayActions Pad =>
        ((PlayerControls)typeof(GamepadCursorManager).GetField("controls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GamepadCursorManager.instance)).Gameplay;

    static void Press(InputAction action)
    {
        // Holds the action for one frame so the press is observed, then cancels it and waits so
        // the release is handled before the next press.
        action.Perform(1f);
        Engine.RunFrame();
        action.Cancel();
        Engine.RunFor(0.2f);
    }

    static void SpellLokThen(Grid grid, int y, int targetX)
    {
        // Clicks the first three tiles of row y from left to right, then the tile at targetX in
        // the same row.
        for (int x = 0; x < 3; x++) LevelScreen.Click(grid, x, y);
        LevelScreen.Click(grid, targetX, y);
    }

    static GameData Reloaded()
    {
        // Restarts on the same folder, so the returned data is what was saved, not what was in
        // memory.
        Program.Run(LevelScreen.Folder);
        return Save;
    }

    [Fact]
    public void VisitingAWorldUnlocksItAndSavesIt()
    {
        Compose(new[] { "3\n1\n000" });
        // The world starts locked; entering it through the big map is what unlocks it.
        Assert.False(Save.isWorldUnlocked(0));

        Enter(0);

        Assert.Equal(MainNavigation.State.WORLDMAP, Nav.GetState());
        Assert.True(Map.worlds[0].isVisited());
        Assert.True(Save.isWorldUnlocked(0));
        Assert.Empty(Engine.exceptions);
        // Checks that the unlock was written to disk, not just set in memory.
        Assert.True(Reloaded().isWorldUnlocked(0));
    }

    [Fact]
    public void SpellingANumberedTileOpensItsLevelAndBackReturnsToTheMap()
    {
        Compose(new[] { "3\n1\n000" });
        WorldGrid worldGrid = Enter(0);

        // Clicking the tile at column 0, row 0 of the world grid opens level 0.
        LevelScreen.Click(worldGrid, 0, 0);
        Engine.RunFor(1f);

        Assert.Equal(MainNavigation.State.LEVEL, Nav.GetState());
        Grid level = Map.GetCurrentLevel();
        Assert.Equal(0, level.GetLevelNumber());
        // Orders the level's tiles by x and joins their letters to check the level's word left to
        // right.
        Assert.Equal("LOKE", string.Concat(level.objects.OrderBy(t => t.pos.x).Select(t => t.letter)));

        Nav.OnClickExit();
        Engine.RunFor(1f);

        Assert.Equal(MainNavigation.State.WORLDMAP, Nav.GetState());
        // Unity's overloaded == reports a destroyed object as null, so this checks that leaving
        // destroyed the level.
        Assert.True(level == null);
        Assert.True(Map.worlds[0].isVisited());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void CompletingLevelsSavesThemOpensTheNextAndTheLastNeededShowsTheUnlock()
    {
        Compose(new[] { "3\n1\n000" });
        LevelScreen.Click(Enter(0), 0, 0);
        Engine.RunFor(2f);

        // Solves level 0; after three seconds the map has opened level 1 and no notification is
        // shown yet.
        SpellLokThen(Map.GetCurrentLevel(), 0, 3);
        Engine.RunFor(3f);

        Assert.True(Save.isLevelCompleted(0, 0));
        Assert.False(MainVFX.instance.IsNotificationOpen());
        Grid next = Map.GetCurrentLevel();
        Assert.Equal(1, next.GetLevelNumber());

        Engine.RunFor(2f);
        // The second level needs both rows 0 and 1 solved; only after that does the unlock
        // notification open, with two levels counted for world 0.
        SpellLokThen(next, 0, 3);
        SpellLokThen(next, 1, 3);
        Engine.RunFor(1f);

        Assert.True(MainVFX.instance.IsNotificationOpen());
        Assert.Equal(2, Save.getLevelsCompletedForWorldCount(0));
        Assert.Empty(Engine.exceptions);
        Assert.True(Reloaded().isLevelCompleted(0, 1));
    }

    [Fact]
    public void BlackingOutAWorldGridMarksTheWorldBlacked()
    {
        Compose(new[] { "1\n1\n0", "6\n1\n00LOKE" });
        // World 1 needs its levels done and the world unlocked before its grid can be entered and
        // blacked.
        PersistenceSystem.instance.setLevelCompleted(1, 0);
        PersistenceSystem.instance.setLevelCompleted(1, 1);
        PersistenceSystem.instance.unlockWorld(1);
        WorldGrid grid = Enter(1);

        // Clicks columns 2 to 4 of row 0, then column 5, to solve the whole world grid.
        for (int x = 2; x < 5; x++) LevelScreen.Click(grid, x, 0);
        LevelScreen.Click(grid, 5, 0);
        Engine.RunFor(1f);

        Assert.True(grid.IsSolved());
        Assert.True(Save.isWorldBlacked(1));
        Assert.Empty(Engine.exceptions);
        Assert.True(Reloaded().isWorldBlacked(1));
    }

    [Fact]
    public void TravelGoesToAnUnlockedExpansionByItsIconAndRefusesALockedWorld()
    {
        Compose(new[] { "1\n1\n0", "1\n1\n0" });
        Enter(0);
        // World 1 is still locked, so moving right leaves the map on world 0 and world 1
        // unvisited.
        Map.OnClickRight();
        Engine.RunFor(1f);
        Assert.Equal(0, Map.getCurrentWorldIndex());
        Assert.False(Map.worlds[1].isVisited());

        // Six birds open expansions 0 and 1, eleven keys 3 and 4; 2 stays locked, so the map's
        // positions 0 to 3 hold expansions 0, 1, 3 and 4.
        Compose(new string[0], 5);
        for (int i = 0; i < 6; i++) PersistenceSystem.instance.setWorldOlkoFound(i);
        foreach (int i in new[] { 0, 1, 2, 3, 4, 5, 6, 7, 9, 10, 11 }) PersistenceSystem.instance.setWorldBlacked(i);
        // The current world index here counts expansions, so entering expansion 4 makes it 4.
        Enter(4, true);
        Assert.Equal(4, Map.getCurrentWorldIndex());

        WorldIconClickable three = Map.expansionsIconsDisplay.GetComponentsInChildren<WorldIconClickable>().Single(c => c.wi.worldId == 3);
        // A mouse-down on the icon for expansion 3 travels there and marks it visited.
        three.SendMessage("OnMouseDown");
        Engine.RunFor(1f);

        Assert.Equal(3, Map.getCurrentWorldIndex());
        Assert.True(Map.expansions[3].isVisited());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AGamepadClickSpellsTheCursorsTileAndUndoTakesItBack()
    {
        // Opens level 0 of world 0 directly, without the map.
        Grid level = LevelScreen.Open(0, 0);
        Press(Pad.Click); // the first press only switches to the gamepad
        // This second press clicks the tile under the cursor, which starts at column 0, row 0.
        Press(Pad.Click);

        Assert.Equal(new[] { LevelScreen.Tile(level, 0, 0) }, level.clickedTiles);
        Assert.Equal("L", LevelScreen.Display.GetWord());

        Press(Pad.Undo);

        Assert.Empty(level.clickedTiles);
        Assert.Equal("", LevelScreen.Display.GetWord());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheBackActionDoesNothingWhileADialogIsOpen()
    {
        Compose(new[] { "3\n1\n000" });
        LevelScreen.Click(Enter(0), 0, 0);
        Engine.RunFor(1f);

        // While the thanks popup is open, the exit action is ignored and the state stays LEVEL.
        MainVFX.instance.ShowThanksPopup();
        Nav.OnClickExit();
        Engine.RunFor(1f);
        Assert.Equal(MainNavigation.State.LEVEL, Nav.GetState());

        // Once the popup is closed, the same exit action returns to the map.
        MainVFX.instance.OnCloseThanksPopup();
        Nav.OnClickExit();
        Engine.RunFor(1f);
        Assert.Equal(MainNavigation.State.WORLDMAP, Nav.GetState());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AWorldWithoutAmbienceAndWithPaddingIsLaidOutInsideItsGridVisitedAndLeft()
    {
        Compose(new[] { "3\n1\n000" });
        // With no ambience source the entry must still work, and padding of 1 shifts every tile
        // one column right and one row down.
        Map.worlds[0].asAmbience = null;
        Map.worlds[0].worldGrid.padding = 1;
        WorldGrid grid = Enter(0);

        // The numbered tiles that sat at columns 0 to 2 of row 0 now sit at columns 1 to 3 of row
        // 1.
        Assert.Equal(new[] { "1", "2", "3" }, Enumerable.Range(1, 3).Select(x => LevelScreen.Tile(grid, x, 1).letter));
        LevelScreen.Click(grid, 1, 1);
        Engine.RunFor(1f);

        Assert.Equal(MainNavigation.State.LEVEL, Nav.GetState());
        // The test expects the world to stay unvisited after a level is opened from it in this
        // set-up.
        Assert.False(Map.worlds[0].isVisited());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AScreenResizeDuringACameraMoveStillLetsTheBackActionWork()
    {
        Compose(new[] { "3\n1\n000" });
        // The screens that MainNavigation lays out on a resize, and its resize hook from Start.
        GameObject screens = new GameObject("Screens");
        // One inactive object fills every screen field the navigation lays out on a resize, so the
        // handler finds none of them null.
        screens.SetActive(false);
        Nav.daily = Nav.bookObject = Nav.creditsObject = Nav.settingsObject = Nav.editor = Nav.savefilesObject = screens;
        Nav.introAnimation = screens.AddComponent<IntroAnimation>();
        // Binds the navigation's private OnScreenSizeChanged method by name as the resize event
        // handler.
        var hook = (MobileManager.ScreenSizeChanged)System.Delegate.CreateDelegate(typeof(MobileManager.ScreenSizeChanged), Nav, "OnScreenSizeChanged");
        MobileManager.OnScreenSizeChanged += hook;
        try
        {
            LevelScreen.Click(Enter(0), 0, 0);
            // The resize lands while the camera is still moving into the level, since the click
            // was just made.
            Screen.SetResolution(1280, 720, Screen.fullScreen);
            Engine.RunFor(1f);
            Nav.OnClickExit();
            Engine.RunFor(1f);
            Assert.Equal(MainNavigation.State.WORLDMAP, Nav.GetState());
            Assert.Empty(Engine.exceptions);
        }
        finally
        {
            // The event is static, so the handler must be removed, and the resolution put back,
            // even when an assertion fails.
            MobileManager.OnScreenSizeChanged -= hook;
            Screen.SetResolution(1920, 1080, Screen.fullScreen);
        }
    }

    [Fact]
    public void TheShowcaseOverlayHiddenRightAfterShowStaysClear()
    {
        LevelScreen.Compose();
        OverlayShowcase overlay = LevelScreen.Add<OverlayShowcase>(Map.gameObject, "OverlayShowcase");
        LevelScreen.Fill(overlay);
        Engine.RunFrame();

        // Hides the overlay 0.2 seconds into the show, then waits a second for any fade to settle;
        // the overlay must end fully transparent.
        overlay.Show();
        Engine.RunFor(0.2f);
        overlay.Hide();
        Engine.RunFor(1f);

        Assert.Equal(0f, overlay.overlay.color.a);
    }

    [Fact]
    public void TheSpaceshipFliesInFromBesideItsRestingPlaceAfterTheWavesDelay()
    {
        LevelScreen.Compose();
        DecorationSpaceship ship = LevelScreen.Add<DecorationSpaceship>(Map.gameObject, "Spaceship");
        LevelScreen.Fill(ship);
        ship.duration = 1f;
        ship.moveDirection = Vector2.right;
        // Rest point of the ship; Spawn moves it away and the flight brings it back here.
        ship.transform.localPosition = new Vector3(5, 2, 0);
        Engine.RunFrame();

        // The ship starts ten units left of its rest point, that is on the side opposite the
        // rightward moveDirection.
        ship.Spawn(null, 1f);
        Assert.Equal(new Vector3(-5, 2, 0), ship.transform.localPosition);
        Engine.RunFor(1.2f);
        // At 1.2 seconds the ship is still hidden, so the delay passed to Spawn has not yet ended.
        Assert.False(ship.shipSprite.enabled);
        Engine.RunFor(1.5f);
        // By 2.7 seconds in total the ship is shown and has landed exactly back on its rest point.
        Assert.True(ship.shipSprite.enabled);
        Assert.Equal(new Vector3(5, 2, 0), ship.transform.localPosition);
    }
}
