// Stand-in for the game's server. An HttpListener on 127.0.0.1 at the port of Resources/config.
// ServerRequest sends every call as an HTTP POST to /get|/post|/put|/delete + path with a JSON body
// and the session id in X-ETERNAL-SID; this answers each path src sends from what it
// holds and what it was sent, with the status codes src tells apart (200, 401, 403, 404, 409).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using static GameServer.ServerData;

namespace GameServer
{
    public class LocalGameServer
    {
        public ServerData Data { get; private set; }

        HttpListener mListener;
        readonly object mGate = new object();

        class Request
        {
            public string Verb, Path;
            public string[] Args;
            public JsonObject Body;
            public Session Session;
            public Account Account;
        }

        class Reply
        {
            public int Status = 200;
            public string Text, Type = "application/json";
        }

        /// <summary>Reads the port from the host of the config text's "Prod" section ("127.0.0.1:18080").</summary>
        public static int ConfigPort(string configText)
        {
            string host = ServerData.S(JsonNode.Parse(configText)["Prod"]?["host"]);
            int colon = host.LastIndexOf(':');
            return colon < 0 ? 80 : int.Parse(host.Substring(colon + 1));
        }

        public void Start(int port, string dataFolder)
        {
            Data = new ServerData();
            Data.Load(dataFolder);
            mListener = new HttpListener();
            mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            mListener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            HttpListener listener = mListener;
            mListener = null;
            if (listener != null) listener.Close();
        }

        async Task Listen()
        {
            HttpListener listener = mListener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { break; }
                lock (mGate) Serve(context);
            }
        }

        /// <summary>One line per request ("SERVER GET /gameVersion -> 200") and per transaction.</summary>
        void Log(string line)
        {
            Console.WriteLine(line);
        }

        void Serve(HttpListenerContext context)
        {
            string url = context.Request.Url.AbsolutePath;
            int cut = url.IndexOf('/', 1);
            Request req = new Request { Verb = (cut < 0 ? url.Substring(1) : url.Substring(1, cut - 1)).ToUpperInvariant(), Path = cut < 0 ? "/" : Uri.UnescapeDataString(url.Substring(cut)) };
            Reply reply;
            try
            {
                reply = context.Request.HttpMethod != "POST" ? Error(405, "every request is a POST") : Route(req, context.Request);
            }
            catch (Exception e)
            {
                reply = Error(500, e.Message);
            }
            Log("SERVER " + req.Verb + " " + req.Path + " -> " + reply.Status);
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Text ?? "{}");
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.Type + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static Reply Json(JsonNode node) { return new Reply { Text = node.ToJsonString(Relaxed) }; }
        static Reply Text(string text) { return new Reply { Text = text, Type = "text/plain" }; }
        static Reply Error(int status, string message) { return new Reply { Status = status, Text = new JsonObject { ["errorMessage"] = message }.ToJsonString() }; }

        Reply Route(Request req, HttpListenerRequest http)
        {
            string body = new StreamReader(http.InputStream, Encoding.ASCII).ReadToEnd();
            try { req.Body = JsonNode.Parse(body.Length == 0 ? "{}" : body) as JsonObject; }
            catch (Exception) { req.Body = null; }
            if (req.Body == null) return Error(400, "body is not a JSON object");
            string sid = http.Headers["X-ETERNAL-SID"] ?? "";
            Session session;
            if (Data.Sessions.TryGetValue(sid, out session))
            {
                session.LastSeen = Now;
                req.Session = session;
                req.Account = Data.FindAccount(session.AccountId);
            }
            string[] segs = req.Path.Trim('/').Split('/');
            foreach (var route in Routes())
            {
                string[] pattern = route.Item2.Trim('/').Split('/');
                if (route.Item1 != req.Verb || pattern.Length != segs.Length) continue;
                if (pattern.Where((p, i) => p != "*" && p != segs[i]).Any()) continue;
                req.Args = segs.Where((s, i) => pattern[i] == "*").ToArray();
                if (route.Item3 && req.Account == null) return Error(401, "no valid session");
                return route.Item4(req);
            }
            return Error(404, "unknown path");
        }

        // Verb, path ("*" = one segment taken as an argument), needs a session, handler.
        IEnumerable<Tuple<string, string, bool, Func<Request, Reply>>> Routes()
        {
            Func<string, string, bool, Func<Request, Reply>, Tuple<string, string, bool, Func<Request, Reply>>> r = Tuple.Create;
            yield return r("GET", "/loc/*", false, q => Data.Loc.ContainsKey(q.Args[0]) ? Text(Data.Loc[q.Args[0]]) : Error(404, "no such language"));
            yield return r("GET", "/gameVersion", false, GameVersion);
            yield return r("POST", "/user", false, CreateUser);
            yield return r("POST", "/session", false, q => OpenSession(q, true));
            yield return r("POST", "/session/resume", false, q => OpenSession(q, false));
            yield return r("DELETE", "/session/*", false, CloseSession);
            yield return r("GET", "/definitionsv2", false, q => Crc(q, Data.Definitions) ? Json(new JsonObject { ["validCRC"] = true }) : new Reply { Text = Data.Definitions });
            yield return r("GET", "/profanitycrc", false, q => Json(new JsonObject { ["validCRC"] = Crc(q, Data.Profanity) }));
            yield return r("GET", "/profanity", false, q => Text(Data.Profanity));
            yield return r("GET", "/heartbeat", true, q => Json(new JsonObject { ["serverTime"] = Now }));
            yield return r("POST", "/gamedata/lock/play", true, PlayLock);
            yield return r("GET", "/gamedata/intro", true, q => Json(GameData(q.Account.Name, q.Account.Id, Data.StartingTown["world"])));
            yield return r("GET", "/missions/*", true, Missions);
            yield return r("POST", "/gamedata/account/*/transaction", true, PostTransactions);
            yield return r("GET", "/gamedata/raid", true, RaidCandidates);
            yield return r("GET", "/gamedata/raid/account/*", true, LockOpponent);
            yield return r("PUT", "/gamedata/raid/account/*", true, ReleaseOpponent);
            yield return r("POST", "/gamedata/raid/results/account/*", true, RaidReport);
            yield return r("GET", "/gamedata/raid/results/*", true, RaidResult);
            yield return r("GET", "/gamedata/raid/log/account/*", true, RaidLog);
            yield return r("GET", "/gamedata/raid/replay/status", true, ReplayStatus);
            yield return r("GET", "/gamedata/static/*", true, q => Data.StaticTowns.ContainsKey(q.Args[0]) ? Json(StaticTown(q.Args[0])) : Error(404, "no such static world"));
            yield return r("GET", "/user/name", true, UserNames);
            yield return r("POST", "/user/updatename/*", true, UpdateName);
            yield return r("GET", "/user/checkLinkedAccount/*", true, q => Json(new JsonObject { ["accountExisted"] = Data.Accounts.Any(a => a != q.Account && a.PersonaId != "" && a.PersonaId == q.Args[0]) }));
            yield return r("POST", "/user/linkAccount", true, LinkAccount);
            yield return r("POST", "/user/importAccount", true, ImportAccount);
        }

        /// <summary>True when the body's "crc" is the CRC-32 of the text as served (UTF-8), as LoginView computes it.</summary>
        static bool Crc(Request q, string text)
        {
            return q.Body["crc"] != null && S(q.Body["crc"]) == System.IO.Hashing.Crc32.HashToUInt32(Encoding.UTF8.GetBytes(text)).ToString();
        }

        Reply GameVersion(Request q)
        {
            long sent;
            long.TryParse(S(q.Body["client"]), out sent);
            long known = Math.Max(sent, L(Data.Versions["clientVersion"]));
            return Json(new JsonObject { ["clientVersion"] = known, ["minimalClientVersion"] = L(Data.Versions["minimalClientVersion"]), ["serverVersion"] = S(Data.Versions["serverVersion"]) });
        }

        Reply CreateUser(Request q)
        {
            string name = S(q.Body["accountName"]);
            Account account = Data.CreateAccount(name == "" ? "Player" : name, S(q.Body["personaid"]), S(q.Body["deviceId"]));
            return Json(new JsonObject { ["accountId"] = account.Id, ["passkey"] = account.Passkeys[0] });
        }

        Reply OpenSession(Request q, bool fresh)
        {
            Account account = Data.FindAccount(S(q.Body["accountId"]));
            if (account == null) return Error(404, "no such account");
            if (!account.Passkeys.Contains(S(q.Body["passkey"]))) return Error(401, "wrong passkey");
            string device = S(q.Body["deviceId"]);
            Session live = Data.LiveSession(account.Id);
            if (fresh && live != null && live.DeviceId != device) return Error(409, "account is in use on another device");
            Session session = Data.OpenSession(account, device);
            return Json(new JsonObject { ["accountId"] = account.Id, ["sessionId"] = session.Id, ["serverTime"] = Now });
        }

        Reply CloseSession(Request q)
        {
            if (!Data.Sessions.Remove(q.Args[0])) return Error(404, "no such session");
            return Json(new JsonObject { ["serverTime"] = Now });
        }

        Reply PlayLock(Request q)
        {
            RaidLock raid = Data.ActiveLock(q.Account.Id);
            if (raid != null) return new Reply { Status = 403, Text = new JsonObject { ["lockEnd"] = raid.Until, ["errorMessage"] = "town is being raided" }.ToJsonString() };
            q.Session.PlayLock = true;
            return Json(GameData(q.Account.Name, q.Account.Id, q.Account.World));
        }

        Reply Missions(Request q)
        {
            long level;
            if (!long.TryParse(q.Args[0], out level)) return Error(404, "bad bunker level");
            return Json(new JsonObject { ["missions"] = new JsonArray(Data.Missions.Where(m => L(m["Bunker"], 1) <= level + 1).Select(m => m.DeepClone()).ToArray()) });
        }

        Reply PostTransactions(Request q)
        {
            if (q.Args[0] != q.Account.Id) return Error(403, "not your town");
            JsonObject world = q.Account.World, responses = new JsonObject();
            world["nextId"] = Math.Max(L(world["nextId"]), L(q.Body["nextId"]));
            foreach (JsonObject t in (q.Body["transactions"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                JsonNode answer = Transactions.Apply(Data, q.Account, t);
                if (answer != null) responses[S(t["ID"])] = answer;
                Log("SERVER   TX " + S(t["type"]) + " #" + S(t["ID"]) + (L(t["EntityID"]) != 0 ? " entity " + S(t["EntityID"]) : "") + (answer != null ? " answered" : ""));
            }
            return Json(new JsonObject { ["responses"] = responses });
        }

        Reply RaidCandidates(Request q)
        {
            // A town this raider holds locked stays a candidate: the client releases it before the next lock.
            var ids = Data.Accounts.Where(a => a != q.Account && (Data.ActiveLock(a.Id) == null || Data.ActiveLock(a.Id).RaiderId == q.Account.Id) && !Data.InPlay(a.Id)).Select(a => (JsonNode)a.Id);
            return Json(new JsonObject { ["candidates"] = new JsonArray(ids.ToArray()) });
        }

        /// <summary>Loads an opponent for a raid: charges the search cost sent and locks the town for the raid's length.</summary>
        Reply LockOpponent(Request q)
        {
            Account target = Data.FindAccount(q.Args[0]);
            if (target == null) return Error(404, "no such account");
            RaidLock held = Data.ActiveLock(target.Id);
            if (target == q.Account || (held != null && held.RaiderId != q.Account.Id) || Data.InPlay(target.Id)) return Error(403, "town can't be raided now");
            Transactions.Apply(Data, q.Account, new JsonObject { ["type"] = "RaidSearch", ["resources"] = q.Body["resources"]?.DeepClone() });
            foreach (string old in Data.RaidLocks.Where(l => l.Value.RaiderId == q.Account.Id).Select(l => l.Key).ToList()) Data.RaidLocks.Remove(old);
            Data.RaidLocks[target.Id] = new RaidLock { RaiderId = q.Account.Id, Start = Now, Until = Now + Data.RaidLockSeconds, WorldAtStart = target.World.DeepClone().AsObject() };
            return Json(GameData(target.Name, target.Id, target.World));
        }

        Reply ReleaseOpponent(Request q)
        {
            RaidLock held;
            if (Data.RaidLocks.TryGetValue(q.Args[0], out held) && held.RaiderId == q.Account.Id) Data.RaidLocks.Remove(q.Args[0]);
            return Json(new JsonObject());
        }

        /// <summary>Settles a raid: the raider gains what was raided plus the bonus, the raidee loses what was raided, and the raid is logged unless "logRaid" is false.</summary>
        Reply RaidReport(Request q)
        {
            JsonObject b = q.Body, raider = q.Account.World;
            Account raidee = Data.FindAccount(q.Args[0]);
            bool logRaid = B(b["logRaid"], true);
            if (raidee == null && logRaid) return Error(404, "no such account");
            JsonArray raided = b["raidedResources"] as JsonArray ?? new JsonArray(), bonus = b["bonusResources"] as JsonArray ?? new JsonArray();
            JsonArray gain = new JsonArray(), loss = new JsonArray();
            for (int i = 0; i < raided.Count; i++)
            {
                gain.Add(L(raided[i]) + (i < bonus.Count ? L(bonus[i]) : 0));
                loss.Add(-L(raided[i]));
            }
            Transactions.Apply(Data, q.Account, new JsonObject { ["type"] = "RaidReport", ["resources"] = gain });
            Transactions.Add(raider, "accountXP", L(b["xp"]));
            if (!logRaid) return Json(new JsonObject());
            Transactions.Count(Transactions.Obj(raider, "army"), b["expendedUnits"] as JsonObject, -1);
            Transactions.Add(raider, "raids", 1);
            Transactions.Apply(Data, raidee, new JsonObject { ["type"] = "Raided", ["resources"] = loss });
            RaidLock held;
            JsonObject worldAtStart = Data.RaidLocks.TryGetValue(raidee.Id, out held) && held.RaiderId == q.Account.Id ? held.WorldAtStart : raidee.World;
            Data.RaidLocks.Remove(raidee.Id);
            JsonArray total = new JsonArray(gain.Select(n => (JsonNode)L(n)).ToArray());
            RaidRecord raid = new RaidRecord
            {
                RaidId = Guid.NewGuid().ToString("N"), RaiderId = q.Account.Id, RaideeId = raidee.Id, StartTime = L(b["startTime"], Now),
                Replay = S(b["replay"]), WorldJson = worldAtStart.ToJsonString(), Expended = (b["expendedUnits"] ?? new JsonObject()).DeepClone(),
                Remaining = (b["remainingReserves"] ?? new JsonObject()).DeepClone(), Raided = raided.DeepClone(), Total = total,
                ShieldBroken = B(b["extraData"]?["shieldBroken"])
            };
            Data.Raids.Add(raid);
            return Json(new JsonObject { ["raidId"] = raid.RaidId });
        }

        Reply RaidLog(Request q)
        {
            if (q.Args[0] != q.Account.Id) return Error(403, "not your log");
            long since = L(q.Body["lastSyncTime"]);
            Func<Func<RaidRecord, bool>, JsonArray> entries = which => new JsonArray(Data.Raids.Where(r => r.StartTime >= since && which(r)).Select(r => (JsonNode)new JsonObject
            {
                ["raidId"] = r.RaidId, ["startTime"] = r.StartTime, ["raiderId"] = r.RaiderId, ["raideeId"] = r.RaideeId,
                ["expendedUnits"] = r.Expended.DeepClone(), ["remainingArmy"] = r.Remaining.DeepClone(),
                ["raidResources"] = r.Raided.DeepClone(), ["totalResources"] = r.Total.DeepClone(),
                ["extraData"] = new JsonObject { ["shieldBroken"] = r.ShieldBroken }.ToJsonString()
            }).ToArray());
            return Json(new JsonObject { ["offRaids"] = entries(r => r.RaiderId == q.Account.Id), ["defRaids"] = entries(r => r.RaideeId == q.Account.Id) });
        }

        Reply ReplayStatus(Request q)
        {
            JsonObject status = new JsonObject();
            foreach (JsonNode id in q.Body["raidIds"] as JsonArray ?? new JsonArray())
                status[S(id)] = Data.Raids.Any(r => r.RaidId == S(id) && r.Replay != "");
            return Json(new JsonObject { ["status"] = status });
        }

        Reply RaidResult(Request q)
        {
            RaidRecord r = Data.Raids.FirstOrDefault(x => x.RaidId == q.Args[0]);
            if (r == null || r.Replay == "") return Error(404, "no replay for this raid");
            return Json(new JsonObject { ["replayData"] = r.Replay, ["world"] = r.WorldJson, ["raidId"] = r.RaidId, ["raiderId"] = r.RaiderId, ["raideeId"] = r.RaideeId });
        }

        JsonObject StaticTown(string key)
        {
            JsonObject town = Data.StaticTowns[key];
            return GameData(S(town["username"]), S(town["accountId"]), town["world"]);
        }

        Reply UserNames(Request q)
        {
            JsonObject names = new JsonObject();
            foreach (JsonNode id in q.Body["accountIds"] as JsonArray ?? new JsonArray())
            {
                Account a = Data.FindAccount(S(id));
                if (a != null) names[a.Id] = a.Name;
            }
            return Json(new JsonObject { ["names"] = names });
        }

        Reply UpdateName(Request q)
        {
            if (q.Args[0] != q.Account.Id) return Error(403, "not your account");
            string name = S(q.Body["userName"]).Trim();
            if (name == "") return Error(400, "empty name");
            q.Account.Name = name;
            return Json(new JsonObject());
        }

        Reply LinkAccount(Request q)
        {
            string persona = S(q.Body["personaId"]);
            if (persona == "") return Error(400, "no persona");
            foreach (Account a in Data.Accounts.Where(a => a.PersonaId == persona)) a.PersonaId = "";
            q.Account.PersonaId = persona;
            return Json(new JsonObject());
        }

        /// <summary>Moves this device onto the account linked to the persona: the device's passkey opens it from now on.</summary>
        Reply ImportAccount(Request q)
        {
            string persona = S(q.Body["personaId"]);
            Account linked = Data.Accounts.FirstOrDefault(a => persona != "" && a.PersonaId == persona);
            if (linked == null) return Error(404, "no account is linked to this persona");
            foreach (string key in q.Account.Passkeys.Where(k => !linked.Passkeys.Contains(k)).ToList()) linked.Passkeys.Add(key);
            return Json(new JsonObject { ["accountId"] = linked.Id });
        }
    }
}
