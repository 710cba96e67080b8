/*
 * Parses the level table from a CSV text asset into LevelData rows and answers lookups by world
 * and level with linear scans. loadLevels must run before getLevel or getLevelCountForWorld, which
 * read the list it builds.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDatabaseFromFile : MonoBehaviour
{
    public TextAsset levelsTableAsset;

    public class LevelData
    {
        public int worldIndex;
        public int levelIndex;
        public string level;
        public string hints;
        public string text;
        public string textGamepad;
        public string textMobile;

        public bool isSpecial;
        public bool requiresNewsletter;
        public string duds;
    }

    List<LevelData> levelsList;

    public void loadLevels()
    {
        string[][] grid = CSVReader.Read(levelsTableAsset.text);

        levelsList = new List<LevelData>();

        // Row 0 is the header. Columns used: 0 world and 1 level (both one-based), 2 special flag,
        // 4 to 6 text for keyboard, gamepad and mobile, 7 layout, 8 hints, 9 newsletter flag, 11
        // duds. Each row needs at least 12 cells and numbers in the first two, or parsing throws.
        for (int i = 1; i < grid.Length; i++)
        {
            LevelData levelData = new LevelData();

            levelData.worldIndex = int.Parse(grid[i][0]);
            levelData.levelIndex = int.Parse(grid[i][1]);

            // A single pass collapses each doubled newline, so three newlines in a row become two.
            levelData.level = grid[i][7].Replace("\n\n", "\n");
            levelData.text = grid[i][4];
            levelData.textMobile = grid[i][6];
            levelData.textGamepad = grid[i][5];

            // Any non-empty cell sets the flag; its content is not read.
            levelData.isSpecial = grid[i][2] != "";
            levelData.requiresNewsletter = grid[i][9] != "";

            levelData.hints = grid[i][8].Replace("\n\n", "\n");

            levelData.duds = grid[i][11];

            levelsList.Add(levelData);
        }

        print(string.Format("Loaded {0} levels", levelsList.Count));
    }

    public LevelData getLevel(int worldIndex, int levelIndex)
    {
        for (int i = 0; i < levelsList.Count; i++)
        {
            // Callers pass zero-based indices, so getLevel(0, 2) returns the row with world 1,
            // level 3. If the table repeats a pair, the first matching row wins, and a missing
            // pair gives null.
            if (levelsList[i].worldIndex == worldIndex + 1 && levelsList[i].levelIndex == levelIndex + 1)
            {
                return levelsList[i];
            }
        }

        return null;
    }

    public int getLevelCountForWorld(int worldIndex)
    {
        int count = 0;
        for (int i = 0; i < levelsList.Count; i++)
        {
            if (levelsList[i].worldIndex == worldIndex + 1)
            {
                count++;
            }
        }

        return count;
    }
}
