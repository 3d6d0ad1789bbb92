// Stand-in for the game's hiscore web service (api/service.php): a small HTTP server on 127.0.0.1 that
// hands out player ids, stores posted hiscores in a JSON file and answers ranks and leaderboard pages
// computed from what was posted. Hashes are not checked.
// Usage: GameServer.exe [port] [data file]; defaults from env GAME_SERVER_PORT (8642) and
// GAME_SERVER_DATA (./gameserver-data.json).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class Player
{
    public int id;
    public string uuid = "";
    public string name = "";
    public int hiscore;
    public int sd;
    public int star;
    public string fbid = "";
}

public class GameServer
{
    public const string ServicePath = "/api/service.php";

    readonly HttpListener listener = new HttpListener();
    readonly string dataPath;
    readonly object gate = new object();
    List<Player> players = new List<Player>();
    Thread thread;

    public int Port { get; }
    public string Url => "http://127.0.0.1:" + Port + ServicePath;

    public GameServer(int port, string dataPath)
    {
        Port = port;
        this.dataPath = dataPath;
        if (File.Exists(dataPath))
            players = JsonConvert.DeserializeObject<List<Player>>(File.ReadAllText(dataPath)) ?? new List<Player>();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public static void Main(string[] args)
    {
        string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
        string data = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
        int port = string.IsNullOrEmpty(portText) ? 8642 : int.Parse(portText);
        var server = new GameServer(port, string.IsNullOrEmpty(data) ? "gameserver-data.json" : data);
        server.Start();
        Console.WriteLine("listening on " + server.Url);
        server.thread.Join();
    }

    public void Start()
    {
        listener.Start();
        thread = new Thread(Serve) { IsBackground = true };
        thread.Start();
    }

    public void Stop()
    {
        listener.Close();
        thread?.Join(2000);
    }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return; // stopped
            }
            try
            {
                Answer(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { Reply(context.Response, 500, Error("internal error")); } catch (Exception) { }
            }
        }
    }

    void Answer(HttpListenerContext context)
    {
        HttpListenerRequest req = context.Request;
        if (req.Url.AbsolutePath != ServicePath)
        {
            Reply(context.Response, 404, Error("not found"));
            return;
        }
        NameValueCollection query = HttpUtility.ParseQueryString(req.Url.Query);
        NameValueCollection form = new NameValueCollection();
        if (req.HttpMethod == "POST")
        {
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
        }
        int status = 200;
        string body;
        lock (gate)
        {
            try
            {
                body = Handle(req.HttpMethod, query["request"], req.HttpMethod == "POST" ? form : query);
            }
            catch (BadRequest e)
            {
                status = 400;
                body = Error(e.Message);
            }
        }
        Reply(context.Response, status, body);
    }

    string Handle(string method, string request, NameValueCollection p)
    {
        switch (method + " " + request)
        {
            case "GET get-id":
            {
                string uuid = Required(p, "uuid");
                Player player = players.FirstOrDefault(x => x.uuid == uuid);
                if (player == null)
                {
                    player = new Player { id = players.Count == 0 ? 1 : players.Max(x => x.id) + 1, uuid = uuid };
                    players.Add(player);
                    Save();
                }
                return new JArray(new JObject { ["id"] = player.id }).ToString(Formatting.None);
            }
            case "POST post-hiscore":
            {
                int id = Int(p, "id");
                Player player = players.FirstOrDefault(x => x.id == id);
                if (player == null)
                    return new JObject { ["completion"] = "Unknown id." }.ToString(Formatting.None);
                // The client escapes the name itself before putting it in the form.
                player.name = HttpUtility.UrlDecode(p["name"] ?? "");
                player.hiscore = Int(p, "hiscore");
                player.sd = Int(p, "sd");
                player.star = Int(p, "star");
                player.fbid = p["fbid"] ?? "";
                Save();
                return new JObject { ["completion"] = "Updated." }.ToString(Formatting.None);
            }
            case "GET find-hiscore":
            case "GET find-sdhiscore":
            {
                Func<Player, int> score = Score(request == "find-sdhiscore");
                Player player = Find(Int(p, "id"));
                return new JObject
                {
                    // The player's place in the pages' order: by score, ties by id.
                    ["rank"] = 1 + players.Count(x => score(x) > score(player) || score(x) == score(player) && x.id < player.id),
                    ["total"] = players.Count(x => score(x) > 0)
                }.ToString(Formatting.None);
            }
            case "GET find-histar":
            {
                Player player = Find(Int(p, "id"));
                return new JObject { ["rank"] = 1 + players.Count(x => x.star > player.star) }.ToString(Formatting.None);
            }
            case "GET get-hiscore":
            case "GET get-sdhiscore":
            {
                Func<Player, int> score = Score(request == "get-sdhiscore");
                int index = Int(p, "index"), length = Int(p, "length");
                if (index < 0 || length < 0)
                    throw new BadRequest("index and length must not be negative");
                return Rows(players.Where(x => score(x) > 0), score, index, length);
            }
            case "POST get-friend-hiscore":
            {
                var ids = new HashSet<string>(Required(p, "ids").Split(',')
                    .Select(s => s.Trim().Trim('\'')).Where(s => s.Length > 0));
                return Rows(players.Where(x => ids.Contains(x.fbid)), Score(Int(p, "isSD") != 0), 0, int.MaxValue);
            }
            default:
                throw new BadRequest("unknown request: " + method + " " + request);
        }
    }

    static Func<Player, int> Score(bool isSD) => isSD ? (Func<Player, int>)(x => x.sd) : x => x.hiscore;

    // Best first by the mode's score, ties by id.
    static string Rows(IEnumerable<Player> selected, Func<Player, int> score, int index, int length)
    {
        var rows = selected.OrderByDescending(score).ThenBy(x => x.id).Skip(index).Take(length)
            .Select(x => new JObject
            {
                ["id"] = x.id, ["name"] = x.name, ["score"] = x.hiscore,
                ["sd"] = x.sd, ["star"] = x.star, ["facebookId"] = x.fbid
            });
        return new JArray(rows).ToString(Formatting.None);
    }

    Player Find(int id) => players.FirstOrDefault(x => x.id == id) ?? throw new BadRequest("unknown id: " + id);

    static string Required(NameValueCollection p, string name) =>
        string.IsNullOrEmpty(p[name]) ? throw new BadRequest("missing " + name) : p[name];

    static int Int(NameValueCollection p, string name) =>
        int.TryParse(Required(p, name), out int value) ? value : throw new BadRequest("bad " + name);

    void Save()
    {
        string full = Path.GetFullPath(dataPath);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        string temp = full + ".tmp";
        File.WriteAllText(temp, JsonConvert.SerializeObject(players, Formatting.Indented));
        if (File.Exists(full))
            File.Delete(full);
        File.Move(temp, full);
    }

    static string Error(string message) => new JObject { ["error"] = message }.ToString(Formatting.None);

    static void Reply(HttpListenerResponse response, int status, string body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        response.StatusCode = status;
        response.ContentType = "application/json; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
    }

    class BadRequest : Exception
    {
        public BadRequest(string message) : base(message) { }
    }
}
