/*
 * Fronts the CSV-backed level table and the world unlock thresholds, passing zero-based world and
 * level indices straight through to LevelDatabaseFromFile.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDatabase : Singleton<LevelDatabase>
{
    [System.Serializable]
    public class WorldInfo
    {
        public List<GameObject> levels;
    };

    public List<int> levelsRequiredToUnlockNextWorld;
    public List<int> levelsRequiredToUnlockNextWorldShowcase;

    public LevelDatabaseFromFile fileDatabase;

    /// <summary>
    /// Levels are loaded here, so lookups made before Start run against a list that has not been
    /// built.
    /// </summary>
    public void Start()
    {
        fileDatabase.loadLevels();
    }

    public int getLevelCountForWorld(int index)
    {
        return fileDatabase.getLevelCountForWorld(index);
    }

    public int getLevelsRequiredToUnlockNextWorld(int index)
    {
        // Any index past the regular list returns 100; for example, index 3 with three thresholds
        // gives 100. Showcase and demo modes then index the showcase list within the same bound,
        // so it needs at least as many entries.
        if (index >= levelsRequiredToUnlockNextWorld.Count)
        {
            return 100;
        }

        if(PersistenceSystem.SHOWCASE || PersistenceSystem.DEMO){
            return levelsRequiredToUnlockNextWorldShowcase[index];
        }
        return levelsRequiredToUnlockNextWorld[index];
    }

    public LevelDatabaseFromFile.LevelData getLevelData(int worldIndex, int levelIndex)
    {
        return fileDatabase.getLevel(worldIndex, levelIndex);
    }

    public bool doesLevelExist(int worldIndex, int levelIndex)
    {
        return fileDatabase.getLevel(worldIndex, levelIndex) != null;
    }
}
