/*
 * Leaderboard stub whose empty Awake override skips the base Awake.
 */
using UnityEngine;

public class LeaderboardManagerNull : LeaderboardManager
{
    public override void Awake() { }
}
