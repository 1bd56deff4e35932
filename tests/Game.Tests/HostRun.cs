using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>Runs the start (host/) in-process with an input file from jobs/ and returns what it printed.</summary>
    static class HostRun
    {
        public static string Job(string file) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "jobs", file));

        /// <summary>Runs the given input; data keeps the player's data and the server's accounts between runs; options go to the host.</summary>
        public static string Run(string input, string data = null, params string[] options)
        {
            data ??= Directory.CreateTempSubdirectory("job").FullName;
            string inputFile = Path.Combine(data, "input.txt");
            File.WriteAllText(inputFile, input);
            StringWriter output = new StringWriter();
            Assert.Equal(0, Host.Program.Run(new[] { "--data", data }.Concat(options).Append(inputFile).ToArray(), output));
            return output.ToString();
        }

        /// <summary>Logs in a new account, reaches the town (jobs/town.txt), then runs the job's input file.</summary>
        public static string InTown(string jobFile, string data = null)
        {
            string output = Run(Job("town.txt") + Job(jobFile), data);
            Assert.Contains("[Host] WorldLoaded", output);
            return output;
        }

        /// <summary>A new account reaches the town once; then its town as the server keeps it is changed (the data folder to run the job in).</summary>
        public static string SeededTown(Action<JsonObject> change)
        {
            string data = Directory.CreateTempSubdirectory("job").FullName, file = Path.Combine(data, "server-accounts.json");
            Run(Job("town.txt") + "quit\n", data);
            JsonArray accounts = JsonNode.Parse(File.ReadAllText(file)).AsArray();
            change(accounts.Single(a => (string)a["id"] != "900001")["world"].AsObject());
            File.WriteAllText(file, accounts.ToJsonString());
            return data;
        }

        /// <summary>The town the server stand-in keeps for the run's account (not the rival's).</summary>
        public static JsonObject StoredTown(string data) =>
            JsonNode.Parse(File.ReadAllText(Path.Combine(data, "server-accounts.json"))).AsArray().Single(a => (string)a["id"] != "900001")["world"].AsObject();

        public static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;
    }
}
