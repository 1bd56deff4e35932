/*
 * Runs the host through the tutorial scripts and the screens they lead to (naming, goals and
 * account level, store purchases, settings, rating the app), then checks the order of popups in
 * the log, the server's transactions, and what was stored in the server's accounts or the device
 * prefs. Some tests look up a marker's position and check that a popup appears before or after it.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs from the start — the tutorial scripts (J4) and the jobs they start: name yourself
    // (J20), objectives and account level (J26), rate the app (J29); store purchases (J25), settings
    // (J27), Facebook (J28), notifications (J32), telemetry (J33).
    public class ScriptJobsTests
    {
        /// <summary>
        /// The advisor popup must appear only after the goals list is opened, and the rate-app
        /// popup only after the advisor's OK.
        /// </summary>
        [Fact]
        public void J4_TheFirstSessionTutorialWaitsOnTheGoalsListRunsInOrderAndKeepsItsVariables()
        {
            string data = Directory.CreateTempSubdirectory("j04").FullName;
            string output = HostRun.InTown("j04-tutorial.txt", data);
            int opened = output.IndexOf("[Input] send ObjectiveHud OnObjectivesButtonPressed");
            Assert.DoesNotContain("[Host] screen PopupLower", output.Substring(0, opened));
            int advisor = output.IndexOf("[Host] screen PopupLower");
            int ok = output.IndexOf("[Input] send PopupLower OnOkPressed");
            Assert.True(opened < advisor && advisor < ok);
            Assert.DoesNotContain("[Host] screen PopupRateApp", output.Substring(0, ok));
            Assert.Contains("[Host] screen PopupRateApp", output.Substring(ok));
            Assert.Contains("SERVER   TX TutorialVariableUpdated", output);

            // The chain's variables were kept by the server: the next session doesn't run it again.
            string again = HostRun.Run(HostRun.Job("relogin.txt").Replace("quit", "") + HostRun.Job("j04-tutorial.txt"), data);
            // Every "quit" in the relogin job was removed, so the session goes straight on into
            // the tutorial input; the kept variables stop the advisor from appearing again.
            Assert.Contains("[Host] WorldLoaded", again);
            Assert.DoesNotContain("[Host] screen PopupLower", again);
        }

        [Fact]
        public void J20_ARefusedNameSaysSoAndAGoodOneIsPosted()
        {
            string data = Directory.CreateTempSubdirectory("j20").FullName;
            string output = HostRun.InTown("j20-name.txt", data);
            int good = output.IndexOf("[Input] text RenameBox Rosie");
            string refused = output.Substring(0, good);
            Assert.Equal(2, HostRun.Count(refused, "[Host] screen PopupGeneric"));  // the confirmation, then the refusal
            Assert.DoesNotContain("/user/updatename", refused);
            // The account id comes from the posted URL; if nothing matched it is empty and Single
            // throws.
            string id = Regex.Match(output.Substring(good), @"SERVER POST /user/updatename/(\d+) -> 200").Groups[1].Value;
            JsonArray accounts = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "server-accounts.json"))).AsArray();
            Assert.Equal("Rosie", (string)accounts.Single(a => (string)a["id"] == id)["name"]);
        }

        [Fact]
        public void J26_TheTutorialsGoalIsCompletedAndItsRewardClaimedOnce()
        {
            string output = HostRun.InTown("j26-objectives.txt");
            // Exactly one XP update and one level-up show that the reward was claimed only once.
            Assert.Equal(1, HostRun.Count(output, "SERVER   TX AccountXpUpdated"));
            Assert.Equal(1, HostRun.Count(output, "SERVER   TX AccountLevelUp"));
        }

        [Fact]
        public void J25_AnUnpaidPurchaseSaysSoAndGrantsNothingAPaidOneIsGranted()
        {
            string unpaid = HostRun.InTown("j25-buy-pc.txt");
            Assert.Contains("[Host] screen Store", unpaid);
            Assert.Contains("[Host] popup says: The purchase did not go through", unpaid);
            Assert.DoesNotContain("RequestPremiumCurrencyPurchase", unpaid);

            // PayPurchases is static, so finally sets it back to the unpaid default for the tests
            // that run after this one.
            NimbleBridge_MTX.PayPurchases = true;
            try
            {
                string paid = HostRun.InTown("j25-buy-pc.txt");
                Assert.Contains("SERVER   TX RequestPremiumCurrencyPurchase", paid);
                Assert.DoesNotContain("did not go through", paid);
            }
            finally { NimbleBridge_MTX.PayPurchases = false; }
        }

        [Fact]
        public void J27_SettingsTogglesAreKeptInThePrefsAndTheLegalPageOpens()
        {
            string data = Directory.CreateTempSubdirectory("j27").FullName;
            string output = HostRun.InTown("j27-settings.txt", data);
            Assert.Contains("[Host] screen Settings", output);
            Assert.Contains("[OpenURL] https://terms.invalid/eula", output);
            // Only plain prefs are read here, so pointing at the folder and reloading is enough.
            Player.PersistentDataPath = Path.Combine(data, "player");
            PlayerPrefs.Reload();
            Assert.Equal(1, PlayerPrefs.GetInt("MuteMusic"));
            Assert.Equal(1, PlayerPrefs.GetInt("MuteSFX"));
            // The default of 1 means a missing key would fail the check, so 0 shows the toggle was
            // written.
            Assert.Equal(0, PlayerPrefs.GetInt("NotificationsEnabled", 1));
            Assert.Equal(0, PlayerPrefs.GetInt("TelemetryEnabled", 1));
        }

        [Fact]
        public void J29_TheRateAppPopupsButtonOpensTheStoreAddress()
        {
            string output = HostRun.InTown("j29-rate.txt");
            Assert.Contains("[OpenURL] market://details", output);
        }
    }
}
