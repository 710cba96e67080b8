// The level screen of the "MainMenu" scene, composed in code as the scene and its prefabs would be:
// the singletons a frame of the level screen calls (MainVFX, MainAudio, MainNavigation,
// GamepadCursorManager, MobileManager, CursorManager) and the main camera; the world map's level
// side (WorldMap, WorldLevelManager with its level prefabs, LevelUI with its CurrentWordDisplay and
// the DisplayTextCharacter prefab); the level prefabs (a Grid, or a subclass, with its
// CommandManager and SelectorSystem with both pickers) and the tile prefab (GridObject with body,
// shadow, TileProtection, TileTextImage, sounds, spark). Art is blank: every inspector reference
// left empty gets a plain child object holding the component it names (see Fill).
// MainNavigation is present but not started: its Start builds the menus, which are not composed.
//
// Use: `Grid grid = LevelScreen.Open(worldId, levelId);` (0-based, as the code counts) starts the
// persistent singletons with Program.Run on a fresh save folder, composes the screen and opens the
// level through WorldLevelManager.StartlevelList, then runs frames until the tiles have settled.
// `LevelScreen.Click(tile)` sends OnMouseDown as the engine's input would, then lets the frame loop
// run; `LevelScreen.Tile(grid, x, y)` finds a tile (y counts from the bottom row).
// `Key(KeyCode.Z)` presses a key for a frame (Z undoes, R resets through LevelUI), `Drag(part, to)`
// drags with the mouse (monument pieces), `OpenFinal()` opens the final level (EchoGrid).
// Other screens: `Compose()` alone, then `GridPrefab(typeof(EditorGrid))` etc. for a level prefab of
// any Grid subclass (e.g. `Manager.levelPrefabEditor = ...`), `NewLevelUI(parent, manager, type)`,
// `NewTilePrefab(type)`, `Prefab(type)` for any other prefab, `Fill(component)` for blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class LevelScreen
{
    public static string Folder;
    public static Camera Camera;
    public static WorldMap Map;
    public static WorldLevelManager Manager;
    public static LevelUI UI;
    public static CurrentWordDisplay Display;
    public static GameObject TilePrefab;

    /// <summary>Starts the game on a fresh save folder and composes the level screen.</summary>
    public static void Compose()
    {
        Folder = Directory.CreateTempSubdirectory("level-").FullName;
        Program.Run(Folder);

        GameObject scene = new GameObject("MainMenu");
        scene.SetActive(false);

        Camera = Add<Camera>(scene, "Main Camera");
        Camera.tag = "MainCamera";
        MobileManager mobile = Add<MobileManager>(scene, "MobileManager");
        mobile.myCamera = Camera;
        Fill(mobile);
        Fill(Add<MainVFX>(scene, "MainVFX"));
        MainAudio audio = Add<MainAudio>(scene, "MainAudio");
        audio.asMusicTracks = Enumerable.Range(0, 17).Select(i => Add<AudioSource>(audio.gameObject, "Track" + i)).ToArray();
        Fill(audio);
        Fill(Add<GamepadCursorManager>(scene, "GamepadCursorManager"));
        Fill(Add<CursorManager>(scene, "CursorManager"));

        MainNavigation nav = Add<MainNavigation>(scene, "MainNavigation");
        nav.enabled = false;
        nav.cam = Camera;

        Map = Add<WorldMap>(scene, "WorldMap");
        Map.mn = nav;
        Map.worlds = new List<World>();
        for (int i = 0; i < 14; i++)
        {
            World world = Add<World>(Map.gameObject, "World" + i);
            world.gameObject.SetActive(false);
            world.index = i;
            world.worldMap = Map;
            Map.worlds.Add(world);
        }
        Map.expansions = new List<World>();
        Map.unlockedExpansions = new List<World>();
        nav.worldMap = Map;

        Manager = Add<WorldLevelManager>(scene, "WorldLevelManager");
        Map.wlm = Manager;
        Manager.worldMap = Map;
        Manager.levelPosition = Add<Transform>(Manager.gameObject, "LevelPosition");
        UI = NewLevelUI(Manager.gameObject, Manager);
        Display = UI.display;
        Manager.levelUI = UI;

        TilePrefab = NewTilePrefab();
        Manager.levelPrefab = GridPrefab(typeof(Grid));
        Manager.levelPrefabMonuments = GridPrefab(typeof(MonumentsGrid));

        scene.SetActive(true);
        Engine.RunFrame();
    }

    /// <summary>Composes the screen and opens a level of the table as the world map does.</summary>
    public static Grid Open(int worldId, int levelId)
    {
        Compose();
        Map.SetCurrentWorld(worldId);
        // The map stands at that world, as its travel (moveToWorld) leaves it.
        typeof(WorldMap).GetField("currentWorld", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Map, Map.worlds[worldId]);
        Manager.StartlevelList(worldId, levelId);
        Engine.RunFor(2f);
        return Manager.GetCurrentLevel();
    }

    /// <summary>Composes the screen and the final level's side (FinalLevel, FinalWorldLevelManager,
    /// the echo tile pool) and visits it as MainNavigation does. The echo level prefab holds the
    /// layout of the table's world 15 level 2, where the level manager places the echo level.</summary>
    public static EchoGrid OpenFinal()
    {
        Compose();
        GameObject scene = new GameObject("FinalLevel");
        scene.SetActive(false);
        FinalLevel final = Add<FinalLevel>(scene, "FinalLevel");
        FinalWorldLevelManager manager = final.wlm = Add<FinalWorldLevelManager>(scene, "FinalWorldLevelManager");
        manager.levelPosition = Add<Transform>(manager.gameObject, "LevelPosition");
        manager.levelUI = NewLevelUI(manager.gameObject, manager);
        manager.levelPrefabEcho = GridPrefab(typeof(EchoGrid));
        LevelDatabaseFromFile.LevelData data = LevelDatabase.instance.getLevelData(14, 1);
        EchoGrid echo = manager.levelPrefabEcho.GetComponent<EchoGrid>();
        echo.levelTilesData = data.level;
        echo.textLocId = data.text;
        // The pool holds an echo tile for every free cell that the camera's view gives.
        manager.echoTilePool = Add<Transform>(scene, "EchoTilePool");
        GameObject echoTile = NewTilePrefab(typeof(GridObjectEcho));
        float height = Camera.orthographicSize, width = height * Camera.aspect;
        int count = (2 * Mathf.RoundToInt(width * 1.05f) + 4) * (2 * Mathf.RoundToInt(height) + 4);
        for (int i = 0; i < count; i++) UnityEngine.Object.Instantiate(echoTile, manager.echoTilePool);
        Fill(final);
        manager.finalAnim = final.finalAnim;
        scene.SetActive(true);
        Engine.RunFrame();
        final.Visit();
        Engine.RunFor(2.5f);
        return (EchoGrid)manager.GetCurrentLevel();
    }

    /// <summary>A level HUD with its word display, under the given parent.</summary>
    public static LevelUI NewLevelUI(GameObject parent, WorldLevelManager manager, Type type = null)
    {
        LevelUI ui = (LevelUI)Add(type ?? typeof(LevelUI), parent, "LevelUI");
        ui.wlm = manager;
        ui.display = Add<CurrentWordDisplay>(ui.gameObject, "CurrentWordDisplay");
        Fill(ui.display);
        Fill(ui);
        // One entry per power word the dictionary lists.
        ui.dictionary.words = Enumerable.Range(0, 7).Select(i => Child(ui.dictionary.gameObject, "Word" + i)).ToList();
        return ui;
    }

    /// <summary>A level prefab of the given Grid type: the grid with its command manager, its
    /// letter pickers and the tile prefab.</summary>
    public static GameObject GridPrefab(Type gridType)
    {
        GameObject prefab = Engine.NewPrefab(gridType.Name);
        Grid grid = (Grid)prefab.AddComponent(gridType);
        grid.tilePrefab = grid.tilePrefabPixel = TilePrefab;
        grid.commandManager = Add<CommandManager>(prefab, "CommandManager");
        grid.commandManager.isPersistant = false;
        grid.selectorSys = Add<SelectorSystem>(prefab, "SelectorSystem");
        foreach (Selector picker in new Selector[] {
            grid.selectorSys.keySelector = Add<SelectorKey>(grid.selectorSys.gameObject, "KeySelector"),
            grid.selectorSys.questionSelector = Add<SelectorQuestionKey>(grid.selectorSys.gameObject, "QuestionSelector") })
        {
            SelectorKey key = (SelectorKey)picker;
            key.selectorFixed = Add<SelectorFixed>(key.gameObject, "Fixed");
            key.selectorFixed.options = Enumerable.Range(0, 16).Select(i => Add<SelectorOption>(key.selectorFixed.gameObject, "Option" + i)).ToList();
            foreach (SelectorOption option in key.selectorFixed.options) { option.selector = key.selectorFixed; Fill(option); }
            Fill(key.selectorFixed);
            key.selectorFixed.hotspotGroup.hotspotObj = key.selectorFixed.options.Select(o => o.gameObject).ToList();
            Fill(key);
        }
        Fill(grid.selectorSys);
        if (grid is MonumentsGrid monuments)
        {
            monuments.monumentsGridCommandManager = Add<CommandManager>(prefab, "MonumentsCommandManager");
            monuments.monumentsGridCommandManager.isPersistant = false;
        }
        Fill(grid);
        return prefab;
    }

    /// <summary>The tile prefab: a clickable GridObject with its parts.</summary>
    public static GameObject NewTilePrefab(Type tileType = null)
    {
        GameObject prefab = Engine.NewPrefab("Tile");
        GridObject tile = (GridObject)With(prefab, tileType ?? typeof(GridObject));
        tile.body = Child(prefab, "Body");
        tile.shadow = Child(prefab, "Shadow");
        tile.shadowSr = tile.shadow.GetComponent<SpriteRenderer>();
        Fill(tile);
        return prefab;
    }

    /// <summary>A prefab holding a component of the given type, with blank art.</summary>
    public static GameObject Prefab(Type type)
    {
        GameObject prefab = Engine.NewPrefab(type.Name);
        Component c = With(prefab, type);
        if (c is MonoBehaviour) Fill(c);
        else Child(prefab, "Top");
        return prefab;
    }

    // Adds the component; only objects with a collider get the engine's mouse messages.
    static Component With(GameObject go, Type type)
    {
        if (type.GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null) go.AddComponent<BoxCollider2D>();
        return go.GetComponent(type) ?? go.AddComponent(type);
    }

    // Prefab fields, by field name (or Type.field): the component each prefab holds.
    static readonly Dictionary<string, Type> prefabTypes = new Dictionary<string, Type>
    {
        ["displayTextCharacter_prefab"] = typeof(DisplayTextCharacter),
        ["lokiteProjectile_prefab"] = typeof(LokiteProjectile),
        ["lokiteProjectileAba_prefab"] = typeof(LokiteProjectile),
        ["textParticlePrefab"] = typeof(TextParticle),
        ["cursorTapPrefab"] = typeof(CursorTap),
        ["gridTile_prefab"] = typeof(GridSlot),
        ["monumentPiece_prefab"] = typeof(MonumentPiece),
        ["MonumentPiece.tilePrefab"] = typeof(MonumentTile),
        ["dualGridTile_prefab"] = typeof(SpriteRenderer),
    };

    static readonly Type[] leftEmpty = { typeof(Grid), typeof(GridObject), typeof(CurrentWordDisplay), typeof(LevelUI), typeof(WorldLevelManager), typeof(WorldMap), typeof(World) };

    /// <summary>Gives every empty inspector reference of the component a blank placeholder: a child
    /// object holding the named component (itself filled), a blank sprite or material, or a prefab
    /// of the listed kind. Scene-level parts (grids, tiles, managers, singletons) are left empty.</summary>
    public static void Fill(Component c) => Fill(c, 4);

    static void Fill(Component c, int depth)
    {
        for (Type t = c.GetType(); t != null && t.Assembly == typeof(Grid).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                object v = f.GetValue(c);
                if ((v is UnityEngine.Object o ? o : v != null) && !(v is List<Sprite> sprites && sprites.Count == 0)) continue;
                object blank = Blank(f.FieldType, c.gameObject, t.Name + "." + f.Name, f.Name, depth);
                if (blank != null) f.SetValue(c, blank);
            }
    }

    static object Blank(Type type, GameObject owner, string key, string name, int depth)
    {
        if (type == typeof(GameObject) && name.ToLower().Contains("prefab"))
        {
            Type held = prefabTypes.GetValueOrDefault(key) ?? prefabTypes.GetValueOrDefault(name) ?? (name.StartsWith("lokite") ? typeof(Lokite) : null);
            return held == null ? null : Prefab(held);
        }
        if (type == typeof(GameObject)) return Child(owner, name);
        if (type == typeof(string)) return "";
        if (type == typeof(AnimationCurve)) return new AnimationCurve();
        if (type == typeof(List<Sprite>)) return Enumerable.Range(0, 4).Select(i => new Sprite()).ToList();
        if (type == typeof(Sprite[])) return Enumerable.Range(0, 64).Select(i => new Sprite()).ToArray();
        if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()))
        {
            Array a = Array.CreateInstance(type.GetElementType(), 4);
            for (int i = 0; i < 4; i++) a.SetValue(Blank(type.GetElementType(), owner, key, name + i, depth), i);
            return a;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (typeof(Component).IsAssignableFrom(type))
        {
            bool game = type.Assembly == typeof(Grid).Assembly;
            if (type.IsAbstract || type == typeof(Camera) || (game && (depth == 0 || leftEmpty.Any(l => l.IsAssignableFrom(type)) || IsSingleton(type)))) return null;
            if (type == typeof(Transform)) return Child(owner, name).transform;
            GameObject part = Add<SpriteRenderer>(owner, name).gameObject;
            Component comp = With(part, type);
            if (game) Fill(comp, depth - 1);
            return comp;
        }
        if (type.IsClass && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && type != typeof(string) && type.GetConstructor(Type.EmptyTypes) != null)
            return Activator.CreateInstance(type);
        return null;
    }

    static bool IsSingleton(Type t)
    {
        for (; t != null; t = t.BaseType) if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Singleton<>)) return true;
        return false;
    }

    /// <summary>A blank child: an object with a sprite renderer and an animator, as art would have.</summary>
    public static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        return go;
    }

    public static T Add<T>(GameObject parent, string name) where T : Component => (T)Add(typeof(T), parent, name);
    public static Component Add(Type type, GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return type == typeof(Transform) ? go.transform : go.AddComponent(type);
    }

    /// <summary>Clicks a tile as the engine's input does: the mouse over the tile, OnMouseDown on
    /// press, then the frame loop runs while the button is held and after it is released.</summary>
    public static void Click(GridObject tile)
    {
        Input.mousePosition = Camera.WorldToScreenPoint(tile.transform.position);
        Input.SetMouseButton(0, true);
        tile.SendMessage("OnMouseDown");
        Engine.RunFrame();
        Input.SetMouseButton(0, false);
        Engine.RunFor(0.2f);
    }

    public static void Click(Grid grid, int x, int y) => Click(Tile(grid, x, y));

    /// <summary>Drags with the mouse: presses on the object (OnMouseDown), moves to the world
    /// point over some frames, releases, and lets the frame loop run.</summary>
    public static void Drag(Component grabbed, Vector2 to)
    {
        Input.mousePosition = Camera.WorldToScreenPoint(grabbed.transform.position);
        Input.SetMouseButton(0, true);
        grabbed.SendMessage("OnMouseDown");
        Engine.RunFrame();
        Input.mousePosition = Camera.WorldToScreenPoint(to);
        Engine.RunFor(0.5f);
        Input.SetMouseButton(0, false);
        Engine.RunFor(0.5f);
    }

    /// <summary>Presses a key for one frame, with the typed character when it has one.</summary>
    public static void Key(KeyCode key, string typed = "")
    {
        Input.SetKey(key, true);
        Input.inputString = typed;
        Engine.RunFrame();
        Input.SetKey(key, false);
        Engine.RunFor(0.2f);
    }

    public static GridObject Tile(Grid grid, int x, int y) => grid.GetTileInPos(new Vector2Int(x, y));
}
