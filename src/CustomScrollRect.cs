using UnityEngine.UI;

/// <summary>
/// The leaderboard's scroll view. It scrolls like a plain ScrollRect; LeaderboardDisplay moves
/// it with the gamepad through content and verticalNormalizedPosition.
/// </summary>
public class CustomScrollRect : ScrollRect
{
}
