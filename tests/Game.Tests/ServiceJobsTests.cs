/*
 * Runs the host through Facebook linking and import, local notifications and telemetry, and checks
 * the server requests, notices and tracking lines in the log. Between runs the tests change the
 * data folder (they delete the player prefs, or write a telemetry cache) to act out a new device
 * or a cached event.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Telemetry;
using Xunit;

namespace Game.Tests
{
    // Jobs from the start — Facebook connect, link and import (J28), local notifications (J32),
    // telemetry (J33).
    public class ServiceJobsTests
    {
        [Fact]
        public void J28_FacebookLinksANewPersonaAndOnAnotherDeviceImportsItsAccountBackAtLogin()
        {
            string data = Directory.CreateTempSubdirectory("j28").FullName;
            string linked = HostRun.InTown("j28-facebook.txt", data);
            // The linked account's id is read from its first raid-log request.
            string id = Regex.Match(linked, @"raid/log/account/(\d+)").Groups[1].Value;
            Assert.Matches(@"SERVER GET /user/checkLinkedAccount/\d+ -> 200", linked);
            Assert.Contains("SERVER POST /user/linkAccount -> 200", linked);
            Assert.DoesNotContain("importAccount", linked);

            // A new device (the server keeps its accounts): a new account, whose Facebook sign-in finds the persona taken.
            Directory.Delete(Path.Combine(data, "player"), true);
            // With the player folder deleted but the server's accounts kept, this run logs in as a
            // new device.
            string imported = HostRun.InTown("j28-import.txt", data);
            // Requiring a position above 0 also rules out -1, the value for a missing import.
            int import = imported.IndexOf("SERVER POST /user/importAccount -> 200");
            Assert.True(import > 0);
            Assert.DoesNotContain("linkAccount", imported);
            // The old account's data is requested only after the import.
            Assert.DoesNotContain("/account/" + id + "/", imported.Substring(0, import));
            Assert.Contains("SERVER GET /gamedata/raid/log/account/" + id + " -> 200", imported.Substring(import));
        }

        [Fact]
        public void J32_StartedWorkSchedulesItsNoticeInTheBackgroundAndNoneOnceNotificationsAreOff()
        {
            string output = HostRun.InTown("j32-notify.txt");
            Assert.Contains("SERVER   TX BuildingUpgrade", output);
            int off = output.IndexOf("[Input] send Settings OnToggleNotificationsPressed");
            // Only one notice is scheduled before the toggle and none after it.
            Assert.Equal(1, HostRun.Count(output.Substring(0, off), "Notification scheduled for"));
            Assert.Contains("Town Hall reached level 2", output.Substring(0, off));
            Assert.DoesNotContain("Notification scheduled", output.Substring(off));
        }

        [Fact]
        public void J33_LoginAndPlayEventsReachTrackingAndTheCachedEventsAreReadBack()
        {
            string data = Directory.CreateTempSubdirectory("j33").FullName;
            string output = HostRun.InTown("j33-telemetry.txt", data);
            Assert.Matches(@"TRACKING SYNERGYTRACKING::CUSTOM eventType=0;.* keyValue02=[^;]* - CreateAccount(;|\n)", output);
            Assert.Matches(@"TRACKING SYNERGYTRACKING::CUSTOM .*keyValue01=PurchasePCButton;.* keyValue03=1(;|\n)", output);
            string cache = Path.Combine(data, "player", "telemetry", "telemetry.dat");
            Assert.True(File.Exists(cache));

            // An event a session left in the cache is sent at the next start.
            TelemetryEvent left = new TelemetryEvent { Id = 1014, PoolId = TelemetryPoolId.TelemetryPoolAll, Category = "Build" };
            // Its parameter appears in the tracking line as keyValue01, which the last check
            // matches.
            left.Parameters.Add("Collected", "cached");
#pragma warning disable SYSLIB0011
            // Replaces the cache the run left with a list holding only this event.
            using (FileStream file = File.Create(cache)) new BinaryFormatter().Serialize(file, new List<TelemetryEvent> { left });
#pragma warning restore SYSLIB0011
            // The next start reads the cache and sends the event to tracking.
            Assert.Matches(@"TRACKING SYNERGYTRACKING::CUSTOM eventType=1014;.* keyValue01=cached(;|\n)", HostRun.Run(HostRun.Job("relogin.txt"), data));
        }
    }
}
