// The start: does what the engine and the "Splash" scene would do for this game. It creates the
// scene's objects, binds their inspector fields, and runs the engine stand-in's frame loop until
// IntroCredits lets the "MainMenu" scene activate.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string dataPath = args.Length > 0 ? args[0]
            : Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Environment.CurrentDirectory, "savedata");
        Run(dataPath);
        return SceneManager.GetActiveScene().name == "MainMenu" ? 0 : 1;
    }

    /// <summary>Starts the game on the given folder of saved data and runs the splash.</summary>
    public static void Run(string dataPath)
    {
        Engine.Reset();
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        Console.WriteLine("Saved data: " + Path.GetFullPath(dataPath));
        SceneManager.SetActiveSceneName("Splash");

        // The scene is bound before any object wakes, as the engine loads it.
        GameObject scene = new GameObject("Splash");
        scene.SetActive(false);
        string data = Path.Combine(AppContext.BaseDirectory, "Data");

        PersistenceSystem persistence = Add<PersistenceSystem>(scene, "PersistenceSystem");
        persistence.dailiesData = new DailiesData();

        Add<Localization>(scene, "Localization").LocalizationTableAsset = new TextAsset(File.ReadAllText(Path.Combine(data, "localization.csv")));

        LevelDatabase levels = Add<LevelDatabase>(scene, "LevelDatabase");
        levels.fileDatabase = levels.gameObject.AddComponent<LevelDatabaseFromFile>();
        levels.fileDatabase.levelsTableAsset = new TextAsset(File.ReadAllText(Path.Combine(data, "levels.csv")));
        levels.levelsRequiredToUnlockNextWorld = new List<int> { 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2 };
        levels.levelsRequiredToUnlockNextWorldShowcase = new List<int> { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

        Add<AchievementManager>(scene, "AchievementManager");
        Add<AuthManager>(scene, "AuthManager");
        Add<ShopManager>(scene, "ShopManager");

        // Each manager is a non-persistent child of the system, which keeps them across scenes.
        LeaderboardSystem leaderboards = Add<LeaderboardSystem>(scene, "LeaderboardSystem");
        leaderboards.steamLeaderboard = Add<LeaderboardManagerSteam>(leaderboards.gameObject, "Steam");
        leaderboards.nullLeaderboard = Add<LeaderboardManagerNull>(leaderboards.gameObject, "Null");
        leaderboards.androidLeaderboard = Add<LeaderboardManagerAndroid>(leaderboards.gameObject, "Android");
        leaderboards.steamDemoLeaderboard = Add<LeaderboardManagerSteamCross>(leaderboards.gameObject, "SteamCross");
        leaderboards.iosLeaderboard = Add<LeaderboardManagerIOs>(leaderboards.gameObject, "iOS");
        foreach (LeaderboardManager manager in leaderboards.GetComponentsInChildren<LeaderboardManager>(true)) manager.isPersistant = false;

        IntroCredits intro = Add<IntroCredits>(scene, "IntroCredits");
        intro.logosAnimator = intro.gameObject.AddComponent<Animator>();
        intro.asSplash = intro.gameObject.AddComponent<AudioSource>();

        scene.SetActive(true);
        for (int frame = 0; frame < 60 * 30 && SceneManager.GetActiveScene().name != "MainMenu"; frame++)
        {
            Engine.RunFrame(1f / 60f);
        }
        Console.WriteLine(SceneManager.GetActiveScene().name == "MainMenu"
            ? "The splash has handed over to MainMenu after " + Time.time.ToString("0.0") + " s."
            : "MainMenu did not activate.");
    }

    static T Add<T>(GameObject scene, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(scene.transform);
        return go.AddComponent<T>();
    }
}
