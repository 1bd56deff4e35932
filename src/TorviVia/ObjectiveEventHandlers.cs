/*
 * Turns game events into persistent script variables named "A_…" that value-based objectives read,
 * and asks the ObjectiveManager for a refresh after most changes. Hooks are layered: OnActivated
 * subscribes to world, horde and mode-switch events; entering build or raid mode subscribes to
 * that mode's events; per-unit and per-building handlers are attached as entities join their
 * lists. The remembered active modes survive deactivation so that the next activation can
 * re-attach the mode hooks. Every write goes through SetObjectiveVariable, which drops it while
 * "EnableValueBasedObjectives" is not positive, and increments are also dropped while a raid or
 * mission replay is active.
 */
using UnityEngine;
using TorviVia;

namespace TorviVia {
    public class ObjectiveEventHandlers : ActivatedBehavior {
        public World World;
        public ScriptManager ScriptManager;
        public ObjectiveManager ObjectiveManager;

        /// <summary>
        /// Caches whether "EnableValueBasedObjectives" was nonzero. Update polls the flag only
        /// while this is false, and once it becomes true it stays true.
        /// </summary>
        private bool mObjectivesEnabled;
        /// <summary>
        /// Set by BuildModeActivated and cleared by BuildModeDeactivated, but OnDeactivated puts
        /// the value back afterwards so the next OnActivated can replay the activation.
        /// </summary>
        private BuildMode mActiveBuildMode;
        private RaidModeBase mActiveRaidMode;
        /// <summary>
        /// Substrings checked against the killed zombie's name on howitzer kills. Each match
        /// increments "A_" + entry + "Kills", so a name containing "FireZombie" bumps
        /// "A_FireZombieKills"; a name matching several entries bumps each of them.
        /// </summary>
        private readonly string[] kSpecialZombieKillIncludeList = {
            "SpeedyZombie",
            "JumperZombie",
            "HeadlessZombie",
            "FireZombie",
            "BigZombie",
            "HippieZombie",
        };

        protected override void OnActivated() {
            //Register events
            ScriptManager.BuildMode.BuildModeActivated += BuildModeActivated;
            ScriptManager.BuildMode.BuildModeDeactivated += BuildModeDeactivated;
            ScriptManager.CurrentGameMode.RaidMode.RaidModeActivated += RaidModeActivated;
            ScriptManager.CurrentGameMode.RaidMode.RaidModeDeactivated += RaidModeDeactivated;
            World.WorldLoaded += WorldLoaded;
            World.Horde.UnitAdded += Horde_UnitAdded;
            World.Horde.UnitRemoved += Horde_UnitRemoved;

            // If a mode was active when this component was last deactivated, re-run its activation
            // handler, because the mode's own activated event will not fire again.
            if (null != mActiveBuildMode) {
                BuildModeActivated(mActiveBuildMode);
            }

            if (null != mActiveRaidMode) {
                RaidModeActivated(mActiveRaidMode);
            }

            // UnitAdded only reports future units, so zombies already in the horde are hooked here
            // by hand.
            foreach (UnitBase unit in World.Horde.Units) {
                Horde_UnitAdded(unit, System.EventArgs.Empty     );
            }

            // Read after the hooks are in place. If the flag is already set here, Update never
            // runs its hero-level catch-up; WorldLoaded covers that case instead.
            mObjectivesEnabled = 0 != ScriptManager.GetScriptVariable("EnableValueBasedObjectives");
        }

        protected override void OnDeactivated() {
            //Unregister events
            ScriptManager.BuildMode.BuildModeActivated -= BuildModeActivated;
            ScriptManager.BuildMode.BuildModeDeactivated -= BuildModeDeactivated;
            ScriptManager.CurrentGameMode.RaidMode.RaidModeActivated -= RaidModeActivated;
            ScriptManager.CurrentGameMode.RaidMode.RaidModeDeactivated -= RaidModeDeactivated;
            World.Horde.UnitAdded -= Horde_UnitAdded;
            World.Horde.UnitRemoved -= Horde_UnitRemoved;
            World.WorldLoaded -= WorldLoaded;

            // BuildModeDeactivated and RaidModeDeactivated null these fields, so the values are
            // saved first and restored afterwards. This detaches the mode hooks while still
            // remembering which modes to re-attach in OnActivated.
            BuildMode activeBuildMode = mActiveBuildMode;
            RaidModeBase activeRaidMode = mActiveRaidMode;
            if (null != activeBuildMode) {
                BuildModeDeactivated(activeBuildMode);
            }
            if (null != activeRaidMode) {
                RaidModeDeactivated(activeRaidMode);
            }
            mActiveBuildMode = activeBuildMode;
            mActiveRaidMode = activeRaidMode;
            
            // These hero level-up hooks are only added in WorldLoaded, so they are removed here
            // directly rather than through a mode handler.
            if (null != World.LocalHero) {
                World.LocalHero.Stats.HeroLevelUp -= HeroLeveledUp;
            }

            if (null != World.LocalRaidHero) {
                World.LocalRaidHero.Stats.HeroLevelUp -= RaidHeroLeveledUp;
            }

            // Detach the per-zombie handlers added in OnActivated or Horde_UnitAdded so no kill,
            // effect or targeting events arrive while inactive.
            foreach (UnitBase unit in World.Horde.Units) {
                Horde_UnitRemoved(unit, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Polls the enable flag every frame while objectives are off. On the frame it turns on,
        /// any hero progress made while writes were being dropped is recorded.
        /// </summary>
        public void Update() {
            if (!mObjectivesEnabled) {
                bool objectivesEnabled = 0 != ScriptManager.GetScriptVariable("EnableValueBasedObjectives");

                if (objectivesEnabled != mObjectivesEnabled) {
                    // Catch-up example: if "A_HeroLevelReached" holds 3 and the local hero is
                    // level 5, HeroLeveledUp sets the variable to 5. If the hero is level 3 or
                    // lower, nothing is written.
                    if (null != World.LocalHero && ScriptManager.GetScriptVariable("A_HeroLevelReached") < World.LocalHero.Stats.Level) {
                        HeroLeveledUp(World.LocalHero.Stats, System.EventArgs.Empty);
                    }

                    if (null != World.LocalRaidHero && ScriptManager.GetScriptVariable("A_RaidHeroLevelReached") < World.LocalRaidHero.Stats.Level) {
                        RaidHeroLeveledUp(World.LocalRaidHero.Stats, System.EventArgs.Empty);
                    }

                    // Only reached once the flag reads nonzero, so from then on the polling in
                    // Update stops.
                    mObjectivesEnabled = objectivesEnabled;
                }
            }
        }

        /// <summary>
        /// Entering build mode hooks unit rescues and level-ups on that mode, spell casts on the
        /// world, and survivor effect removal on attacker troops, including troops that are already
        /// present.
        /// </summary>
        private void BuildModeActivated(BuildMode buildMode) {
            mActiveBuildMode = buildMode;
            //Register events
            buildMode.UnitRescued += BuildMode_UnitRescued;
            buildMode.UnitLeveledUp += BuildMode_UnitLeveledUp;
            World.SpellCastEvent += World_SpellCast;
            World.AttackerTroops.UnitAdded += Survivor_UnitAdded;
            World.AttackerTroops.UnitRemoved += Survivor_UnitRemoved;

            foreach (UnitBase unit in World.AttackerTroops.Units) {
                Survivor_UnitAdded(unit, System.EventArgs.Empty     );
            }
        }

        /// <summary>
        /// Mirrors BuildModeActivated and also removes the local hero's level-up hook.
        /// BuildModeActivated does not add that hook back; only WorldLoaded adds it.
        /// </summary>
        private void BuildModeDeactivated(BuildMode buildMode) {
            mActiveBuildMode = null;
            buildMode.UnitRescued -= BuildMode_UnitRescued;
            buildMode.UnitLeveledUp -= BuildMode_UnitLeveledUp;
            World.SpellCastEvent -= World_SpellCast;
            World.AttackerTroops.UnitAdded -= Survivor_UnitAdded;
            World.AttackerTroops.UnitRemoved -= Survivor_UnitRemoved;
            if (null != World.LocalHero) {
                World.LocalHero.Stats.HeroLevelUp -= HeroLeveledUp;
            }

            foreach (UnitBase unit in World.AttackerTroops.Units) {
                Survivor_UnitRemoved(unit, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// The raid events are subscribed on ScriptManager.CurrentGameMode.RaidMode rather than on
        /// the raidMode argument. Only buildings added after this point get a destruction hook,
        /// because existing buildings are not iterated here.
        /// </summary>
        private void RaidModeActivated(RaidModeBase raidMode) {
            mActiveRaidMode = raidMode;
            //Register events, if we're in raid mode
            ScriptManager.CurrentGameMode.RaidMode.RaidCompleted += RaidMode_RaidCompleted;
            ScriptManager.CurrentGameMode.RaidMode.RaidUnitPlaced += RaidMode_RaidUnitPlaced;
            World.BuildingList.BuildingAdded += RaidMode_BuildingAdded;
            World.BuildingList.BuildingRemoved += RaidMode_BuildingRemoved;
        }

        private void RaidModeDeactivated(RaidModeBase raidMode) {
            mActiveRaidMode = null;
            ScriptManager.CurrentGameMode.RaidMode.RaidCompleted -= RaidMode_RaidCompleted;
            ScriptManager.CurrentGameMode.RaidMode.RaidUnitPlaced -= RaidMode_RaidUnitPlaced;
            World.BuildingList.BuildingAdded -= RaidMode_BuildingAdded;
            World.BuildingList.BuildingRemoved -= RaidMode_BuildingRemoved;
        }

        /// <summary>
        /// Hero level-up hooks are attached here because LocalRaidHero only exists after the world
        /// has loaded. Each hero's level is also synced if the stored value lags behind.
        /// </summary>
        private void WorldLoaded(object sender, WorldLoadedEventArgs e) {
            //Register events and/or initialize values that are dependent on the presence of LocalHero
            //LocalRaidHero is not available until the WorldLoaded event has fired
            if (null != World.LocalHero) {
                World.LocalHero.Stats.HeroLevelUp += HeroLeveledUp;

                // Example: a stored "A_HeroLevelReached" of 2 with a loaded hero at level 4 is
                // raised to 4 straight away, without waiting for the next level-up.
                if (ScriptManager.GetScriptVariable("A_HeroLevelReached") < World.LocalHero.Stats.Level) {
                    HeroLeveledUp(World.LocalHero.Stats, System.EventArgs.Empty);
                }
            }

            if (null != World.LocalRaidHero) {
                World.LocalRaidHero.Stats.HeroLevelUp += RaidHeroLeveledUp;
                if (ScriptManager.GetScriptVariable("A_RaidHeroLevelReached") < World.LocalRaidHero.Stats.Level) {
                    RaidHeroLeveledUp(World.LocalRaidHero.Stats, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Each horde unit is hooked for effects applied to it, its death and its target changes,
        /// which feed the endance/ignite, kill and bait counters.
        /// </summary>
        private void Horde_UnitAdded(UnitBase unit, System.EventArgs e) {
            unit.EntityState.EntityEffectManager.EntityEffectApplied += EntityEffectManager_EntityEffectApplied;
            unit.EntityState.EntityKilled += Zombie_EntityKilled;
            unit.EntityState.EntityTargetChanged += Zombie_TargetChanged;
        }

        private void Horde_UnitRemoved(UnitBase unit, System.EventArgs e) {
            unit.EntityState.EntityEffectManager.EntityEffectApplied -= EntityEffectManager_EntityEffectApplied;
            unit.EntityState.EntityKilled -= Zombie_EntityKilled;
            unit.EntityState.EntityTargetChanged -= Zombie_TargetChanged;
        }

        /// <summary>
        /// Survivors only matter for effect removal, which is used to count fires put out with
        /// water.
        /// </summary>
        private void Survivor_UnitAdded(UnitBase unit, System.EventArgs e) {
            unit.EntityState.EntityEffectManager.EntityEffectRemoved += EntityEffectManager_EntityEffectRemoved;
        }

        private void Survivor_UnitRemoved(UnitBase unit, System.EventArgs e) {
            unit.EntityState.EntityEffectManager.EntityEffectRemoved -= EntityEffectManager_EntityEffectRemoved;
        }

        /// <summary>
        /// Gives each raid building a death hook so destroyed machine guns, howitzers and
        /// barricades can be counted.
        /// </summary>
        private void RaidMode_BuildingAdded(BuildingList sender, BuildingBase building) {
            building.EntityState.EntityKilled += RaidMode_BuildingDestroyed;
        }

        private void RaidMode_BuildingRemoved(BuildingList sender, BuildingBase building) {
            building.EntityState.EntityKilled -= RaidMode_BuildingDestroyed;
        }


        /*
         * Event Handlers and operations
         * */

        private void BuildMode_UnitRescued(BuildMode sender, EntityDefinition unitDefinition) {
            // A unit name containing "Civilian" always goes to "A_CivilianRescued". Any other name
            // builds its own variable, so a unit named "Medic" would bump "A_MedicRescued".
            string rescueVarName;

            string unitName = unitDefinition.Name;
            if (unitName.Contains("Civilian")) {

                /*
                 * If UnitName contains "Civilian" then increment
                 * A_CivilianRescued
                 * */
                IncrementObjectiveVariable("A_CivilianRescued");
            }
            else {

                /*
                 * For every rescue except for civilian rescues, increment:
                 * "A_" + UnitName + "Rescued"
                 * */

                rescueVarName = "A_" + unitName + "Rescued";
                IncrementObjectiveVariable(rescueVarName);
            }

            ObjectiveManager.RequestRefresh();
        }

        /// <summary>
        /// Only kills credited to a Town-team entity while the world is the local player's are
        /// counted, and a killer of type Unspecified is ignored.
        /// </summary>
        private void Zombie_EntityKilled(EntityBase sender, EffectSource killer, bool suppressVFX, System.EventArgs e) {
            if (null != killer // sender was killed by something...
                && null != killer.Entity // ...and that something still exists...
                && killer.Type != EffectSource.EffectSourceType.Unspecified // ...and isn't something unaccounted for.
                && IsLocalPlayerEntity(killer.Entity)) // ...and that something is attributed to the player. 
            {

                string senderName = sender.EntityDefinition.Name;
                // Read from the dead zombie now, so that both cannon and dog kills can check
                // whether it was dancing.
                bool isDancingZombie = sender.EntityState.AnimationState.IsDancing;


                IncrementObjectiveVariable("A_ZombiesKilled");

                /*
                 * If the name of the entity contains "Mega", increment:
                 * A_MegaZombiesKilled
                 * */
                if (senderName.Contains("Mega")) {
                    IncrementObjectiveVariable("A_MegaZombiesKilled");
                }

                /*
                 * if the entity is part of EntityType.Air, increment:
                 * A_FlyingZombieKills
                 * */
                if (sender.IsOfType(EntityType.Air)) {
                    IncrementObjectiveVariable("A_FlyingZombieKills");
                }

                /*
                 * If CurrentBuildModeState == PushGameplay and the gate is open, increment:
                 * A_OpenGateZombieKills
                 * */
                if (ScriptManager.BuildMode.State == BuildModeBase.BuildState.PushGameplay && ScriptManager.BuildMode.IsGateOpen) {
                    IncrementObjectiveVariable("A_OpenGateZombieKills");
                }



                /*
                 * Search for explosion culprit
                 * */
                EntityBase killerEntity = killer.Entity.EntityState.SpawningEntity;

                //We can kill ourselves with our own bombs. Need to make sure we don't award a kill in that case.
                if (null == killerEntity) {
                    killerEntity = killer.Entity;
                }


                // Always true here, because killer.Entity was checked for null above.
                if (null != killerEntity) {
                    string killerEntityName = killerEntity.EntityDefinition.Name;


                    // The kill counts as a howitzer kill only if the howitzer is a building
                    // stacked on World.Bunker and its definition name is exactly "Howitzer".
                    bool isHowitzer = killerEntity is BuildingBase && (killerEntity as BuildingBase).StackBase == World.Bunker && "Howitzer" == killerEntityName;
                    if (isHowitzer) {

                        /*
                         * Killed by the bunker's Howitzer, increment:
                         * A_ZombieCannonKills
                         * */
                        IncrementObjectiveVariable("A_ZombieCannonKills");



                        foreach (string name in kSpecialZombieKillIncludeList) {
                            if (senderName.Contains(name)) {
                                string varName = "A_" + name + "Kills";
                                IncrementObjectiveVariable(varName);
                            }
                        }


                        // Uses the explosion parameters of killer.Entity, the shell itself, not of
                        // the howitzer resolved above.
                        if (killer.Entity.EntityState.CurrentExplosionParams.ChargeLevel > 0) {
                            IncrementObjectiveVariable("A_ChargedCannonKills");
                        }

                        if (isDancingZombie) {
                            IncrementObjectiveVariable("A_EndancedZombieCannonKills");
                        }

                        // Kill history of the shell that killed this zombie
                        EntityTrackingHistory killedHistory = killer.Entity.EntityState.EntityTrackingHistory;
                        EntityTrackingType killedType = EntityTrackingType.Killed;
                        // Example: a blast that kills five zombies bumps "A_TwoZombieCannonKills"
                        // once, when the history first reports two kills, and
                        // "A_FiveZombieCannonKills" once, when it first reports five. Later kills
                        // from the same blast add nothing to either.
                        if (!killedHistory.IsMarkedForObjective(killedType, "A_TwoZombieCannonKills") && killedHistory.GetRecordCountForType(killedType, EntityType.Zombie) >= 2) {

                            /*
                             * This zombie was at least the second zombie killed by the same cannonball blast, increment:
                             * A_TwoZombieCannonKills
                             * */
                            killedHistory.MarkForObjective(killedType, "A_TwoZombieCannonKills");
                            IncrementObjectiveVariable("A_TwoZombieCannonKills");
                        }


                        if (!killedHistory.IsMarkedForObjective(killedType, "A_FiveZombieCannonKills") && killedHistory.GetRecordCountForType(killedType, EntityType.Zombie) >= 5) {

                            /*
                             * This zombie was at least the fifth zombie killed by the same cannonball blast, increment:
                             * A_FiveZombieCannonKills
                             * */
                            killedHistory.MarkForObjective(killedType, "A_FiveZombieCannonKills");
                            IncrementObjectiveVariable("A_FiveZombieCannonKills");
                        }
                    }

                    //SniperChairs
                    else if ("SniperChair" == killerEntityName) {
                        IncrementObjectiveVariable("A_SniperZombieKills");
                    }

                    //Machine Guns, in-game called "Guard Tower"
                    else if ("Machine Gun" == killerEntityName) {
                        IncrementObjectiveVariable("A_GuardTowerZombieKills");
                    }

                    //Dog combat items
                    else if ("AttackDog" == killerEntityName) {

                        /*
                        * if the Town unit cause of death was an "AttackDog", increment:
                        * A_DogZombieKills
                        * */
                        IncrementObjectiveVariable("A_DogZombieKills");

                        if (isDancingZombie) {

                            /*
                            * If the zombie was dancing, increment:
                            * A_DogEndancedZombieKills
                            * */
                            IncrementObjectiveVariable("A_DogEndancedZombieKills");
                        }
                    }

                    //Steamroller
                    else if ("Steamroller" == killerEntityName) {

                        /*
                        * If the Town unit cause of death was "Steamroller", increment:
                        * A_SteamrollerZombieKills
                        * */
                        IncrementObjectiveVariable("A_SteamrollerZombieKills");
                    }

                    // Man hole
                    else if ("PitTrap" == killerEntityName) {

                        /*
                        * The ManHole
                        * */
                        IncrementObjectiveVariable("A_ManholeZombieKills");
                    }

                    // Fireworks
                    else if (IsFireworks(killerEntityName)) {

                        /*
                        * Fireworks
                        * */
                        IncrementObjectiveVariable("A_FireworksZombieKills");
                    }
                }
            
                // Requested for every credited kill, since "A_ZombiesKilled" changes even when no
                // launcher-specific counter does.
                ObjectiveManager.RequestRefresh();
            }
        }




        /// <summary>
        /// Sorts effects by their source id: the dance-field source bumps "A_ZombiesEndanced", the
        /// fire source bumps "A_ZombiesIgnited", and any other source is ignored.
        /// </summary>
        private void EntityEffectManager_EntityEffectApplied(EntityEffectManager manager, string sourceId, EntityEffectBase effect, EntityBase owner) {
            if (World.IsLocalPlayer) {

                if (WeDanceField.DANCE_SOURCE_ID == sourceId) {

                    /*
                     * If the EffectSource says this came from a dance field, increment:
                     * A_ZombiesEndanced
                     * */
                    IncrementObjectiveVariable("A_ZombiesEndanced");

                    ObjectiveManager.RequestRefresh();

                } else if (EntityEffectBase.SOURCE_ID_FIRE == sourceId) {

                    /*
                     * if the effect came from fire, increment:
                     * A_ZombiesIgnited
                     * */
                    IncrementObjectiveVariable("A_ZombiesIgnited");

                    ObjectiveManager.RequestRefresh();
                }
            }
        }

        private void EntityEffectManager_EntityEffectRemoved(EntityEffectManager sender, EntityEffectBase effect, EffectRemovalSourceType removalSourceType, EntityBase owner) {
            if (World.IsLocalPlayer) {

                // Needs both conditions: an ignite effect ending for any reason other than water
                // does not count.
                if (effect is EeIgnited && removalSourceType == EffectRemovalSourceType.Water) {

                    /*
                     * if the “entity effect” object is IGNITING, AND has been extinguished by water, increment:
                     * A_SurvivorsExtinguished
                     * */
                    IncrementObjectiveVariable("A_SurvivorsExtinguished");

                    ObjectiveManager.RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Only a switch to a Town entity while the world is the local player's counts. The mark is
        /// stored in the zombie's own history, so each zombie is counted at most once per lure
        /// kind.
        /// </summary>
        private void Zombie_TargetChanged(EntityBase sender, EntityBase oldTarget, EntityBase newTarget, System.EventArgs e) {
            if (null != newTarget && IsLocalPlayerEntity(newTarget)) {
                EntityTrackingHistory sourceHistory = sender.EntityState.EntityTrackingHistory;
                EntityTrackingType targetingType = EntityTrackingType.Targeted;

                // A zombie already marked as cow-baited that targets a CowTrap again is ignored.
                // It is not checked against the attractor branch either, because the else-if only
                // runs for names that do not start with "CowTrap".
                if (newTarget.EntityDefinition.Name.StartsWith("CowTrap")) {

                    if (!sourceHistory.IsMarkedForObjective(targetingType, "A_CowBaitedZombies")) {

                        /*
                         * The first time this zombie changes its target to a CowTrap, increment:
                         * A_CowBaitedZombies
                         * */
                        sourceHistory.MarkForObjective(targetingType, "A_CowBaitedZombies");
                        IncrementObjectiveVariable("A_CowBaitedZombies");

                        ObjectiveManager.RequestRefresh();
                    }
                }
                else if (newTarget.EntityDefinition.Name.StartsWith("ZombieAttractorMobile") && !sourceHistory.IsMarkedForObjective(targetingType, "A_ZombiesScreamedForIceCream")) {

                    /*
                     * The first time this zombie changes its target to an attractor, increment:
                     * A_ZombiesScreamedForIceCream
                     * */
                    sourceHistory.MarkForObjective(targetingType, "A_ZombiesScreamedForIceCream");
                    IncrementObjectiveVariable("A_ZombiesScreamedForIceCream");

                    ObjectiveManager.RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Sets the stored value to the hero's level instead of incrementing it, so repeated or
        /// catch-up calls write the same level.
        /// </summary>
        private void HeroLeveledUp(HeroStats sender, System.EventArgs e) {
            if (World.IsLocalPlayer) {

                /*
                 * Whenever the LocalHero levels up, set:
                 * “A_HeroLevelReached”
                 * to the level that the LocalHero’s stats
                 * now reports. 
                 * */
                SetObjectiveVariable("A_HeroLevelReached", sender.Level);

                ObjectiveManager.RequestRefresh();
            }
        }

        /// <summary>
        /// Only spells whose template name is exactly "Dog" are counted.
        /// </summary>
        private void World_SpellCast(World sender, Spell spell) {
            if ("Dog" == spell.SpellTemplate.Name) {

                /*
                 * For every spell cast with the name “Dog”, increment:
                 * "A_DogsDeployed"
                 * objective variable. */
                IncrementObjectiveVariable("A_DogsDeployed");

                ObjectiveManager.RequestRefresh();
            }
        }

        /// <summary>
        /// Adds the raid's resource totals as bulk increments. No refresh is requested here, so the
        /// change shows at the next refresh that something else requests.
        /// </summary>
        private void RaidMode_RaidCompleted(RaidModeBase sender, RaidResultsInfo resultsInfo) {
            IncrementObjectiveVariable("A_RaidAmmoObtained", resultsInfo.AmmoObtained);
            IncrementObjectiveVariable("A_RaidSteelObtained", resultsInfo.SteelObtained);
        }

        /// <summary>
        /// Every placed unit bumps the total. A flying unit whose name contains "BikeZombie" bumps
        /// all three counters.
        /// </summary>
        private void RaidMode_RaidUnitPlaced(RaidModeBase sender, UnitBase raidUnit) {
            string raidUnitName = raidUnit.EntityDefinition.Name;


            /*
             * For every raid unit placed, increment:
             * A_RaidUnitsPlaced
             * */
            IncrementObjectiveVariable("A_RaidUnitsPlaced");


            if (raidUnitName.Contains("BikeZombie")) {

                /*
                 * if the unit name contains BikeZombie object, increment:
                 * A_BikeRaidUnitsPlaced
                 * */
                IncrementObjectiveVariable("A_BikeRaidUnitsPlaced");
            }

            if (raidUnit.IsOfType(EntityType.Air)) {

                /*
                 * If the entity is of EntityType.Air, increment:
                 * A_FlyingRaidUnitsPlaced
                 * */
                IncrementObjectiveVariable("A_FlyingRaidUnitsPlaced");
            }
        }

        /// <summary>
        /// Same as HeroLeveledUp, but for the raid hero and its own variable.
        /// </summary>
        private void RaidHeroLeveledUp(HeroStats sender, System.EventArgs e) {
            if (World.IsLocalPlayer) {

                /*
                 * Whenever the LocalRaidHero levels up, set:
                 * “A_RaidHeroLevelReached”
                 * to the level that the LocalRaidHero’s stats
                 * now reports. 
                 * */
                SetObjectiveVariable("A_RaidHeroLevelReached", sender.Level);

                ObjectiveManager.RequestRefresh();
            }
        }

        void BuildMode_UnitLeveledUp(BuildMode sender, EntityDefinition unit)
        {
            // Keeps the highest unit level seen so far. With 4 stored, a unit reaching 3 changes
            // nothing and one reaching 6 stores 6. No refresh is requested here.
            if (ScriptManager.GetScriptVariable("A_UnitLevelReached") < unit.Level)
            {
                /*
                 * If the unit level is higher than what we have on record, set:
                 * "A_UnitLevelReached"
                 * object to the level that the entity is now reporting. 
                 * */
                SetObjectiveVariable("A_UnitLevelReached", unit.Level);
            }
        }

        /// <summary>
        /// Counts any destroyed raid building that matches, with no check on who destroyed it. The
        /// name checks come first, so a barricade-type building named "Howitzer" counts only as a
        /// cannon.
        /// </summary>
        private void RaidMode_BuildingDestroyed(EntityBase sender, EffectSource killer, bool suppressVFX, System.EventArgs e) {
            string name = sender.EntityDefinition.Name;

            if ("Machine Gun" == name) {

            /*
             * If the destroyed building name is “Machine Gun,” then increment:
             * A_MachineGunsDestroyed
             * */
                IncrementObjectiveVariable("A_MachineGunsDestroyed");
            }
            else if ("Howitzer" == name) {

                /*
                    * If the name is "Howitzer", increment:
                    * A_CannonsDestroyed
                    * */
                IncrementObjectiveVariable("A_CannonsDestroyed");
            }
            else if (sender.IsOfType(EntityType.Barricade)) {

                /*
                    * If the entity is any part of EntityType.Barricade, increment:
                    * A_BarricadesDestroyed
                    * */
                IncrementObjectiveVariable("A_BarricadesDestroyed");
            }
        }

        /// <summary>
        /// Skipped during raid and mission replays so replayed events do not count twice. The count
        /// defaults to 1, and raid results pass larger amounts.
        /// </summary>
        private void IncrementObjectiveVariable(string varName, int count = 1) {
            if (World.RaidReplay.ReplayActive || World.MissionReplay.ReplayActive) {
                return;
            }

            // Read, add, write: a stored 7 with a count of 3 becomes 10, provided
            // SetObjectiveVariable's enable check passes.
            SetObjectiveVariable(varName, this.ScriptManager.GetScriptVariable(varName) + count);
        }

        /// <summary>
        /// While the enable flag is zero or below, the write is dropped rather than queued. That is
        /// why Update and WorldLoaded resync hero levels once the flag allows writes.
        /// </summary>
        private void SetObjectiveVariable(string varName, int value) {
            if (ScriptManager.GetScriptVariable("EnableValueBasedObjectives") > 0)
            {
                ScriptManager.SetPersistentScriptVariable(varName, value);
            }
        }

        /// <summary>
        /// These three trap definitions are all counted as fireworks kills.
        /// </summary>
        private bool IsFireworks(string unitName) {
            return	"BombTrap" == unitName 
                || "SpinTrap" == unitName 
                || "AirTrap" == unitName;
        }

        /// <summary>
        /// Needs both the entity's Town team and the world being the local player's; either alone
        /// returns false.
        /// </summary>
        private bool IsLocalPlayerEntity(EntityBase sourceEntity) {
            return sourceEntity.Team == EntityTeam.Town && World.IsLocalPlayer;
        }
    }
}
