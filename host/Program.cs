// The start: does the Unity player's part. It starts the server stand-in, registers a builder for each
// scene the code loads (Scenes.cs), loads build index 0 and runs the player loop, reading one input
// command a line from a file or stdin. Debug.Log* output and the server's request lines go to the output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args) => Run(args, Console.Out);

        /// <summary>
        /// Runs the start: `[--data DIR] [--development] [INPUT]` (--development: the player as a development build). DIR holds the device's player data (DIR/player) and the
        /// server's accounts and raid reports (DIR/server-accounts.json, server-raids.json), so a second run with the same DIR logs in to the
        /// same account; without it a fresh temp folder is used. INPUT is a command file (stdin when none).
        /// Everything printed goes to output. Returns 0, or 1 on bad arguments.
        /// </summary>
        public static int Run(string[] args, TextWriter output)
        {
            string dataDir = null, inputFile = null;
            bool development = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
                else if (args[i] == "--development") development = true;
                else if (inputFile == null && !args[i].StartsWith("--")) inputFile = args[i];
                else { output.WriteLine("usage: Host [--data DIR] [--development] [INPUT]"); return 1; }
            }
            dataDir = Path.GetFullPath(dataDir ?? Directory.CreateTempSubdirectory("town").FullName);
            TextWriter console = Console.Out;
            Console.SetOut(output);
            LocalGameServer server = new LocalGameServer();
            string accounts = Path.Combine(dataDir, "server-accounts.json"), raids = Path.Combine(dataDir, "server-raids.json");
            try
            {
                string root = RepoRoot();
                Player.Reset();
                Player.DevelopmentBuild = development;
                World.FrameCount = World.RealFrameCount = 0; // a new process: the game's frame counters start at 0
                Player.PersistentDataPath = Path.Combine(dataDir, "player");
                Player.ResourcesPath = Path.Combine(root, "Resources");
                Player.StreamingAssetsPath = Path.Combine(root, "StreamingAssets");
                Directory.CreateDirectory(Player.PersistentDataPath);
                PlayerPrefs.Reload();
                EncryptedPlayerPrefs<SundownEncryptionManager>.ClearCache();

                server.Start(LocalGameServer.ConfigPort(File.ReadAllText(Path.Combine(root, "Resources", "config.json"))), Path.Combine(root, "data"));
                LoadAccounts(server.Data, accounts);
                if (File.Exists(raids)) server.Data.Raids.AddRange(System.Text.Json.JsonSerializer.Deserialize<List<RaidRecord>>(File.ReadAllText(raids), Fields));
                Scenes.Register(root);
                Console.WriteLine("[Host] player data " + Player.PersistentDataPath);
                Application.LoadLevel(0);

                using (TextReader input = inputFile != null ? new StreamReader(inputFile) : Console.In)
                {
                    string line;
                    while (!Player.QuitRequested && (line = input.ReadLine()) != null)
                        try { if (!Command(line.Trim())) break; }
                        catch (Exception e) { Console.WriteLine("[Host] " + line.Trim() + ": " + e); }
                }
                Player.Shutdown();
            }
            finally
            {
                if (server.Data != null) SaveAccounts(server.Data, accounts);
                if (server.Data != null) File.WriteAllText(raids, System.Text.Json.JsonSerializer.Serialize(server.Data.Raids, Fields));
                server.Stop();
                // The player's process ends: the file the game keeps open (the telemetry cache) is closed.
                if (UnityEngine.Object.FindObjectOfType<SundownTelemetryManager>() is SundownTelemetryManager telemetry)
                    ((FileStream)typeof(Telemetry.TelemetryManager<SundownTelemetryManager>).GetField("mCacheFile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(telemetry))?.Dispose();
                Player.Reset();
                Console.SetOut(console);
            }
            return 0;
        }

        /// <summary>The folder holding Resources/ and data/: up from the working folder, else beside this source file's folder.</summary>
        static string RepoRoot([CallerFilePath] string source = "")
        {
            for (string d = Directory.GetCurrentDirectory(); d != null; d = Path.GetDirectoryName(d))
                if (File.Exists(Path.Combine(d, "Resources", "config.json")) && Directory.Exists(Path.Combine(d, "data"))) return d;
            return Path.GetDirectoryName(Path.GetDirectoryName(source));
        }

        // ---- input commands ----

        /// <summary>Runs one input line; a word may be quoted ("UI Root/Camera"). False on quit.</summary>
        static bool Command(string line)
        {
            string[] p = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            if (p.Length == 0 || p[0].StartsWith("#")) return true;
            Console.WriteLine("[Input] " + line);
            string rest = p.Length > 3 ? string.Join(" ", p.Skip(3)) : null;
            switch (p[0])
            {
                case "frames": Frames(int.Parse(p[1])); break;
                case "tap": Touch(F(p[1]), F(p[2]), F(p[1]), F(p[2])); break;
                case "drag": Touch(F(p[1]), F(p[2]), F(p[3]), F(p[4])); break;
                case "pinch": Pinch(F(p[1]), F(p[2]), F(p[3]), F(p[4])); break;
                case "send": Send(p[1], p[2], rest); break;
                case "text": Text(p[1], string.Join(" ", p.Skip(2))); break;
                case "pause": Pause(double.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                case "wait": Wait(double.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                case "quit": return false;
                default: Console.WriteLine("[Host] unknown command: " + line); break;
            }
            return true;
        }

        static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

        static void Frames(int n)
        {
            for (int i = 0; i < n && !Player.QuitRequested; i++)
            {
                WaitForReply();
                Player.Frame();
            }
        }

        /// <summary>A finger (and the mouse) down at (x1,y1), moved in steps to (x2,y2), and up: a tap when both points are the same.</summary>
        static void Touch(float x1, float y1, float x2, float y2)
        {
            const int steps = 5;
            for (int i = 0; i <= steps + 1; i++)
            {
                float t = Math.Min(i, steps) / (float)steps;
                Vector3 pos = new Vector3(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t, 0);
                bool up = i == steps + 1;
                Player.SetMouse(pos, !up);
                Player.SetTouches(new UnityEngine.Touch { position = pos, phase = i == 0 ? TouchPhase.Began : up ? TouchPhase.Ended : TouchPhase.Moved });
                if (i == 0) UICamera.Press(pos.x, pos.y);
                else if (up) UICamera.Release(pos.x, pos.y);
                else UICamera.Move(pos.x, pos.y);
                Frames(1);
                if (x1 == x2 && y1 == y2 && i == 0) i = steps;
            }
            Player.SetTouches();
            Frames(1);
        }

        /// <summary>Two fingers about (x,y), moved from FROM to TO pixels apart, and lifted: a pinch. Prints the main camera's size before and after.</summary>
        static void Pinch(float x, float y, float from, float to)
        {
            const int steps = 5;
            float size = Camera.main.orthographicSize;
            for (int i = 0; i <= steps; i++)
            {
                float half = (from + (to - from) * i / steps) / 2;
                TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
                Player.SetTouches(new UnityEngine.Touch { position = new Vector2(x - half, y), phase = phase }, new UnityEngine.Touch { position = new Vector2(x + half, y), phase = phase });
                if (i == 0) UICamera.Press(x - half, y); // the first finger's touch through UICamera
                else UICamera.Move(x - half, y);
                Frames(1);
            }
            UICamera.Release(x - to / 2, y);
            Player.SetTouches();
            Frames(1);
            Console.WriteLine("[Host] camera size " + size.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " -> " + Camera.main.orthographicSize.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>What a prefab's button or event delegate does: SendMessage to the object at path, the argument converted to the receiver's parameter type.</summary>
        static void Send(string path, string method, string arg)
        {
            GameObject go = Find(path);
            if (go == null) { Console.WriteLine("[Host] no active object at " + path); return; }
            object value = arg;
            MethodInfo m = go.GetComponents<MonoBehaviour>().SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
            if (arg != null && m != null && m.GetParameters()[0].ParameterType != typeof(string))
                value = Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            go.SendMessage(method, value);
            Frames(1);
        }

        /// <summary>GameObject.Find, or with a last part ending in [N] the N-th (from 1) active object the path without it matches, in the order they were made.</summary>
        static GameObject Find(string path)
        {
            Match m = Regex.Match(path, @"^(.*)\[(\d+)\]$");
            if (!m.Success) return GameObject.Find(path);
            string[] parts = m.Groups[1].Value.Split('/');
            return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t =>
            {
                for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                    if (parts[i].Length == 0 && i == 0) return t == null;
                    else if (t == null || t.name != parts[i]) return false;
                return true;
            }).Skip(int.Parse(m.Groups[2].Value) - 1).FirstOrDefault()?.gameObject;
        }

        /// <summary>Types into the UIInput at path and ends the typing (the keyboard's Done).</summary>
        static void Text(string path, string text)
        {
            UIInput input = Find(path)?.GetComponent<UIInput>();
            if (input == null) { Console.WriteLine("[Host] no UIInput at " + path); return; }
            input.isSelected = true;
            input.value = text;
            input.Submit();
            input.RemoveFocus();
            Frames(1);
        }

        static readonly Type sClock = typeof(World).Assembly.GetType("ServerClock");

        /// <summary>Time passes in the town: the game's clock (ServerClock, read from the device's clock) moved on by the given seconds, then one frame.</summary>
        static void Wait(double seconds)
        {
            DateTime now = (DateTime)sClock.GetMethod("ToServerTime").Invoke(null, new object[] { DateTime.UtcNow });
            sClock.GetProperty("ServerTimeStamp").SetValue(null, now.AddSeconds(seconds));
            Frames(1);
        }

        static readonly FieldInfo sPausedAt = typeof(PauseManager).GetField("mPausedDateTime", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The app in the background for the given seconds: OnApplicationPause(true), the clock PauseManager reads moved on, OnApplicationPause(false).</summary>
        static void Pause(double seconds)
        {
            Player.Pause(true);
            foreach (PauseManager m in UnityEngine.Object.FindObjectsOfType<PauseManager>()) sPausedAt.SetValue(m, ((DateTime)sPausedAt.GetValue(m)).AddSeconds(-seconds));
            Player.Pause(false);
            Frames(1);
        }

        // ---- the network: a frame waits for the reply the request queue is waiting for, so runs repeat ----

        static readonly FieldInfo sRequests = typeof(ServerRequestManager).GetField("mRequests", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo sFinished = typeof(BestHTTP.HTTPManager).GetField("sFinished", BindingFlags.Static | BindingFlags.NonPublic);

        static void WaitForReply()
        {
            ServerRequestManager manager = ServerRequestManager.Instance;
            if (manager == null || !((List<ServerRequest>)sRequests.GetValue(manager)).Any(r => r.RequestState == ServerRequest.State.IN_POGRESS)) return;
            ICollection finished = (ICollection)sFinished.GetValue(null);
            Stopwatch watch = Stopwatch.StartNew();
            while (finished.Count == 0 && watch.ElapsedMilliseconds < 10000) System.Threading.Thread.Sleep(1);
        }

        // ---- the server's accounts, kept beside the player data between runs ----

        // The raid reports the server was sent (DIR/server-raids.json), so a later run's raid log and replays have them.
        static readonly System.Text.Json.JsonSerializerOptions Fields = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        static void LoadAccounts(ServerData data, string file)
        {
            if (!File.Exists(file)) return;
            foreach (JsonNode a in JsonNode.Parse(File.ReadAllText(file)).AsArray())
            {
                Account account = new Account { Id = (string)a["id"], Name = (string)a["name"], PersonaId = (string)a["personaId"], DeviceId = (string)a["deviceId"], World = a["world"].AsObject().DeepClone().AsObject() };
                account.Passkeys.AddRange(a["passkeys"].AsArray().Select(k => (string)k));
                data.Accounts.RemoveAll(x => x.Id == account.Id);
                data.Accounts.Add(account);
            }
        }

        static void SaveAccounts(ServerData data, string file)
        {
            JsonArray list = new JsonArray(data.Accounts.Select(a => (JsonNode)new JsonObject
            {
                ["id"] = a.Id, ["name"] = a.Name, ["personaId"] = a.PersonaId, ["deviceId"] = a.DeviceId,
                ["passkeys"] = new JsonArray(a.Passkeys.Select(k => (JsonNode)k).ToArray()), ["world"] = a.World.DeepClone()
            }).ToArray());
            File.WriteAllText(file, list.ToJsonString());
        }
    }
}
