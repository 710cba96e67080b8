/// <summary>
/// Picks the active leaderboard backend: the null manager when leaderboards are off, otherwise the
/// demo manager when PersistenceSystem.DEMO is set and the Steam manager in every other case.
/// </summary>
public class LeaderboardSystem : Singleton<LeaderboardSystem>
{
    public LeaderboardManagerSteam steamLeaderboard;
    public LeaderboardManagerNull nullLeaderboard;
    public LeaderboardManagerAndroid androidLeaderboard;
    public LeaderboardManager steamDemoLeaderboard;
    public LeaderboardManagerIOs iosLeaderboard;

    public LeaderboardManager GetManager(){
        if(!PersistenceSystem.LEADERBOARD_ON){
            return nullLeaderboard;
        }

        if(PersistenceSystem.DEMO){
            return steamDemoLeaderboard;
        }else{
            return steamLeaderboard;
        }
    }
}
