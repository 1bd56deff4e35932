using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // Jobs from the start — raid another town (J21), raid tutorials (J22), inbox and replays (J23).
    public class RaidJobsTests
    {

        [Fact]
        public void J21_RaidSearchesNextReleasesTheLockPlacesTroopsAndPostsTheReport()
        {
            string data = Directory.CreateTempSubdirectory("j21").FullName;
            string output = HostRun.InTown("j21-raid.txt", data);
            int next = output.IndexOf("[Input] send UIEventProxy Dispatch_RaidNextRequested");
            int results = output.IndexOf("[Host] screen RaidResults");
            Assert.Contains("SERVER GET /gamedata/raid -> 200\nSERVER GET /gamedata/raid/account/900001 -> 200\n[Host] WorldLoaded in Raid mode", output.Substring(0, next));
            Assert.Contains("SERVER PUT /gamedata/raid/account/900001 -> 200\nSERVER GET /gamedata/raid/account/900001 -> 200", output.Substring(next));
            Assert.True(results > next);
            Assert.Contains("SERVER POST /gamedata/raid/results/account/900001 -> 200", output.Substring(results));
            Assert.Contains("[Host] WorldLoaded in Build mode", output.Substring(results));

            // The report the server keeps: the troops placed by the taps were spent, the rest went home.
            JsonObject raid = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "server-raids.json"))).AsArray().Single().AsObject();
            Assert.Equal("900001", (string)raid["RaideeId"]);
            Assert.Equal(1, (int)raid["Expended"]["Hero Female"]["1"]);
            Assert.Equal(2, (int)raid["Expended"]["AmmoGuy"]["1"]);
            Assert.Equal(2, (int)raid["Expended"]["SteelGuy"]["1"]);
            Assert.NotEmpty((string)raid["Replay"]);
        }

        [Fact]
        public void J21_ARaidThatIsNotWonEndsWhenItsTimeRunsOut()
        {
            // One looter placed outside the east wall takes nothing; the raid's time ("Raid Time", 180 s: 5400 frames) ends it.
            const string raid = "send HeroHud OnMissionButtonPressed\nframes 10\nsend PlayNowScreen/RaidButton OnClick\nframes 200\nsend UIEventProxy Dispatch_RaidStartRequested\nframes 30\n"
                + "send UIEventProxy Dispatch_RaidTroopToolButtonSelected AmmoGuy\ntap 861 713\nframes 5000\nframes 2000\n";
            string output = HostRun.Run(HostRun.Job("town.txt") + raid);
            int late = output.IndexOf("[Input] frames 2000");
            Assert.DoesNotContain("[Host] screen RaidResults", output.Substring(0, late));
            Assert.Matches(@"\[Host\] screen RaidResults[\s\S]*SERVER POST /gamedata/raid/results/account/900001 -> 200", output.Substring(late));
            Assert.Contains("ammo +0 (", output);
        }

        [Fact]
        public void J21_TooLittleAmmoOrRaidsStillLockedMakeNoSearch()
        {
            const string raid = "send HeroHud OnMissionButtonPressed\nframes 10\nsend PlayNowScreen/RaidButton OnClick\nframes 60\nquit\n";
            string poor = HostRun.Run(HostRun.Job("relogin.txt").Replace("quit\n", raid), HostRun.SeededTown(w => w["resources"][0] = 5));
            Assert.Contains("[Host] screen PopupInsufficientResources", poor);
            Assert.DoesNotContain("/gamedata/raid ", poor);

            // Before the tutorial gives the raid hero: the play screen greys its raid button (showing what it requires), so the press does nothing.
            string fresh = HostRun.Run(HostRun.Job("relogin.txt").Replace("quit\n", raid), HostRun.SeededTown(w => w["raidhero"]["level"] = 0));
            Assert.Contains("[Host] screen PlayNowScreen", fresh);
            Assert.DoesNotContain("/gamedata/raid ", fresh);
            Assert.DoesNotContain("PopupInsufficientResources", fresh);
        }
    

        [Fact]
        public void J22_PlayNowAfterTheFirstSessionRunsTheIntroThenTheMainTutorialRaidOnTheStaticTownsWithoutLoggingThem()
        {
            string data = Directory.CreateTempSubdirectory("j22").FullName;
            string output = HostRun.InTown("j22-raid-tutorial.txt", data);
            string play = output.Substring(output.IndexOf("[Input] send HeroHud OnMissionButtonPressed"));
            Assert.Contains("[Host] screen PlayNowScreen", play);
            Assert.Contains("SERVER GET /gamedata/static/RaidTutorial01 -> 200", play);
            // The looters wreck the factories and leave: the intro raid ends and posts its report (logRaid:false, so no raidee account is needed).
            string intro = play.Substring(play.IndexOf("[Host] WorldLoaded in RaidTutorialIntro mode"));
            Assert.Contains("[Host] screen RaidResults\nSERVER POST /gamedata/raid/results/account/RaidTutorial01 -> 200", intro);
            // Back in build mode the script switches to the main tutorial raid, which ends the same way.
            string main = intro.Substring(intro.IndexOf("[Host] WorldLoaded in Build mode"));
            Assert.Contains("SERVER GET /gamedata/static/RaidTutorial02 -> 200\n[Host] WorldLoaded in RaidTutorialMain mode", main);
            Assert.Contains("[Host] screen RaidResults\nSERVER POST /gamedata/raid/results/account/RaidTutorial02 -> 200", main);
            // A fixed town: no opponent search; and neither raid is kept in the server's raid log.
            Assert.DoesNotContain("/gamedata/raid ", output);
            Assert.Empty(JsonNode.Parse(File.ReadAllText(Path.Combine(data, "server-raids.json"))).AsArray());
        }

        [Fact]
        public void J23_TheRaidedAccountSeesTheMissedAttackTheInboxAndReplaysTheStoredRaid()
        {
            string data = Directory.CreateTempSubdirectory("j23").FullName;
            string raided = HostRun.InTown("j21-raid.txt", data);
            JsonNode raid = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "server-raids.json"))).AsArray().Single();
            string raidId = (string)raid["RaidId"];
            // The device's prefs now hold the raided account (the rival), which logs in next.
            UnityEngine.Player.PersistentDataPath = Path.Combine(data, "player");
            UnityEngine.PlayerPrefs.Reload();
            EncryptedPlayerPrefs<SundownEncryptionManager>.ClearCache();
            SundownEncryptedPlayerPrefs.SetAccountId("900001");
            SundownEncryptedPlayerPrefs.SetPassKey("rival-passkey");
            UnityEngine.PlayerPrefs.Save();

            string output = HostRun.Run(HostRun.Job("j23-inbox.txt"), data);
            Assert.Contains("SERVER GET /gamedata/raid/log/account/900001 -> 200\nSERVER GET /user/name -> 200\nSERVER GET /gamedata/raid/replay/status -> 200", output);
            Assert.DoesNotContain("no active object at MissedAttacks", output);
            string inbox = output.Substring(output.IndexOf("[Host] screen InboxScreen"));
            Assert.Contains("SERVER GET /gamedata/raid/results/" + raidId + " -> 200", inbox);
            string replay = inbox.Substring(inbox.IndexOf("[Host] WorldLoaded in RaidReplay mode"));
            Assert.Contains("[Host] screen RaidResults", replay);
            Assert.Contains("[Host] WorldLoaded in Build mode", replay);
            Assert.DoesNotContain("Exception", output);

            // Re-simulated from the recorded seed, frame and placements, the replay ends as the raid did: its results
            // screen shows what the raider's showed, the resources the raid report posted (what the looters took
            // varies with the seed and the frame count, as in the game).
            string results = Regex.Match(raided, @"\[Host\] raid results: .*").Value;
            Assert.Contains($": ammo +{raid["Raided"][0]} (", results);
            Assert.Contains($", steel +{raid["Raided"][1]} (", results);
            Assert.Contains(results + "\n", replay);
        }
    }
}
