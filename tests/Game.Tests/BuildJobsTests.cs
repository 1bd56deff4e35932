using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // Building the town (J5-J12, J15, J31): each job runs from the start with its input file.
    public class BuildJobsTests
    {
        /// <summary>The output from the job's first input line on (the town's loading sends transactions of its own).</summary>
        static string Job(string file, string data = null)
        {
            string output = HostRun.InTown(file, data);
            Assert.DoesNotContain("[Exception]", output);
            return output.Substring(output.IndexOf("[Input] ", output.IndexOf("[Host] WorldLoaded")));
        }


        [Fact]
        public void J5_DragPansTheCameraATapSelectsTheTownHallAndOpensItsMenuAndAPinchZooms()
        {
            // The town hall is off screen until the drag: the tap only hits it once the camera has moved;
            // its menu's info button is shown (active) and opens the town hall's info popup.
            string output = Job("j05-select.txt");
            Assert.DoesNotContain("[Host] no active object", output);
            Assert.Contains("[Host] screen PopupUpgradeInfoTownHall", output);
            // The pinches: the camera's size shrinks as the fingers spread (zoom in) and grows as they close.
            float[][] sizes = Regex.Matches(output, @"\[Host\] camera size ([\d.]+) -> ([\d.]+)").Select(m => new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) }).ToArray();
            Assert.Equal(2, sizes.Length);
            Assert.True(sizes[0][1] < sizes[0][0] && sizes[1][1] > sizes[1][0]);
        }

        [Fact]
        public void J5_ASecondBuildingTappedWhileTheMenuSlidesInKeepsTheMenuShown()
        {
            // The ammo factory is tapped, then the town hall before the factory's menu has slid in: the menu changes to
            // the town hall's once the slide ends, and stays shown.
            bool showing = false;
            StringWriter output = new StringWriter();
            TextReader stdin = Console.In;
            Console.SetIn(new CheckedInput(HostRun.Job("town.txt") + "drag 640 400 846 227\nframes 30\ntap 300 150\nframes 2\ndrag 846 227 640 400\ntap 640 296\nframes 100\n# check\nquit\n",
                () => showing = (bool)typeof(TorviVia.SelectionContextMenu).GetField("mIsShowing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .GetValue(UnityEngine.GameObject.Find("SelectionContextMenuGo").GetComponent<TorviVia.SelectionContextMenu>())));
            try { Assert.Equal(0, Host.Program.Run(new[] { "--data", Directory.CreateTempSubdirectory("j05").FullName }, output)); }
            finally { Console.SetIn(stdin); }
            Assert.DoesNotContain("[Exception]", output.ToString());
            Assert.True(showing);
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
        public void J6_TooFewResourcesOfferFuelForTheMissingOnesAndBuildNothing()
        {
            string output = Job("j06-store.txt", HostRun.SeededTown(world => world["resources"] = new JsonArray(5, 5)));
            Assert.Contains("[Host] popup says: Use fuel for the missing resources?", output);
            Assert.DoesNotContain("TX BuildingConstruct", output);
        }

        [Fact]
        public void J6_ABarricadeFromTheStoreIsBuiltOnARoadAndDraggedOntoGrassIsKeptOnTheRoad()
        {
            // Bought, it takes the road before the steel factory (44,44); dragged onto the grass at 43,45, the road beside it.
            string data = Directory.CreateTempSubdirectory("job").FullName;
            string output = Job("j06-barricade.txt", data);
            Assert.Matches(@"TX BuildingConstruct #\d+ entity (\d+)\s[\s\S]*TX BuildingMove #\d+ entity \1\s", output);
            JsonObject stored = HostRun.StoredTown(data)["buildings"].AsArray().Single(b => (string)b["BuildingName"] == "Barricade").AsObject();
            Assert.Equal("43,44", stored["CellX"] + "," + stored["CellY"]);
        }

        [Fact]
        public void J6_TheThirdButtonOfTheDefenceCategoryBuysAMachineGun()
        {
            // The input's [3] reaches past the category's first button (the barricade).
            string data = Directory.CreateTempSubdirectory("job").FullName;
            string output = Job("j06-machine-gun.txt", data);
            Assert.Matches(@"TX BuildingConstruct #\d+ entity \d+", output);
            Assert.Equal(2, HostRun.StoredTown(data)["buildings"].AsArray().Count(b => (string)b["BuildingName"] == "Machine Gun"));
        }

        [Fact]
        public void J7_DragFromTheSelectedTownHallMovesItWithTheWeaponStackedOnIt()
        {
            string output = Job("j07-move.txt");
            Assert.Matches(@"TX BuildingMove #\d+ entity 5001", output);
            Assert.Matches(@"TX BuildingMove #\d+ entity 5002", output);
        }

        [Fact]
        public void J8_TownHallAndWallSectionUpgradesStartFromTheirMenuAndPopup()
        {
            string output = Job("j08-upgrade.txt");
            Assert.Contains("[Host] screen PopupUpgradeInfoTownHall", output);
            Assert.Matches(@"TX BuildingUpgrade #\d+ entity 5001", output);
            Assert.DoesNotContain("TX BuildingComplete", output);
            // A wall piece's upgrade upgrades its whole section at once (no build time): the perimeter wall is sent.
            output = Job("j08-wall.txt");
            Assert.Contains("[Host] screen PopupUpgradeInfoSupportBuilding", output);
            Assert.Single(Regex.Matches(output, @"TX PerimeterWallUpdated #\d+"));
            // The tapped piece (cell 29,8) is on the south wall, low y; north is high y, as for the gates and corners.
            Assert.Contains("keyType01=15; keyValue01=SouthWall_West;", output);
            Assert.DoesNotContain("TX BuildingUpgrade", output);
        }

        [Fact]
        public void J9_FinishNowAsksToSpendPremiumCurrencyThenHurriesAndCompletesTheUpgradeWhichOpensARoad()
        {
            string data = Directory.CreateTempSubdirectory("job").FullName;
            string output = Job("j09-finish.txt", data);
            Assert.Contains("[Host] screen PopupSpendPremiumCurrencyConfirmation", output);
            Assert.Matches(@"TX BuildingHurry #\d+ entity 5001\s+(SERVER   TX \w+ #\d+\s+)?SERVER   TX BuildingComplete #\d+ entity 5001", output);
            // J7's road: the starting town has the level 1 intersection; level 2 places a second one.
            Assert.Matches(@"TX BuildingComplete #\d+ entity 5001[\s\S]*TX BuildingConstruct #\d+ entity", output);
            Assert.Equal(2, HostRun.StoredTown(data)["buildings"].AsArray().Count(b => (string)b["BuildingName"] == "Intersection"));
        }

        [Fact]
        public void J9_ADevelopmentBuildOffersCancelWhichRefundsHalfTheNewHousesCost()
        {
            // The cancel button is offered only in a development build; a new account's login differs there, so the account reaches the town first.
            string data = Directory.CreateTempSubdirectory("job").FullName;
            HostRun.Run(HostRun.Job("town.txt") + "quit\n", data);
            Func<int> ammo = () => (int)HostRun.StoredTown(data)["resources"][0];
            int before = ammo();
            string output = HostRun.Run(HostRun.Job("j09-cancel.txt"), data, "--development");
            Assert.Contains("[Host] popup says: Stop building? 50% of the cost comes back.", output);
            Assert.Matches(@"TX BuildingConstruct #\d+ entity (\d+)\s[\s\S]*TX BuildingCancelConstruction #\d+ entity \1\s", output);
            // The house cost 100 ammo ("Building Construction Refund Modifier" 0.5).
            Assert.Equal(before - 50, ammo());
        }

        [Fact]
        public void J9_BoostSpendsPremiumCurrencyAndThenFinishNowWithTooLittleSaysSo()
        {
            // The town has just the premium currency a boost costs (5).
            string output = Job("j09-boost.txt", HostRun.SeededTown(world => world["pc"] = 5));
            Assert.Matches(@"TX BoostBuilding #\d+ entity 5004", output);
            Assert.Matches(@"TX BuildingUpgrade #\d+ entity 5001", output);
            Assert.Contains("[Host] screen PopupInsufficientPremiumCurrency", output);
            Assert.DoesNotContain("TX BuildingHurry", output);
        }

        [Fact]
        public void J10_TapOnAFactoryCollectsIntoStorageAFullStorageSaysSoAndAGasStationYieldsPremiumCurrency()
        {
            // A gas station above the ammo factory: it makes premium currency while time passes, up to its capacity (10).
            long station = 0, pc = 0;
            string data = HostRun.SeededTown(world =>
            {
                (station, pc) = ((long)world["nextId"], (long)world["pc"]);
                world["nextId"] = station + 1;
                world["buildings"].AsArray().Add(new JsonObject { ["ID"] = station, ["BuildingName"] = "Gas Station", ["Level"] = 1, ["CellX"] = 40, ["CellY"] = 49, ["Active"] = "true" });
            });
            string output = Job("j10-collect.txt", data);
            Assert.Single(Regex.Matches(output, @"TX ResourceCollect #\d+ entity 5004"));
            Assert.Contains("[Host] message: Ammo storage is full!", output);
            Assert.Single(Regex.Matches(output, @"TX ResourceCollect #\d+ entity " + station + "\\s"));
            Assert.Equal(pc + 10, (long)HostRun.StoredTown(data)["pc"]);
        }

        [Fact]
        public void J11_ASpentTrapIsRestockedFromItsMenuAndRestockAllRestocksTheOthers()
        {
            // Traps a defence has spent (as BuildingUnstock leaves them): the town's pit trap and a second one beside it.
            string data = HostRun.SeededTown(world =>
            {
                JsonArray buildings = world["buildings"].AsArray();
                JsonObject trap = buildings.Single(b => (string)b["BuildingName"] == "PitTrap").AsObject(), second = (JsonObject)trap.DeepClone();
                trap["IsStocked"] = false;
                second["IsStocked"] = false;
                second["ID"] = (long)world["nextId"];
                second["CellX"] = (long)trap["CellX"] + 2;
                world["nextId"] = (long)world["nextId"] + 1;
                buildings.Add(second);
            });
            string output = Job("j11-restock.txt", data);
            Assert.Equal(2, Regex.Matches(output, @"\[Host\] screen PopupSpendPremiumCurrencyConfirmation").Count);
            Assert.Matches(@"TX BuildingRestock #\d+ entity 5010\s+SERVER   TX BuildingRestock #\d+ entity \d+", output);
        }

        [Fact]
        public void J12_TheTownHallsMenuSwitchesToTheWeaponStackedOnItWhichOffersNoUnstack()
        {
            string output = Job("j12-stack.txt");
            Assert.Contains("[Host] screen PopupUpgradeInfoWeapon", output);
            Assert.Contains("[Host] no active object at SelectionContextMenuGo/ButtonPool/UnstackButton", output);
            Assert.DoesNotMatch(@"TX BuildingMove #\d+ entity 5002", output);
        }

        [Fact]
        public void J12_AMachineGunDroppedOnAHouseIsStackedAndItsMenusUnstackPutsItOnTheNearestFreeCell()
        {
            // The town's machine gun (5009, at 49,44) is dragged onto its house (5008, at 49,41); the next run loads
            // the stack, switches from the house to the gun and unstacks it.
            string data = Directory.CreateTempSubdirectory("job").FullName;
            Func<long, string> cell = id => HostRun.StoredTown(data)["buildings"].AsArray()
                .Where(b => (long)b["ID"] == id).Select(b => b["CellX"] + "," + b["CellY"]).Single();
            Assert.Matches(@"TX BuildingMove #\d+ entity 5009", Job("j12-unstack.txt", data));
            Assert.Equal("49,41", cell(5009));
            string output = HostRun.Run(HostRun.Job("relogin.txt").Replace("quit\n", "") + HostRun.Job("j12-unstack.txt").Split("quit\n")[1], data);
            Assert.DoesNotContain("[Exception]", output);
            Assert.DoesNotContain("[Host] no active object", output);
            Assert.Single(Regex.Matches(output, @"TX BuildingMove #\d+ entity 5009"));
            Assert.Equal("49,44", cell(5009));
            Assert.Equal("49,41", cell(5008));
        }

        [Fact]
        public void J31_WhenTheCycleTurnsATownPastLevel1IsReloadedWithTheOtherTimeOfDaysSprites()
        {
            // Day or night at the start follows the real clock; an hour later it is the other one.
            string output = HostRun.InTown("j31-daynight.txt");
            string[] loads = Regex.Matches(output, @"WorldLoaded in Build mode: \d+ buildings by (\w+)").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(2, loads.Length);
            Assert.NotEqual(loads[0], loads[1]);
            Assert.True(output.LastIndexOf("WorldLoaded") > output.IndexOf("send PopupSpendPremiumCurrencyConfirmation OnOkButtonPressed"));
        }

        [Fact]
        public void J15_AnUnhappyTownLosesPopulationToAttritionUntilItsBuildingsSupportIt()
        {
            // 20 people; the town's buildings support 15 (happiness -5, anarchy at -20).
            string data = HostRun.SeededTown(world => world["population"] = 20);
            string output = HostRun.InTown("j15-attrition.txt", data);
            Assert.DoesNotContain("[Exception]", output);
            Assert.Equal(5, Regex.Matches(output, @"TX PopulationKilled #\d+").Count);
            Assert.Single(Regex.Matches(output, @"TX AttritionIntervalStarted #\d+"));
            Assert.Equal(15, (int)HostRun.StoredTown(data)["population"]);
        }

        [Fact]
        public void J15_ATapOnTheDiscoStartsADanceTheTownsfolkVisitAndATapClearsATombstone()
        {
            string data = HostRun.SeededTown(world =>
            {
                long id = (long)world["nextId"];
                world["nextId"] = id + 2;
                world["population"] = 10;
                world["buildings"].AsArray().Add(new JsonObject { ["ID"] = id, ["BuildingName"] = "Disco", ["Level"] = 1, ["CellX"] = 54, ["CellY"] = 40, ["Active"] = "true" });
                world["buildings"].AsArray().Add(new JsonObject { ["ID"] = id + 1, ["BuildingName"] = "SniperChair", ["Level"] = 1, ["CellX"] = 56, ["CellY"] = 44, ["Active"] = "true", ["ActionEndTime"] = 1700000000 });
            });
            // At each "# check": the townsfolk's visits (their point of interest) and whether a tombstone is still shown.
            List<(PointOfInterestBase.InteractionType[] visits, bool tombstone)> checks = new List<(PointOfInterestBase.InteractionType[], bool)>();
            StringWriter output = new StringWriter();
            TextReader stdin = Console.In;
            Console.SetIn(new CheckedInput(HostRun.Job("town.txt") + HostRun.Job("j15-town-life.txt"), () => checks.Add((
                World.Instance.Townsfolk.Units.SelectMany(u => u.EntityState.AgentStateStore.Values.OfType<PoiInteractionState>()).Select(v => v.Poi.Type).ToArray(),
                World.Instance.VFX.GetTombstones().Any(t => t.activeSelf)))));
            try { Assert.Equal(0, Host.Program.Run(new[] { "--data", data }, output)); }
            finally { Console.SetIn(stdin); }
            Assert.DoesNotContain("[Exception]", output.ToString());
            Assert.Matches(@"TX SniperBuildingDelete #\d+ entity \d+", output.ToString());
            Assert.Equal(2, checks.Count);
            Assert.Contains(PointOfInterestBase.InteractionType.Dance, checks[0].visits);
            Assert.True(checks[0].tombstone);
            Assert.False(checks[1].tombstone);
        }

        /// <summary>The input as the host reads it (stdin); at each "# check" line the check runs, reading the town as it is then.</summary>
        sealed class CheckedInput : StringReader
        {
            readonly Action mCheck;
            public CheckedInput(string input, Action check) : base(input) { mCheck = check; }
            public override string ReadLine() { string line = base.ReadLine(); if (line == "# check") mCheck(); return line; }
        }
    }
}
