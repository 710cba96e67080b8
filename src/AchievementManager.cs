using Steamworks;

/// <summary>
/// Unlocks platform achievements by their API name through Steam's user stats.
/// </summary>
public class AchievementManager : Singleton<AchievementManager>
{
    /// <summary>
    /// Sets the achievement, then stores the stats so the unlock is sent. Setting one that is
    /// already unlocked changes nothing.
    /// </summary>
    public void UnlockAchievementByName(string name)
    {
        SteamUserStats.SetAchievement(name);
        SteamUserStats.StoreStats();
    }
}
