/*
 * Runs the game's start through Program.Run against fresh temporary folders, then checks the
 * active scene, the level counts, the written save files and the localized text. The tests share
 * static state (the database, persistence and localization instances, and GameServices events), so
 * parallel test runs are turned off, and the mobile test restores the flag, the handler and the
 * sign-in error in finally.
 */
using System;
using System.IO;
using UnityEngine;
using VoxelBusters.CoreLibrary;
using VoxelBusters.EssentialKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    /// <summary>
    /// A new empty folder for each run means no save from an earlier test is read.
    /// </summary>
    static string NewFolder() => Directory.CreateTempSubdirectory("start-").FullName;

    [Fact]
    public void CsvReaderKeepsQuotedCommasAndLines()
    {
        // The row with an empty key is dropped, so the header plus rows A and B leave three rows,
        // and quoted commas and newlines stay inside one field.
        string[][] table = CSVReader.Read("key,text\nA,\"one, two\"\n,skipped\nB,\"line1\nline2\"\n");
        Assert.Equal(3, table.Length);
        Assert.Equal("one, two", table[1][1]);
        Assert.Equal("line1\nline2", table[2][1]);
    }

    [Fact]
    public void StartLoadsTablesWritesSavesAndReadsThemBack()
    {
        string folder = NewFolder();
        Program.Run(folder);

        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(3, LevelDatabase.instance.getLevelCountForWorld(0));
        Assert.Equal(2, LevelDatabase.instance.getLevelCountForWorld(1));
        foreach (string file in new[] { "SettingsData.json", "SaveData_0.json", "SaveData_1.json", "SaveData_2.json", "DailiesData.json" })
            Assert.True(File.Exists(Path.Combine(folder, file)), file);
        Assert.Equal("English", Localization.instance.get("LANGUAGE"));

        // Running again in the same folder checks that the chosen language was saved and is read
        // back on start.
        Localization.instance.setLanguage("fr-fr");
        Program.Run(folder);

        Assert.Equal("fr-fr", PersistenceSystem.instance.settingsData.language);
        Assert.Equal("Français", Localization.instance.get("LANGUAGE"));
    }

    [Fact]
    public void OnMobileTheStartSignsThePlayerInAndGoesOnWhenSignInFails()
    {
        var statuses = new System.Collections.Generic.List<LocalPlayerAuthStatus>();
        EventCallback<GameServicesAuthStatusChangeResult> record = (result, error) => statuses.Add(result.AuthStatus);
        GameServices.OnAuthStatusChange += record;
        try
        {
            PersistenceSystem.MOBILE = true;
            Program.Run(NewFolder());
            // While sign-in succeeds, one start raises exactly one status change.
            Assert.Equal(new[] { LocalPlayerAuthStatus.Authenticated }, statuses);

            // A set error makes the next sign-in fail, yet the start still reaches MainMenu.
            EssentialKitStandIn.SignInError = new Error("offline");
            Program.Run(NewFolder());
            Assert.Equal(LocalPlayerAuthStatus.NotAvailable, statuses[^1]);
            Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
        finally
        {
            PersistenceSystem.MOBILE = false;
            GameServices.OnAuthStatusChange -= record;
            EssentialKitStandIn.Reset();
        }
    }

    [Fact]
    public void SettingsOfAnotherVersionAreReplacedByDefaults()
    {
        string folder = NewFolder();
        // The saveVersion differs from the current one, so the stored volume and language must be
        // discarded and the file rewritten.
        File.WriteAllText(Path.Combine(folder, "SettingsData.json"), "{\"saveVersion\":\"older\",\"language\":\"de\",\"musicVolume\":7}");
        Program.Run(folder);

        Assert.Equal(new SettingsData().musicVolume, PersistenceSystem.instance.settingsData.musicVolume);
        Assert.NotEqual("de", PersistenceSystem.instance.settingsData.language);
        Assert.Contains("\"saveVersion\":\"" + PersistenceSystem.saveVersion + "\"", File.ReadAllText(Path.Combine(folder, "SettingsData.json")));
    }
}
