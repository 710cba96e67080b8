/*
 * Stores save progress as per-world and per-level records, discovered words and a set of flags.
 * Level records are keyed by one-based "world-level" strings and world records by one-based world
 * strings; levelString and worldString build both from zero-based indices. Each setter updates
 * every matching record, or appends a new record when none matches. Key and bird counts come from
 * the world records and drive the expansion, final-level and 100% checks. Most unlock checks ask
 * PersistenceSystem and ShopManager first, so debug mode, an unpaid mobile build and
 * saveFileUnlocked take precedence over the stored records.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity serializes the public fields; the private simulated counters are neither public nor marked
/// SerializeField, so they are not saved.
/// </summary>
[System.Serializable]
public class GameData
{
    public string versionId = "DEMO1";

    /// <summary>
    /// World ids are one-based strings from worldString, so worldId 0 is stored as "1".
    /// </summary>
    public List<WorldSaveData> worlds = new List<WorldSaveData>();
    /// <summary>
    /// Level ids have the form "world-level", both one-based, for example "2-3" for worldId 1,
    /// levelId 2.
    /// </summary>
    public List<LevelSaveData> levels = new List<LevelSaveData>();
    public List<string> wordsDiscovered = new List<string>();

    public long lastDailySeen;

    public bool startedGame;

    public bool dailyWorldUnlocked;
    public bool seenEditorWarning;

    public bool finalLevelCompleted;
    public bool finalLevelOlko;
    public bool saveFileUnlocked;

    public bool lokboyOn;

    public bool dictionaryDiscovered;

    /// <summary>
    /// Counts every level record, including records created only by setLevelLetDone, and adds one
    /// when the final level is done.
    /// </summary>
    public int getTotalCompletedLevelCount()
    {
        if (finalLevelCompleted)
        {
            return levels.Count + 1;
        }

        return levels.Count;
    }

    /// <summary>
    /// Acts as a floor on the key count; at 0 it has no effect.
    /// </summary>
    int simulatedKeys = 0;
    public int getKeyCount()
    {
        int count = 0;

        foreach(WorldSaveData worldSave in worlds)
        {
            // World id "9" is worldId 8, which never yields a key. For example, with worlds 0, 2
            // and 8 blacked, the ids "1", "3" and "9" give 2 keys.
            if (worldSave.blacked && worldSave.id != "9") count++;
        }

        return Mathf.Max(count, simulatedKeys);
    }

    int simulatedBirds = 0;
    /// <summary>
    /// One bird per world record with isOlkoFound, plus one for the final level, with
    /// simulatedBirds as a floor.
    /// </summary>
    public int getBirdCount()
    {
        int count = 0;

        foreach (WorldSaveData worldSave in worlds)
        {
            if (worldSave.isOlkoFound) count++;
        }

        if (finalLevelOlko) count++;

        return Mathf.Max(count, simulatedBirds);
    }

    /// <summary>
    /// Compares the id prefix before '-' with index as given, so index is one-based here: "3-5"
    /// counts for index 3. It counts every record, whether completed or not.
    /// </summary>
    public int getWorldCompletedLevelCount(int index)
    {
        int count = 0;

        foreach (LevelSaveData level in levels)
        {
            string[] split = level.id.Split('-');
            string worldIndex = split[0];

            if (worldIndex == index.ToString())
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Matches ids whose world part carries an "E" suffix; for example "2E-4" counts for index 2.
    /// </summary>
    public int getExpansionCompletedLevelCount(int index)
    {
        int count = 0;

        foreach (LevelSaveData level in levels)
        {
            string[] split = level.id.Split('-');
            string worldIndex = split[0];

            if (worldIndex == index.ToString()+"E")
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// The loop does not stop at the first match, so duplicate records with the same id are all
    /// marked. With no match, a new record is added with only completed set.
    /// </summary>
    public void setLevelCompleted(int worldId, int levelId)
    {
        bool foundLevel = false;

        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].id == levelString(worldId, levelId))
            {
                levels[i].completed = true;
                foundLevel = true;
            }
        }

        if (!foundLevel)
        {
            LevelSaveData newLevel = new LevelSaveData();
            newLevel.id = levelString(worldId, levelId);
            newLevel.completed = true;
            levels.Add(newLevel);
        }
    }
    /// <summary>
    /// Same find-or-append pattern for the let flag; a record added here still counts toward
    /// getTotalCompletedLevelCount.
    /// </summary>
    public void setLevelLetDone(int worldId, int levelId)
    {
        bool foundLevel = false;

        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].id == levelString(worldId, levelId))
            {
                levels[i].let = true;
                foundLevel = true;
            }
        }

        if (!foundLevel)
        {
            LevelSaveData newLevel = new LevelSaveData();
            newLevel.id = levelString(worldId, levelId);
            newLevel.let = true;
            levels.Add(newLevel);
        }
    }

    /// <summary>
    /// Returns the first matching record's flag; a level with no record counts as not completed.
    /// </summary>
    public bool isLevelCompleted(int worldId, int levelId)
    {
        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].id == levelString(worldId, levelId))
            {
                return levels[i].completed;
            }
        }

        return false;
    }
    public bool isLevelLet(int worldId, int levelId)
    {
        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].id == levelString(worldId, levelId))
            {
                return levels[i].let;
            }
        }

        return false;
    }

    public int getLevelsCompletedForWorldCount(int worldId)
    {
        int levelsCompleted = 0;

        for (int i = 0; i < levels.Count; i++)
        {
            // The trailing "-" stops "1-" from matching "10-3". For worldId 0 the prefix is "1-",
            // and only completed records are counted.
            if (levels[i].id.StartsWith((worldId + 1).ToString() + "-"))
            {
                if (levels[i].completed)
                {
                    levelsCompleted++;
                }
            }
        }

        return levelsCompleted;
    }

    /// <summary>
    /// A world with no record is added as unlocked; an existing record keeps its other flags.
    /// </summary>
    public void unlockWorld(int worldId)
    {
        bool foundWorld = false;

        for (int i = 0; i < worlds.Count; i++)
        {
            if (worlds[i].id == worldString(worldId))
            {
                if (!worlds[i].unlocked)
                {
                    worlds[i].unlocked = true;
                }
                foundWorld = true;
            }
        }

        if (!foundWorld)
        {
            WorldSaveData newWorld = new WorldSaveData();
            newWorld.id = worldString(worldId);
            newWorld.unlocked = true;
            worlds.Add(newWorld);
        }
    }

    /// <summary>
    /// A new record created here is also marked unlocked.
    /// </summary>
    public void setWorldBlacked(int worldId)
    {
        bool foundWorld = false;

        for (int i = 0; i < worlds.Count; i++)
        {
            if (worlds[i].id == worldString(worldId))
            {
                if (!worlds[i].blacked)
                {
                    worlds[i].blacked = true;
                }
                foundWorld = true;
            }
        }

        if (!foundWorld)
        {
            WorldSaveData newWorld = new WorldSaveData();
            newWorld.id = worldString(worldId);
            newWorld.unlocked = true;
            newWorld.blacked = true;
            worlds.Add(newWorld);
        }
    }

    /// <summary>
    /// Order matters: the mobile purchase check comes before saveFileUnlocked, so an unlocked save
    /// file cannot bypass it. From worldId 3 on it blocks unpaid mobile builds.
    /// </summary>
    public bool isNextWorldUnlockable(int worldId)
    {
        if (PersistenceSystem.instance.isDebugMode())
        {
            return true;
        }

        if (PersistenceSystem.MOBILE)
        {
            if (worldId >= 3 && !ShopManager.instance.IsGameUnlocked())
            {
                return false;
            }    
        }

        if (saveFileUnlocked)
        {
            return true;
        }

        // -1 has no requirement and always passes.
        if (worldId == -1)
        {
            return true;
        }

        // Passes once the completed count for worldId reaches LevelDatabase's requirement; for
        // example, 8 completed "1-" records meet a requirement of 8 for worldId 0.
        return getLevelsCompletedForWorldCount(worldId) >= LevelDatabase.instance.getLevelsRequiredToUnlockNextWorld(worldId);
    }

    public bool isWorldUnlocked(int index)
    {
        if (PersistenceSystem.instance.isDebugMode())
        {
            return true;
        }

        if (PersistenceSystem.MOBILE)
        {
            // The threshold here is index > 3, while isNextWorldUnlockable uses worldId >= 3, so
            // an unpaid mobile build passes this check for index 3 but fails
            // isNextWorldUnlockable(3).
            if (index > 3 && !ShopManager.instance.IsGameUnlocked())
            {
                return false;
            }
        }
            
        if (saveFileUnlocked)
        {
            return true;
        }

        index.ToString();

        // The first matching record decides; a world with no record is locked.
        for (int i = 0; i < worlds.Count; i++)
        {
            if (worlds[i].id == worldString(index))
            {
                return worlds[i].unlocked;
            }
        }

        return false;
    }

    public bool isOlkoFound(int worldIndex)
    {
        // -1 is treated as already found.
        if (worldIndex == -1)
        {
            return true;
        }

        for (int i = 0; i < worlds.Count; i++)
        {
            if (worlds[i].id == worldString(worldIndex))
            {
                return worlds[i].isOlkoFound;
            }
        }

        return false;
    }
    public void setOlkoFound(int worldIndex)
    {
        bool foundWorld = false;

        for (int i = 0; i < worlds.Count; i++)
        {
            if (worlds[i].id == worldString(worldIndex))
            {
                if (!worlds[i].isOlkoFound)
                {
                    worlds[i].isOlkoFound = true;
                }
                foundWorld = true;
            }
        }

        // A new record is marked unlocked and not blacked.
        if (!foundWorld)
        {
            WorldSaveData newWorld = new WorldSaveData();
            newWorld.id = worldString(worldIndex);
            newWorld.unlocked = true;
            newWorld.isOlkoFound = true;
            newWorld.blacked = false;
            worlds.Add(newWorld);
        }
    }

    /// <summary>
    /// Looks up the same world records as isWorldUnlocked, so expansion index i reads the record
    /// with id i+1.
    /// </summary>
    public bool isExpansionUnlocked(int index)
    {
        if (PersistenceSystem.instance.isDebugMode())
        {
            return true;
        }

        if (PersistenceSystem.MOBILE)
        {
            if (index > 0 && !ShopManager.instance.IsGameUnlocked())
            {
                return false;
            }
        }

        if (saveFileUnlocked)
        {
            return true;
        }

        for (int i = 0; i < worlds.Count; i++)
        {
            if (worlds[i].id == worldString(index))
            {
                return worlds[i].unlocked;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike the other unlock checks, this has no debug-mode bypass.
    /// </summary>
    public bool isExpansionUnlockable(int index)
    {
        Debug.Log("CHECK EXPANSION UNLOCKABLE " + index);
        int keyCount = getKeyCount();
        int birdCount = getBirdCount();

        if (PersistenceSystem.MOBILE)
        {
            if(index > 0 && !ShopManager.instance.IsGameUnlocked())
            {
                Debug.Log("EXPANSION BLOCKED CAUSE UNPAID");
                return false;
            }
        }

        if (saveFileUnlocked)
        {
            return true;
        }

        // Thresholds: indices 0 to 2 need 3, 6 and 10 birds, and indices 3 and 4 need 8 and 11
        // keys; any other index fails unless saveFileUnlocked is set. For example, 7 birds and 9
        // keys make indices 0, 1 and 3 unlockable.
        if (index == 0)
        {
            if (birdCount >= 3)
            {
                return true;
            }
        }
        if (index == 1)
        {
            if (birdCount >= 6)
            {
                return true;
            }
        }
        if (index == 2)
        {
            if (birdCount >= 10)
            {
                return true;
            }
        }

        if (index == 3)
        {
            if (keyCount >= 8)
            {
                return true;
            }
        }

        if (index == 4)
        {
            if (keyCount >= 11)
            {
                return true;
            }
        }

        return false;
    }

    public bool isWorldCompleted(int worldId)
    {
        int levelCount = LevelDatabase.instance.getLevelCountForWorld(worldId);

        // Counts through the GameData that PersistenceSystem returns, not through this instance's
        // own records.
        return PersistenceSystem.instance.GetGameData().getLevelsCompletedForWorldCount(worldId) >= levelCount;
    }

    public bool isWorldBlacked(int index)
    {
        for (int i = 0; i < worlds.Count; i++)
        {
            if (worlds[i].id == worldString(index))
            {
                return worlds[i].blacked;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans indices startAt through 5 and returns the first unlocked one, or -1 if none is.
    /// </summary>
    public int getNextUnlockedExpansionIndex(int startAt = 0)
    {
        for(int i = startAt; i < 6; i++)
        {
            if (isExpansionUnlocked(i))
            {
                return i;
            }
        }

        return -1;
    }
    /// <summary>
    /// Scans downward from startAt to 0; a negative startAt returns -1 at once.
    /// </summary>
    public int getPreviousUnlockedExpansionIndex(int startAt)
    {
        for (int i = startAt; i >= 0; i--)
        {
            if (isExpansionUnlocked(i))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Resets every saved field except versionId; the simulated counters are left as they are.
    /// </summary>
    public void Clear()
    {
        worlds.Clear();
        levels.Clear();
        wordsDiscovered.Clear();
        dailyWorldUnlocked = false;
        lastDailySeen = 0;
        startedGame = false;
        finalLevelCompleted = false;
        finalLevelOlko = false;
        saveFileUnlocked = false;
        seenEditorWarning = false;
        lokboyOn = false;
        dictionaryDiscovered = false;
    }

    /// <summary>
    /// Checks only saveFileUnlocked and the record's unlocked flag, with no debug or mobile check.
    /// </summary>
    public bool isLevelUnlocked(int worldId, int levelId)
    {
        if (saveFileUnlocked)
        {
            return true;
        }

        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].id == levelString(worldId, levelId))
            {
                return levels[i].unlocked;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps the list free of duplicates; comparison is case-sensitive, so "ta" and "TA" are
    /// separate entries.
    /// </summary>
    public void discoverWord(string word)
    {
        if (isWordDiscovered(word) == false)
        {
            wordsDiscovered.Add(word);
        }
    }

    public bool isWordDiscovered(string word)
    {
        return wordsDiscovered.Contains(word);
    }

    string levelString(int worldId, int levelId)
    {
        // For example, worldId 1 and levelId 0 give "2-1".
        return (worldId + 1).ToString() + "-" + (levelId + 1).ToString();
    }

    string worldString(int worldId)
    {
        return (worldId + 1).ToString();
    }

    public bool isFinalLevelCompleted()
    {
        return finalLevelCompleted;
    }

    public void setFinalLevelCompleted()
    {
        finalLevelCompleted = true;
    }

    /// <summary>
    /// Has a side effect: once either condition sets the flag it stays true, and only Clear resets
    /// it.
    /// </summary>
    public bool isDictionaryDiscovered()
    {
        // isLevelCompleted(1,1) checks the record "2-2".
        if (isLevelCompleted(1,1))
        {
            Debug.Log("LEVEL 2-1 completed");
            dictionaryDiscovered = true;
        }
        else if (isWordDiscovered("TA") || isWordDiscovered("BE") || isWordDiscovered("LOLO") || isWordDiscovered("GRIVA") || isWordDiscovered("ABA") || isWordDiscovered("OLKO"))
        {
            dictionaryDiscovered = true;
        }

        Debug.Log("DICT DISCOVERED: " + dictionaryDiscovered);

        return dictionaryDiscovered;
    }

    public void setDictionaryDiscovered()
    {
        Debug.Log("SET DICT DISCOVERED");
        dictionaryDiscovered = true;
    }

    public void setSavefileUnlocked()
    {
        saveFileUnlocked = true;
    }

    public bool getSavefileUnlocked()
    {
        return saveFileUnlocked;
    }

    public bool areFinalLevelRequirementsVisible()
    {
        // Needs at least 10 birds and 11 keys.
        if (getBirdCount() < 10)
        {
            return false;
        }
        if (getKeyCount() < 11)
        {
            return false;
        }

        return true;
    }
    public void setLokboyOn(bool on = true)
    {
        lokboyOn = on;
    }

    public bool isFinalLevelUnlocked()
    {
        // saveFileUnlocked skips the count requirements.
        if (saveFileUnlocked)
        {
            return true;
        }
        // Needs 14 birds and 13 keys.
        if(getBirdCount() < 14) 
        {
            return false;
        }
        if (getKeyCount() < 13)
        {
            return false;
        }

        return true;
    }

    public bool isGame100Percented()
    {
        if (!finalLevelCompleted)
        {
            return false;
        }

        if(getKeyCount() < 13)
        {
            return false;
        }
        if (getBirdCount() < 14)
        {
            return false;
        }

        // The total includes the +1 for the final level, so 151 level records are needed alongside
        // finalLevelCompleted.
        if(getTotalCompletedLevelCount() < 152)
        {
            return false;
        }

        return true;
    }

    public bool hasSeenEditorWarning()
    {
        return seenEditorWarning;
    }
}
