using System.IO;
using Xunit;

namespace Game.Tests
{
    // The start (J1, J2): a new account reaches the town, and a second run with the same
    // player data logs in to that account.
    public class StartTests
    {
        [Fact]
        public void NewAccountReachesTheTownAndTheSecondRunLogsInToIt()
        {
            string data = Directory.CreateTempSubdirectory("start").FullName;

            string first = HostRun.Run(HostRun.Job("town.txt") + "quit\n", data);
            foreach (string request in new[] { "GET /gameVersion", "POST /user", "POST /session", "GET /definitionsv2", "GET /profanity", "POST /gamedata/lock/play" })
                Assert.Contains("SERVER " + request + " -> 200", first);
            Assert.DoesNotContain("[Host] no active object", first);
            Assert.Contains("GooglePlayDownloader: the main expansion file is missing", first); // J1: no expansion file here, level 1 loads all the same
            Assert.Matches(@"\[Host\] WorldLoaded in Build mode: [1-9]\d* buildings", first);
            Assert.DoesNotContain("TX BuildingMove", first); // the starting town is placed as the game accepts it

            string second = HostRun.Run(HostRun.Job("relogin.txt"), data);
            Assert.DoesNotContain("POST /user", second);
            Assert.Contains("SERVER POST /session -> 200", second);
            Assert.Matches(@"\[Host\] WorldLoaded in Build mode: [1-9]\d* buildings", second);
        }
    }
}
