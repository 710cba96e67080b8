/*
 * Leaderboard manager subclass that adds only a debug text field.
 */
using UnityEngine;
using TMPro;

public class LeaderboardManagerIOs : LeaderboardManager
{
	public TextMeshPro debugText;
}
