/*
 * Runs the host on login-related input jobs and checks its printed log, splitting the output at
 * input or host markers to tell what happened before and after a given step. Between runs, Prefs
 * points the static player-data path at a run's folder and reloads it, so a test can read what a
 * run stored or plant values for the next run, such as a wrong passkey or a signed-out flag. Tests
 * share this static state and other statics, so the assembly turns off parallel test runs.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GooglePlayGames;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Jobs from the start — login (J2), start screen (J3), background and resume (J30),
    // encrypted prefs and files (J34). J1 (build index 0 leads to login) is on every run's path.
    public class LoginJobsTests
    {
        /// <summary>Opens the player data a run left (the device's prefs), for reading or changing between runs.</summary>
        static string Prefs(string data)
        {
            // The order matters: set the path first, reload the prefs from that folder, then clear
            // the encrypted-prefs cache so later encrypted reads see the reloaded prefs.
            Player.PersistentDataPath = Path.Combine(data, "player");
            // A run that never wrote prefs leaves no folder, so it is created here; an existing
            // folder is left as it is.
            Directory.CreateDirectory(Player.PersistentDataPath);
            PlayerPrefs.Reload();
            EncryptedPlayerPrefs<SundownEncryptionManager>.ClearCache();
            return Player.PersistentDataPath;
        }

        [Fact]
        public void J2_ARefusedSessionShowsTheRetryScreenWhoseRetryLogsInAgain()
        {
            string data = Directory.CreateTempSubdirectory("j02").FullName;
            // The first run logs in a new account, which leaves a working account id and passkey
            // in the prefs.
            Assert.Contains("SERVER POST /session -> 200", HostRun.Run("frames 60\nquit\n", data));
            Prefs(data);
            // Replaces the stored passkey so that every login in the next run is refused with 401.
            SundownEncryptedPlayerPrefs.SetPassKey("not-the-passkey");
            // Writes the change to disk so the host's next run reads it.
            PlayerPrefs.Save();

            string output = HostRun.Run(HostRun.Job("j02-retry.txt"), data);
            // If the marker is missing, IndexOf gives -1 and Substring throws, which fails the
            // test.
            int retry = output.IndexOf("[Input] send LoginView RetryLogin");
            Assert.Contains("SERVER POST /session -> 401", output.Substring(0, retry));
            // After the retry the game checks the version again and posts the session again, which
            // is still refused because the passkey is still wrong.
            Assert.Contains("SERVER GET /gameVersion -> 200", output.Substring(retry));
            Assert.Contains("SERVER POST /session -> 401", output.Substring(retry));
            // A refused session makes no new account and downloads no definitions.
            Assert.DoesNotContain("POST /user", output);
            Assert.DoesNotContain("/definitionsv2", output);
        }

        [Fact]
        public void J3_TheStartScreenHoldsTheTownUntilTappedAndSignsInToPlayGamesUntilSignedOut()
        {
            string data = Directory.CreateTempSubdirectory("j03").FullName;
            // The run starts with Play Games signed out, so any sign-in comes from the game
            // itself.
            PlayGamesPlatform.Instance.SignOut();
            Prefs(data);
            PlayerPrefs.SetInt("GPGSSignedOut", 0); // signed in on this device before
            PlayerPrefs.Save();

            // Before the tap the profanity list is fetched but the play lock is not taken; the
            // town loads only after the tap.
            string first = HostRun.Run(HostRun.Job("j03-start.txt"), data);
            int tap = first.IndexOf("[Input] send StartScreen OnBackgroundPressed");
            Assert.Contains("GET /profanity -> 200", first.Substring(0, tap));
            Assert.DoesNotContain("/gamedata/lock/play", first.Substring(0, tap));
            Assert.Contains("[Host] WorldLoaded", first.Substring(tap));
            Prefs(data);
            // The default of -1 tells a missing key apart from a stored 0.
            Assert.Equal(0, PlayerPrefs.GetInt("GPGSSignedOut", -1));

            string second = HostRun.Run(HostRun.Job("j03-signout.txt"), data);
            Assert.Contains("[Host] WorldLoaded", second);
            Prefs(data);
            Assert.Equal(1, PlayerPrefs.GetInt("GPGSSignedOut", -1));
        }

        [Fact]
        public void J30_HeartbeatWhilePlayingPauseClosesTheSessionShortResumeReopensItLongOneGoesBackToLogin()
        {
            string output = HostRun.InTown("j30-pause.txt");
            // The three input markers split the output into four parts: before the long play,
            // during it, after the 5 pause and after the 120 pause.
            string[] parts = Regex.Split(output, @"\[Input\] (?:frames 9100|pause 5|pause 120)\n");
            Assert.Equal(4, parts.Length);
            Assert.Contains("SERVER GET /heartbeat -> 200", parts[1]);
            Assert.DoesNotContain("/heartbeat", parts[0]);

            // Keeps the whole DELETE line with its session id, so the check on the last part can
            // tell that a different session was closed.
            string closed = Regex.Match(parts[2], @"SERVER DELETE /session/\w+ -> 200").Value;
            Assert.NotEmpty(closed);
            Assert.Contains("SERVER POST /session/resume -> 200", parts[2]);
            // The resume reopens the session without a version check.
            Assert.DoesNotContain("/gameVersion", parts[2]);

            // The long pause closes the session the resume opened (another id), then the login scene opens a new one and the town loads again.
            Assert.Matches(@"SERVER DELETE /session/\w+ -> 200", parts[3]);
            Assert.DoesNotContain(closed, parts[3]);
            Assert.Contains("SERVER GET /gameVersion -> 200", parts[3]);
            Assert.Contains("SERVER POST /session -> 200", parts[3]);
            Assert.DoesNotContain("/session/resume", parts[3]);
            Assert.Contains("[Host] WorldLoaded", parts[3]);
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public void J34_CredentialsAndCachedFilesAreStoredEncryptedReadBackAndTheCacheIsAcceptedByCrc()
        {
            string data = Directory.CreateTempSubdirectory("j34").FullName;
            Assert.Contains("SERVER POST /session -> 200", HostRun.Run(HostRun.Job("j34-prefs.txt"), data));
            string player = Prefs(data);
            // Single throws unless exactly one stored account has the id the prefs hold.
            JsonNode account = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "server-accounts.json"))).AsArray()
                .Single(a => (string)a["id"] == SundownEncryptedPlayerPrefs.GetAccountId());
            string sessionId = SundownEncryptedPlayerPrefs.GetSessionId();
            Assert.Matches("^[0-9a-f]{32}$", sessionId); // as the server makes them
            string prefs = File.ReadAllText(Path.Combine(player, "PlayerPrefs.txt"));
            // The account id, its first passkey and the session id must not appear as plain text
            // in the prefs file.
            foreach (string secret in new[] { (string)account["id"], (string)account["passkeys"][0], sessionId })
                Assert.DoesNotContain(secret, prefs);
            // The encrypted prefs still read back the plain passkey.
            Assert.Equal((string)account["passkeys"][0], SundownEncryptedPlayerPrefs.GetPassKey());

            string[] files = { Path.Combine(player, "def.data"), Path.Combine(player, "filter.data") };
            string[] stored = files.Select(File.ReadAllText).ToArray();
            Assert.All(stored, s => Assert.True(EncryptionManager<SundownEncryptionManager>.Instance.IsEncrypted(s)));
            Assert.DoesNotContain("tuningvariables", stored[0]);
            // def.data is unreadable as stored, but once decrypted it holds the tuning variables.
            Assert.Contains("tuningvariables", EncryptionManager<SundownEncryptionManager>.Instance.Decrypt(stored[0]));
            Assert.NotEmpty(EncryptionManager<SundownEncryptionManager>.Instance.Decrypt(stored[1]));

            // The second login sends the CRCs of the cached files; the server finds them current and the cache is used as it is.
            string second = HostRun.Run("frames 120\nquit\n", data);
            // The trailing space in "GET /profanity " keeps this check from matching the CRC
            // request.
            Assert.Contains("SERVER GET /profanitycrc -> 200", second);
            Assert.DoesNotContain("GET /profanity ", second);
            // The cached files are left exactly as the first run wrote them.
            Assert.Equal(stored, files.Select(File.ReadAllText).ToArray());
        }
    }
}
