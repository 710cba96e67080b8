/*
 * Serves leaderboards through an HTTP score service rather than Steam's leaderboard calls, using
 * the Steam ID to identify the player and to look up names. A board name is first resolved to a
 * service ID and cached in leaderboardIDDict, and later calls skip that lookup. Display requests
 * then fetch scores as JSON, convert them to LeaderboardData, and raise OnUpdateNumEntries and
 * OnUpdateData. Score posts send a GET with the score in the query. Each request runs as a
 * coroutine on this MonoBehaviour, so results arrive in later frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Steamworks;
using System;

public class LeaderboardManagerSteamCross : LeaderboardManager
{
    int leaderboardMode;
    List<LeaderboardData> LeaderboardDataset;
    /// <summary>
    /// Maps a board name to the ID text the service returned. It is filled only on a successful
    /// lookup, so a failed lookup is tried again on the next call.
    /// </summary>
    Dictionary<string, string> leaderboardIDDict = new Dictionary<string, string>();

    /// <summary>
    /// Last parsed response that was turned into rows, exposed for inspection; the global fallback
    /// branch leaves it unchanged.
    /// </summary>
    public SteamLeaderboardData debugData;

    /// <summary>
    /// These classes mirror the response JSON for JsonUtility, so their field names must match the
    /// keys exactly and they must stay serializable.
    /// </summary>
    [Serializable]
    public class SteamLeaderboardData
    {
        public SteamLeaderboardDataEntryInfo leaderboardEntryInformation;
    }

    [Serializable]
    public class SteamLeaderboardDataEntryInfo
    {
        public int appId;
        public int leaderboardID;
        public int totalLeaderBoardEntryCount;
        public SteamLeaderboardEntry[] leaderboardEntries; 
    }

    [Serializable]
    public class SteamLeaderboardEntry
    {
        public string steamID;
        public int score;
        public int rank;
    }

    /// <summary>
    /// Runs the base setup only when PersistenceSystem.DEMO is set, the opposite of
    /// LeaderboardManagerSteam.
    /// </summary>
    public override void Awake()
    {
        if(PersistenceSystem.DEMO){
            base.Awake();
        }
    }

    /// <summary>
    /// Resolves the board ID first when it is not cached; both paths end in MakeWebRequest for the
    /// given mode.
    /// </summary>
    public override void GetDataFromLeaderboardByName(string name, int mode, DateTime dt){
        CSteamID steamUserID = SteamUser.GetSteamID();
        MonoBehaviour.print("STEAM ID: " + steamUserID);
        if(!leaderboardIDDict.ContainsKey(name)){
            StartCoroutine(GetRequestLeaderboardID("https://scores.leaderboard.example/?get=leaderboard&name=" + name, name, mode));
        }else{
            MakeWebRequest(steamUserID, name, mode);
        }
        
    }

    /// <summary>
    /// Fetches a board's ID by name. With postScore set, it goes straight on to the score post and
    /// keeps failures out of OnUpdateData, since no display request is waiting; otherwise it goes
    /// on to the score fetch.
    /// </summary>
    IEnumerator GetRequestLeaderboardID(string uri, string name, int mode, bool postScore = false, int score = 0)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            // The log label is the text after the last slash of the URI, which here is the query
            // string.
            string[] pages = uri.Split('/');
            int page = pages.Length - 1;

            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(pages[page] + ": Error: " + webRequest.error);
                    if(!postScore) OnUpdateData?.Invoke(false, null);
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(pages[page] + ": HTTP Error: " + webRequest.error);
                    if(!postScore) OnUpdateData?.Invoke(false, null);
                    break;
                case UnityWebRequest.Result.Success:
                    Debug.Log(pages[page] + ":\nReceived: " + webRequest.downloadHandler.text);
                    CSteamID steamUserID = SteamUser.GetSteamID();

                    // The whole response body is stored as the ID and later inserted into query
                    // strings as is.
                    leaderboardIDDict[name] = webRequest.downloadHandler.text;

                    if(postScore){
                        // Unlike the cached path in UpdateLeaderboardByName, this post carries no
                        // random r value.
                        StartCoroutine(GetPostScore("https://scores.leaderboard.example/?set=score&steamid=" + steamUserID +
                    "&leaderboardid=" + leaderboardIDDict[name] + 
                    "&score=" + score));
                    }else{
                        MakeWebRequest(steamUserID, name, mode);
                    }
                    
                    break;
            }

            
        }
    }

    /// <summary>
    /// Fetches scores and converts them to rows. If the service reports entries on the board but
    /// returns none around the player in mode 1, it retries once with mode 2 (global) instead of
    /// showing an empty list; the retry cannot loop because it is no longer mode 1.
    /// </summary>
    IEnumerator GetRequestLeaderboardData(string uri, CSteamID steamID, int mode, string leaderboardName)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            string[] pages = uri.Split('/');
            int page = pages.Length - 1;
            
            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(pages[page] + ": Error: " + webRequest.error);
                    OnUpdateData?.Invoke(false, null);
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(pages[page] + ": HTTP Error: " + webRequest.error);
                    OnUpdateData?.Invoke(false, null);
                    break;
                case UnityWebRequest.Result.Success:
                    Debug.Log(pages[page] + ":\nReceived: " + webRequest.downloadHandler.text);
                    
                    
                    SteamLeaderboardData data = JsonUtility.FromJson<SteamLeaderboardData>(webRequest.downloadHandler.text);
                    if(data.leaderboardEntryInformation.totalLeaderBoardEntryCount > 0 && data.leaderboardEntryInformation.leaderboardEntries.Length == 0 && mode == 1){
                        MonoBehaviour.print("GOING GLOBAL");
                        MakeWebRequest(steamID, leaderboardName, 2);
                    }else{
                        debugData = data;
                        LeaderboardDataset = new List<LeaderboardData>();
                        for(int i = 0; i < data.leaderboardEntryInformation.leaderboardEntries.Length; i++){
                            SteamLeaderboardEntry entry = data.leaderboardEntryInformation.leaderboardEntries[i];
                            LeaderboardData leaderboardData = new LeaderboardData();

                            // IDs arrive as decimal strings, and UInt64.Parse throws on anything
                            // else, which ends the coroutine before any event is raised.
                            leaderboardData.username = SteamFriends.GetFriendPersonaName(new CSteamID(UInt64.Parse(entry.steamID)));
                            leaderboardData.rank = entry.rank;
                            leaderboardData.score = entry.score;
                            // isSelf compares the response string with the string form of the
                            // local Steam ID.
                            leaderboardData.isSelf = entry.steamID == SteamUser.GetSteamID().ToString();
                            LeaderboardDataset.Add(leaderboardData);

                            Debug.Log(string.Format("User: {0} - Score: {1} - Rank: {2}", leaderboardData.username, leaderboardData.score, leaderboardData.rank));
                        }
                        // Reports the number of rows returned, not totalLeaderBoardEntryCount,
                        // unlike the Steam-API manager.
                        OnUpdateNumEntries?.Invoke(LeaderboardDataset.Count);
                        OnUpdateData?.Invoke(true, LeaderboardDataset);
                    }
                    

                    break;
            }
        }
    }


    /// <summary>
    /// Posting needs the board ID, so an unknown name first goes through the lookup with postScore
    /// set. The mode argument 0 there matters only for display lookups.
    /// </summary>
    public override void UpdateLeaderboardByName(string name, int score, DateTime dt)
    {
        if(!leaderboardIDDict.ContainsKey(name)){
            StartCoroutine(GetRequestLeaderboardID("https://scores.leaderboard.example/?get=leaderboard&name=" + name, name, 0, true, score));
        }else{
            CSteamID steamUserID = SteamUser.GetSteamID();
            // Random.Range with int bounds excludes the upper bound, giving 1 to 99999, so
            // repeated identical posts use different URLs.
            int randomValue = UnityEngine.Random.Range(1, 100000);
            StartCoroutine(GetPostScore("https://scores.leaderboard.example/?set=score&steamid=" + steamUserID +
                    "&leaderboardid=" + leaderboardIDDict[name] + 
                    "&score=" + score + "&r=" + randomValue));
        }
    }

    /// <summary>
    /// Sends a score and only logs the outcome; no event is raised on success or on failure.
    /// </summary>
    IEnumerator GetPostScore(string uri)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            string[] pages = uri.Split('/');
            int page = pages.Length - 1;

            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(pages[page] + ": Error: " + webRequest.error);
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(pages[page] + ": HTTP Error: " + webRequest.error);
                    break;
                case UnityWebRequest.Result.Success:
                    Debug.Log(pages[page] + ":\nReceived: " + webRequest.downloadHandler.text);

                    break;
            }
        }
    }

    /// <summary>
    /// Requests rows 0 through 50 for the given mode. leaderboardName must already be in
    /// leaderboardIDDict, or the indexer throws.
    /// </summary>
    private void MakeWebRequest(CSteamID steamUserID, string leaderboardName, int modeNum){
        int randomValue = UnityEngine.Random.Range(1, 100000);
        StartCoroutine(GetRequestLeaderboardData("https://scores.leaderboard.example/?get=scores&rangestart=0&rangeend=50" + "&steamid=" + steamUserID +
                    "&leaderboardid=" + leaderboardIDDict[leaderboardName] + 
                    "&datarequest=" + modeStringFromMode(modeNum) + "&r=" + randomValue, steamUserID, modeNum, leaderboardName));
    }

    /// <summary>
    /// 0 maps to friends, 1 to around user and 2 to global. Any other value falls back to around
    /// user, whereas the Steam-API manager treats other values as global.
    /// </summary>
    private static string modeStringFromMode(int mode)
    {
        string leaderboardType = "RequestAroundUser";
        switch(mode){
            case 0:
                leaderboardType = "RequestFriends";
                break;
            case 1:
                leaderboardType = "RequestAroundUser";
                break;
            case 2:
                leaderboardType = "RequestGlobal";
                break;
        }

        return leaderboardType;
    }


}
