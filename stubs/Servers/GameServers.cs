// Stand-in for the game's servers, which are not rebuilt: one loopback HTTP server for the remote config file
// (config_android.json, kept beside this file) and the ranking API that GameRanking calls. The best scores are kept in a
// JSON file, {"facebookId": score, …}: RUNNER_SCORES_FILE, or scores.json beside prefs.json; read at start, written on each submit.
//   GET /ninjakidrun/config_android.json
//   GET /api/v1/submit?facebookId=ID&score=N   -> {"ok":true}
//   GET /api/v1/scores?facebookIds=ID,ID       -> [{"facebookId":"ID","score":N}], best first
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public sealed class GameServers : IDisposable
{
    readonly HttpListener _listener = new HttpListener();
    readonly ConcurrentDictionary<string, int> _scores = new ConcurrentDictionary<string, int>();
    readonly string _configFile;
    readonly string _scoresFile;

    public int Port { get; private set; }

    /// <summary>The host map (setting RUNNER_HOST_MAP) that sends the game's hosts here.</summary>
    public string HostMap { get { return "config.example=127.0.0.1:" + Port + ";ranking-api.example=127.0.0.1:" + Port; } }

    public GameServers(string configFile = null)
    {
        _configFile = configFile ?? Path.Combine(AppContext.BaseDirectory, "Servers", "config_android.json");
        _scoresFile = Environment.GetEnvironmentVariable("RUNNER_SCORES_FILE");
        if (string.IsNullOrEmpty(_scoresFile))
            _scoresFile = Path.Combine(UnityEngine.Application.persistentDataPath, "scores.json");
        if (File.Exists(_scoresFile))
            _scores = JsonSerializer.Deserialize<ConcurrentDictionary<string, int>>(File.ReadAllText(_scoresFile));
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        _listener.Start();
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            try { Answer(context); }
            catch (Exception e) { Reply(context, 500, JsonSerializer.Serialize(new { error = e.Message })); }
        }
    }

    void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        var query = context.Request.QueryString;
        if (path == "/ninjakidrun/config_android.json" && File.Exists(_configFile))
            Reply(context, 200, File.ReadAllText(_configFile));
        else if (path == "/api/v1/submit" && query["facebookId"] != null && int.TryParse(query["score"], out int score))
        {
            _scores.AddOrUpdate(query["facebookId"], score, (id, old) => Math.Max(old, score));
            lock (_scores)
                File.WriteAllText(_scoresFile, JsonSerializer.Serialize(_scores));
            Reply(context, 200, "{\"ok\":true}");
        }
        else if (path == "/api/v1/scores")
        {
            string[] ids = (query["facebookIds"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            var users = ids.Where(_scores.ContainsKey).Select(id => new { facebookId = id, score = _scores[id] }).OrderByDescending(u => u.score);
            Reply(context, 200, JsonSerializer.Serialize(users));
        }
        else
            Reply(context, 404, "{\"error\":\"not found\"}");
    }

    static void Reply(HttpListenerContext context, int status, string body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    public void Dispose() { _listener.Close(); }
}
