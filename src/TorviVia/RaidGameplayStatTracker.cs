/*
 * Collects statistics for one raid: a snapshot of the town before the fight, live counts gathered
 * from entity events during it, and a comparison against the snapshot once it ends.
 * RaidGameplayStatTracker creates a RaidGameplayStats object when it is constructed. It scores and
 * counts the town's buildings and horde, then subscribes to raid-mode, bunker, horde-unit and
 * building events, and those handlers add into the shared stats object. ProcessPostGameStats must
 * run after construction, because its trap and enraged figures are differences from the pre-game
 * values. Dispose removes the event subscriptions that are still live.
 */
using System;
using System.Collections.Generic;

namespace TorviVia
{
    /// <summary>
    /// Plain bag of raid statistics, filled by RaidGameplayStatTracker and read through its Stats
    /// property; the "Available" and "Total...Size" fields hold pre-game values, while the
    /// "Activated", "Destroyed" and "Enraged" fields are filled in after the raid.
    /// </summary>
    public class RaidGameplayStats
    {
        public float TownCombatRating;
        public int NumDecoysAvailable;
        public int NumTrapsAvailable;
        public int NumBarricadesAvailable;
        public int NumAmbientZombies;
        public int TotalAmbientZombieArmySize;
        public int DeployedArmySize;
        public int DeployedArmyCost;
        public int RoxyDeployPriority;
        public int NumDecoysActivated;
        public int NumTrapsActivated;
        public int NumBarricadesDestroyed;
        public int BunkerGunHits;
        public int BunkerGunMisses;
        public float TotalBunkerGunDamage;
        /// <summary>
        /// Keyed by the definition name of the damage source; healing from a source is added into
        /// these same maps.
        /// </summary>
        public Dictionary<string, float> DamageDealtByBuildingType;
        public Dictionary<string, float> DamageDealtByUnitType;
        /// <summary>
        /// Keyed by zombie definition name, counting how many times each entered while the shield
        /// was up.
        /// </summary>
        public Dictionary<string, int> ShieldBreakers;
        public ArmyManifest EnragedAmbientZombieArmy;
        public float TotalDamageMitigated;
        public int NumAmbientZombiesEnraged;
        public int TotalEnragedAmbientZombieArmySize;
        public float TotalRallyBuffTime;

        /// <summary>
        /// Collections are created here so the tracker can add to them without null checks; every
        /// counter starts at zero.
        /// </summary>
        public RaidGameplayStats()
        {
            TownCombatRating = 0.0f;
            NumDecoysAvailable = 0;
            NumTrapsAvailable = 0;
            NumBarricadesAvailable = 0;
            NumAmbientZombies = 0;
            TotalAmbientZombieArmySize = 0;
            DeployedArmySize = 0;
            DeployedArmyCost = 0;
            RoxyDeployPriority = 0;
            NumDecoysActivated = 0;
            NumTrapsActivated = 0;
            NumBarricadesDestroyed = 0;
            BunkerGunHits = 0;
            BunkerGunMisses = 0;
            TotalBunkerGunDamage = 0.0f;
            DamageDealtByBuildingType = new Dictionary<string, float>();
            DamageDealtByUnitType = new Dictionary<string, float>();
            ShieldBreakers = new Dictionary<string, int>();
            EnragedAmbientZombieArmy = new ArmyManifest();
            TotalDamageMitigated = 0.0f;
            NumAmbientZombiesEnraged = 0;
            TotalEnragedAmbientZombieArmySize = 0;
            TotalRallyBuffTime = 0.0f;
        }
    }

    /// <summary>
    /// Must be constructed before raid units are placed, because deployment is only seen through
    /// the RaidUnitPlaced event subscribed during construction.
    /// </summary>
    public class RaidGameplayStatTracker
    {
        private const EntityType mRelevantDamageRecipientBuildingTypes = EntityType.Wall |
                                                                        EntityType.Factory |
                                                                        EntityType.Storage |
                                                                        EntityType.Armed |
                                                                        EntityType.Barricade |
                                                                        EntityType.Attractor;

        private World mWorld;
        private RaidModeBase mRaidMode;
        private RaidGameplayStats mStats;
        /// <summary>
        /// Set once the first Hero-type unit is placed, which freezes RoxyDeployPriority.
        /// </summary>
        private bool mHasRoxyBeenDeployed;

        /// <summary>
        /// Subscriptions begin immediately, so each tracker should be paired with a Dispose call
        /// before the world or raid mode outlives it.
        /// </summary>
        public RaidGameplayStatTracker(World world, RaidModeBase raidMode)
        {
            this.mWorld = world;
            this.mRaidMode = raidMode;
            // Runs the snapshot and all subscriptions from the constructor, so the stats reflect
            // the town as it was at construction time.
            this.Initialize();
        }

        private void Initialize()
        {
            // Created before CalculatePreGameTownStats, which writes its results into this object.
            this.mStats = new RaidGameplayStats();
            this.mHasRoxyBeenDeployed = false;

            // Calculate and save pre-game town stats
            CalculatePreGameTownStats(this.mWorld, this.mStats);

            // Listen for attacker deployment
            this.mRaidMode.RaidUnitPlaced += this.OnRaidUnitPlaced;

            // Track bunker gun hits and misses
            if (this.mWorld.Bunker.StackTop != null && this.mWorld.Bunker.StackTop.EntityDefinition.ShotsPerBurst == 1)
            {
                // Only single-shot bursts are tracked, so each spawned projectile can be counted
                // as exactly one hit or one miss.
                this.mWorld.Bunker.StackTop.EntityState.EntitySpawnedProjectile += this.OnBunkerGunProjectileSpawned;
            }

            // Track any upcoming damage the world horde inflicts before the raid battle
            // Also track any damage mitigation from decoys
            foreach (UnitBase unit in this.mWorld.Horde.Units)
            {
                // Horde units are hooked up front because they already exist, while attackers are
                // hooked one by one in OnRaidUnitPlaced.
                unit.EntityState.EntityKilled += this.OnRaiderKilled;
                unit.EntityState.EntityDamageTaken += this.OnRaiderDamageTaken;
                unit.EntityState.EntityDamageHealed += this.OnRaiderDamageHealed;
                unit.EntityState.RallyBuffExpired += this.OnRaiderRallyBuffExpired;
                // Starts with one entry per horde unit; CalculatePostGameTownStats later removes
                // the units whose Enraged flag is false, so what remains are the enraged ones.
                this.mStats.EnragedAmbientZombieArmy.AddUnits(unit.EntityDefinition.Name, 1, unit.EntityDefinition.Level);
            }

            // Track damage any buildings that may attack the raid units
            foreach (BuildingBase building in this.mWorld.BuildingList.Buildings)
            {
                // Only buildings matching one of these flags report damage taken by them; the
                // damage is credited to the attacking unit type.
                if (building.IsOfType(EntityType.Wall |
                                      EntityType.Factory |
                                      EntityType.Storage |
                                      EntityType.Armed |
                                      EntityType.Barricade |
                                      EntityType.Attractor))
                {
                    building.EntityState.EntityDamageTaken += this.OnBuildingDamageTaken;
                }
            }
        }

        /// <summary>
        /// Call once the raid ends; the sort order of the manifest has no effect because only sums
        /// are taken.
        /// </summary>
        public void ProcessPostGameStats(ArmyManifest deployedArmy)
        {
            List<UnitCount> sortedDeployedArmyManifest = deployedArmy.GetUnitCountListSortedByCount(false);
            foreach (UnitCount unitCount in sortedDeployedArmyManifest)
            {
                // Non-zombie entries, such as a hero, are left out of size and cost. Example: 4
                // units with HousingSpace 2 and a primary cost of 50 add 8 to DeployedArmySize and
                // 200 to DeployedArmyCost.
                if (unitCount.Definition.IsOfType(EntityType.Zombie))
                {
                    this.mStats.DeployedArmySize += unitCount.Definition.HousingSpace * unitCount.Count;
                    this.mStats.DeployedArmyCost += unitCount.Definition.BuildCosts.PrimaryResourceCount * unitCount.Count;
                }
            }

            // Find and count things in the world to save off in raid stats
            CalculatePostGameTownStats(this.mWorld, this.mStats);

            // With no Hero ever placed, the placement count gathered so far is discarded and 0 is
            // reported.
            if (!this.mHasRoxyBeenDeployed)
            {
                this.mStats.RoxyDeployPriority = 0;
            }
        }

        /// <summary>
        /// Tallies per zombie definition name; the first entry for a name creates it with a count
        /// of 1.
        /// </summary>
        public void OnZombieEnteredTHWhileShieldUp(UnitBase zombie)
        {
            if (this.mStats.ShieldBreakers.ContainsKey(zombie.EntityDefinition.Name))
            {
                this.mStats.ShieldBreakers[zombie.EntityDefinition.Name]++;
            }
            else
            {
                this.mStats.ShieldBreakers[zombie.EntityDefinition.Name] = 1;
            }
        }

        /// <summary>
        /// RoxyDeployPriority counts placements up to and including the first Hero. Example: two
        /// zombies and then a Hero give 3, and any later placements leave it unchanged.
        /// </summary>
        private void OnRaidUnitPlaced(RaidModeBase sender, UnitBase raidUnit)
        {
            if (!this.mHasRoxyBeenDeployed)
            {
                ++this.mStats.RoxyDeployPriority;

                if (raidUnit.IsOfType(EntityType.Hero))
                {
                    this.mHasRoxyBeenDeployed = true;
                }
            }

            // Every placed attacker gets the same four handlers as the horde; they are removed on
            // death or in Dispose.
            raidUnit.EntityState.EntityKilled += this.OnRaiderKilled;
            raidUnit.EntityState.EntityDamageTaken += this.OnRaiderDamageTaken;
            raidUnit.EntityState.EntityDamageHealed += this.OnRaiderDamageHealed;
            raidUnit.EntityState.RallyBuffExpired += this.OnRaiderRallyBuffExpired;
        }

        /// <summary>
        /// Damage with no source definition, or damage a unit does to itself, is ignored entirely,
        /// including its mitigated part.
        /// </summary>
        private void OnRaiderDamageTaken(EntityBase entity, EffectSource source, float appliedDamage, float mitigatedDamage)
        {
            if (source.OriginalSourceDefinition != null && source.OriginalSourceEntityId != entity.ID)
            {
                // Bunker-gun damage is checked first by entity id, so it goes only into
                // TotalBunkerGunDamage and never into the per-building map.
                if (this.mWorld.Bunker.StackTop != null && source.OriginalSourceEntityId == this.mWorld.Bunker.StackTop.ID)
                {
                    this.mStats.TotalBunkerGunDamage += appliedDamage;
                }
                else if (source.OriginalSourceDefinition.IsOfType(EntityType.Unit))
                {
                    AddDamageDealt(source.OriginalSourceDefinition.Name, appliedDamage, this.mStats.DamageDealtByUnitType);
                }
                else
                {
                    AddDamageDealt(source.OriginalSourceDefinition.Name, appliedDamage, this.mStats.DamageDealtByBuildingType);
                }

                // Mitigated damage is summed for every counted hit, whatever the source kind.
                this.mStats.TotalDamageMitigated += mitigatedDamage;
            }
        }

        /// <summary>
        /// Only unit sources are credited here, so building-on-building or self damage adds
        /// nothing.
        /// </summary>
        private void OnBuildingDamageTaken(EntityBase entity, EffectSource source, float appliedDamage, float mitigatedDamage)
        {
            if (source.OriginalSourceDefinition != null && source.OriginalSourceEntityId != entity.ID && source.OriginalSourceDefinition.IsOfType(EntityType.Unit))
            {
                AddDamageDealt(source.OriginalSourceDefinition.Name, appliedDamage, this.mStats.DamageDealtByUnitType);
            }
        }

        /// <summary>
        /// Healing amounts are added into the same per-source damage maps as damage.
        /// </summary>
        private void OnRaiderDamageHealed(EntityBase healer, EntityBase recipient, float damageHealed, EffectSource source, EventArgs e)
        {
            if (source.OriginalSourceDefinition != null)
            {
                // Note: Don't include environmental damage
                if (source.OriginalSourceDefinition.IsOfType(EntityType.Unit))
                {
                    AddDamageDealt(source.OriginalSourceDefinition.Name, damageHealed, this.mStats.DamageDealtByUnitType);
                }
                else
                {
                    AddDamageDealt(source.OriginalSourceDefinition.Name, damageHealed, this.mStats.DamageDealtByBuildingType);
                }
            }
        }

        /// <summary>
        /// Removes all four per-unit handlers, so a dead unit stops reporting and is not held by
        /// this tracker.
        /// </summary>
        private void OnRaiderKilled(EntityBase sender, EffectSource effectSource, bool suppressVFX, EventArgs e)
        {
            this.UnhookFromUnitEvents(sender);
        }

        /// <summary>
        /// Adds up the buff duration reported as each rally buff ends, across all tracked units.
        /// </summary>
        private void OnRaiderRallyBuffExpired(EntityBase entity, float time, EventArgs e)
        {
            this.mStats.TotalRallyBuffTime += time;
        }

        /// <summary>
        /// Each bunker projectile is watched for two outcomes, hitting something or despawning;
        /// whichever happens first unhooks both, so each projectile adds exactly one hit or one
        /// miss.
        /// </summary>
        private void OnBunkerGunProjectileSpawned(EntityBase bunkerGun, UnitBase projectile, EventArgs e)
        {
            projectile.EntityState.EntityDamageDealt += this.OnBunkerProjectileHit;
            if (projectile is UnitBase)
            {
                (projectile as UnitBase).DespawnRequested += this.OnBunkerProjectileDespawned;
            }
        }

        private void OnBunkerProjectileHit(EntityBase projectile, EntityBase recipient, float amount, EffectSource source, EventArgs e)
        {
            // Unhooking here stops later damage events from the same projectile from counting
            // extra hits, and stops a later despawn from also counting it as a miss.
            projectile.EntityState.EntityDamageDealt -= this.OnBunkerProjectileHit;
            if (projectile is UnitBase)
            {
                (projectile as UnitBase).DespawnRequested -= this.OnBunkerProjectileDespawned;
            }
            ++this.mStats.BunkerGunHits;
        }

        /// <summary>
        /// Reached only if the projectile despawned without dealing damage first, so it counts as a
        /// miss.
        /// </summary>
        private void OnBunkerProjectileDespawned(UnitBase projectile, EventArgs e)
        {
            projectile.EntityState.EntityDamageDealt -= this.OnBunkerProjectileHit;
            projectile.DespawnRequested -= this.OnBunkerProjectileDespawned;
            ++this.mStats.BunkerGunMisses;
        }

        /// <summary>
        /// Removes every subscription made by this tracker. Removing a handler that was never
        /// added, or that was already removed on death, does nothing for C# events, so units can be
        /// unhooked here regardless of their state.
        /// </summary>
        public void Dispose()
        {
            if (this.mWorld != null)
            {
                if (this.mWorld.Bunker.StackTop != null)
                {
                    this.mWorld.Bunker.StackTop.EntityState.EntitySpawnedProjectile -= this.OnBunkerGunProjectileSpawned;
                }

                foreach (UnitBase unit in this.mWorld.AttackerTroops.Units)
                {
                    this.UnhookFromUnitEvents(unit);
                }

                foreach (UnitBase unit in this.mWorld.Horde.Units)
                {
                    this.UnhookFromUnitEvents(unit);
                }

                foreach (BuildingBase building in this.mWorld.BuildingList.Buildings)
                {
                    // Uses the same flag set as Initialize, so exactly the buildings subscribed
                    // there are unsubscribed.
                    if (building.IsOfType(EntityType.Wall |
                                          EntityType.Factory |
                                          EntityType.Storage |
                                          EntityType.Armed |
                                          EntityType.Barricade |
                                          EntityType.Attractor))
                    {
                        building.EntityState.EntityDamageTaken -= this.OnBuildingDamageTaken;
                    }
                }
            }

            if (this.mRaidMode != null)
            {
                this.mRaidMode.RaidUnitPlaced -= this.OnRaidUnitPlaced;
            }
        }

        /// <summary>
        /// Shared by OnRaiderKilled and Dispose; it mirrors the four subscriptions made in
        /// Initialize and OnRaidUnitPlaced.
        /// </summary>
        private void UnhookFromUnitEvents(EntityBase unit)
        {
            unit.EntityState.EntityKilled -= this.OnRaiderKilled;
            unit.EntityState.EntityDamageTaken -= this.OnRaiderDamageTaken;
            unit.EntityState.EntityDamageHealed -= this.OnRaiderDamageHealed;
            unit.EntityState.RallyBuffExpired -= this.OnRaiderRallyBuffExpired;
        }

        /// <summary>
        /// Only completed and stocked buildings are scored; incomplete ones skip the branch and
        /// unstocked ones hit the continue. The first matching branch wins, so a building that is
        /// both a Barricade and a Storage scores only as a barricade.
        /// </summary>
        private static void CalculatePreGameTownStats(World world, RaidGameplayStats stats)
        {
            float totalScore = 0.0f;            // Town combat rating
            int numDecoyBuildings = 0;          // # of decoys
            int numTraps = 0;                   // # of traps
            int numBarricades = 0;              // # of barricades

            foreach (BuildingBase building in world.BuildingList.Buildings)
            {
                // Held as a float so the weighted sums below stay in floating point.
                float buildingLevel = building.EntityDefinition.Level;

                if (building.EntityState.ConstructionState == ConstructionState.State_Complete)
                {
                    if (!building.EntityState.IsStocked)
                    {
                        continue; // Ignore any buildings that are currently stalled from bumpergumming zombies
                    }

                    if (building.IsOfType(EntityType.Barricade))
                    {
                        // Example: a level-2 barricade adds 1.0 + 0.1 × 2 = 1.2.
                        totalScore += 1.0f + 0.1f * buildingLevel;
                        ++numBarricades;
                    }
                    else if (building.IsOfType(EntityType.Storage))
                    {
                        totalScore += 0.3f * buildingLevel;
                    }
                    else if (building.IsOfType(EntityType.Factory))
                    {
                        totalScore += 0.1f * buildingLevel;
                    }
                    else if (building.EntityDefinition.Name == "Machine Gun" ||
                             building.EntityDefinition.Name == "Howitzer")
                    {
                        // Example: a level-3 Machine Gun adds 6 when stacked on a Bunker and 3
                        // otherwise.
                        if (building.StackBase != null && building.StackBase.IsOfType(EntityType.Bunker))
                        {
                            totalScore += 2.0f * buildingLevel; // Bunked weapons are twice as powerful
                        }
                        else
                        {
                            totalScore += buildingLevel;
                        }
                    }
                    else if (building.EntityDefinition.Name == "SpinTrap")
                    {
                        // Example: a level-4 SpinTrap adds 2.0 + 0.5 × 4 = 4.0; PitTrap below adds
                        // a flat 2.0 at any level.
                        totalScore += 2.0f + 0.5f * buildingLevel;
                        ++numTraps;
                    }
                    else if (building.EntityDefinition.Name == "BombTrap")
                    {
                        totalScore += 0.5f * buildingLevel;
                        ++numTraps;
                    }
                    else if (building.EntityDefinition.Name == "PitTrap")
                    {
                        totalScore += 2.0f;
                        ++numTraps;
                    }
                    else if (building.EntityDefinition.Name == "CowTrap")
                    {
                        totalScore += 0.5f * buildingLevel;
                        ++numTraps;
                    }
                    else if (building.EntityDefinition.Name == "SniperChair")
                    {
                        totalScore += 0.5f * buildingLevel;
                    }
                    else if (building.EntityDefinition.Name == "Water Tower")
                    {
                        // Water Tower adds a flat 0.2 regardless of level.
                        totalScore += 0.2f * 1;
                    }
                    else if (IsDecoyBuilding(building))
                    {
                        totalScore += 1.0f + 0.5f * buildingLevel;
                        ++numDecoyBuildings;
                    }
                    else if (building.IsOfType(EntityType.Attractor))
                    {
                        totalScore += 0.5f * buildingLevel;
                    }
                }
            }

            // Each of the eight perimeter wall sections adds 0.1 per level. Example: all eight at
            // level 4 add 3.2.
            float wallLevelBonus = 0.1f;
            totalScore += wallLevelBonus * world.PerimeterWall.GetLevelForSection(PerimeterWall.WallSection.NorthWall_West);
            totalScore += wallLevelBonus * world.PerimeterWall.GetLevelForSection(PerimeterWall.WallSection.NorthWall_East);
            totalScore += wallLevelBonus * world.PerimeterWall.GetLevelForSection(PerimeterWall.WallSection.EastWall_North);
            totalScore += wallLevelBonus * world.PerimeterWall.GetLevelForSection(PerimeterWall.WallSection.EastWall_South);
            totalScore += wallLevelBonus * world.PerimeterWall.GetLevelForSection(PerimeterWall.WallSection.SouthWall_East);
            totalScore += wallLevelBonus * world.PerimeterWall.GetLevelForSection(PerimeterWall.WallSection.SouthWall_West);
            totalScore += wallLevelBonus * world.PerimeterWall.GetLevelForSection(PerimeterWall.WallSection.WestWall_South);
            totalScore += wallLevelBonus * world.PerimeterWall.GetLevelForSection(PerimeterWall.WallSection.WestWall_North);

            stats.TownCombatRating = totalScore;
            stats.NumDecoysAvailable = numDecoyBuildings;
            stats.NumTrapsAvailable = numTraps;
            stats.NumBarricadesAvailable = numBarricades;
            // Horde size is counted by units and by total housing space, to be compared after the
            // raid.
            stats.NumAmbientZombies = world.Horde.Units.Count;
            foreach (UnitBase unit in world.Horde.Units)
            {
                stats.TotalAmbientZombieArmySize += unit.EntityDefinition.HousingSpace;
            }
        }

        /// <summary>
        /// Relies on values set by CalculatePreGameTownStats, because activated traps and enraged
        /// zombies are computed as pre-game totals minus what remains.
        /// </summary>
        private static void CalculatePostGameTownStats(World world, RaidGameplayStats stats)
        {
            int numActiveDecoyBuildings = 0;    // # of decoys
            int numActiveTraps = 0;             // # of traps
            int numDestroyedBarricades = 0;     // # of barricades

            foreach (BuildingBase building in world.BuildingList.Buildings)
            {
                float buildingLevel = building.EntityDefinition.Level;

                if (building.EntityState.ConstructionState == ConstructionState.State_Complete &&
                    building.EntityState.IsStocked)
                {
                    if (building.IsOfType(EntityType.Barricade))
                    {
                        // A barricade counts as destroyed only if it passed the
                        // completed-and-stocked check and is no longer alive.
                        if (!building.EntityState.IsAlive)
                        {
                            ++numDestroyedBarricades;
                        }
                    }
                    else if (building.EntityDefinition.Name == "SpinTrap")
                    {
                        // Counts traps still completed and stocked, meaning not yet triggered.
                        ++numActiveTraps;
                    }
                    else if (building.EntityDefinition.Name == "BombTrap")
                    {
                        ++numActiveTraps;
                    }
                    else if (building.EntityDefinition.Name == "PitTrap")
                    {
                        ++numActiveTraps;
                    }
                    else if (building.EntityDefinition.Name == "CowTrap")
                    {
                        ++numActiveTraps;
                    }
                    else if (IsDecoyBuilding(building))
                    {
                        // A decoy counts as activated once its spell is no longer available.
                        if (!StrategyAutoDecoyBase.IsSpellAvailable(building))
                        {
                            ++numActiveDecoyBuildings;
                        }
                    }
                }
            }

            stats.NumDecoysActivated = numActiveDecoyBuildings;
            // Example: 5 traps available before the raid and 3 still stocked now give 2 activated.
            stats.NumTrapsActivated = stats.NumTrapsAvailable - numActiveTraps;
            stats.NumBarricadesDestroyed = numDestroyedBarricades;
            int numEnragedUnits = 0;
            int totalEnragedUnitArmySize = 0;
            foreach (UnitBase unit in world.Horde.Units)
            {
                // Counts units whose Enraged flag is false and removes each from the enraged
                // manifest, so the subtractions below leave the enraged figures. Example: 10 horde
                // units, 7 not enraged, gives 3 enraged.
                if (!unit.EntityState.Enraged)
                {
                    ++numEnragedUnits;
                    totalEnragedUnitArmySize += unit.EntityDefinition.HousingSpace;
                    stats.EnragedAmbientZombieArmy.RemoveUnits(unit.EntityDefinition.Name, 1);
                }
            }
            stats.NumAmbientZombiesEnraged = stats.NumAmbientZombies - numEnragedUnits;
            stats.TotalEnragedAmbientZombieArmySize = stats.TotalAmbientZombieArmySize - totalEnragedUnitArmySize;
        }

        /// <summary>
        /// Accumulates per name; the first amount for a name creates its entry.
        /// </summary>
        private static void AddDamageDealt(string damagerName, float amount, Dictionary<string, float> damageMap)
        {
            if (damageMap.ContainsKey(damagerName))
            {
                damageMap[damagerName] += amount;
            }
            else
            {
                damageMap[damagerName] = amount;
            }
        }

        /// <summary>
        /// Matches by exact definition name against a fixed list; both the pre-game and post-game
        /// passes use it, so decoys are counted the same way in each.
        /// </summary>
        private static Boolean IsDecoyBuilding(BuildingBase building)
        {
            return building.EntityDefinition.Name == "Disco" ||
                   building.EntityDefinition.Name == "Police" ||
                   building.EntityDefinition.Name == "Gas Station" ||
                   building.EntityDefinition.Name == "FireHall" ||
                   building.EntityDefinition.Name == "Ice Cream" ||
                   building.EntityDefinition.Name == "PumpJack" ||
                   building.EntityDefinition.Name == "Oil Derrick" ||
                   building.EntityDefinition.Name == "Refinery" ||
                   building.EntityDefinition.Name == "Garage";
        }

        /// <summary>
        /// Returns the same object the handlers keep writing to, so values read mid-raid may still
        /// change.
        /// </summary>
        public RaidGameplayStats Stats
        {
            get { return this.mStats; }
        }
    }
}
