/*
 * Wraps a serializable DailyLevelsSaveData record with accessors for daily-level progress. Entries
 * are keyed by the level id, stored as a string, and by an exact DateTime tick count, so two dates
 * match only when their ticks are equal, not merely on the same day. A completed entry is final,
 * since both setters return early once it is completed. data must be set before any call.
 */
using UnityEngine;

[System.Serializable]
public class DailiesData
{
    public DailyLevelsSaveData data;

    public void setLastDailySeenDate(System.DateTime dt)
    {
        // Stores the exact tick count, which doesLastDailySeenMatchDate compares for equality.
        data.lastDailySeen = dt.Ticks;
    }

    public bool doesLastDailySeenMatchDate(System.DateTime dt)
    {
        Debug.Log(data.lastDailySeen);
        Debug.Log(dt.Ticks);

        if (data.lastDailySeen == dt.Ticks)
        {
            return true;
        }
        return false;
    }

    public void setDailyLevelPlayed(System.DateTime dt, int id, int timeMillis)
    {
        // Once completed, a later play changes neither the time nor the completed flag.
        if (isDailyLevelCompleted(dt, id))
            return;

        //first loop through daily levels to see if any match
        for (int i = 0; i < data.dailyLevels.Count; i++)
        {
            // The first matching entry is updated; it can only be an incomplete one, since
            // completed entries returned above.
            if (data.dailyLevels[i].id == id.ToString() && data.dailyLevels[i].date == dt.Ticks)
            {
                data.dailyLevels[i].timeMillis = timeMillis;
                data.dailyLevels[i].completed = false;

                return;
            }
        }

        // With no matching entry, a new one is appended.
        DailyLevelSaveData tempDailyLevel = new DailyLevelSaveData();
        tempDailyLevel.id = id.ToString();
        tempDailyLevel.date = dt.Ticks;
        tempDailyLevel.completed = false;
        tempDailyLevel.timeMillis = timeMillis;
            
        data.dailyLevels.Add(tempDailyLevel);
    }

    public void setDailyLevelCompleted(System.DateTime dt, int id, int timeMillis)
    {
        // A completed entry keeps its first recorded time.
        if (isDailyLevelCompleted(dt, id))
            return;

        //first loop through daily levels to see if any match
        for (int i = 0; i < data.dailyLevels.Count; i++) {
            if (data.dailyLevels[i].id == id.ToString() && data.dailyLevels[i].date == dt.Ticks) {
                data.dailyLevels[i].timeMillis = timeMillis;
                // An entry that was only played becomes completed with the new time.
                data.dailyLevels[i].completed = true;

                return;
            }
        }

        DailyLevelSaveData tempDailyLevel = new DailyLevelSaveData();
        tempDailyLevel.id = id.ToString();
        tempDailyLevel.date = dt.Ticks;
        tempDailyLevel.completed = true;
        tempDailyLevel.timeMillis = timeMillis;
            
        data.dailyLevels.Add(tempDailyLevel);
    }

    public bool isDailyLevelCompleted(System.DateTime dt, int id)
    {
        for (int i = 0; i < data.dailyLevels.Count; i++)
        {
            if (data.dailyLevels[i].id == id.ToString() && data.dailyLevels[i].date == dt.Ticks && data.dailyLevels[i].completed)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the time of the first matching entry, completed or only played, and 0 when none
    /// exists.
    /// </summary>
    public int getDailyLevelMillis(System.DateTime dt, int id)
    {
        for (int i = 0; i < data.dailyLevels.Count; i++)
        {
            if (data.dailyLevels[i].id == id.ToString() && data.dailyLevels[i].date == dt.Ticks)
            {
                return data.dailyLevels[i].timeMillis;
            }
        }

        return 0;
    }

    public int getLeaderboardMode() {
        return data.leaderboardMode;
    }

    public void setLeaderboardMode(int leaderboardMode) {
        data.leaderboardMode = leaderboardMode;
    }
}
