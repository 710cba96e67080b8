/*
 * Serializable root of daily progress, holding a version tag, the last-seen daily as ticks (0 when
 * unset), per-level entries and a leaderboard mode.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DailyLevelsSaveData
{
    public string versionId = "DEMO1";
    
    public long lastDailySeen = 0;

    public List<DailyLevelSaveData> dailyLevels = new List<DailyLevelSaveData>();
    
    public int leaderboardMode = 0;
}
