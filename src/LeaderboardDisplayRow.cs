/*
 * Fills one leaderboard row with rank, a cleaned and filtered name, score as a time and a date,
 * and bolds and tints the player's own row. On mobile, font sizes and row height follow screen
 * orientation.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;
using System.Globalization;

public class LeaderboardDisplayRow : MonoBehaviour
{
    public TextMeshProUGUI tmpRank;
    public TextMeshProUGUI tmpName;
    public TextMeshProUGUI tmpScore;
    public TextMeshProUGUI tmpDate;

    private void Awake()
    {
        MobileManager.OnScreenSizeChanged += OnScreenSizeChanged;
    }
    private void OnDestroy()
    {
        MobileManager.OnScreenSizeChanged -= OnScreenSizeChanged;
    }

    public void UpdateLeaderboardRow(LeaderboardManager.LeaderboardData data)
    {
        tmpRank.text = data.rank.ToString();
        // Cleanup runs first, so the filter sees the name with disallowed characters already
        // removed.
        tmpName.text = SlurFilter(Cleanup(data.username));
        // Score is milliseconds, for example 83450 gives 83.45s and shows as 01:23.45.
        TimeSpan t = TimeSpan.FromSeconds(data.score / 1000f);
        tmpScore.text = t.ToString(@"mm\:ss\.ff");
        // dateTicks are DateTime ticks, shown as day, abbreviated month and four-digit year,
        // uppercased.
        tmpDate.text = new DateTime(data.dateTicks).ToString("d MMM yyyy", CultureInfo.InvariantCulture).ToUpper();

        if(data.isSelf)
        {
            tmpName.fontStyle = FontStyles.Bold;
            GetComponent<Image>().color = new Color(0, 0, 0, 0.1f);
        }
        else
        {
            tmpName.fontStyle = FontStyles.Normal;
            GetComponent<Image>().color = Color.clear;
		}
    }

	/// <summary>
	/// Runs only when the event fires; nothing calls it from Awake, and desktop sizes are left
	/// unchanged.
	/// </summary>
	void OnScreenSizeChanged()
    {
        if(PersistenceSystem.MOBILE)
        {
            if(Camera.main.aspect < 1)
            {
                tmpRank.fontSize = 32;
                tmpName.fontSize = 32;
                tmpScore.fontSize = 32;
                GetComponent<RectTransform>().sizeDelta = new Vector2(600, 60);
            }
            else
            {
				tmpRank.fontSize = 24;
				tmpName.fontSize = 24;
				tmpScore.fontSize = 24;
                GetComponent<RectTransform>().sizeDelta = new Vector2(600, 40);
			}
        }
    }

    string SlurFilter(string s)
    {
        // Case-insensitive, so matches inside longer names and in any casing are masked with six
        // asterisks.
        s = s.Replace("nigger", "******", StringComparison.OrdinalIgnoreCase);
        s = s.Replace("faggot", "******", StringComparison.OrdinalIgnoreCase);
        return s;
    }

    string Cleanup(string s)
    {
        // Keeps letters, digits, whitespace, the listed punctuation and the ideographic comma;
        // anything else, such as emoji, is removed.
        string cleanedString = Regex.Replace(s, "[^\\p{L}\\p{N}\\s.,!?;:'\"()\\-–—_{}[\\]<>&\\u3001]", string.Empty);

        return cleanedString;
    }
}
