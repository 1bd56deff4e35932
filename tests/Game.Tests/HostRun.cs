using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>Runs the start (host/) in-process with an input file from jobs/ and returns what it printed.</summary>
    static class HostRun
    {
        public static string Job(string file) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "jobs", file));

        /// <summary>Runs the given input; data keeps the player's data and the server's accounts between runs.</summary>
        public static string Run(string input, string data = null)
        {
            data ??= Directory.CreateTempSubdirectory("job").FullName;
            string inputFile = Path.Combine(data, "input.txt");
            File.WriteAllText(inputFile, input);
            StringWriter output = new StringWriter();
            Assert.Equal(0, Host.Program.Run(new[] { "--data", data, inputFile }, output));
            return output.ToString();
        }

        /// <summary>Logs in a new account, reaches the town (jobs/town.txt), then runs the job's input file.</summary>
        public static string InTown(string jobFile, string data = null)
        {
            string output = Run(Job("town.txt") + Job(jobFile), data);
            Assert.Contains("[Host] WorldLoaded", output);
            return output;
        }
    }
}
