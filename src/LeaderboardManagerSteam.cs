/*
 * Reads and writes Steam leaderboards that are created sorted ascending with millisecond display,
 * so a lower score ranks higher. A display request finds the board, downloads a range of entries
 * chosen by mode, converts them to LeaderboardData, and raises OnUpdateData and
 * OnUpdateNumEntries. Score submission runs a separate chain: it finds the board, downloads the
 * player's own entry, and uploads only when that entry is absent or could not be read. Each step
 * is a Steam call result, so every public method returns at once and the next step runs when Steam
 * delivers the callback. Fields carry the board handles, the mode and the pending score between
 * steps.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Steamworks;
using UnityEngine.Networking;

public class LeaderboardManagerSteam : LeaderboardManager
{
    /// <summary>
    /// Board handle for display requests; it is meaningful only while s_initialized is true.
    /// </summary>
    SteamLeaderboard_t s_currentLeaderboard;
    /// <summary>
    /// Cleared when a display find starts and set when it succeeds, so GetLeaderBoardData ignores
    /// calls made while the board is still being looked up.
    /// </summary>
    bool s_initialized;
    // The score upload keeps its own board and call results, so a fetch requested meanwhile
    // neither cancels nor redirects it.
    SteamLeaderboard_t s_updateLeaderboard;
    /// <summary>
    /// When true, the download callbacks replace the real rows with generated ones: ten in the
    /// friends and around-user handler, a hundred in the global handler.
    /// </summary>
    bool MOCK_DATA;
    /// <summary>
    /// Score held between UpdateLeaderboardByName and the later upload callback; a second update
    /// before the chain ends overwrites it.
    /// </summary>
    int scoreMilliseconds;
    /// <summary>
    /// 0 requests friends, 1 requests entries around the player, and any other value requests the
    /// global top. Only mode 1 makes an empty download fall back to global.
    /// </summary>
    int leaderboardMode;
    List<LeaderboardData> LeaderboardDataset;

    /// <summary>
    /// Each CallResult tracks one pending Steam call, and setting it again drops the call it was
    /// waiting on. Display, global, player and update requests therefore each have their own slot.
    /// </summary>
    private CallResult<LeaderboardFindResult_t> m_findResult = CallResult<LeaderboardFindResult_t>.Create();
    private CallResult<LeaderboardScoreUploaded_t> m_uploadResult = CallResult<LeaderboardScoreUploaded_t>.Create();
    private CallResult<LeaderboardScoresDownloaded_t> m_downloadResult = CallResult<LeaderboardScoresDownloaded_t>.Create();
    private CallResult<LeaderboardScoresDownloaded_t> m_downloadResultGlobal = CallResult<LeaderboardScoresDownloaded_t>.Create();
    private CallResult<LeaderboardFindResult_t> m_findResultUpdate = CallResult<LeaderboardFindResult_t>.Create();
    private CallResult<LeaderboardScoresDownloaded_t> m_downloadResultPlayer = CallResult<LeaderboardScoresDownloaded_t>.Create();
    
    /// <summary>
    /// Runs the base setup only when PersistenceSystem.DEMO is off; LeaderboardManagerSteamCross
    /// does the reverse.
    /// </summary>
    public override void Awake()
    {
        if(!PersistenceSystem.DEMO){
            base.Awake();
        }
    }

    /// <summary>
    /// Uploads the score with no extra details (null, 0). The default ForceUpdate replaces any
    /// stored score even if it is worse; KeepBest keeps a stored score that is better under the
    /// board's ascending order. Nothing is sent until the update find has set s_updateLeaderboard.
    /// </summary>
    private void UpdateScore(int score, ELeaderboardUploadScoreMethod method = ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate)
    {
        if (s_updateLeaderboard.m_SteamLeaderboard == 0)
        {
            Debug.LogError("Leaderboard not initialized");
            return;
        }
        SteamAPICall_t result = SteamUserStats.UploadLeaderboardScore(
            s_updateLeaderboard, method,
            score, null, 0);
        m_uploadResult.Set(result, OnLeaderboardUploadResult);
    }

    public override void GetDataFromLeaderboardByName(string name, int mode, DateTime dt){
        SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(name, ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);
        m_findResult.Set(handle, OnLeaderboardFindResultGetData);
        // Clearing after Set still comes before the find callback, which Steam delivers only on a
        // later callback pump.
        s_initialized = false;
        leaderboardMode = mode;
    }

    public override void UpdateLeaderboardByName(string name, int score, DateTime dt){
        MonoBehaviour.print("ATTEMPT UPDATE LEADERBOARD " + name + ": " + score);
        SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(name, ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);
        // Setting m_findResultUpdate again drops any find still pending from an earlier update.
        m_findResultUpdate.Set(handle, OnLeaderboardFindResultUpdate);
        // Reset so that GetLeaderBoardDataPlayer and UpdateScore refuse to act on the previous
        // board until this find returns.
        s_updateLeaderboard = default;
        scoreMilliseconds = score;
    }

    /// <summary>
    /// On a failed call or a board that was not found, reports OnUpdateData(false, null) and stops.
    /// Otherwise it stores the handle and requests 20 entries in the mode saved by
    /// GetDataFromLeaderboardByName.
    /// </summary>
    private void OnLeaderboardFindResultGetData(LeaderboardFindResult_t pCallback, bool failure)
    {
        Debug.Log(string.Format("Steam Leaderboard Find: Did it fail? {0}, Found: {1}, leaderboardID: {2}", failure, pCallback.m_bLeaderboardFound, pCallback.m_hSteamLeaderboard.m_SteamLeaderboard));
        if (failure || pCallback.m_bLeaderboardFound == 0)
        {
            OnUpdateData?.Invoke(false, null);
            return;
        }
        s_currentLeaderboard = pCallback.m_hSteamLeaderboard;
        s_initialized = true;

        if(leaderboardMode == 0){
            GetLeaderBoardData(ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 20);
        }else if(leaderboardMode == 1){
            GetLeaderBoardData(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 20);
        }else{
            GetLeaderBoardData(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 20);
        }
        
        // Sends the board's total entry count right away. The friends and around-user handler
        // sends it again when its download arrives.
        int numOfEntries = SteamUserStats.GetLeaderboardEntryCount(s_currentLeaderboard);
        OnUpdateNumEntries?.Invoke(numOfEntries);
    }

    private void OnLeaderboardFindResultUpdate(LeaderboardFindResult_t pCallback, bool failure)
    {
        Debug.Log(string.Format("Steam Leaderboard Find: Did it fail? {0}, Found: {1}, leaderboardID: {2}", failure, pCallback.m_bLeaderboardFound, pCallback.m_hSteamLeaderboard.m_SteamLeaderboard));
        // Failures here end the update chain with only a log line: nothing is uploaded and no
        // event is raised.
        if (failure || pCallback.m_bLeaderboardFound == 0) return;
        s_updateLeaderboard = pCallback.m_hSteamLeaderboard;

        GetLeaderBoardDataPlayer();
    }

    private void OnLeaderboardUploadResult(LeaderboardScoreUploaded_t pCallback, bool failure)
    {
        Debug.Log(string.Format("Steam Leaderboard Upload: Did it fail? {0}, Score: {1}, HasChanged: {2}", failure, pCallback.m_nScore, pCallback.m_bScoreChanged));
    }


    /// <summary>
    /// Returns at once unless a display board was found. Global asks for ranks 1 to entries.
    /// Around-user asks for -(entries/2) to entries/2 relative to the player, so 20 gives offsets
    /// -10 to 10. Friends passes the same range as global. Global results go to their own handler
    /// and CallResult.
    /// </summary>
    public void GetLeaderBoardData(ELeaderboardDataRequest _type = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, int entries = 20)
    {
        if (!s_initialized)
            return;

        switch (_type)
        {
            case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                SteamAPICall_t resultGlobal = SteamUserStats.DownloadLeaderboardEntries(s_currentLeaderboard, _type, 1, entries);
                m_downloadResultGlobal.Set(resultGlobal, OnLeaderboardDownloadResultGlobal);
                break;
            case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                SteamAPICall_t resultAroundUser = SteamUserStats.DownloadLeaderboardEntries(s_currentLeaderboard, _type, -(entries / 2), entries / 2);
                m_downloadResult.Set(resultAroundUser, OnLeaderboardDownloadResult);
                break;
            case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                SteamAPICall_t resultFriends = SteamUserStats.DownloadLeaderboardEntries(s_currentLeaderboard, _type, 1, entries);
                m_downloadResult.Set(resultFriends, OnLeaderboardDownloadResult);
                break;
        }
        
    }

    /// <summary>
    /// Handles friends and around-user downloads. An empty around-user result, such as when the
    /// player has no score yet, is retried as a global top-20 request, and that result then goes to
    /// OnLeaderboardDownloadResultGlobal.
    /// </summary>
    private void OnLeaderboardDownloadResult(LeaderboardScoresDownloaded_t pCallback, bool failure){
        Debug.Log(string.Format("Steam Leaderboard Download: Did it fail? {0}, Result - {1}", failure, pCallback.m_hSteamLeaderboardEntries));
        Debug.Log(string.Format("Steam Leaderboard Entries {0}",  pCallback.m_cEntryCount));

        if(pCallback.m_cEntryCount == 0 && leaderboardMode == 1){
            GetLeaderBoardData(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 20);
            return;
        }

        LeaderboardDataset = new List<LeaderboardData>();
        for(int i = 0; i < pCallback.m_cEntryCount; i++){
            SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, 
            out LeaderboardEntry_t pLeaderboardEntry, null, 0);
            LeaderboardData data = new LeaderboardData();
            MonoBehaviour.print("STEAM ID: " + pLeaderboardEntry.m_steamIDUser);
            // Names are looked up from Steam by user ID, and isSelf marks the local player's row.
            data.username = SteamFriends.GetFriendPersonaName(pLeaderboardEntry.m_steamIDUser);
            // The rank is the global rank, even on friend rows.
            data.rank = pLeaderboardEntry.m_nGlobalRank;
            data.score = pLeaderboardEntry.m_nScore;
            data.isSelf = pLeaderboardEntry.m_steamIDUser == SteamUser.GetSteamID();
            LeaderboardDataset.Add(data);

            Debug.Log(string.Format("User: {0} - Score: {1} - Rank: {2}", data.username, data.score, data.rank));
        }

        if(!MOCK_DATA){
            // Reports the board's total count, not the number of rows downloaded.
            OnUpdateNumEntries?.Invoke(SteamUserStats.GetLeaderboardEntryCount(pCallback.m_hSteamLeaderboard));
            OnUpdateData?.Invoke(true, LeaderboardDataset);
        }else{
            List<LeaderboardData> mockData = new List<LeaderboardData>();
            for (int i = 0; i < 10; i++)
            {
                mockData.Add( new LeaderboardData("Player " + i, i, i * 10, false));
            }

            OnUpdateNumEntries?.Invoke(mockData.Count);
            OnUpdateData?.Invoke(true, mockData);
        }
    }

    /// <summary>
    /// Same row conversion for global downloads, but it raises only OnUpdateData, because the total
    /// count was already sent when the board was found.
    /// </summary>
    private void OnLeaderboardDownloadResultGlobal(LeaderboardScoresDownloaded_t pCallback, bool failure){
        Debug.Log(string.Format("Steam Leaderboard Download: Did it fail? {0}, Result - {1}", failure, pCallback.m_hSteamLeaderboardEntries));
        Debug.Log(string.Format("Steam Leaderboard Entries {0}",  pCallback.m_cEntryCount));
        LeaderboardDataset = new List<LeaderboardData>();
        for(int i = 0; i < pCallback.m_cEntryCount; i++){
            SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, 
            out LeaderboardEntry_t pLeaderboardEntry, null, 0);
            LeaderboardData data = new LeaderboardData();
            MonoBehaviour.print("STEAM ID: " + pLeaderboardEntry.m_steamIDUser);
            data.username = SteamFriends.GetFriendPersonaName(pLeaderboardEntry.m_steamIDUser);
            data.rank = pLeaderboardEntry.m_nGlobalRank;
            data.score = pLeaderboardEntry.m_nScore;
            data.isSelf = pLeaderboardEntry.m_steamIDUser == SteamUser.GetSteamID();
            LeaderboardDataset.Add(data);

            Debug.Log(string.Format("User: {0} - Score: {1} - Rank: {2}", data.username, data.score, data.rank));
        }

        if(!MOCK_DATA){
            OnUpdateData?.Invoke(true, LeaderboardDataset);
        }else{
            List<LeaderboardData> mockData = new List<LeaderboardData>();
            for (int i = 0; i < 100; i++)
            {
                mockData.Add( new LeaderboardData("Player " + i, i, i * 10, false));
            }

            OnUpdateData?.Invoke(true, mockData);
        }
    }


    /// <summary>
    /// Downloads only the local player's entry on the update board; it does nothing until the
    /// update find has succeeded.
    /// </summary>
    public void GetLeaderBoardDataPlayer()
    {
        if (s_updateLeaderboard.m_SteamLeaderboard == 0)
            return;

        //First get own
        CSteamID[] steamIDs = new CSteamID[1]{SteamUser.GetSteamID()};
        SteamAPICall_t resultPlayer = SteamUserStats.DownloadLeaderboardEntriesForUsers(s_updateLeaderboard, steamIDs, steamIDs.Length);
        m_downloadResultPlayer.Set(resultPlayer, OnLeaderboardDownloadResultToUpdate);
    }

    /// <summary>
    /// Decides how to upload. On success with no stored entry it forces the new score; when the
    /// player already has an entry, nothing is uploaded; if the download failed, it uploads with
    /// KeepBest.
    /// </summary>
    private void OnLeaderboardDownloadResultToUpdate(LeaderboardScoresDownloaded_t pCallback, bool failure){
        if(!failure){
            // Index 0 is read whatever the entry count, and a Nil user ID in the result is taken
            // to mean the player has no stored score.
            SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, 0, 
            out LeaderboardEntry_t pLeaderboardEntry, null, 0);
            //We don't have a score yet, so send directly
            if(pLeaderboardEntry.m_steamIDUser == CSteamID.Nil){
                MonoBehaviour.print("NEW SCORE");
                UpdateScore(scoreMilliseconds);
            }else{
                MonoBehaviour.print("ALREADY HAS SCORE PLAYER = " + pLeaderboardEntry.m_steamIDUser);
            }
        }else{
            // The own entry is unknown, so a stored better score must be kept.
            MonoBehaviour.print("NEW SCORE");
            UpdateScore(scoreMilliseconds, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest);
        }
    }

}
