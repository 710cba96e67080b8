// Stand-in for the scores server that LeaderboardManagerSteamCross calls (scores.leaderboard.example),
// on 127.0.0.1: its three requests (a board's id by name, set a score, get the scores), boards kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public sealed class ScoresServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly List<string> boards = new List<string>();
    readonly Dictionary<int, Dictionary<string, int>> scores = new Dictionary<int, Dictionary<string, int>>();

    /// <summary>"127.0.0.1:port", for UnityWebRequest.HostMap.</summary>
    public readonly string Address;

    public ScoresServer()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add("http://" + Address + "/");
        listener.Start();
        Task.Run(Serve);
    }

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

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            string answer;
            lock (boards) answer = Answer(context.Request.QueryString);
            byte[] body = Encoding.UTF8.GetBytes(answer ?? "bad request");
            context.Response.StatusCode = answer == null ? 400 : 200;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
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

    public void Dispose() => listener.Close();
}
