using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // J34: the account id and passkey are stored encrypted in the prefs and read back.
    public class EncryptedPrefsTests
    {
        [Fact]
        public void AccountIdAndPassKeyAreStoredEncryptedAndReadBack()
        {
            Player.PersistentDataPath = Directory.CreateTempSubdirectory("prefs").FullName;
            PlayerPrefs.Reload();
            SundownEncryptedPlayerPrefs.SetAccountId("account-4711");
            SundownEncryptedPlayerPrefs.SetPassKey("secret-pass");
            PlayerPrefs.Save();

            string onDisk = File.ReadAllText(Path.Combine(Player.PersistentDataPath, "PlayerPrefs.txt"));
            Assert.DoesNotContain("account-4711", onDisk);
            Assert.DoesNotContain("secret-pass", onDisk);

            PlayerPrefs.Reload();
            EncryptedPlayerPrefs<SundownEncryptionManager>.ClearCache();
            Assert.True(SundownEncryptedPlayerPrefs.HasAccountId());
            Assert.Equal("account-4711", SundownEncryptedPlayerPrefs.GetAccountId());
            Assert.Equal("secret-pass", SundownEncryptedPlayerPrefs.GetPassKey());
        }
    }
}
