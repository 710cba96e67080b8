// Stand-in for Steamworks.NET (the Steam client and its servers), in process: the local user and
// persona names, leaderboards and achievements kept in memory; call results arrive on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object o) => o is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public override string ToString() => m_SteamAPICall.ToString();
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
        public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
        public override string ToString() => m_SteamLeaderboard.ToString();
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
        public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
        public override string ToString() => m_SteamLeaderboardEntries.ToString();
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal, k_ELeaderboardDataRequestGlobalAroundUser,
        k_ELeaderboardDataRequestFriends, k_ELeaderboardDataRequestUsers
    }
    public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodNone, k_ELeaderboardSortMethodAscending, k_ELeaderboardSortMethodDescending }
    public enum ELeaderboardDisplayType
    {
        k_ELeaderboardDisplayTypeNone, k_ELeaderboardDisplayTypeNumeric,
        k_ELeaderboardDisplayTypeTimeSeconds, k_ELeaderboardDisplayTypeTimeMilliSeconds
    }
    public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodNone, k_ELeaderboardUploadScoreMethodKeepBest, k_ELeaderboardUploadScoreMethodForceUpdate }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public byte m_bSuccess;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public int m_nScore;
        public byte m_bScoreChanged;
        public int m_nGlobalRankNew;
        public int m_nGlobalRankPrevious;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
        public int m_cDetails;
    }

    /// <summary>Waits for the result of one asynchronous call; the handler runs on a later frame.</summary>
    public sealed class CallResult<T> : SteamStandIn.IWaiting where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        APIDispatchDelegate func;
        SteamAPICall_t call;

        public CallResult(APIDispatchDelegate func = null) { this.func = func; }
        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

        /// <summary>Waits for this call instead of any earlier one.</summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) this.func = func;
            // Steam hands a call result out from SteamAPI.RunCallbacks. Here the engine's
            // after-update hook delivers it on a frame later than the one the call was made in,
            // and no RunCallbacks call is needed.
            call = hAPICall;
            SteamStandIn.Wait(this);
        }

        ulong SteamStandIn.IWaiting.Call => call.m_SteamAPICall;
        void SteamStandIn.IWaiting.Deliver(object result)
        {
            call = default;
            // Every result arrives with bIOFailure false, so a handler's failure branch never runs
            // under this stub. Steam reports true when the call fails for want of a connection.
            func?.Invoke((T)result, false);
        }
    }

    /// <summary>The host's side of Steam: the local user, the other users, the boards' contents.</summary>
    public static class SteamStandIn
    {
        internal interface IWaiting { ulong Call { get; } void Deliver(object result); }

        internal sealed class Entry { public CSteamID user; public int score, seq; public int[] details; }
        internal sealed class Board
        {
            public ulong id;
            public string name;
            public ELeaderboardSortMethod sort;
            public ELeaderboardDisplayType display;
            public readonly List<Entry> entries = new List<Entry>();
            // Best first; equal scores keep the order in which they were set.
            public void Sort() => entries.Sort((a, b) => a.score != b.score
                ? (sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? a.score.CompareTo(b.score) : b.score.CompareTo(a.score))
                : a.seq.CompareTo(b.seq));
            public int Rank(CSteamID user) => entries.FindIndex(e => e.user == user) + 1;
        }

        internal static readonly List<Board> boards = new List<Board>();
        internal static readonly Dictionary<ulong, LeaderboardEntry_t[]> downloads = new Dictionary<ulong, LeaderboardEntry_t[]>();
        internal static readonly Dictionary<ulong, int[][]> downloadDetails = new Dictionary<ulong, int[][]>();
        static readonly Dictionary<ulong, (object result, int frame)> results = new Dictionary<ulong, (object, int)>();
        static readonly List<IWaiting> waiting = new List<IWaiting>();
        internal static readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();
        internal static readonly HashSet<ulong> friends = new HashSet<ulong>();
        internal static readonly HashSet<string> achievements = new HashSet<string>();
        static ulong nextHandle, nextSeq;

        public static CSteamID LocalUser { get; private set; }

        /// <summary>Achievements that StoreStats has sent to the servers.</summary>
        public static readonly HashSet<string> StoredAchievements = new HashSet<string>();

        static SteamStandIn() => Reset();

        /// <summary>Forgets every board, user, achievement and pending call; the local user is again the default one.</summary>
        public static void Reset()
        {
            boards.Clear(); downloads.Clear(); downloadDetails.Clear(); results.Clear(); waiting.Clear();
            names.Clear(); friends.Clear(); achievements.Clear(); StoredAchievements.Clear();
            nextHandle = nextSeq = 0;
            SetLocalUser(76561197960265729UL, "Player");
        }

        public static void SetLocalUser(ulong id, string personaName)
        {
            LocalUser = new CSteamID(id);
            names[id] = personaName;
        }

        public static void AddFriend(ulong id, string personaName)
        {
            names[id] = personaName;
            friends.Add(id);
        }

        /// <summary>Sets another user's score on a board as the servers hold it (creating the board
        /// with the given sort if it does not exist yet).</summary>
        public static void PutScore(string boardName, ulong user, int score, string personaName = null,
            ELeaderboardSortMethod sort = ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending)
        {
            if (personaName != null) names[user] = personaName;
            Board b = FindBoard(boardName) ?? CreateBoard(boardName, sort, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
            SetScore(b, new CSteamID(user), score, null, true);
        }

        internal static ulong NewHandle() => ++nextHandle;
        internal static Board FindBoard(string name) => boards.FirstOrDefault(b => b.name == name);
        internal static Board GetBoard(SteamLeaderboard_t h) => boards.FirstOrDefault(b => b.id == h.m_SteamLeaderboard);
        internal static Board CreateBoard(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display)
        {
            var b = new Board { id = NewHandle(), name = name, sort = sort, display = display };
            boards.Add(b);
            return b;
        }

        /// <summary>Sets a user's score: always when forced, else only when it beats the kept one. Answers whether it changed.</summary>
        internal static bool SetScore(Board b, CSteamID user, int score, int[] details, bool force)
        {
            Entry e = b.entries.FirstOrDefault(x => x.user == user);
            if (e != null && !force && !(b.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? score < e.score : score > e.score))
                return false;
            if (e == null) b.entries.Add(e = new Entry { user = user });
            e.score = score;
            e.details = details ?? Array.Empty<int>();
            e.seq = (int)++nextSeq;
            b.Sort();
            return true;
        }

        /// <summary>Makes the result of a call that the servers answer now; it is handed out from a later frame.</summary>
        internal static SteamAPICall_t Complete(object result)
        {
            ulong h = NewHandle();
            results[h] = (result, Time.frameCount);
            return new SteamAPICall_t(h);
        }

        internal static void Wait(IWaiting w)
        {
            if (!waiting.Contains(w)) waiting.Add(w);
            // Engine.Reset drops the frame hook, so it is set again with each wait.
            Engine.afterUpdate -= Dispatch;
            Engine.afterUpdate += Dispatch;
        }

        static void Dispatch()
        {
            foreach (var w in waiting.ToList())
            {
                if (!results.TryGetValue(w.Call, out var r) || r.frame == Time.frameCount) continue;
                results.Remove(w.Call);
                waiting.Remove(w);
                try { w.Deliver(r.result); }
                catch (Exception e) { Engine.Report(e); }
            }
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => SteamStandIn.LocalUser;
    }

    public static class SteamFriends
    {
        public static string GetFriendPersonaName(CSteamID steamIDFriend) =>
            SteamStandIn.names.TryGetValue(steamIDFriend.m_SteamID, out var n) ? n : "";
    }

    public static class SteamUtils
    {
        /// <summary>
        /// Always false in this stub, whatever the machine; Steam answers from the hardware the
        /// client runs on.
        /// </summary>
        public static bool IsSteamRunningOnSteamDeck() => false;
    }

    public static class SteamUserStats
    {
        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            var b = SteamStandIn.FindBoard(pchLeaderboardName) ?? SteamStandIn.CreateBoard(pchLeaderboardName, eLeaderboardSortMethod, eLeaderboardDisplayType);
            // Every call reports the board as found, so the result with m_bLeaderboardFound 0,
            // which Steam can return, never occurs here.
            return SteamStandIn.Complete(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t(b.id), m_bLeaderboardFound = 1 });
        }

        public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard) => SteamStandIn.GetBoard(hSteamLeaderboard)?.entries.Count ?? 0;

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            var b = SteamStandIn.GetBoard(hSteamLeaderboard);
            var r = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
            if (b != null)
            {
                CSteamID user = SteamStandIn.LocalUser;
                r.m_bSuccess = 1;
                r.m_nGlobalRankPrevious = b.Rank(user);
                int[] details = pScoreDetails?.Take(Math.Min(cScoreDetailsCount, 64)).ToArray();
                bool force = eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate;
                r.m_bScoreChanged = (byte)(SteamStandIn.SetScore(b, user, nScore, details, force) ? 1 : 0);
                r.m_nGlobalRankNew = b.Rank(user);
            }
            return SteamStandIn.Complete(r);
        }

        /// <summary>Global: ranks nRangeStart..nRangeEnd; GlobalAroundUser: those offsets from the
        /// user's rank; Friends: the user and the friends (range unused).</summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            var b = SteamStandIn.GetBoard(hSteamLeaderboard);
            var picked = new List<int>();
            if (b != null)
            {
                int count = b.entries.Count, me = b.Rank(SteamStandIn.LocalUser);
                switch (eLeaderboardDataRequest)
                {
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                        for (int rank = Math.Max(1, nRangeStart); rank <= Math.Min(count, nRangeEnd); rank++) picked.Add(rank - 1);
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                        if (me > 0)
                            for (int rank = Math.Max(1, me + nRangeStart); rank <= Math.Min(count, me + nRangeEnd); rank++) picked.Add(rank - 1);
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                        for (int i = 0; i < count; i++)
                        {
                            CSteamID u = b.entries[i].user;
                            if (u == SteamStandIn.LocalUser || SteamStandIn.friends.Contains(u.m_SteamID)) picked.Add(i);
                        }
                        break;
                }
            }
            return Downloaded(hSteamLeaderboard, b, picked);
        }

        public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
        {
            var b = SteamStandIn.GetBoard(hSteamLeaderboard);
            var users = prgUsers.Take(cUsers).ToList();
            var picked = new List<int>();
            if (b != null)
                for (int i = 0; i < b.entries.Count; i++) if (users.Contains(b.entries[i].user)) picked.Add(i);
            return Downloaded(hSteamLeaderboard, b, picked);
        }

        static SteamAPICall_t Downloaded(SteamLeaderboard_t h, SteamStandIn.Board b, List<int> indexes)
        {
            ulong id = SteamStandIn.NewHandle();
            SteamStandIn.downloads[id] = indexes.Select(i => new LeaderboardEntry_t
            {
                m_steamIDUser = b.entries[i].user, m_nGlobalRank = i + 1, m_nScore = b.entries[i].score, m_cDetails = b.entries[i].details.Length
            }).ToArray();
            SteamStandIn.downloadDetails[id] = indexes.Select(i => b.entries[i].details).ToArray();
            return SteamStandIn.Complete(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = h, m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(id), m_cEntryCount = indexes.Count
            });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default;
            if (!SteamStandIn.downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out var entries) || index < 0 || index >= entries.Length)
                return false;
            pLeaderboardEntry = entries[index];
            if (pDetails != null)
            {
                int[] d = SteamStandIn.downloadDetails[hSteamLeaderboardEntries.m_SteamLeaderboardEntries][index];
                Array.Copy(d, pDetails, Math.Min(d.Length, Math.Min(cDetailsMax, pDetails.Length)));
            }
            return true;
        }

        /// <summary>
        /// Any name is recorded and true returned. Steam gives false for a name that is not a
        /// defined achievement or before the user's current stats have been received.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            SteamStandIn.achievements.Add(pchName);
            return true;
        }

        /// <summary>Sends the achievements set so far to the servers.</summary>
        public static bool StoreStats()
        {
            // Always true, and no UserStatsStored_t callback is posted. Steam sends that callback
            // once the upload to its servers has finished.
            SteamStandIn.StoredAchievements.UnionWith(SteamStandIn.achievements);
            return true;
        }
    }
}
