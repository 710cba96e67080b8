// Stand-in for the scores server that LeaderboardManagerSteamCross calls (scores.leaderboard.example),
// on 127.0.0.1: its three requests (a board's id by name, set a score, get the scores), boards kept in memory.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.Json;

public sealed class ScoresServer : LocalServer
{
    readonly List<string> boards = new List<string>();
    readonly Dictionary<int, Dictionary<string, int>> scores = new Dictionary<int, Dictionary<string, int>>();

    /// <summary>Sets another player's score on a board, as the server holds it.</summary>
    public void Put(string board, string steamId, int score)
    {
        lock (boards) Board(board)[steamId] = score;
    }

    public int Scores(string board)
    {
        lock (boards) return Board(board).Count;
    }

    Dictionary<string, int> Board(string name) => scores[Id(name)];

    int Id(string name)
    {
        if (!boards.Contains(name))
        {
            boards.Add(name);
            scores[boards.Count] = new Dictionary<string, int>();
        }
        return boards.IndexOf(name) + 1;
    }

    protected override (int status, string body) Answer(HttpListenerRequest request)
    {
        string answer;
        lock (boards) answer = Answer(request.QueryString);
        return answer == null ? (400, "bad request") : (200, answer);
    }

    // ?get=leaderboard&name=N gives the board's id; ?set=score&steamid&leaderboardid&score sets it;
    // ?get=scores&rangestart&rangeend&steamid&leaderboardid&datarequest gives ranked rows, best
    // (lowest) time first. Around the user gives no rows while the user has no score.
    string Answer(NameValueCollection q)
    {
        if (q["get"] == "leaderboard" && q["name"] != null) return Id(q["name"]).ToString();
        if (!int.TryParse(q["leaderboardid"], out int id) || !scores.TryGetValue(id, out var board)) return null;
        if (q["set"] == "score" && q["steamid"] != null && int.TryParse(q["score"], out int score))
        {
            board[q["steamid"]] = score;
            return "ok";
        }
        if (q["get"] != "scores" || !int.TryParse(q["rangestart"], out int start) || !int.TryParse(q["rangeend"], out int end)) return null;
        var ranked = board.OrderBy(e => e.Value).Select((e, i) => new { steamID = e.Key, score = e.Value, rank = i + 1 }).ToList();
        bool none = q["datarequest"] == "RequestAroundUser" && !board.ContainsKey(q["steamid"] ?? "");
        var rows = none ? ranked.Take(0) : ranked.Where(e => e.rank >= start && e.rank <= end);
        return JsonSerializer.Serialize(new
        {
            leaderboardEntryInformation = new { appId = 0, leaderboardID = id, totalLeaderBoardEntryCount = ranked.Count, leaderboardEntries = rows.ToArray() }
        });
    }
}
