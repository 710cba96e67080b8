/*
 * Leaderboard manager subclass that adds only a debug text field.
 */
using UnityEngine;
using TMPro;


public class LeaderboardManagerAndroid : LeaderboardManager
{
    public TextMeshPro debugText;
}
