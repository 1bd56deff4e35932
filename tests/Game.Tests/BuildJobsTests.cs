using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // Step 6b, building the town (J5-J12, J15, J31): each job runs from the start with its input file.
    public class BuildJobsTests
    {
        /// <summary>The output from the job's first input line on (the town's loading sends transactions of its own).</summary>
        static string Job(string file)
        {
            string output = HostRun.InTown(file);
            Assert.DoesNotContain("[Exception]", output);
            return output.Substring(output.IndexOf("[Input] ", output.IndexOf("[Host] WorldLoaded")));
        }

        [Fact]
        public void J5_DragPansTheCameraAndATapSelectsTheTownHallAndOpensItsMenu()
        {
            // The town hall is off screen until the drag: the tap only hits it once the camera has moved;
            // its menu's info button is shown (active) and opens the town hall's info popup.
            string output = Job("j05-select.txt");
            Assert.DoesNotContain("[Host] no active object", output);
            Assert.Contains("[Host] screen PopupUpgradeInfoTownHall", output);
        }

        [Fact]
        public void J6_BoughtBuildingIsConstructedAndCompletedAndASecondPurchaseFindsTheBuilderBusy()
        {
            string output = Job("j06-store.txt");
            Assert.Contains("[Host] screen Store", output);
            Assert.Single(Regex.Matches(output, @"SERVER   TX BuildingConstruct #\d+ entity (\d+)"));
            string house = Regex.Match(output, @"TX BuildingConstruct #\d+ entity (\d+)").Groups[1].Value;
            Assert.Contains("[Host] screen PopupBuildersBusy", output);
            Assert.Matches(@"TX BuildingComplete #\d+ entity " + house, output);
            Assert.True(output.IndexOf("PopupBuildersBusy") < output.IndexOf("TX BuildingComplete"));
        }

        [Fact]
        public void J7_DragFromTheSelectedTownHallMovesItWithTheWeaponStackedOnIt()
        {
            string output = Job("j07-move.txt");
            Assert.Matches(@"TX BuildingMove #\d+ entity 5001", output);
            Assert.Matches(@"TX BuildingMove #\d+ entity 5002", output);
        }

        [Fact]
        public void J8_TownHallUpgradeStartsFromItsMenuAndPopup()
        {
            string output = Job("j08-upgrade.txt");
            Assert.Contains("[Host] screen PopupUpgradeInfoTownHall", output);
            Assert.Matches(@"TX BuildingUpgrade #\d+ entity 5001", output);
            Assert.DoesNotContain("TX BuildingComplete", output);
        }

        [Fact]
        public void J9_FinishNowAsksToSpendPremiumCurrencyThenHurriesAndCompletesTheUpgrade()
        {
            string output = Job("j09-finish.txt");
            Assert.Contains("[Host] screen PopupSpendPremiumCurrencyConfirmation", output);
            Assert.Matches(@"TX BuildingHurry #\d+ entity 5001\s+(SERVER   TX \w+ #\d+\s+)?SERVER   TX BuildingComplete #\d+ entity 5001", output);
        }

        [Fact]
        public void J10_TapOnAFactoryCollectsIntoStorageAndAFullStorageSaysSo()
        {
            string output = Job("j10-collect.txt");
            Assert.Single(Regex.Matches(output, @"TX ResourceCollect #\d+ entity 5004"));
            Assert.Contains("[Host] message: Ammo storage is full!", output);
        }
    }
}
