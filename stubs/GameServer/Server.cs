// The game server's plain stand-in: HTTP on 127.0.0.1, every reply HTTP 200 in the form
// ServerManager.DoRequest reads, the players kept in memory, and the hooks a test's own call may use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml.Linq;

namespace GameServer
{
    public partial class Server
    {
        public const string DesKey = "CHANGEME";
        public const string DailyPage = "/notice/daily.html";

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // Paths answered without a player's token.
        static readonly HashSet<string> OpenPaths = new HashSet<string> { "/server/list/", "/account/login/", "/account/signup/", "/opevent/list/" };
        // Replies sent DES-encrypted under head "1111"; every other reply after /server/list/ goes as "0000" + JSON.
        static readonly HashSet<string> EncryptedPaths = new HashSet<string> { "/notice/get/", "/mail/get/" };

        readonly object m_Gate = new object();
        readonly JsonObject m_Content;
        // The design table the client prices draws and rebirths by (src/Resources/Tables/LevelTable.xml).
        readonly XElement m_LevelTable;
        readonly Dictionary<string, Func<Player, JsonObject, JsonObject>> m_Routes = new Dictionary<string, Func<Player, JsonObject, JsonObject>>();
        readonly List<Player> m_Players = new List<Player>();
        readonly Dictionary<string, Player> m_ByToken = new Dictionary<string, Player>();
        readonly HashSet<string> m_ReplacedTokens = new HashSet<string>();
        readonly HashSet<string> m_ActivationCodes = new HashSet<string>();
        readonly Dictionary<string, JsonArray> m_GiftCodes = new Dictionary<string, JsonArray>();
        readonly HashSet<string> m_UsedGiftCodes = new HashSet<string>();
        readonly Dictionary<string, JsonObject> m_Orders = new Dictionary<string, JsonObject>();
        readonly JsonArray m_DrawHistory;
        int m_NextID = 10001;
        int m_NextOrder = 1;
        int m_NextToken = 1;
        HttpListener m_Listener;

        public int Port { get; private set; }
        public string LastOrderNo { get; private set; }

        public Server(int port)
        {
            Port = port;
            m_Content = (JsonObject)Load("content.json");
            using (Stream s = typeof(Server).Assembly.GetManifestResourceStream("LevelTable.xml"))
            {
                m_LevelTable = XElement.Load(s);
            }
            m_DrawHistory = (JsonArray)m_Content["draw_history"].DeepClone();
            foreach (JsonNode account in (JsonArray)Load("accounts.json"))
            {
                AddPlayer((JsonObject)account);
            }
            foreach (JsonNode opponent in (JsonArray)m_Content["opponents"])
            {
                AddPlayer((JsonObject)opponent);
            }
            // The arena's ranks start in order of the main hero's level.
            m_Players.Sort((a, b) => b.HeroLevel.CompareTo(a.HeroLevel));
            for (int i = 0; i < m_Players.Count; i++)
            {
                m_Players[i].Rank = i + 1;
            }
            AddRoutes();
        }

        public void Start()
        {
            if (Port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Prefixes.Add("http://localhost:" + Port + "/");
            m_Listener.Start();
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            m_Listener.Close();
        }

        #region - hooks for a test's own call -
        /// <summary>A gift code for /cdkey/use/, granting goods given as pairs: item (eResourceType), count.</summary>
        public void IssueGiftCode(string code, params int[] itemAndCount)
        {
            JsonArray goods = new JsonArray();
            for (int i = 0; i + 1 < itemAndCount.Length; i += 2)
            {
                goods.Add(new JsonObject { ["item"] = itemAndCount[i], ["count"] = itemAndCount[i + 1] });
            }
            lock (m_Gate) m_GiftCodes[code] = goods;
        }

        /// <summary>An activation code that /account/signup/ accepts once.</summary>
        public void IssueActivationCode(string code)
        {
            lock (m_Gate) m_ActivationCodes.Add(code);
        }

        /// <summary>An account that logs in by udid, with a main hero of that level.</summary>
        public void AddAccount(string udid, string name, int heroLevel)
        {
            lock (m_Gate) AddPlayer(new JsonObject { ["udid"] = udid, ["name"] = name, ["hero_level"] = heroLevel });
        }

        /// <summary>Marks an order of /order/create/ paid; /order/status/ answers status 1 from then on.</summary>
        public void MarkOrderPaid(string orderNo)
        {
            lock (m_Gate) m_Orders[orderNo]["paid"] = true;
        }
        #endregion

        Player AddPlayer(JsonObject entry)
        {
            JsonObject data = (JsonObject)m_Content["new_player"].DeepClone();
            foreach (KeyValuePair<string, JsonNode> kv in entry)
            {
                if (kv.Key != "udid" && kv.Key != "hero_level")
                {
                    data[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
                }
            }
            if (!data.ContainsKey("player_id"))
            {
                data["player_id"] = m_NextID++;
            }
            Player p = new Player();
            p.Udid = (string)entry["udid"];
            p.Data = data;
            p.Rank = m_Players.Count + 1;
            p.Camp = 1 + (int)(Player.L(data["player_id"]) % 2);
            if (entry.ContainsKey("hero_level"))
            {
                p.Skill(0)["skillLevel"] = Player.L(entry["hero_level"]);
            }
            foreach (JsonNode letter in (JsonArray)m_Content["mail"])
            {
                JsonObject mail = (JsonObject)letter.DeepClone();
                mail["player_id"] = data["player_id"].DeepClone();
                mail["createtime"] = Now();
                mail["is_accept"] = false;
                p.Mail.Add(mail);
            }
            m_Players.Add(p);
            return p;
        }

        Player FindByUdid(string udid)
        {
            return m_Players.Find(x => x.Udid != null && x.Udid == udid);
        }

        static string Now()
        {
            return Time(DateTime.Now);
        }

        static string Time(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        static DateTime ParseTime(JsonNode t)
        {
            return DateTime.ParseExact(t.ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>A field of the LevelTable row of that game level, as the client reads it.</summary>
        long Level(long level, string field)
        {
            foreach (XElement row in m_LevelTable.Elements())
            {
                if ((long)row.Element("m_ID") == level)
                {
                    return (long)row.Element(field);
                }
            }
            return 0;
        }

        static JsonObject Ok(JsonNode data)
        {
            return new JsonObject { ["result"] = 0, ["error"] = "", ["data"] = data };
        }

        static JsonObject Fail(int result, string error)
        {
            return new JsonObject { ["result"] = result, ["error"] = error };
        }

        static JsonNode Load(string name)
        {
            using (Stream s = typeof(Server).Assembly.GetManifestResourceStream(name))
            using (StreamReader r = new StreamReader(s, Encoding.UTF8))
            {
                return JsonNode.Parse(r.ReadToEnd(), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            }
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            // Runs on a pool thread: a failure here (a closed listener, a route's fault) is reported, not fatal to the process.
            try
            {
                Reply(ctx);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: " + ctx.Request.Url.AbsolutePath + ": " + e.Message);
                ctx.Response.Abort();
            }
        }

        void Reply(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string text;
            lock (m_Gate)
            {
                text = Answer(path, ctx.Request.HttpMethod, body, ctx.Request.QueryString["token"], ctx.Request.QueryString["connect_id"]);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = path == DailyPage ? "text/html; charset=utf-8" : "text/plain; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        string Answer(string path, string method, string body, string queryToken, string queryConnect)
        {
            if (path.StartsWith(ChatPaths))
            {
                return Chat(path, body);
            }
            if (path == DailyPage)
            {
                return (string)m_Content["daily_page"];
            }
            if (path == "/client/version/")
            {
                // base64 of the version as a JSON string, which the client compares with VerInfo.m_Version.
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonValue.Create((string)m_Content["version"]).ToJsonString()));
            }

            JsonObject q = null;
            if (method == "POST")
            {
                try
                {
                    q = JsonNode.Parse(body) as JsonObject;
                }
                catch (JsonException)
                {
                }
            }
            else
            {
                q = new JsonObject { ["token"] = queryToken, ["connect_id"] = queryConnect };
            }
            q = q ?? new JsonObject();

            JsonObject reply;
            Player p = null;
            string token = q["token"] == null ? null : q["token"].ToString();
            if (token != null)
            {
                m_ByToken.TryGetValue(token, out p);
            }
            Func<Player, JsonObject, JsonObject> route;
            if (!m_Routes.TryGetValue(path, out route))
            {
                reply = Fail(1, "unknown path " + path);
            }
            else if (p == null && !OpenPaths.Contains(path))
            {
                reply = token != null && m_ReplacedTokens.Contains(token) ? Fail(109, "logged in on another device") : Fail(103, "token out of date");
            }
            else
            {
                reply = route(p, q);
            }

            string json = reply.ToJsonString(Options);
            if (path == "/server/list/")
            {
                return json;
            }
            if (EncryptedPaths.Contains(path))
            {
                return "1111" + Des.Encrypt(json, DesKey);
            }
            return "0000" + json;
        }
    }
}
