using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
    // Jobs from the start: army (J13), research (J14), rescue mission (J16), defence (J17), spells (J18), hero (J19).
    public class ArmyJobsTests
    {
        [Fact]
        public void J13_TrainHurryCompleteAndDiscardUnits()
        {
            string output = HostRun.InTown("j13-train.txt");
            Assert.Contains("[Host] screen UnitTrainingMenu", output);
            foreach (string tx in new[] { "UnitTrainModified", "UnitTrainHurried", "UnitTrainComplete", "ArmyUnitDiscarded" })
                Assert.Contains("SERVER   TX " + tx, output);
        }

        [Fact]
        public void J13_AFullQueueTakesNoMoreAndTooLittleAmmoSaysSo()
        {
            string data = Directory.CreateTempSubdirectory("j13").FullName;
            string output = HostRun.InTown("j13-train-limits.txt", data);
            // Ten of the eleven asked for were queued (and hurried into the army); the one asked for without ammo was refused.
            Assert.Equal(10, (int)HostRun.StoredTown(data)["army"]["ZombieMale"]["1"]);
            Assert.Contains("[Host] message: You need more ammo.", output);
        }

        [Fact]
        public void J13_AUnitLeftToFinishJoinsTheArmyAtItsResearchedLevel()
        {
            // Zombies are researched to level 2 (10 s to train) in a pharmacy, a research lab; one is queued and left to finish.
            string data = HostRun.SeededTown(world =>
            {
                world["buildings"].AsArray().Add(JsonNode.Parse(Pharmacy));
                world["unitlevels"] = JsonNode.Parse(@"{""ZombieMale"": 2}");
            });
            string menu = "send \"UI Root/Camera/UnitTrainingMenu\" ";
            string train = TrainingMenuOpened + menu + "OnTrainUnitButtonPressed 0\n" + menu + "OnTrainUnitButtonReleased\n" + menu + "OnCloseButtonPressed\nwait 12\nframes 30\nquit\n";
            Assert.Contains("SERVER   TX UnitTrainComplete", HostRun.Run(HostRun.Job("relogin.txt").Replace("quit\n", train), data));
            Assert.Equal(1, (int)HostRun.StoredTown(data)["army"]["ZombieMale"]["2"]);
        }

        [Fact]
        public void J13_NextInTheTrainingMenuWithNoOtherFinishedGraveyardStaysOnThisOne()
        {
            // The only graveyard is being upgraded: the walk to the next finished one gives up instead of looping for ever.
            string data = HostRun.SeededTown(world =>
            {
                JsonObject graveyard = world["buildings"].AsArray().Single(b => (int)b["ID"] == 5006).AsObject();
                graveyard["ConstructionType"] = "2";
                graveyard["ConstructionTime"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            });
            string next = TrainingMenuOpened + "frames 5\nsend \"UI Root/Camera/UnitTrainingMenu\" OnNextTrainingBuildingButtonPressed\nframes 5\nquit\n";
            System.Threading.Tasks.Task<string> run = System.Threading.Tasks.Task.Run(() => HostRun.Run(HostRun.Job("relogin.txt").Replace("quit\n", next), data));
            Assert.True(run.Wait(System.TimeSpan.FromSeconds(60)));
            Assert.Contains("[Input] quit", run.Result);
        }

        /// <summary>A level 1 research lab, which the starting town lacks.</summary>
        const string Pharmacy = @"{""ID"": 9001, ""BuildingName"": ""Pharmacy"", ""Level"": 1, ""CellX"": 24, ""CellY"": 36, ""Active"": ""true""}";

        /// <summary>The start of j13-train.txt: the graveyard selected and its training menu opened.</summary>
        static string TrainingMenuOpened => HostRun.Job("j13-train.txt").Split("send \"UI Root/Camera/UnitTrainingMenu\"")[0];

        [Fact]
        public void J14_ResearchAZombieUpgradeCancelItAndFinishItForPremiumCurrency()
        {
            // The starting town has no lab: the server's town gets a pharmacy (a level 1 research lab) after the first visit.
            string data = HostRun.SeededTown(world => world["buildings"].AsArray().Add(JsonNode.Parse(Pharmacy)));
            string output = HostRun.InTown("j14-research.txt", data);
            Assert.Contains("[Host] screen UnitResearchMenu", output);
            foreach (string tx in new[] { "UnitResearchStart", "UnitResearchCancel", "UnitResearchComplete" })
                Assert.Contains("SERVER   TX " + tx, output);
            // The new level is kept: the server's town holds it.
            Assert.Equal(2, (int)HostRun.StoredTown(data)["unitlevels"]["ZombieMale"]);
        }

        [Fact]
        public void J16_PickARescueMissionAndDispatchTheHero()
        {
            string data = Directory.CreateTempSubdirectory("j16").FullName;
            string output = HostRun.InTown("j16-mission.txt", data);
            Assert.Contains("SERVER GET /missions/1 -> 200", output);
            Assert.Contains("SERVER   TX MissionDispatch", output);
            // The server started the mission it was sent (its reply built from the mission's data); the stamina cost (2) was paid.
            Assert.Equal(1, (int)HostRun.StoredTown(data)["mission"]["MissionId"]);
            Assert.Equal(8, (int)HostRun.StoredTown(data)["hero"]["stamina"]);
        }

        [Fact]
        public void J16_TooLittleStaminaOffersARefillAndDispatchesNothing()
        {
            // The hero has 1 stamina, the mission costs 2: the poster press offers a refill for fuel instead of the countdown.
            string data = HostRun.SeededTown(world => world["hero"]["stamina"] = 1);
            string output = HostRun.InTown("j16-mission.txt", data);
            Assert.Contains("[Host] popup says: Refill the hero's stamina for fuel?", output);
            Assert.DoesNotContain("SERVER   TX MissionDispatch", output);
            Assert.Equal(1, (int)HostRun.StoredTown(data)["hero"]["stamina"]);
        }

        [Fact]
        public void J17_ATapOpensTheGateAndTheDefenceRunsToItsResults()
        {
            string data = Directory.CreateTempSubdirectory("j17").FullName;
            string output = HostRun.InTown("j17-defend.txt", data);
            // The hero got out (jump point over the shut gate) and the survivors came back: the gate tap started the defence.
            Assert.Contains("SERVER   TX MissionDispatch", output);
            Assert.Contains("SERVER   TX MissionStarted", output);
            Assert.Contains("[Host] message: The gate opened by itself.", output);
            // Survivors in, zombies down, the hero home: the results, and the mission's end sent to the server.
            Assert.Matches(@"\[Host\] screen DefenseResults[\s\S]*TX ZombieDestroyed[\s\S]*TX MissionCompleted[\s\S]*TX SurvivorRescued", output);
            // The replay kept for the mission holds the bunker gun's shot and its one reload (the press handled once).
            string replay = File.ReadAllText(Directory.GetFiles(data, "mission_replay_1*.txt", SearchOption.AllDirectories).Single());
            Assert.Contains("\"Type\":\"FireShot\"", replay);
            Assert.Equal(1, HostRun.Count(replay, "\"Type\":\"ManualReload\""));
        }

        [Fact]
        public void J18_CastTheBarricadeOnTheGroundRestockItAndCastItAgain()
        {
            string data = Directory.CreateTempSubdirectory("j18").FullName;
            string output = HostRun.InTown("j18-spell.txt", data);
            // Three presses and taps, two casts: the used-up barricade casts again only after the restock, paid for (2 PC).
            Assert.Equal(2, HostRun.Count(output, "[Host] spell cast: Barricade"));
            Assert.Contains("SERVER   TX SpellRestock", output);
            Assert.Equal(48, (int)HostRun.StoredTown(data)["pc"]);
        }

        [Fact]
        public void J18_TooLittlePremiumCurrencyRestocksNothing()
        {
            // One PC, the restock costs two: the press does nothing, and the used-up barricade stays used up.
            string data = HostRun.SeededTown(world => world["pc"] = 1);
            string output = HostRun.InTown("j18-spell.txt", data);
            Assert.Equal(1, HostRun.Count(output, "[Host] spell cast: Barricade"));
            Assert.DoesNotContain("SERVER   TX SpellRestock", output);
            Assert.Equal(1, (int)HostRun.StoredTown(data)["pc"]);
        }

        [Fact]
        public void J19_UpgradeRenameAndRefillTheHero()
        {
            string data = Directory.CreateTempSubdirectory("j19").FullName;
            string output = HostRun.InTown("j19-hero.txt", data);
            Assert.Contains("SERVER   TX HeroLevelUp", output);
            Assert.Contains("SERVER   TX HeroStaminaRefilled", output);
            // The refused name says so in a popup; the good one is kept.
            Assert.Matches(@"\[Host\] popup says: (Pick another name|Crapface can't be used as a name\.)", output);
            Assert.Equal("Rocky", (string)HostRun.StoredTown(data)["hero"]["name"]);
        }
    }
}
