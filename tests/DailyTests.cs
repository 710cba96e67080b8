/*
 * Tests the daily puzzle screen end to end. OpenDaily builds the daily menu, level manager, three
 * tiles, five keyword toggles and leaderboard panel in a composed scene, then visits it; each test
 * drives it with clicks and Engine frames. PlayDaily, Level and Clock play and win a tile and read
 * its clock, while Rows and Show turn leaderboard rows into text. The tests cover date-seeded
 * generation, the solver, saving and reloading daily results, the share text, and leaderboard
 * reads and posts through SteamStandIn, a local scores server and the null manager. Static
 * switches that a test changes are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static LevelScreen;

public class DailyTests : IDisposable
{
    /// <summary>
    /// xUnit disposes the class after each test, so SteamStandIn's friends and scores do not carry
    /// into the next test; OpenDaily also resets it before building.
    /// </summary>
    public void Dispose() => SteamStandIn.Reset();

    // The daily screen of the "MainMenu" scene on top of the level screen: the daily menu with its
    // three tiles, keyword toggles, texts and leaderboard panel, its world, and the daily level
    // manager with its DailyGrid prefab and DailyLevelUI.
    static DailyMenu OpenDaily()
    {
        SteamStandIn.Reset();
        Compose();
        GameObject root = new GameObject("Daily");
        root.SetActive(false);
        WorldLevelManager wlm = Add<WorldLevelManager>(root, "DailyLevelManager");
        wlm.isDailyManager = true;
        wlm.levelPosition = Add<Transform>(wlm.gameObject, "LevelPosition");
        wlm.levelUI = NewLevelUI(wlm.gameObject, wlm, typeof(DailyLevelUI));
        wlm.levelPrefab = GridPrefab(typeof(DailyGrid));
        DailyMenu menu = wlm.dailyMenu = Add<DailyMenu>(root, "DailyMenu");
        menu.levelManager = wlm;
        World world = menu.dailyWorld = Add<World>(root, "DailyWorld");
        world.asAmbience = Add<AudioSource>(world.gameObject, "Ambience");
        world.asSparkles = Add<AudioSource>(world.gameObject, "Sparkles");
        world.asWood = Add<AudioSource>(world.gameObject, "Wood");
        world.worldGrid = UnityEngine.Object.Instantiate(GridPrefab(typeof(WorldGrid)), world.transform).GetComponent<WorldGrid>();
        // A one-by-one world grid. The first two lines of a level string are its width and height,
        // as the daily level "5\n6" with six rows of five cells shows.
        world.worldGrid.levelTilesData = "1\n1\n0";
        // Tiles get indexes 1 to 3, and the leaderboard names in the tests end in the same number,
        // such as the date string plus "-1".
        DailyLevelTile[] tiles = Enumerable.Range(1, 3).Select(i =>
        {
            DailyLevelTile t = Add<DailyLevelTile>(menu.gameObject, "DailyTile" + i);
            t.dailyMenu = menu;
            t.index = i;
            Fill(t);
            return t;
        }).ToArray();
        (menu.dlt1, menu.dlt2, menu.dlt3) = (tiles[0], tiles[1], tiles[2]);
        // Each keyword toggle needs a TextMeshPro, whose text the tests read to tell whether the
        // keyword is on.
        UIClickable Toggle(string word)
        {
            UIClickable u = Add<UIClickable>(menu.gameObject, word);
            u.gameObject.AddComponent<TextMeshPro>();
            Fill(u);
            return u;
        }
        (menu.toggleLOK, menu.toggleTLAK, menu.toggleTA, menu.toggleBE, menu.toggleX) = (Toggle("LOK"), Toggle("TLAK"), Toggle("TA"), Toggle("BE"), Toggle("X"));
        LeaderboardDisplay board = Add<LeaderboardDisplay>(menu.gameObject, "Leaderboard");
        board.dailyMenu = menu;
        board.leaderBoardRowPrefab = Prefab(typeof(LeaderboardDisplayRow));
        board.leaderBoardRowPrefab.AddComponent<UnityEngine.UI.Image>();
        Fill(board);
        board.gameObject.SetActive(false);
        menu.leaderboard = board.gameObject;
        Fill(menu);
        menu.gamepadHotspotGroup.hotspotObj = new[] { menu.toggleLOK, menu.toggleTLAK, menu.toggleTA, menu.toggleBE, menu.toggleX }.Select(u => u.gameObject).ToList();
        MainNavigation.instance.daily = menu.gameObject;
        root.SetActive(true);
        Engine.RunFrame();
        menu.Visit();
        Engine.RunFrame();
        return menu;
    }

    /// <summary>
    /// Both casts rely on OpenDaily's wiring: the manager's level comes from the DailyGrid prefab,
    /// and its UI is a DailyLevelUI.
    /// </summary>
    static DailyGrid Level(DailyMenu menu) => (DailyGrid)menu.GetCurrentLevel();
    static DailyLevelUI Clock(DailyMenu menu) => (DailyLevelUI)menu.levelManager.levelUI;

    // Opens a daily tile, plays it for the given time, wins it and lets the game return to the menu.
    static int PlayDaily(DailyMenu menu, DailyLevelTile tile, float seconds)
    {
        tile.Click();
        Engine.RunFor(seconds, 0.1f);
        Level(menu).ForceWin();
        // The clock is read right after the win and before the four seconds that let the game
        // return to the menu, so the value is the time at the win.
        int millis = Clock(menu).GetTimeMillis();
        Engine.RunFor(4f, 0.1f);
        return millis;
    }

    static List<LeaderboardDisplayRow> Rows(DailyMenu menu) =>
        menu.leaderboard.GetComponent<LeaderboardDisplay>().leaderBoardList.GetComponentsInChildren<LeaderboardDisplayRow>().ToList();

    /// <summary>
    /// A bold name marks the player's own row. Example: rank 2, Player, 00:03.10 with a bold name
    /// gives "2 Player 00:03.10 self".
    /// </summary>
    static string Show(LeaderboardDisplayRow r) => r.tmpRank.text + " " + r.tmpName.text + " " + r.tmpScore.text + (r.tmpName.fontStyle == FontStyles.Bold ? " self" : "");

    /// <summary>
    /// Uses the same mm:ss.ff form as the leaderboard rows: 1500 ms gives "00:01.50", and 99000 ms
    /// gives "01:39.00".
    /// </summary>
    static string Time(int millis) => TimeSpan.FromSeconds(millis / 1000f).ToString(@"mm\:ss\.ff");

    [Fact]
    public void ADateGivesTheSameSolvableDailyInEveryRun()
    {
        DailyMenu menu = OpenDaily();
        string Generate(DateTime date, int tier)
        {
            menu.levelManager.StartLevelRandom(date, "LOKTLAK", tier, true, true, true, false, false);
            Engine.RunFrame();
            return Level(menu).levelTilesData;
        }
        DateTime day = new DateTime(2025, 3, 1);

        string level = Generate(day, 1);

        // Width 5 and height 6, then six rows of five cells. This exact string pins what the
        // generator makes for this date and tier 1.
        Assert.Equal("5\n6\n---AL\n##TWM\nTLLAK\n-MATO\n--K#K\n---T-\n", level);
        // Every cell other than '-' is one grid object: 2+5+5+4+3+1 = 20 for this level.
        Assert.Equal(level.Count(c => c != '-' && c != '\n' && !char.IsDigit(c)), Level(menu).objects.Count);
        // Fifteen hours later on the same day gives the same level, so only the date part counts.
        // The next day and tier 2 each give a different level.
        Assert.Equal(level, Generate(day.AddHours(15), 1));
        Assert.NotEqual(level, Generate(day.AddDays(1), 1));
        Assert.NotEqual(level, Generate(day, 2));
        Assert.True(LOKSolver.Solve(level));
        Assert.True(LOKSolver.Solve(Generate(day, 2)));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void EveryTierAndKeywordSetGivesALevel()
    {
        DailyMenu menu = OpenDaily();
        string[] words = { "LOK", "TLAK", "TA", "BE", "X" };
        UIClickable[] toggles = { menu.toggleLOK, menu.toggleTLAK, menu.toggleTA, menu.toggleBE, menu.toggleX };
        // A toggle counts as on when its text starts with '-', as in "-LOK".
        bool On(int i) => toggles[i].GetComponent<TextMeshPro>().text.StartsWith("-");
        void Choose(int set)
        {
            for (int i = 0; i < 5; i++)
                if (On(i) != ((set >> i & 1) == 1)) menu.ToggleKeyword(words[i]);
        }

        // The 32 sets are every on/off mix of the five keywords; with three tiers that makes 96
        // generations.
        for (int set = 0; set < 32; set++)
        {
            Choose(set);
            for (int tier = 1; tier <= 3; tier++)
            {
                // Seeds run from 1 (set 0, tier 1) to 96 (set 31, tier 3), so every case gets its
                // own fixed seed.
                LOKGenerator.SetSeed(set * 3 + tier);
                // Generation runs on a task, so a generator that never finishes fails the
                // assertion after 10 seconds instead of hanging the run. The message names the set
                // and tier.
                Task<GenLevel> level = Task.Run(() => LOKGenerator.GenerateLevel(tier, On(0), On(1), On(2), On(3), On(4)));
                Assert.True(level.Wait(10000), "set " + set + " tier " + tier);
                Assert.True(level.Result.steps.Count >= 3);
            }
        }
        // Set 8 is binary 01000, BE alone, yet the texts checked after the click expect LOK to be
        // on as well.
        Choose(8);
        Assert.True(Task.Run(() => menu.dlt1.Click()).Wait(10000));

        Assert.Equal(new[] { "-LOK", "TLAK", "TA", "-BE", "X" }, toggles.Select(t => t.GetComponent<TextMeshPro>().text));
        Assert.All(Level(menu).generatedlevel.steps, w => Assert.Contains(w, new[] { "LOK", "BE" }));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void SolverAnswersWhetherALevelCanBeSolved()
    {
        // Runs the program on a fresh temporary folder so LevelDatabase.instance is ready before a
        // level is read from it.
        Program.Run(Directory.CreateTempSubdirectory("daily-").FullName);

        Assert.True(LOKSolver.Solve(LevelDatabase.instance.getLevelData(0, 0).level));
        // The first two boards differ only in their last cell: with 'E' the board can be solved,
        // with '-' it cannot. A lone row "LOK" cannot be solved either.
        Assert.True(LOKSolver.Solve("4\n2\n=LOK\nLOKE"));
        Assert.False(LOKSolver.Solve("4\n2\n=LOK\nLOK-"));
        Assert.False(LOKSolver.Solve("3\n1\nLOK"));
    }

    [Fact]
    public void APlayedDailyIsSavedWithItsTimeAndACompletedOneKeepsIt()
    {
        DailyMenu menu = OpenDaily();
        DateTime day = menu.getDate().Date;
        Assert.Equal(DateTime.Now.Date, day);
        // Folder holds the save files; dailies are written to DailiesData.json inside it.
        string file = Path.Combine(Folder, "DailiesData.json");

        menu.dlt2.Click();
        Engine.RunFor(6f, 0.1f);
        DailyLevelSaveData played = JsonUtility.FromJson<DailyLevelsSaveData>(File.ReadAllText(file)).dailyLevels.Single();
        // Six seconds into tile 2 the save already exists with about five seconds played and not
        // yet completed. The date is stored as the day's ticks and the tile as id "2".
        Assert.Equal((day.Ticks, "2", false), (played.date, played.id, played.completed));
        Assert.InRange(played.timeMillis, 4900, 5100);
        Level(menu).ForceWin();
        int millis = Clock(menu).GetTimeMillis();
        Engine.RunFor(4f, 0.1f);
        // Writes a time 5000 ms longer for the day that was already won. After the reload the
        // stored time is still the won time, so a completed daily keeps its time.
        PersistenceSystem.instance.setDailyLevelPlayed(day, 2, millis + 5000);
        PersistenceSystem.instance.setDailyLevelCompleted(day, 2, millis + 5000);
        Assert.True(menu.dlt2.completedObject.activeSelf);
        Assert.Empty(Engine.exceptions);

        // Running the program again on the same folder reloads the saved dailies from disk.
        Program.Run(Folder);

        Assert.True(PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(day, 2));
        Assert.Equal(millis, PersistenceSystem.instance.dailiesData.getDailyLevelMillis(day, 2));
        Assert.InRange(millis, 5900, 6100);
        Assert.False(PersistenceSystem.instance.dailiesData.isDailyLevelCompleted(day, 1));
    }

    [Fact]
    public void TheShareTextCarriesTheDaysTimes()
    {
        DailyMenu menu = OpenDaily();
        int millis = PlayDaily(menu, menu.dlt1, 3f);

        menu.CopyToClipboard();

        // The date is in invariant-culture "d MMM yyyy" form, in capitals. Only tile 1 was won, so
        // tiles 2 and 3 show "---".
        Assert.Equal("🗓️ LOK Digital " + DateTime.Now.ToString("d MMM yyyy", CultureInfo.InvariantCulture).ToUpper() + ":\n☀️1️⃣: "
            + Time(millis) + "\n☀️2️⃣: ---\n☀️3️⃣: ---", GUIUtility.systemCopyBuffer);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ACompletedDailysTimeReachesTheSteamLeaderboardInEveryMode()
    {
        DailyMenu menu = OpenDaily();
        // Friend 2 has 1.5 s and stranger 3, who is not a friend, has 99 s on tile 1's board for
        // today.
        SteamStandIn.AddFriend(2, "Friend");
        string board = menu.getDateString() + "-1";
        SteamStandIn.PutScore(board, 2, 1500);
        SteamStandIn.PutScore(board, 3, 99000, "Stranger");
        LeaderboardDisplay display = menu.leaderboard.GetComponent<LeaderboardDisplay>();
        menu.OnClickLeaderboard(1);
        // Before playing, mode 1 shows both scores. After the win it also shows the player between
        // them, mode 0 leaves out the stranger, and mode 2 shows all three with an entry count of
        // 3.
        display.ChangeLeaderboardMode(1);
        Engine.RunFor(0.2f);
        Assert.Equal(new[] { "1 Friend 00:01.50", "2 Stranger 01:39.00" }, Rows(menu).Select(Show));
        menu.CloseLeaderboardDisplay();

        int millis = PlayDaily(menu, menu.dlt1, 3f);

        menu.OnClickLeaderboard(1);
        Engine.RunFor(0.2f);
        Assert.Equal(new[] { "1 Friend 00:01.50", "2 Player " + Time(millis) + " self", "3 Stranger 01:39.00" }, Rows(menu).Select(Show));
        display.ChangeLeaderboardMode(0);
        Engine.RunFor(0.2f);
        Assert.Equal(new[] { "1 Friend 00:01.50", "2 Player " + Time(millis) + " self" }, Rows(menu).Select(Show));
        display.ChangeLeaderboardMode(2);
        Engine.RunFor(0.2f);
        Assert.Equal(3, Rows(menu).Count);
        Assert.Equal("3", display.entryCount.text);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void BlockedNamesAreMaskedAndAScorePostedWithAFetchReachesItsBoardAfterTheDisplayIsGone()
    {
        DailyMenu menu = OpenDaily();
        string board1 = menu.getDateString() + "-1", board2 = menu.getDateString() + "-2";
        // A name on the block list comes back as asterisks on its row.
        SteamStandIn.PutScore(board1, 3, 9000, "Faggot");
        menu.OnClickLeaderboard(1);
        menu.leaderboard.GetComponent<LeaderboardDisplay>().ChangeLeaderboardMode(2);
        Engine.RunFor(0.2f);
        Assert.Equal(new[] { "1 ****** 00:09.00" }, Rows(menu).Select(Show));

        // With the display destroyed, the manager must still answer. The answers reach only the
        // handler, and no rows are created.
        UnityEngine.Object.Destroy(menu.leaderboard);
        Engine.RunFrame();
        LeaderboardManager manager = LeaderboardSystem.instance.GetManager();
        List<int> scores = null;
        // Each answer replaces the list, so scores holds the latest read.
        manager.OnUpdateData += (ok, rows) => scores = rows.Select(r => r.score).ToList();
        manager.UpdateLeaderboardByName(board2, 5000, menu.getDate());
        // Board 1 is read right after the post to board 2, so its answer must hold only the
        // stranger's 9000 and not the new score.
        manager.GetDataFromLeaderboardByName(board1, 2, menu.getDate());
        Engine.RunFor(0.2f);
        Assert.Equal(new[] { 9000 }, scores);
        manager.GetDataFromLeaderboardByName(board2, 2, menu.getDate());
        Engine.RunFor(0.2f);
        Assert.Equal(new[] { 5000 }, scores);
        Assert.Empty(UnityEngine.Object.FindObjectsByType<LeaderboardDisplayRow>());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheDemoLeaderboardRoundTripsAScoreThroughTheScoresServer()
    {
        (Dictionary<string, string> hosts, bool demo) = (UnityWebRequest.HostMap, PersistenceSystem.DEMO);
        PersistenceSystem.DEMO = true;
        using ScoresServer server = new ScoresServer();
        try
        {
            // Requests to the scores host go to the local server, which is given player "5" with
            // 99 seconds.
            UnityWebRequest.HostMap = new Dictionary<string, string> { ["scores.leaderboard.example"] = server.Address };
            DailyMenu menu = OpenDaily();
            server.Put(menu.getDateString() + "-1", "5", 99000);
            menu.dlt1.Click();
            Engine.RunFor(3f, 0.1f);
            Level(menu).ForceWin();
            int millis = Clock(menu).GetTimeMillis();
            // The win posts the time. Waiting until the board holds two scores makes sure the post
            // arrived before the display reads the board.
            LocalServer.Until(() => server.Scores(menu.getDateString() + "-1") == 2);
            Engine.RunFor(4f, 0.1f);

            menu.OnClickLeaderboard(1);
            LocalServer.Until(() => Rows(menu).Count == 2);

            // The server's row has no name, which leaves two spaces between the rank and the time.
            Assert.Equal(new[] { "1 Player " + Time(millis) + " self", "2  01:39.00" }, Rows(menu).Select(Show));
            // With no host mapped, the next read gets nothing: the list is emptied and the loading
            // image is not left enabled.
            UnityWebRequest.HostMap = new Dictionary<string, string>();
            menu.leaderboard.GetComponent<LeaderboardDisplay>().ChangeLeaderboardMode(2);
            Engine.RunFor(0.5f);
            Assert.Empty(Rows(menu));
            Assert.False(menu.leaderboard.GetComponent<LeaderboardDisplay>().loadingImage.enabled);
            Assert.Empty(Engine.exceptions);
        }
        finally
        {
            (UnityWebRequest.HostMap, PersistenceSystem.DEMO) = (hosts, demo);
        }
    }

    [Fact]
    public void TheNullLeaderboardReturnsNothing()
    {
        bool on = PersistenceSystem.LEADERBOARD_ON;
        // LEADERBOARD_ON is static and is restored in finally. Turning it off makes the program
        // hand out a LeaderboardManagerNull.
        PersistenceSystem.LEADERBOARD_ON = false;
        try
        {
            Program.Run(Directory.CreateTempSubdirectory("daily-").FullName);
            LeaderboardManager manager = LeaderboardSystem.instance.GetManager();
            int answers = 0;
            manager.OnUpdateData += (ok, rows) => answers++;
            manager.OnUpdateNumEntries += n => answers++;

            manager.UpdateLeaderboardByName("01/03/2025-1", 5000, new DateTime(2025, 3, 1));
            manager.GetDataFromLeaderboardByName("01/03/2025-1", 2, new DateTime(2025, 3, 1));
            Engine.RunFor(0.5f);

            Assert.IsType<LeaderboardManagerNull>(manager);
            // Neither the post nor the read produces any answer within half a second, not even a
            // failed one.
            Assert.Equal(0, answers);
        }
        finally
        {
            PersistenceSystem.LEADERBOARD_ON = on;
        }
    }
}
