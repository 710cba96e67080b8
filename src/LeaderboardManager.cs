/*
 * Base leaderboard singleton that defines the row struct passed to OnUpdateData and a callback for
 * entry counts. Its two virtual methods only log a message.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;


public class LeaderboardManager : Singleton<LeaderboardManager>
{
    public struct LeaderboardData
    {
        public string username;
        public int rank;
        public int score;
        public bool isSelf;

        public long dateTicks;

        /// <summary>
        /// dateTicks starts at 0, which is DateTime.MinValue if it is shown before being set.
        /// </summary>
        public LeaderboardData(string un, int r, int sc, bool self)
        {
            username = un;
            rank = r;
            score = sc;
            isSelf = self;
            dateTicks = 0;
        }
    }

    public UnityAction<bool, List<LeaderboardData>> OnUpdateData;
    public UnityAction<int> OnUpdateNumEntries;

    public virtual void GetDataFromLeaderboardByName(string name, int mode, DateTime dt)
    {
        Debug.Log("EMPTY GET DATA");
    }

    public virtual void UpdateLeaderboardByName(string name, int score, DateTime dt)
    {
		Debug.Log("EMPTY UPDATE ELADERBOARD");
    }
}
