/*
 * Builds TelemetryEvent objects for defense, building, raid and general game actions. Each public
 * Create method starts from one of two CreateBaseEvent overloads, which set the category, title,
 * numeric id, the all-pool id and the current server clock ticks. The method then fills in
 * Description and a set of named Parameters and returns the event without sending it;
 * SundownTelemetryManager, for example, passes the opt-out event to SendEvent. Several methods
 * read live game state from World.Instance or DayNightUtil when they run. The raider-info path
 * turns the deployed units into damage-sorted comma-separated lists and trims each list with
 * VerifyNimbleCSVStringLength.
 */
using System;
using System.Collections.Generic;
using Telemetry;
using TorviVia;

/// <summary>
/// Holds only static members; the public constructor creates an instance with no state.
/// </summary>
public class SundownTelemetryFactory
{
    public SundownTelemetryFactory()
    {
    }

    /// <summary>
    /// Used by the game-specific events. Title comes from the type enum's name, while Id is the
    /// separate event-id enum cast to int, so title and id come from two different enums. Time is
    /// ServerClock.Now.Ticks read when the event is built, not when it is sent.
    /// </summary>
    public static TelemetryEvent CreateBaseEvent(SundownTelemetryCategory category, SundownTelemetryType type, SundownTelemetryEventId id)
    {
        TelemetryEvent telemetryEvent = new TelemetryEvent
                                        {
                                            Category = category.ToString(),
                                            Title = type.ToString(),
                                            Id = (int)id,
                                            PoolId = TelemetryPoolId.TelemetryPoolAll,
                                            Time = ServerClock.Now.Ticks
                                        };

        return telemetryEvent;
    }

    /// <summary>
    /// Used by the General-category events. A single SynergyTrackingEventType value supplies both
    /// the Title (its name) and the Id (its integer value), so title and id always match.
    /// </summary>
    public static TelemetryEvent CreateBaseEvent(SundownTelemetryCategory category, SynergyTrackingEventType id)
    {
        TelemetryEvent telemetryEvent = new TelemetryEvent
                                        {
                                            Category = category.ToString(),
                                            Title = id.ToString(),
                                            Id = (int)id,
                                            PoolId = TelemetryPoolId.TelemetryPoolAll,
                                            Time = ServerClock.Now.Ticks
                                        };

        return telemetryEvent;
    }

    /// <summary>
    /// Reads World.Instance.Bunker.Level when the event is built, so World.Instance and its Bunker
    /// must exist at that point. The level is stored under the "TownHallLevel" key.
    /// </summary>
    public static TelemetryEvent CreateDefenseMissionStartEvent(int missionId)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Defense, SundownTelemetryType.DefenseMissionStart,  SundownTelemetryEventId.DefenseMissionStart);
        telemetryEvent.Description = "Triggered when a defense mission begins.";
        int bunkerLevel = World.Instance.Bunker.Level;
        telemetryEvent.Parameters.Add("MissionId", missionId);
        telemetryEvent.Parameters.Add("TownHallLevel", bunkerLevel);
        return telemetryEvent;
    }

    /// <summary>
    /// Gains from one mission are split across this event and the Resources and PC events below.
    /// All three carry the same MissionId parameter, which links them.
    /// </summary>
    public static TelemetryEvent CreateDefenseMissionResultEvent(int missionId, bool missionSuccessful, int populationGained)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Defense, SundownTelemetryType.DefenseMissionResult, SundownTelemetryEventId.DefenseMissionResult);
        telemetryEvent.Description = "Triggered when a defense mission ends.";
        telemetryEvent.Parameters.Add("MissionId", missionId);
        telemetryEvent.Parameters.Add("MissionSuccess", missionSuccessful);
        telemetryEvent.Parameters.Add("PopulationGained", populationGained);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateDefenseMissionResourcesEvent(int missionId, int steelGained, int ammoGained)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Defense, SundownTelemetryType.DefenseMissionResources, SundownTelemetryEventId.DefenseMissionResources);
        telemetryEvent.Description = "Triggered when a defense mission ends. Records steel and ammo gained.";
        telemetryEvent.Parameters.Add("MissionId", missionId);
        telemetryEvent.Parameters.Add("SteelGained", steelGained);
        telemetryEvent.Parameters.Add("AmmoGained", ammoGained);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateDefenseMissionPCEvent(int missionId, int pcGained)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Defense, SundownTelemetryType.DefenseMissionPremiumCurrency, SundownTelemetryEventId.DefenseMissionPremiumCurrency);
        telemetryEvent.Description = "Triggered when a defense mission ends. Records premium currency gained.";
        telemetryEvent.Parameters.Add("MissionId", missionId);
        telemetryEvent.Parameters.Add("PremiumCurrencyGained", pcGained);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateDecoyRestockedEvent(int missionId)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Defense, SundownTelemetryType.DecoysRestocked, SundownTelemetryEventId.DecoysRestocked);
        telemetryEvent.Description = "User has spent premium currency to restock all decoys during a mission.";
        telemetryEvent.Parameters.Add("MissionId", missionId);
        return telemetryEvent;
    }

    /// <summary>
    /// BuildingName, TargetLevel and UsedDiscount are the same keys the other building events below
    /// reuse, so one building's start, cancel and completion records share field names.
    /// </summary>
    public static TelemetryEvent CreateBuildingConstructionStartedEvent(string buildingName, bool usedDiscount)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.BuildingConstructionStarted, SundownTelemetryEventId.BuildingConstructionStarted);
        telemetryEvent.Description = "User has started constructing a new building.";
        telemetryEvent.Parameters.Add("BuildingName", buildingName);
        telemetryEvent.Parameters.Add("UsedDiscount", usedDiscount);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateBuildingConstructionCanceledEvent(string buildingName)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.BuildingConstructionCanceled, SundownTelemetryEventId.BuildingConstructionCanceled);
        telemetryEvent.Description = "User has canceled the construction of a new building.";
        telemetryEvent.Parameters.Add("BuildingName", buildingName);
        return telemetryEvent;
    }

    /// <summary>
    /// Completion events record whether the timer was hurried (HurriedConstruction here,
    /// HurriedUpgrade for upgrades) instead of a discount flag.
    /// </summary>
    public static TelemetryEvent CreateBuildingConstructionCompletedEvent(string buildingName, bool hurriedConstruction)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.BuildingConstructionCompleted, SundownTelemetryEventId.BuildingConstructionCompleted);
        telemetryEvent.Description = "User has completed the construction of a new building.";
        telemetryEvent.Parameters.Add("BuildingName", buildingName);
        telemetryEvent.Parameters.Add("HurriedConstruction", hurriedConstruction);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateBuildingUpgradeStartedEvent(string buildingName, int targetLevel, bool usedDiscount)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.BuildingUpgradeStarted, SundownTelemetryEventId.BuildingUpgradeStarted);
        telemetryEvent.Description = "User has started upgrading an existing building.";
        telemetryEvent.Parameters.Add("BuildingName", buildingName);
        telemetryEvent.Parameters.Add("TargetLevel", targetLevel);
        telemetryEvent.Parameters.Add("UsedDiscount", usedDiscount);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateBuildingUpgradeCanceledEvent(string buildingName, int targetLevel)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.BuildingUpgradeCanceled, SundownTelemetryEventId.BuildingUpgradeCanceled);
        telemetryEvent.Description = "User has canceled the upgrade of an existing building.";
        telemetryEvent.Parameters.Add("BuildingName", buildingName);
        telemetryEvent.Parameters.Add("TargetLevel", targetLevel);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateBuildingUpgradeCompletedEvent(string buildingName, int targetLevel, bool hurriedUpgrade)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.BuildingUpgradeCompleted, SundownTelemetryEventId.BuildingUpgradeCompleted);
        telemetryEvent.Description = "User has completed the upgrade of an existing building.";
        telemetryEvent.Parameters.Add("BuildingName", buildingName);
        telemetryEvent.Parameters.Add("TargetLevel", targetLevel);
        telemetryEvent.Parameters.Add("HurriedUpgrade", hurriedUpgrade);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateBuildingBoostedEvent(string buildingName, int buildingLevel)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.BuildingBoosted, SundownTelemetryEventId.BuildingBoosted);
        telemetryEvent.Description = "User has used PC to boost a resource generator.";
        telemetryEvent.Parameters.Add("BuildingName", buildingName);
        telemetryEvent.Parameters.Add("BuildingLevel", buildingLevel);
        return telemetryEvent;
    }

    /// <summary>
    /// Like the mission start event, this reads World.Instance.Bunker.Level at creation time and
    /// stores it as "TownHallLevel", so the world must be loaded.
    /// </summary>
    public static TelemetryEvent CreateObjectiveCompletedEvent(string objectiveName)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.ObjectiveCompleted, SundownTelemetryEventId.ObjectiveCompleted);
        telemetryEvent.Description = "User has completed an objective.";
        World world = World.Instance;
        telemetryEvent.Parameters.Add("ObjectiveName", objectiveName);
        telemetryEvent.Parameters.Add("TownHallLevel", world.Bunker.Level);
        return telemetryEvent;
    }

    /// <summary>
    /// The hero type is stored as its enum name string, not its numeric value.
    /// </summary>
    public static TelemetryEvent CreateHeroUpgradedEvent(Hero.HeroType type, int level, bool usedDiscount)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.HeroUpgraded, SundownTelemetryEventId.HeroUpgraded);
        telemetryEvent.Description = "Hero has been leveled up by the user.";
        telemetryEvent.Parameters.Add("HeroType", type.ToString());
        telemetryEvent.Parameters.Add("HeroLevel", level);
        telemetryEvent.Parameters.Add("UsedDiscount", usedDiscount);
        return telemetryEvent;
    }

    /// <summary>
    /// Ordinary resource collection records only the building level and the amounts gained, while
    /// the premium-currency version below also records the building name.
    /// </summary>
    public static TelemetryEvent CreateResourcesCollectedEvent(int buildingLevel, int steelGained, int ammoGained)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.CollectResources, SundownTelemetryEventId.CollectResources);
        telemetryEvent.Description = "User clicked on a resource generator to collect resources.";
        telemetryEvent.Parameters.Add("BuildingLevel", buildingLevel);
        telemetryEvent.Parameters.Add("SteelGained", steelGained);
        telemetryEvent.Parameters.Add("AmmoGained", ammoGained);
        return telemetryEvent;
    }

    public static TelemetryEvent CreatePremiumCurrencyCollectedEvent(string buildingName, int buildingLevel, int pcGained)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.CollectPremiumCurrency, SundownTelemetryEventId.CollectPremiumCurrency);
        telemetryEvent.Description = "User clicked on a resource generator to collect premium currency.";
        telemetryEvent.Parameters.Add("BuildingName", buildingName);
        telemetryEvent.Parameters.Add("BuildingLevel", buildingLevel);
        telemetryEvent.Parameters.Add("PremiumCurrencyGained", pcGained);
        return telemetryEvent;
    }

    /// <summary>
    /// Every value comes from live state at the moment of the call. The bunker level is stored as
    /// TownHallLevel, the horde's living unit count as ZombiesOutside, and the string "night" or
    /// "day" is chosen by DayNightUtil.IsNightNow().
    /// </summary>
    public static TelemetryEvent CreateGateOpenedEvent()
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.GateOpened, SundownTelemetryEventId.GateOpened);
        telemetryEvent.Description = "User manually opened the gate.";
        World world = World.Instance;
        telemetryEvent.Parameters.Add("TownHallLevel", world.Bunker.Level);
        telemetryEvent.Parameters.Add("ZombiesOutside", world.Horde.GetLivingUnitCount());
        telemetryEvent.Parameters.Add("DayOrNight", (DayNightUtil.IsNightNow() ? "night" : "day"));
        return telemetryEvent;
    }

    public static TelemetryEvent CreateRefillHeroStaminaEvent(int heroLevel, float currentStamina)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Build, SundownTelemetryType.RefillHeroStamina, SundownTelemetryEventId.RefillHeroStamina);
        telemetryEvent.Description = "User spent premium currency to restore the hero's stamina to full.";
        telemetryEvent.Parameters.Add("HeroLevel", heroLevel);
        telemetryEvent.Parameters.Add("CurrentStamina", currentStamina);
        return telemetryEvent;
    }

    /// <summary>
    /// ambientZombieTotalSpace goes under the key "ZombiesOutside". CreateGateOpenedEvent fills
    /// that same key with a living-unit count instead.
    /// </summary>
    public static TelemetryEvent CreateRaidStartedEvent(int townHallLevel, int targetTownHallLevel, int ambientZombieTotalSpace, string raiderId, string raideeId)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidStarted, SundownTelemetryEventId.RaidStarted);
        telemetryEvent.Description = "Started raiding another player's town.";
        telemetryEvent.Parameters.Add("TownHallLevel", townHallLevel);
        telemetryEvent.Parameters.Add("TargetTownHallLevel", targetTownHallLevel);
        telemetryEvent.Parameters.Add("ZombiesOutside", ambientZombieTotalSpace);
        telemetryEvent.Parameters.Add("RaiderId", raiderId);
        telemetryEvent.Parameters.Add("RaideeId", raideeId);
        return telemetryEvent;
    }

    /// <summary>
    /// ZombiesAtBunker is the number of entries in stats.ShieldBreakers. The two army sizes are
    /// copied from the stats totals unchanged.
    /// </summary>
    public static TelemetryEvent CreateRaidResultsEvent(RaidGameplayStats stats, int steelGained, int ammoGained)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidResults, SundownTelemetryEventId.RaidResults);
        telemetryEvent.Description = "Finished raiding another player's town.";
        telemetryEvent.Parameters.Add("SteelGained", steelGained);
        telemetryEvent.Parameters.Add("AmmoGained", ammoGained);
        telemetryEvent.Parameters.Add("ZombiesAtBunker", stats.ShieldBreakers.Count);
        telemetryEvent.Parameters.Add("AmbientZombiesArmySize", stats.TotalAmbientZombieArmySize);
        telemetryEvent.Parameters.Add("EnragedAmbientZombiesArmySize", stats.TotalEnragedAmbientZombieArmySize);
        
        return telemetryEvent;
    }

    /// <summary>
    /// The three training events share one shape, UnitName plus NumUnits, and differ only in the
    /// type and id enums they pass to CreateBaseEvent.
    /// </summary>
    public static TelemetryEvent CreateRaidUnitTrainingStartedEvent(string unitName, int count)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidUnitTrainingStarted, SundownTelemetryEventId.RaidUnitTrainingStarted );
        telemetryEvent.Description = "User begins training one or more of a specific unit.";
        telemetryEvent.Parameters.Add("UnitName", unitName);
        telemetryEvent.Parameters.Add("NumUnits", count);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateRaidUnitTrainingCanceledEvent(string unitName, int count)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidUnitTrainingCanceled, SundownTelemetryEventId.RaidUnitTrainingCanceled );
        telemetryEvent.Description = "User cancels training one or more of a specific unit.";
        telemetryEvent.Parameters.Add("UnitName", unitName);
        telemetryEvent.Parameters.Add("NumUnits", count);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateRaidUnitTrainingCompleteEvent(string unitName, int count)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidUnitTrainingComplete, SundownTelemetryEventId.RaidUnitTrainingComplete );
        telemetryEvent.Description = "User completes training one or more of a specific unit.";
        telemetryEvent.Parameters.Add("UnitName", unitName);
        telemetryEvent.Parameters.Add("NumUnits", count);
        return telemetryEvent;
    }

    /// <summary>
    /// Research events record the level being researched as TargetLevel. Only the completion event
    /// adds UsedPC.
    /// </summary>
    public static TelemetryEvent CreateRaidUnitResearchStartedEvent(string unitName, int newLevel)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidUnitResearchStarted, SundownTelemetryEventId.RaidUnitResearchStarted );
        telemetryEvent.Description = "User begins researching a specific unit.";
        telemetryEvent.Parameters.Add("UnitName", unitName);
        telemetryEvent.Parameters.Add("TargetLevel", newLevel);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateRaidUnitResearchCanceledEvent(string unitName, int newLevel)
    {
        TelemetryEvent telemetryEvent =  CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidUnitResearchCanceled, SundownTelemetryEventId.RaidUnitResearchCanceled );
        telemetryEvent.Description = "User cancels researching a specific unit.";
        telemetryEvent.Parameters.Add("UnitName", unitName);
        telemetryEvent.Parameters.Add("TargetLevel", newLevel);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateRaidUnitResearchCompleteEvent(string unitName, int newLevel, bool usedPC)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidUnitResearchComplete, SundownTelemetryEventId.RaidUnitResearchComplete );
        telemetryEvent.Description = "User completes researching a specific unit.";
        telemetryEvent.Parameters.Add("UnitName", unitName);
        telemetryEvent.Parameters.Add("TargetLevel", newLevel);
        telemetryEvent.Parameters.Add("UsedPC", usedPC);
        return telemetryEvent;
    }

    /// <summary>
    /// This event and the bunker-broken event below carry no parameters; only the base fields and
    /// Description are set.
    /// </summary>
    public static TelemetryEvent CreateRaidCompleteAllTrainingEvent()
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidCompleteAllTraining, SundownTelemetryEventId.RaidCompleteAllTraining );
        telemetryEvent.Description = "User has spent PC to complete all training in progress.";
        return telemetryEvent;
    }

    public static TelemetryEvent CreateRaidBunkerBrokenEvent()
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidBunkerBroken, SundownTelemetryEventId.RaidBunkerBroken );
        telemetryEvent.Description = "Raider has broken the raidee's shield.";
        return telemetryEvent;
    }

    /// <summary>
    /// Builds one entry for each non-hero unit group in the deployed army and pairs it with the
    /// damage that unit type dealt. The entries are sorted from highest to lowest damage and
    /// written as four comma-separated lists in which the Nth item of each list describes the same
    /// unit. Each list is then trimmed to 50 characters.
    /// </summary>
    public static TelemetryEvent CreateRaiderInfoEvent(RaidGameplayStats stats, ArmyManifest deployedArmy, RaidResultsInfo raidResultsInfo, int roxyLevel)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaiderInfo, SundownTelemetryEventId.RaiderInfo );
        telemetryEvent.Description = "Info about the raider after a completed raid.";

        // prepare a list of stats about the units deployed
        List<UnitCount> unitCounts = deployedArmy.GetUnitCountListSortedByType(true);
        // Rows are collected first so that code, level, count and damage stay together while
        // sorting.
        List<RaidDeployedUnitStats> unitsDeployedStats = new List<RaidDeployedUnitStats>();
        foreach (UnitCount unitCount in unitCounts)
        {
            // if the unit is a hero skip it
            if (unitCount.Definition.IsOfType(EntityType.Hero))
            {
                // Heroes are left out of all four per-unit lists.
                continue;
            }

            // A unit type with no entry in DamageDealtByUnitType is listed with 0 damage rather
            // than being dropped.
            int dmgDealt = 0;
            if (stats.DamageDealtByUnitType.ContainsKey(unitCount.UnitType))
            {
                dmgDealt += Convert.ToInt32(stats.DamageDealtByUnitType[unitCount.UnitType]);
            }
            // The definition's CharCode is what identifies the unit in UnitIds.
            unitsDeployedStats.Add(new RaidDeployedUnitStats(unitCount.Definition.CharCode,
                                                             unitCount.Level,
                                                             unitCount.Count,
                                                             dmgDealt));
        }

        // now sort the list and extract the serialized version in the order we'll transmit them.
        unitsDeployedStats.Sort();

        // Example after sorting: units with codes B (level 1, 4 units, 1200 damage) and A (level
        // 3, 10 units, 500 damage) give UnitIds "B,A", UnitLvls "1,3", UnitCounts "4,10" and
        // UnitDamages "1200,500".
        string unitIds = string.Empty;
        string unitLevels = string.Empty;
        string unitCountsString = string.Empty;
        string unitDamages = string.Empty;

        // The first flag suppresses the separator before the first entry, so no list starts with a
        // comma. An army of only heroes, or an empty army, leaves all four strings empty.
        bool first = true;
        foreach (RaidDeployedUnitStats stat in unitsDeployedStats)
        {
            if (!first)
            {
                unitIds += ",";
                unitLevels += ",";
                unitCountsString += ",";
                unitDamages += ",";
            }
            unitIds += stat.Code;
            unitLevels += stat.Level;
            unitCountsString += stat.Count;
            unitDamages += stat.Damage;
            first = false;
        }

        // verify the csv strings are under the nimble length limit and truncate them if necessary
        unitIds = VerifyNimbleCSVStringLength(unitIds);
        // Each list is trimmed by its own length. A list with longer items, such as damages, can
        // lose trailing entries that a shorter list, such as levels, keeps.
        unitLevels = VerifyNimbleCSVStringLength(unitLevels);
        unitCountsString = VerifyNimbleCSVStringLength(unitCountsString);
        unitDamages = VerifyNimbleCSVStringLength(unitDamages);

        telemetryEvent.Parameters.Add("ClientCl", Version.ClientVersion);
        telemetryEvent.Parameters.Add("ServerCl", Version.ServerVersion);
        telemetryEvent.Parameters.Add("ArmySize", stats.DeployedArmySize);
        telemetryEvent.Parameters.Add("ArmyCost", stats.DeployedArmyCost);
        telemetryEvent.Parameters.Add("RoxyLvl", roxyLevel);
        telemetryEvent.Parameters.Add("UnitIds", unitIds);
        telemetryEvent.Parameters.Add("UnitLvls", unitLevels);
        telemetryEvent.Parameters.Add("UnitCounts", unitCountsString);
        telemetryEvent.Parameters.Add("UnitDamages", unitDamages);
        return telemetryEvent;
    }

    /// <summary>
    /// Combines town stats (combat rating and the decoys, traps and barricades available and
    /// triggered) with the ammo and steel reported available in raidResultsInfo. weaponLevel is
    /// recorded as BunkerGunLvl.
    /// </summary>
    public static TelemetryEvent CreateRaideeInfoEvent(RaidGameplayStats stats, RaidResultsInfo raidResultsInfo, int weaponLevel)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaideeInfo, SundownTelemetryEventId.RaideeInfo );
        telemetryEvent.Description = "Info about the raidee after a completed raid.";

        telemetryEvent.Parameters.Add("CombatRating", stats.TownCombatRating);
        telemetryEvent.Parameters.Add("AmmoAvailable", raidResultsInfo.AmmoAvailable);
        telemetryEvent.Parameters.Add("SteelAvailable", raidResultsInfo.SteelAvailable);
        telemetryEvent.Parameters.Add("BunkerGunLvl", weaponLevel);
        telemetryEvent.Parameters.Add("DecoysAvailable", stats.NumDecoysAvailable);
        telemetryEvent.Parameters.Add("TrapsAvailable", stats.NumTrapsAvailable);
        telemetryEvent.Parameters.Add("BarricadesAvailable", stats.NumBarricadesAvailable);
        telemetryEvent.Parameters.Add("DecoysActivated", stats.NumDecoysActivated);
        telemetryEvent.Parameters.Add("TrapsActivated", stats.NumTrapsActivated);
        telemetryEvent.Parameters.Add("BarricadesDestroyed", stats.NumBarricadesDestroyed);
        return telemetryEvent;
    }

    /// <summary>
    /// A per-unit row used inside CreateRaiderInfoEvent, so the four values can be sorted together
    /// before they are split into separate strings.
    /// </summary>
    private class RaidDeployedUnitStats : IComparable<RaidDeployedUnitStats>
    {
        public RaidDeployedUnitStats(string unitCode, int unitLevel, int unitCount, int unitDamage)
        {
            Code = unitCode;
            Level = unitLevel;
            Count = unitCount;
            Damage = unitDamage;
        }

        /// <summary>
        /// Compares other against this, the reverse of the usual order, so List.Sort puts the
        /// highest damage first: damages 500 and 1200 sort as 1200, 500. List.Sort is not stable,
        /// so rows with equal damage have no fixed relative order.
        /// </summary>
        public int CompareTo(RaidDeployedUnitStats other)
        {
            return other.Damage.CompareTo(Damage);
        }

        public string Code;
        public int Level;
        public int Count;
        public int Damage;
    }

    /// <summary>
    /// Sums damage from fixed building-type keys in DamageDealtByBuildingType. A key missing from
    /// the dictionary adds 0, so a town without that building reports 0 for its group instead of
    /// throwing.
    /// </summary>
    public static TelemetryEvent CreateRaidGameplayStatsEvent(RaidGameplayStats stats)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidGameplay, SundownTelemetryEventId.RaidGameplay );
        telemetryEvent.Description = "Info about the raid gameplay after a completed raid.";

        float machineGunDamage = 0;
        if (stats.DamageDealtByBuildingType.ContainsKey("Machine Gun"))
        {
            machineGunDamage = stats.DamageDealtByBuildingType["Machine Gun"];
        }

        // The "Howitzer" entry is reported as TotalMortarDamage.
        float mortarDamage = 0;
        if (stats.DamageDealtByBuildingType.ContainsKey("Howitzer"))
        {
            mortarDamage = stats.DamageDealtByBuildingType["Howitzer"];
        }

        // Five building types count as traps, "SniperChair" among them. For example, PitTrap 100
        // and BombTrap 50 with the other three absent give TotalTrapDamage 150.
        float trapDamage = 0;
        if (stats.DamageDealtByBuildingType.ContainsKey("PitTrap"))
        {
            trapDamage += stats.DamageDealtByBuildingType["PitTrap"];
        }
        if (stats.DamageDealtByBuildingType.ContainsKey("AirTrap"))
        {
            trapDamage += stats.DamageDealtByBuildingType["AirTrap"];
        }
        if (stats.DamageDealtByBuildingType.ContainsKey("BombTrap"))
        {
            trapDamage += stats.DamageDealtByBuildingType["BombTrap"];
        }
        if (stats.DamageDealtByBuildingType.ContainsKey("SpinTrap"))
        {
            trapDamage += stats.DamageDealtByBuildingType["SpinTrap"];
        }
        if (stats.DamageDealtByBuildingType.ContainsKey("SniperChair"))
        {
            trapDamage += stats.DamageDealtByBuildingType["SniperChair"];
        }

        // Decoy damage first adds four building types from the building dictionary.
        float decoyDamage = 0;
        if (stats.DamageDealtByBuildingType.ContainsKey("Gas Station"))
        {
            decoyDamage += stats.DamageDealtByBuildingType["Gas Station"];
        }
        if (stats.DamageDealtByBuildingType.ContainsKey("PumpJack"))
        {
            decoyDamage += stats.DamageDealtByBuildingType["PumpJack"];
        }
        if (stats.DamageDealtByBuildingType.ContainsKey("Oil Derrick"))
        {
            decoyDamage += stats.DamageDealtByBuildingType["Oil Derrick"];
        }
        if (stats.DamageDealtByBuildingType.ContainsKey("Refinery"))
        {
            decoyDamage += stats.DamageDealtByBuildingType["Refinery"];
        }

        // These two entries come from DamageDealtByUnitType, not the building dictionary, so
        // damage by the "AttackDog" and "Steamroller" unit types also counts toward
        // TotalDecoyDamage.
        if (stats.DamageDealtByUnitType.ContainsKey("AttackDog"))
        {
            decoyDamage += stats.DamageDealtByUnitType["AttackDog"];
        }
        if (stats.DamageDealtByUnitType.ContainsKey("Steamroller"))
        {
            decoyDamage += stats.DamageDealtByUnitType["Steamroller"];
        }

        // Bunker gun damage, hits and misses come straight from the stats fields, not from the
        // building dictionary.
        telemetryEvent.Parameters.Add("TotalBunkerDamage", stats.TotalBunkerGunDamage);
        telemetryEvent.Parameters.Add("TotalMachineDamage", machineGunDamage);
        telemetryEvent.Parameters.Add("TotalMortarDamage", mortarDamage);
        telemetryEvent.Parameters.Add("TotalTrapDamage", trapDamage);
        telemetryEvent.Parameters.Add("TotalDecoyDamage", decoyDamage);
        telemetryEvent.Parameters.Add("BunkerHits", stats.BunkerGunHits);
        telemetryEvent.Parameters.Add("BunkerMisses", stats.BunkerGunMisses);
        telemetryEvent.Parameters.Add("RoxyDeploy", stats.RoxyDeployPriority);
        telemetryEvent.Parameters.Add("RoxyBuffTime", stats.TotalRallyBuffTime);
        telemetryEvent.Parameters.Add("TotalMitigation", stats.TotalDamageMitigated);

        return telemetryEvent;
    }

    /// <summary>
    /// count is recorded together with whether the user went on to start the raid, so searches that
    /// ended in leaving are told apart.
    /// </summary>
    public static TelemetryEvent CreateRaidSearchAgainEvent(int count, bool startedRaid)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.Raid, SundownTelemetryType.RaidSearchAgain, SundownTelemetryEventId.RaidSearchAgain );
        telemetryEvent.Description = "How many times the user searched again before starting or leaving a raid.";
        telemetryEvent.Parameters.Add("NumberOfSearches", count);
        telemetryEvent.Parameters.Add("StartedRaid", startedRaid);
        return telemetryEvent;
    }

    /// <summary>
    /// ToggleTelemetry builds and sends this event when telemetry is switched off. It has no
    /// parameters.
    /// </summary>
    public static TelemetryEvent CreateTelemetryOptOutEvent()
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.General, SynergyTrackingEventType.EVT_USER_TRACKING_OPTOUT );
        telemetryEvent.Description = "User has opted out of telemetry.";
        return telemetryEvent;
    }

    /// <summary>
    /// General events carry their data in two generic slots, keyValue01 and keyValue02. Where only
    /// one value exists, the second slot still gets a placeholder: an empty string here, and "NA"
    /// in the store visit event.
    /// </summary>
    public static TelemetryEvent CreateConnectivityErrorEvent(string errorMessage)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.General, SynergyTrackingEventType.EVT_GAME_ERROR_CONNECTIVITY);
        telemetryEvent.Description = "User has experienced a connectivity error.";
        telemetryEvent.Parameters.Add("keyValue01", errorMessage);
        telemetryEvent.Parameters.Add("keyValue02", string.Empty);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateGameplayErrorEvent(string errorMessage)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.General, SynergyTrackingEventType.EVT_GAME_ERROR_GAMEPLAY);
        telemetryEvent.Description = "User has experienced a gameplay error.";
        telemetryEvent.Parameters.Add("keyValue01", errorMessage);
        telemetryEvent.Parameters.Add("keyValue02", string.Empty);
        return telemetryEvent;
    }

    /// <summary>
    /// keyValue01 keeps the float duration. keyValue02 joins the step number and its name, so step
    /// 3 with loadStep "Assets" gives "3 - Assets".
    /// </summary>
    public static TelemetryEvent CreateGameLoadEvent(float duration, int step, string loadStep)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.General, SynergyTrackingEventType.EVT_USER_GAME_LOAD_FUNNEL);
        telemetryEvent.Description = "User has completed a game load step.";
        telemetryEvent.Parameters.Add("keyValue01", duration);
        telemetryEvent.Parameters.Add("keyValue02", step.ToString() + " - " + loadStep);
        return telemetryEvent;
    }

    public static TelemetryEvent CreateStoreVisitEvent(string referrer)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.General, SynergyTrackingEventType.EVT_IGE_STORE_VISIT);
        telemetryEvent.Description = "User has visited the in-game store.";

        telemetryEvent.Parameters.Add("keyValue01", referrer);
        telemetryEvent.Parameters.Add("keyValue02", "NA");
        return telemetryEvent;
    }

    /// <summary>
    /// Earned and spent premium currency use the same slot layout: the amount goes in keyValue01
    /// and the source or reason text in keyValue02.
    /// </summary>
    public static TelemetryEvent CreatePremiumCurrencyEarnedEvent(int amount, string source)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.General, SynergyTrackingEventType.EVT_IGE_PAID_CREDITS_EARNED);
        telemetryEvent.Description = "User has received premium currency.";
        telemetryEvent.Parameters.Add("keyValue01", amount);
        telemetryEvent.Parameters.Add("keyValue02", source);
        return telemetryEvent;
    }

    public static TelemetryEvent CreatePremiumCurrencySpendEvent(int amount, string reason)
    {
        TelemetryEvent telemetryEvent = CreateBaseEvent(SundownTelemetryCategory.General, SynergyTrackingEventType.EVT_IGE_PAID_CREDITS_PURCHASE_REVENUE);
        telemetryEvent.Description = "User has spent premium currency.";
        telemetryEvent.Parameters.Add("keyValue01", amount);
        telemetryEvent.Parameters.Add("keyValue02", reason);
        return telemetryEvent;
    }

    /// <summary>
    /// Shortens a comma-separated list to at most 50 characters by dropping whole trailing items
    /// while a comma remains after the first character. Example: a 60-character list whose last
    /// comma is at index 55 is cut to 55 characters; its last comma is then at index 48, so it is
    /// cut to 48, which ends the loop. Input of 50 characters or fewer, including an empty string,
    /// comes back unchanged.
    /// </summary>
    public static string VerifyNimbleCSVStringLength(string csv)
    {
        while (csv.Length > 50)
        {
            // try truncating on a comma first, so that we keep as much of the csv as possible, otherwise just cut it to 50
            int lastDelPos = csv.LastIndexOf(',');
            // LastIndexOf returns -1 when there is no comma. That case, and a comma at index 0,
            // fall through to a hard cut to the first 50 characters, which may split an item and
            // ends the loop in one pass.
            if (lastDelPos > 0)
            {
                // Remove drops the comma and everything after it, so this path never leaves a
                // trailing separator.
                csv = csv.Remove(lastDelPos);
            }
            else
            {
                csv = csv.Remove(50);
            }
        }
        return csv;
    }
}
