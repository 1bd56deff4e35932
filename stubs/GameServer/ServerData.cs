// Stand-in for the game's server: what it holds. Accounts, sessions, towns, raid locks and raid
// reports live in memory; the definitions, localization, profanity list, starting town, missions,
// static raid-tutorial towns and preset accounts are read from the data folder at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Account
    {
        public string Id, Name, PersonaId = "", DeviceId = "";
        public List<string> Passkeys = new List<string>();
        public JsonObject World;
    }

    public class Session
    {
        public string Id, AccountId, DeviceId;
        public long LastSeen;
        public bool PlayLock;
    }

    public class RaidLock
    {
        public string RaiderId;
        public long Start, Until;
        public JsonObject WorldAtStart;
    }

    public class RaidRecord
    {
        public string RaidId, RaiderId, RaideeId, Replay, WorldJson;
        public long StartTime;
        public JsonNode Expended, Remaining, Raided, Total;
        public bool ShieldBroken;
    }

    public class ServerData
    {
        public const int SessionIdleSeconds = 120;

        public string Definitions = "", Profanity = "";
        public JsonObject Versions = new JsonObject(), StartingTown = new JsonObject();
        public JsonArray Missions = new JsonArray();
        public Dictionary<string, string> Loc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, JsonObject> StaticTowns = new Dictionary<string, JsonObject>();
        public List<Account> Accounts = new List<Account>();
        public Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public Dictionary<string, RaidLock> RaidLocks = new Dictionary<string, RaidLock>();
        public List<RaidRecord> Raids = new List<RaidRecord>();
        public long RaidLockSeconds = 210;
        long mNextAccount = 100001;

        public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        public void Load(string folder)
        {
            Definitions = File.ReadAllText(Path.Combine(folder, "definitions.json"));
            Profanity = File.ReadAllText(Path.Combine(folder, "profanity.txt"));
            Versions = ReadObject(Path.Combine(folder, "version.json"));
            StartingTown = ReadObject(Path.Combine(folder, "town.json"));
            Missions = ReadObject(Path.Combine(folder, "missions.json"))["missions"].AsArray();
            foreach (string f in Files(folder, "loc", "*.txt"))
                Loc[Path.GetFileNameWithoutExtension(f)] = File.ReadAllText(f);
            foreach (string f in Files(folder, "static", "*.json"))
                StaticTowns[Path.GetFileNameWithoutExtension(f)] = ReadObject(f);
            foreach (string f in Files(folder, "accounts", "*.json"))
            {
                JsonObject a = ReadObject(f);
                Account account = new Account { Id = S(a["accountId"]), Name = S(a["username"]), World = a["world"].AsObject() };
                account.Passkeys.Add(S(a["passkey"]));
                Accounts.Add(account);
            }
            // The raid lock lasts as long as the client lets a raid run: preview plus raid time.
            JsonArray tuning = JsonNode.Parse(Definitions)["tuningvariables"]?.AsArray() ?? new JsonArray();
            Func<string, double, double> tune = (name, d) => tuning.Where(t => S(t["name"]) == name).Select(t => D(t["value"], d)).DefaultIfEmpty(d).First();
            RaidLockSeconds = (long)(tune("Raid Time", 180) + tune("Raid Preview Time", 30));
        }

        static IEnumerable<string> Files(string folder, string sub, string pattern)
        {
            string dir = Path.Combine(folder, sub);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, pattern).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        static JsonObject ReadObject(string path) { return JsonNode.Parse(File.ReadAllText(path)).AsObject(); }

        public Account CreateAccount(string name, string personaId, string deviceId)
        {
            while (FindAccount(mNextAccount.ToString()) != null) mNextAccount++;
            Account account = new Account { Id = (mNextAccount++).ToString(), Name = name, PersonaId = personaId ?? "", DeviceId = deviceId ?? "" };
            account.Passkeys.Add(Guid.NewGuid().ToString("N").Substring(0, 16));
            account.World = StartingTown["world"].DeepClone().AsObject();
            JsonObject hero = account.World["hero"] as JsonObject;
            if (hero != null) hero["timestamp"] = Now;
            Accounts.Add(account);
            return account;
        }

        public Account FindAccount(string id) { return Accounts.FirstOrDefault(a => a.Id == id); }

        public Session OpenSession(Account account, string deviceId)
        {
            foreach (string old in Sessions.Values.Where(s => s.AccountId == account.Id).Select(s => s.Id).ToList())
                Sessions.Remove(old);
            Session session = new Session { Id = Guid.NewGuid().ToString("N"), AccountId = account.Id, DeviceId = deviceId ?? "", LastSeen = Now };
            Sessions[session.Id] = session;
            return session;
        }

        public Session LiveSession(string accountId)
        {
            return Sessions.Values.FirstOrDefault(s => s.AccountId == accountId && Now - s.LastSeen < SessionIdleSeconds);
        }

        public bool InPlay(string accountId)
        {
            Session s = LiveSession(accountId);
            return s != null && s.PlayLock;
        }

        public RaidLock ActiveLock(string accountId)
        {
            RaidLock l;
            return RaidLocks.TryGetValue(accountId, out l) && l.Until > Now ? l : null;
        }

        /// <summary>The game-data document every town request answers with: server time, owner and world.</summary>
        public static JsonObject GameData(string username, string accountId, JsonNode world)
        {
            long now = Now;
            return new JsonObject { ["serverTime"] = now, ["timestamp"] = now, ["username"] = username, ["accountId"] = accountId, ["world"] = world.DeepClone() };
        }

        public static string S(JsonNode n) { return n == null ? "" : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString(); }

        public static double D(JsonNode n, double d = 0)
        {
            JsonValue v = n as JsonValue;
            double x;
            if (v == null) return d;
            switch (v.GetValueKind())
            {
                case JsonValueKind.Number: return double.Parse(v.ToJsonString(), CultureInfo.InvariantCulture);
                case JsonValueKind.String: return double.TryParse(v.GetValue<string>(), NumberStyles.Float, CultureInfo.InvariantCulture, out x) ? x : d;
                case JsonValueKind.True: return 1;
                case JsonValueKind.False: return 0;
            }
            return d;
        }

        public static long L(JsonNode n, long d = 0) { return (long)Math.Round(D(n, d)); }

        public static bool B(JsonNode n, bool d = false)
        {
            bool b;
            if (n is JsonValue v && v.GetValueKind() == JsonValueKind.String) return bool.TryParse(v.GetValue<string>(), out b) ? b : d;
            return D(n, d ? 1 : 0) != 0;
        }
    }
}
