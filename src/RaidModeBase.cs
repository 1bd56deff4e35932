/*
 * Runs one raid from start to finish and is meant to be subclassed. OnActivated snapshots the
 * player's resources and reserve army (adding the hero and looters), and OnWorldLoaded prepares
 * the raided base and shows the HUD. StartRaid then arms buildings, and Update drives the state
 * machine. Each frame while raiding, Update counts zombies reaching the bunker, spreads enragement
 * through cones opened at wall holes, and checks whether the raid is over. The end runs through
 * OnGameplayEnded, a timed feedback message, SetupSummaryState and CompleteRaid, which releases
 * every handler attached during the raid before the results screen is shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

//Responsible for control flow between the intro/outro of a raid, and the in-game portion
//Not exhaustively-inherited from super-classes, need to poke through there for APIs
public abstract class RaidModeBase : GameModeBase
{
    /// <summary>
    /// Handler signatures for the four public raid events below; each passes the raising mode as
    /// sender.
    /// </summary>
    public delegate void RaidModeActivatedEventHandler(RaidModeBase sender);
    public delegate void RaidModeDeactivatedEventHandler(RaidModeBase sender);
    public delegate void RaidUnitPlacedEventHandler(RaidModeBase sender, UnitBase raidUnit);
    public delegate void RaidCompletedEventHandler(RaidModeBase sender, RaidResultsInfo resultsInfo);

    public event RaidModeActivatedEventHandler RaidModeActivated;
    public event RaidModeDeactivatedEventHandler RaidModeDeactivated;
    public event RaidUnitPlacedEventHandler RaidUnitPlaced;
    public event RaidCompletedEventHandler RaidCompleted;

    /// <summary>
    /// Each On* raiser checks for subscribers before invoking, so raising an event with no
    /// listeners does nothing instead of throwing.
    /// </summary>
    protected void OnRaidModeActivated()
    {
        if (null != RaidModeActivated)
        {
            RaidModeActivated(this);
        }
    }

    protected void OnRaidModeDeactivated()
    {
        if (null != RaidModeDeactivated)
        {
            RaidModeDeactivated(this);
        }
    }

    protected void OnRaidUnitPlaced(UnitBase raidUnit)
    {
        if (null != RaidUnitPlaced)
        {
            RaidUnitPlaced(this, raidUnit);
        }
    }

    protected void OnRaidCompleted(RaidResultsInfo resultsInfo)
    {
        if (null != RaidCompleted)
        {
            RaidCompleted(this, resultsInfo);
        }
    }


    /// <summary>
    /// Flags passed whenever a horde zombie or placed troop is registered with the target
    /// indication manager, so every registration in this class shares the same indicator behaviour.
    /// </summary>
    protected const TargetIndicationManager.TargetIndicationOptions mTargetIndicationOptions = TargetIndicationManager.TargetIndicationOptions.TargetOnce |
                                                                                             TargetIndicationManager.TargetIndicationOptions.AnimatePathSolution |
                                                                                             TargetIndicationManager.TargetIndicationOptions.IgnorePathRecalculations;

    /// <summary>
    /// Half-angle limit for an enragement cone: 60 degrees stored in radians, about 1.047, which is
    /// the cap passed to UpdateEnragementCone.
    /// </summary>
    protected const float MAX_RAID_ENRAGEMENT_CONE      = 60.0f * Mathf.Deg2Rad;
    /// <summary>
    /// Zoom applied to the camera each time the mode activates; it is clamped right after so it
    /// stays within the camera's allowed range.
    /// </summary>
    protected const float RAID_MODE_DEFAULT_CAMERA_ZOOM = 75.0f;
    public World World;
    public GameObject RaidModeCommon;
    public CurrentGameMode CurrentGameMode;
    public RaiderPlacementArea RaiderPlacementArea;
    public PlaceRaider PlaceRaider;
    public HumanTroops Reserves;
    public UiTimeDelayedActionManager TimeDelayedActionManager;
    public AmbientZombieGenerator AmbientZombieGenerator;
    protected UiContentManager mUiContentManager;
    protected UiEventProxy mUiEventProxy;
    protected UiNavigator mUINavigator;
    protected RaidHud mRaidHud;
    protected TroopToolbar mTroopToolbar;
    protected ModeTransitionOverlay mTransitionOverlay;
    protected RaidState mState;
    protected string mSelectedTroopName = string.Empty;
    protected DateTime mStateStartTime = new DateTime();
    protected DateTime mRaidStartTime;
    protected DateTime mRaidFinishTime;
    /// <summary>
    /// Seconds the end-of-raid feedback label stays up before SetupRescueState runs.
    /// </summary>
    protected float STATE_TRANSITION_DELAY = 3.0f;
    protected PopEatenIndicator mPopEatenIndicator;
    protected int mBunkerLevel;
    protected int mOpponentSearchAmmoCost;
    protected ResourceTotal mUserStartingAmmoResourceTotal;
    protected ResourceTotal mUserStartingSteelResourceTotal;
    /// <summary>
    /// Frame number recorded by StartRaid; Update resumes the horde only once the global frame
    /// count has moved past it.
    /// </summary>
    protected int mQueueUnpauseZombieFrame;
    protected bool mQueueUnpauseZombies;
    /// <summary>
    /// Factories and storages cached when gameplay starts; AreAllResourcesLooted checks only this
    /// list, so buildings added later are not considered.
    /// </summary>
    protected List<BuildingBase> mResourceBuildings;
    /// <summary>
    /// Created fresh in SetupRaid and filled by OnTrapUnstocked with the ID of each stockable
    /// building that reports being unstocked.
    /// </summary>
    protected List<long> mTriggeredTrapIds;
    protected UiTownHallShield mTownHallShield;
    protected UILabel mTownHallShieldCountLabel;

    protected string mUserName;
    protected string mUserId;
    protected string mOpponentName;

    protected HeroStats mRaiderHeroStats;
    protected string mRaiderHeroUnitName;
    /// <summary>
    /// Reserve army the player can still place; PlaceTroop removes one unit per placement, while
    /// mStartingReserveTroops keeps the snapshot taken at activation.
    /// </summary>
    protected ArmyManifest mCurrentReserveTroops;
    protected ArmyManifest mStartingReserveTroops;

    /// <summary>
    /// Rate at which each enragement cone widens: PI/15 rad per second, 12 degrees a second, so a
    /// cone reaches the 60 degree cap after 5 seconds.
    /// </summary>
    protected float mEnragementRadiansPerSecond = Mathf.PI / 15.0f;
    protected GameObject RaidResultsGO;
    protected RaidResultsInfo mRaidResultsInfo;
    
    protected bool mIsNightAtRaidStart;

    /// <summary>
    /// When set, the next Update calls StartRaid and clears the flag, moving the raid start onto
    /// the update loop.
    /// </summary>
    protected bool mPendingRaidStart;
    
    protected RaidModeBase()
    {
    }

    /// <summary>
    /// Scripts for this mode are updated only while its GameObject is active.
    /// </summary>
    public override bool CanUpdateScripts()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Looks up the UI objects by scene name and pulls the raid HUD, troop toolbar, transition
    /// overlay, eaten indicator and shield from the content manager. These references are cached
    /// once and used by every later step, including ShowTroopToolbar during OnActivated.
    /// </summary>
    protected virtual void Awake()
    {
        mUINavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        mUiContentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        mRaidHud = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_RAID).GetComponent<RaidHud>();
        mTroopToolbar = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_RAID_TROOP_TOOLBAR).GetComponent<TroopToolbar>();
        mTransitionOverlay = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_OVERLAY_MODETRANSITION).GetComponent<ModeTransitionOverlay>();
        mPopEatenIndicator = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_WORLD_POPULATION_EATEN_INDICATOR).GetComponent<PopEatenIndicator>();
        mTownHallShield = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_TOWNHALL_SHIELD).GetComponent<UiTownHallShield>();
    }


    /// <summary>
    /// Count of zombies that have reached the bunker entrance this raid; compared against
    /// mMaxZombiesReachedTownHall to decide whether the bunker is broken.
    /// </summary>
    protected int mNumZombiesReachedTownHall;
    protected Dictionary<Direction, RaidEnragementCone> mEnragementCones;
    /// <summary>
    /// Threshold of zombies needed to break the bunker; it is 1 until SetupRaid reads the tuning
    /// value for the bunker's level, with a default of 5.
    /// </summary>
    protected int mMaxZombiesReachedTownHall = 1;

    protected override void Start()
    {
        // OnActivated clears this dictionary, so it relies on the instance created here.
        mEnragementCones = new Dictionary<Direction, RaidEnragementCone>();
        mState = RaidState.State_Transitioning;
        mRaidResultsInfo = new RaidResultsInfo();
        base.Start();
    }

    /// <summary>
    /// Per-direction record of a breach: EnragementOrigin is the vector from the world's center
    /// cell to the hole in the wall, and EnragementOriginMagnitude caches its length for the angle
    /// test. EnragementTheta is the current half-angle in radians, starting at 0 and growing over
    /// time.
    /// </summary>
    protected class RaidEnragementCone
    {
        public Vector2 EnragementOrigin;
        public float EnragementOriginMagnitude;
        public float EnragementTheta;
    }

    public override void BeforeTransition()
    {
        base.BeforeTransition();
        // Going through the State setter also stamps the state start time and hides the results
        // object.
        State = RaidState.State_Transitioning;
    }

    protected override void OnActivated()
    {
        // Order matters here: the state becomes Loading and both troop lists are cleared before
        // deterministic IDs are switched on, so units created during the raid get IDs from a known
        // starting point.
        RaidModeCommon.SetActive(true);
        mBunkerLevel = World.Bunker.Level;

        mQueueUnpauseZombies = false;
        //can't unpause immediately because that causes a frame 0 simulation
        //of zombies in the Horde, instead of the frame after they're actually spawned

        State = RaidState.State_Loading;
        World.AttackerTroops.Clear();
        World.DefenderTroops.Clear();

        World.Horde.UseDeterministicIds = true;
        World.AttackerTroops.UseDeterministicIds = true;
        World.DefenderTroops.UseDeterministicIds = true;

        // Cache user info
        mUserName = global::World.Instance.GetOwnerName();
        mUserId = global::World.Instance.GetOwnerId();

        // Cloned so the HUD keeps the player's ammo and steel totals as they were before the raid,
        // unaffected by later changes to the stored resources.
        mUserStartingAmmoResourceTotal = World.ResourceManager.GetStoredResources(false).GetResource(ResourceType.Ammo).Clone();
        mUserStartingSteelResourceTotal = World.ResourceManager.GetStoredResources(false).GetResource(ResourceType.Steel).Clone();

        if (World.LocalRaidHero != null)
        {
            mRaiderHeroStats = World.LocalRaidHero.Stats;
            mRaiderHeroUnitName = World.LocalRaidHero.EntityDefinition.Name;
        }

        // Empty unit types are dropped before cloning. The hero and looters are then added to the
        // starting snapshot, and the current reserve is a second clone, so placing troops never
        // alters mStartingReserveTroops.
        World.AttackerReserves.ClearEmptyUnitTypes();
        mStartingReserveTroops = World.AttackerReserves.Clone();
        AddRaidHero(mStartingReserveTroops, World.LocalRaidHeroStats.Level);
        AddLooters(mStartingReserveTroops, World.LocalRaidHeroStats.Level);
        mCurrentReserveTroops = mStartingReserveTroops.Clone();

        // Night or day is captured once here; IsNightNow returns this value for the whole raid so
        // lighting does not flip mid-raid.
        mIsNightAtRaidStart = DayNightUtil.IsNightNow();

        mEnragementCones.Clear();

        ShowTroopToolbar();

        SundownAudioManager.Instance.SetMusicState(SundownAudioManager.MusicState.Raid_Intro);

        OnRaidModeActivated();

        // Ammo cost of searching for an opponent, indexed by bunker level with a default of 10.
        mOpponentSearchAmmoCost = TuningVariables.Instance().GetIndexedVariableAsInt("Opponent Search Cost", mBunkerLevel, 10);

        // set up raider mode camera 
        World.CameraContainer.GetComponentInChildren<CameraZoom>().Zoom = RAID_MODE_DEFAULT_CAMERA_ZOOM;
        // Clamp is called after the zoom is set so the fixed raid zoom is kept inside the camera's
        // limits.
        World.CameraContainer.GetComponentInChildren<CameraZoom>().Clamp();
    }

    protected override void OnDeactivated()
    {
        // Undoes OnActivated: deterministic IDs are turned off, and the placement area, toolbar,
        // shield, HUD and results are hidden. Leftover VFX are cleared before the deactivated
        // event fires and the shared raid objects are disabled.
        World.Horde.UseDeterministicIds = false;
        World.AttackerTroops.UseDeterministicIds = false;
        World.DefenderTroops.UseDeterministicIds = false;

        RaiderPlacementArea.Hide(false);
        HideTroopToolbar();

        if (null != mTownHallShield)
        {
            mTownHallShield.gameObject.SetActive(false);
        }
        if (null != mRaidHud)
        {
            mRaidHud.Hide();
        }
        mUINavigator.HideRaidResults();
        World.VFX.ClearResidualVFX();

        OnRaidModeDeactivated();
        RaidModeCommon.SetActive(false);
    }

    protected virtual void OnWorldLoaded(object sender, EventArgs e)
    {
        // Detaching before doing any work makes this a one-time setup, even if WorldLoaded is
        // raised again.
        World.WorldLoaded -= OnWorldLoaded; // prevent future callbacks, we only do this once when we load from a fresh save of a homeworld

        foreach (BuildingBase building in World.BuildingList.Buildings)
        {
            // Every building is locked in place, and per-type tweaks switch off floating icons on
            // the graveyard, pharmacy, motel and wall buildings during the raid.
            building.IsPositionLocked = true;

            if (building.EntityDefinition.Name == "CowTrap")
            {
                // Roads are turned off for the cow trap, so the quadrant holding its current cell
                // is refreshed to rebuild the road grid without it.
                building.EntityState.AreRoadsEnabled = false;

                // this recalculates the road grid
                Quadrant quadrant = World.Terrain.GetQuadrant(building.EntityState.CurrentCell, false);
                quadrant.Refresh(); 
            }
            else if (building.EntityDefinition.Name == "Graveyard")
            {
                (building as Barracks).FloatingIconsEnabled = false;
            }
            else if (building.EntityDefinition.Name == "Pharmacy")
            {
                (building as ResearchBuilding).FloatingIconsEnabled = false;
            }
            else if (building.EntityDefinition.Name == "Motel")
            {
                (building as ArmyCamp).FloatingIconsEnabled = false;
            }
            else if (building.IsOfType(EntityType.Wall))
            {
                (building as Wall).FloatingIconsEnabled = false;
            }
        }

        // After the buildings are prepared, the drop area and HUD are shown, and then the
        // transition overlay is removed to reveal the raid.
        RaiderPlacementArea.Show();
        OnShowRaidHud();
        mTransitionOverlay.Hide(this);
    }

    protected virtual void OnShowRaidHud()
    {
        // This reads the same owner lookup that OnActivated used for mUserName, but at the later
        // point when the HUD is shown.
        mOpponentName = global::World.Instance.GetOwnerName();

        // Raidable resources depend on both the raider's level cached at activation and the raided
        // bunker's level; they are stored in the results and their ammo and steel amounts seed the
        // HUD.
        ResourceStorage resources = World.ResourceManager.GetRaidableResources(RaiderTownHallLevel, World.Bunker.Level);
        mRaidResultsInfo.RaidResources = resources;

        mRaidHud.Show(mUserName, mOpponentName, mMaxZombiesReachedTownHall,
            mUserStartingAmmoResourceTotal, mUserStartingSteelResourceTotal,
             resources.GetResource(ResourceType.Ammo).Amount, resources.GetResource(ResourceType.Steel).Amount);
    }

    void OnTrapUnstocked(EntityBase sender, EventArgs e)
    {
        // Relies on SetupRaid having created mTriggeredTrapIds before it subscribes this handler
        // to stockable buildings.
        mTriggeredTrapIds.Add(sender.ID);
    }

    /// <summary>
    /// Resets the agents of every horde unit, townsperson, attacker, defender and building by
    /// passing each to ResetEntityAgents.
    /// </summary>
    protected void ResetAllEntityAgents()
    {
        foreach (var horde in World.Horde.Units)
        {
            ResetEntityAgents(horde);
        }
        foreach (var townsfolk in World.Townsfolk.Units)
        {
            ResetEntityAgents(townsfolk);
        }
        foreach (var attacker in World.AttackerTroops.Units)
        {
            ResetEntityAgents(attacker);
        }
        foreach (var defender in World.DefenderTroops.Units)
        {
            ResetEntityAgents(defender);
        }
        foreach (var building in World.BuildingList.Buildings)
        {
            ResetEntityAgents(building);
        }
    }

    /// <summary>
    /// Null entities are skipped; otherwise each of the seven agent slots (strategy, target,
    /// destination, navigation, collision, move and attack) is reset against the entity.
    /// </summary>
    protected void ResetEntityAgents(EntityBase entity)
    {
        if (null != entity)
        {
            entity.EntityState.AgentStrategy.ResetAgent(entity);
            entity.EntityState.AgentTarget.ResetAgent(entity);
            entity.EntityState.AgentDestination.ResetAgent(entity);
            entity.EntityState.AgentNavigation.ResetAgent(entity);
            entity.EntityState.AgentCollision.ResetAgent(entity);
            entity.EntityState.AgentMove.ResetAgent(entity);
            entity.EntityState.AgentAttack.ResetAgent(entity);
        }
    }

    /// <summary>
    /// Adds exactly one hero unit at the raid hero's level; subclasses can override this to change
    /// how the hero enters the reserve.
    /// </summary>
    protected virtual void AddRaidHero(ArmyManifest manifest, int raidHeroLevel)
    {
        manifest.SetUnits("Hero Female", raidHeroLevel, 1);
    }

    /// <summary>
    /// Looter counts (default 3) and looter levels (default 1) are tuning values indexed by the
    /// raid hero's level. For example, if the tuning table has no entry for a level, three level-1
    /// steel looters and three level-1 ammo looters are added.
    /// </summary>
    protected virtual void AddLooters(ArmyManifest manifest, int raidHeroLevel)
    {
        int steelLooterCount = TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Count", raidHeroLevel, 3);
        int ammoLooterCount = TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Count", raidHeroLevel, 3);

        int steelLooterLevel = TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Levels", raidHeroLevel, 1);
        int ammoLooterLevel = TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Levels", raidHeroLevel, 1);

        manifest.SetUnits("SteelGuy", steelLooterLevel, steelLooterCount);
        manifest.SetUnits("AmmoGuy", ammoLooterLevel, ammoLooterCount);
    }

    /// <summary>
    /// Removes the same three unit types added by AddRaidHero and AddLooters; CompleteRaid uses it
    /// on the current reserve.
    /// </summary>
    protected void ClearHumanUnits(ArmyManifest manifest)
    {
        manifest.RemoveUnitType("Hero Female");
        manifest.RemoveUnitType("SteelGuy");
        manifest.RemoveUnitType("AmmoGuy");
    }

    /// <summary>
    /// Prepares the base for gameplay and ends by setting State to State_InitializingGameplay,
    /// which Update turns into State_Raiding on the next frame.
    /// </summary>
    protected void SetupRaid()
    {
        mTriggeredTrapIds = new List<long>();
        mNumZombiesReachedTownHall = 0;

        // Threshold key is the text prefix joined with the bunker's definition level, so each
        // bunker level can have its own zombie count.
        mMaxZombiesReachedTownHall = TuningVariables.Instance().GetVariableAsInt("Failure Zombie Count Level" + World.Bunker.EntityDefinition.Level, 5);

        // If local hero exists, register for the OnDefeat event
        var hero = World.LocalHero;
        if(hero != null)
        {
            // Matched by the unsubscribe in CompleteRaid so the local hero's defeat handler does
            // not outlive the raid.
            hero.EntityState.ImmortalEntityDefeated += Hero_ImmortalEntityDefeated;
        }

        // Initialize all defensive buildings
        foreach (var entity in World.BuildingList.Buildings)
        {
            // Traps only fight the horde, while every other building is aggressive toward both
            // raiders and the horde.
            if (entity.IsOfType(EntityType.Trap))
            {
                entity.TeamsAggressiveAgainst = EntityTeam.Horde;
            }
            else
            {
                entity.TeamsAggressiveAgainst = EntityTeam.Raider | EntityTeam.Horde;
            }
            // Damaged buildings are restored to full health so every raid starts with intact
            // defenses.
            if (entity.EntityState.CurrentHealth < entity.EntityState.TotalMaxHealth)
            {
                entity.EntityState.ResetHealth();
            }

            if (entity.EntityDefinition.IsStockable)
            {
                // Only stockable buildings report unstocking; OnGameplayEnded removes this same
                // handler from them.
                entity.BuildingUnstocked += OnTrapUnstocked;
            }
        }

        // The eaten indicator starts at 0 deaths, and the shield shows the full threshold that
        // HandleZombieAtBunker then counts down.
        mPopEatenIndicator.Initialize(World.Bunker, 0);
        SetBuildingRangeIndicatorsEnabled(true);

        mNumZombiesReachedTownHall = 0;
        mMaxZombiesReachedTownHall = TuningVariables.Instance().GetVariableAsInt("Failure Zombie Count Level" + World.Bunker.EntityDefinition.Level, 5);
        mTownHallShield.gameObject.SetActive(true);
        mTownHallShield.Initialize(mMaxZombiesReachedTownHall);

        SundownAudioManager.Instance.SetMusicState(SundownAudioManager.MusicState.Raid_Main);
        State = RaidState.State_InitializingGameplay;
    }

    /// <summary>
    /// Called from Update when mPendingRaidStart is set, or directly by a caller. The horde is
    /// resumed on a later frame by Update, not here.
    /// </summary>
    public virtual void StartRaid()
    {
        // queue to unpause next frame to give time for first frame units to be invisible so they're not rendered in the 0,0 corner
        mQueueUnpauseZombies = true;
        mQueueUnpauseZombieFrame = global::World.FrameCount;

        // SetupRaid runs before the horde handlers are attached and the start time is stamped.
        SetupRaid();

        foreach (var unit in World.Horde.Units)
        {
            // Every zombie already in the horde at start gets despawn and enrage handlers.
            // OnAmbientZombieEnraged detaches itself after its first call, and CompleteRaid
            // detaches any that remain.
            unit.DespawnRequested += OnUnitDespawnRequested;
            unit.EntityState.EntityEnraged += OnAmbientZombieEnraged;
        }

        mRaidStartTime = ServerClock.Now;
        PlaceRaider.IsAllowedToDropTroops = true;
    }


    /// <summary>
    /// Tears down the raid in the reverse of its setup. It detaches handlers and indicators, clears
    /// effects and projectiles, empties the attacker list, strips the hero and looters from the
    /// reserve, and turns off range indicators before raising RaidCompleted.
    /// </summary>
    protected virtual void CompleteRaid()
    {
        foreach (var horde in World.Horde.Units)
        {
            horde.DespawnRequested -= OnUnitDespawnRequested;
            horde.EntityState.EntityEnraged -= OnAmbientZombieEnraged;
            World.TargetIndicationManager.UnregisterEntity(horde);
        }

        foreach (var attacker in World.AttackerTroops.Units)
        {
            attacker.DespawnRequested -= OnUnitDespawnRequested;
            World.TargetIndicationManager.UnregisterEntity(attacker);
        }

        World.WorldEffectManager.ClearAllEffects();
        World.ProjectilePool.DeactivateAllActiveProjectiles();

        // This loop runs before AttackerTroops is cleared, because afterwards the placed hero
        // would no longer be reachable for unsubscribing. It stops at the first hero found.
        foreach (var unit in World.AttackerTroops.Units)
        {
            if (unit.IsOfType(EntityType.Hero))
            {
                unit.EntityState.ImmortalEntityDefeated -= RaidHero_ImmortalEntityDefeated;
                break;
            }
        }

        World.AttackerTroops.Clear();

        // Clear the reserve of the hero and looter units
        ClearHumanUnits(mCurrentReserveTroops);

        if (mTroopToolbar.gameObject.activeSelf)
        {
            HideTroopToolbar();
        }

        // If local hero exists, unregister for OnDefeat event
        var hero = World.LocalHero;
        if (hero != null)
        {
            hero.EntityState.ImmortalEntityDefeated -= Hero_ImmortalEntityDefeated;
        }

        SetBuildingRangeIndicatorsEnabled(false);

        // Handlers of RaidCompleted run before mRaidFinishTime is stamped on the next line, so
        // they still see the previous finish time.
        OnRaidCompleted(mRaidResultsInfo);
        mRaidFinishTime = ServerClock.Now;
    }

    /// <summary>
    /// Fills the shared results object from the current counters and resources; the bonus starts
    /// empty and is filled only when the shield was broken.
    /// </summary>
    protected void UpdateRaidResultsInfo()
    {
        mRaidResultsInfo.RaiderName = mUserName;
        mRaidResultsInfo.RaideeName = mOpponentName;
        mRaidResultsInfo.ZombiesEnteredTownHall = mNumZombiesReachedTownHall;
        mRaidResultsInfo.TownHallMaxZombies = mMaxZombiesReachedTownHall;
        mRaidResultsInfo.RaidResources = World.ResourceManager.GetRaidableResources(RaiderTownHallLevel, World.Bunker.Level);
        mRaidResultsInfo.BonusResources = new ResourceCount();

        if (mRaidResultsInfo.IsShieldBroken)
        {
            int bunkerLevel = World.Bunker.EntityDefinition.Level;
            // When the shield is broken, the same amount is granted for every resource type. It is
            // indexed by bunker level with a default of 50, so a level with no tuning entry awards
            // 50 of each type.
            int BonusResources = TuningVariables.Instance().GetIndexedVariableAsInt("Shield Break Bonus", bunkerLevel, 50);
            foreach (var resourceType in ResourceTypeUtil.Values)
            {
                mRaidResultsInfo.BonusResources[resourceType] = BonusResources;
            }
        }
    }

    /// <summary>
    /// Per-frame driver. It runs any pending start and resumes the horde one frame late. It then
    /// promotes InitializingGameplay to Raiding, handles raid completion or bunker and enrage
    /// updates while raiding, ends gameplay from the Rescuing state, and refreshes the HUD.
    /// </summary>
    public virtual void Update()
    {
        if (mPendingRaidStart)
        {
            StartRaid();
            mPendingRaidStart = false;
        }

        // The horde is resumed only once the frame count has moved past the frame recorded in
        // StartRaid. When replay is enabled, the resume is also recorded so a replay can resume
        // the horde at the same point.
        if (mQueueUnpauseZombies && global::World.FrameCount > mQueueUnpauseZombieFrame)
        {
            mQueueUnpauseZombies = false;
            World.Horde.Resume();
            if (ReplayEnabled)
            {
                World.RaidReplay.RecordUnpauseZombies();
            }
        }

        if (State == RaidState.State_InitializingGameplay)
        {
            // Resource buildings are cached on this transition, before any Raiding frame calls
            // IsRaidComplete, so AreAllResourcesLooted always has a list to check.
            State = RaidState.State_Raiding;
            // Cache all our stackable resource buildings.  This is important so we don't allow the player to
            // finish raiding if he starts with 0 resources.
            mResourceBuildings = World.BuildingList.FilterBuildings(EntityType.Factory | EntityType.Storage, EntityType.None);
        }
        else if (State == RaidState.State_Raiding)
        {
            bool raidComplete = IsRaidComplete();

            // Have raid completion delay this way so that we can put some feedback messages up depending ont he amount of dying/looting happening.
            // Such as "Shield Broken!", "Troops killed".
            if (!TimeDelayedActionManager.IsDelayingAction && raidComplete)
            {
                OnGameplayEnded();
            }

            // While the raid is not complete, zombies reaching the bunker are counted and
            // enragement is updated each frame.
            if (!raidComplete) // Don't need to do updates if for example the bunkers shield is already broken and you're only stealing looted resouces
            {
                UpdateBunker();
                UpdateRaideeZombies();
            }
        }

        if (State == RaidState.State_Rescuing && !TimeDelayedActionManager.IsDelayingAction)
        {
            OnGameplayEnded();
        }

        UpdateHUD();
    }

    /// <summary>
    /// Detaches the unstock handlers, finalizes the results, and schedules the summary through the
    /// feedback message.
    /// </summary>
    protected virtual void OnGameplayEnded()
    {
        foreach (BuildingBase building in World.BuildingList.Buildings)
        {
            if (building.EntityDefinition.IsStockable)
            {
                building.BuildingUnstocked -= OnTrapUnstocked;
            }
        }

        UpdateRaidResultsInfo();

        SetupEndRaidFeedbackMessage();
    }

    private void SetupEndRaidFeedbackMessage()
    {
        mUINavigator.ShowModeTransitionFeedbackLabel(LocalizationUtil.LocPrint("TXT_FEEDBACK_MSG_END_RAID"));
        // After STATE_TRANSITION_DELAY seconds (3 by default), SetupRescueState hides the label
        // and moves to the summary.
        TimeDelayedActionManager.AddDelayedAction(SetupRescueState, STATE_TRANSITION_DELAY, false);
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIRaidAllClear, null);
    }

    /// <summary>
    /// True when a non-hero human is either still waiting in the reserve with a count above zero or
    /// alive on the field. The reserve is checked first and the field only if none is found there.
    /// </summary>
    protected bool CanLootResources()
    {
        bool canLootResources = false;

        foreach(var unitCount in mCurrentReserveTroops.UnitCounts.Values)
        {
            if (unitCount.Definition != null && 
                unitCount.Definition.IsOfType(EntityType.Human) &&
                !unitCount.Definition.IsOfType(EntityType.Hero) &&
                unitCount.Count > 0)
            {
                canLootResources = true;
                break;
            }
        }

        if (!canLootResources)
        {
            foreach(var attacker in World.AttackerTroops.Units)
            {
                if (attacker.IsOfType(EntityType.Human) &&
                    !attacker.IsOfType(EntityType.Hero) &&
                    attacker.EntityState.IsAlive)
                {
                    canLootResources = true;
                    break;
                }
            }
        }
        return canLootResources;
    }

    /// <summary>
    /// True when a zombie is in the reserve or alive among the attackers. Failing that, a living
    /// horde unit counts only if the raid hero is still alive or in reserve, or if that unit is
    /// already enraged.
    /// </summary>
    protected bool CanBreakBunker()
    {
        bool canBreakTownHall = false;

        foreach (var unitCount in mCurrentReserveTroops.UnitCounts.Values)
        {
            if (unitCount.Definition != null &&
                unitCount.Definition.IsOfType(EntityType.Zombie) &&
                unitCount.Count > 0)
            {
                canBreakTownHall = true;
                break;
            }
        }

        if (!canBreakTownHall)
        {
            foreach (var attacker in World.AttackerTroops.Units)
            {
                if (attacker.IsOfType(EntityType.Zombie) && attacker.EntityState.IsAlive)
                {
                    canBreakTownHall = true;
                    break;
                }
            }
        }

        // Check the hero separately.  The hero isn't considered "Zombie" during a raid.  He is considered 
        //"yourself".  And we should only consider yourself to be zombie that can attack the town hall if 
        //you sent the hero off and he's alive and well or enraged
        bool isRaidHeroAliveOrInReserve = IsRaidHeroAliveOrInReserve();

        if (!canBreakTownHall)
        {
            // Search for any other zombies -- look just in our Horde since an attacker zombie would be a hero
            foreach (var unit in World.Horde.Units)
            {
                if (unit.EntityState.IsAlive)
                {
                    if (isRaidHeroAliveOrInReserve || unit.EntityState.Enraged)
                    {
                        canBreakTownHall = true;
                        break;
                    }
                }
            }
        }

        return canBreakTownHall;
    }

    /// <summary>
    /// Looks up the raid hero by its cached unit name both in the attacker list and in the reserve;
    /// a placed hero counts only while not defeated.
    /// </summary>
    protected bool IsRaidHeroAliveOrInReserve()
    {
        UnitBase raidHero = World.AttackerTroops.FindFirstUnitWithName(mRaiderHeroUnitName);
        bool isRaidHeroInReserveManifest = mCurrentReserveTroops.GetTotalUnitsByName(mRaiderHeroUnitName) > 0;
        bool isRaidHeroAlive = raidHero != null ? !raidHero.EntityState.IsDefeated : false;
        return isRaidHeroInReserveManifest || isRaidHeroAlive;
    }

    /// <summary>
    /// Broken once the count reaches the threshold; for example, with a threshold of 5 the fifth
    /// zombie to arrive breaks it.
    /// </summary>
    protected bool IsBunkerBroken()
    {
        return (mNumZombiesReachedTownHall >= mMaxZombiesReachedTownHall);
    }

    /// <summary>
    /// Returns true when none of the cached resource buildings is alive; an empty cache counts as
    /// fully looted.
    /// </summary>
    protected bool AreAllResourcesLooted()
    {
        bool resourcesAreDepleted = true;
        // Since we're just checking if alive, don't filter 
        // by stored resource because they're all dead when they're empty.  We should be very
        // sure to say they're depleted though only when we've looted even if resources hit zero
        // in mid-raid.
        foreach (var resourceBuilding in mResourceBuildings)
        {
            if (resourceBuilding.EntityState.IsAlive)
            {
                resourcesAreDepleted = false;
                break;
            }
        }
        return resourcesAreDepleted;
    }

    /// <summary>
    /// Four completion rules are OR-ed together. Because of the &amp;&amp; short-circuit,
    /// CanBreakBunker and CanLootResources are only queried when the bunker and resource flags
    /// leave room for them, and otherwise count as false.
    /// </summary>
    protected virtual bool IsRaidComplete()
    {
        // This is the logic for when to eend the raid.
        // At its most basic:
        // Game Over when resources are depleted AND town hall broken
        // Game Over when resources are depleted AND you can't attack town hall
        // Game Over when there are no resources to loot AND town hall is broken
        // Game Over when town hall not broken AND there are no resources to loot AND you can't attack he town hall

        bool complete = false;

        bool isBunkerBroken = true;
        bool resourcesAreDepleted = AreAllResourcesLooted();
        bool canBreakTownHall = !isBunkerBroken && CanBreakBunker();
        bool canLootResources = !resourcesAreDepleted && CanLootResources();

        complete |= resourcesAreDepleted && isBunkerBroken;
        complete |= resourcesAreDepleted && !isBunkerBroken && !canBreakTownHall;
        complete |= isBunkerBroken && !resourcesAreDepleted && !canLootResources;
        complete |= (!resourcesAreDepleted || !isBunkerBroken) && !canLootResources && !canBreakTownHall;

        return complete;
    }

    public System.DateTime StateStartTime
    {
        get { return mStateStartTime; }
    }

    /// <summary>
    /// Every assignment stamps the UTC start time read by StateStartTime. It also hides the results
    /// object unless the new state is Summary, so results stay visible only on the summary screen.
    /// </summary>
    public virtual RaidState State
    {
        get { return mState; }
        set
        {
            mState = value;
            mStateStartTime = DateTime.UtcNow;
            if (mState != RaidState.State_Summary && RaidResultsGO != null)
            {
                RaidResultsGO.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Updated only while browsing or raiding. The first value is the zombies still needed to break
    /// the bunker, for example 5 - 2 = 3 with a threshold of 5 after two arrivals.
    /// </summary>
    public virtual void UpdateHUD()
    {
        if (State == RaidState.State_Browsing || State == RaidState.State_Raiding)
        {
            ResourceStorage resources = World.ResourceManager.GetRaidableResources(RaiderTownHallLevel, World.Bunker.Level);
            mRaidHud.UpdateExternal(mMaxZombiesReachedTownHall - mNumZombiesReachedTownHall,
                                    resources.GetResource(ResourceType.Ammo).Amount,
                                    resources.GetResource(ResourceType.Steel).Amount);
        }
    }

    /// <summary>
    /// During browsing, initialization and raiding, the day or night value captured at activation
    /// is kept; other states ask the clock again.
    /// </summary>
    public override bool IsNightNow()
    {
        if (State == RaidState.State_Raiding || State == RaidState.State_Browsing || State == RaidState.State_InitializingGameplay)
        {
            return mIsNightAtRaidStart;
        }
        return DayNightUtil.IsNightNow();
    }

    public HeroStats GetRaidHeroStats()
    {
        return mRaiderHeroStats;
    }

    protected void SetupRescueState()
    {
        mUINavigator.HideModeTransitionFeedbackLabel();
        SetupSummaryState();
    }

    /// <summary>
    /// State is set to Summary before the results are shown so the State setter does not hide the
    /// results object. CompleteRaid runs before ShowRaidResults pauses the world.
    /// </summary>
    protected virtual void SetupSummaryState()
    {
        State = RaidState.State_Summary;
        CompleteRaid();
        ShowRaidResults();
        mTownHallShield.gameObject.SetActive(false);
        mRaidHud.Hide();
    }

    protected UnitCount FindTroopCount(string name)
    {
        return mCurrentReserveTroops.GetCountForUnit(name);
    }

    /// <summary>
    /// Takes one unit of the placed type from the reserve. The first drop hides the placement area,
    /// then per-type handlers are attached and RaidUnitPlaced is raised.
    /// </summary>
    public void PlaceTroop(UnitBase unit)
    {
        mCurrentReserveTroops.RemoveUnits(unit.EntityDefinition.Name, 1);

        if (RaiderPlacementArea.IsShowing)
        {
            RaiderPlacementArea.Hide(true);
        }

        ApplySpecialProperties(unit);
        OnRaidUnitPlaced(unit);
    }

    public UnitCount SelectedTroopCount
    {
        get
        {
            // Resolves the toolbar's current selection against the current reserve on every read,
            // so its count reflects placements already made.
            return FindTroopCount(mSelectedTroopName);
        }
    }

    public ArmyManifest CurrentReserveTroops
    {
        get { return mCurrentReserveTroops; }
    }

    public int RaiderTownHallLevel
    {
        get { return mBunkerLevel; }
    }

    public bool ReplayEnabled
    {
        get;
        set;
    }

    /// <summary>
    /// Placed heroes get the retreat handler and show their label and health; every other placed
    /// unit gets a target indicator and a one-shot despawn handler.
    /// </summary>
    public virtual void ApplySpecialProperties(UnitBase unit)
    {
        if (unit.IsOfType(EntityType.Hero))
        {
            unit.EntityState.ImmortalEntityDefeated += RaidHero_ImmortalEntityDefeated;
            Hero hero = unit as Hero;
            hero.GetHeroLabel();
            hero.ShowHealth();
        }
        else
        {
            World.TargetIndicationManager.RegisterEntity(unit, mTargetIndicationOptions);
            unit.DespawnRequested += OnUnitDespawnRequested;
        }
    }

    protected void OnUnitDespawnRequested(UnitBase sender, System.EventArgs e)
    {
        // Detaches itself, so each subscription fires once and removes its unit's target
        // indicator.
        sender.DespawnRequested -= OnUnitDespawnRequested;
        World.TargetIndicationManager.UnregisterEntity(sender);
    }

    protected void OnAmbientZombieEnraged(EntityBase zombie, EventArgs e)
    {
        // One-shot handler: the zombie is pointed home at the bunker and given a target indicator
        // after it first becomes enraged.
        zombie.EntityState.EntityEnraged -= OnAmbientZombieEnraged;
        zombie.EntityState.Home = World.Bunker;
        World.TargetIndicationManager.RegisterEntity(zombie, mTargetIndicationOptions);
    }

    /// <summary>
    /// Requires raid hero stats to have been cached at activation and the selected toolbar entry to
    /// match the raid hero's unit name.
    /// </summary>
    public bool IsHeroSelected()
    {
        return mRaiderHeroStats != null && SelectedTroopCount.UnitType == mRaiderHeroUnitName;
    }

    protected void UpdateBunker()
    {
        // Once the bunker is broken, whatever sits on top of its stack is killed by applying
        // damage equal to its remaining health. An explosion and scorch mark are then placed 5
        // units above it, so this runs once per living stack top.
        if (IsBunkerBroken() && World.Bunker.StackTop != null && World.Bunker.StackTop.EntityState.IsAlive)
        {
            World.Bunker.StackTop.EntityState.ApplyDamage(World.Bunker.StackTop.EntityState.CurrentHealth, new EffectSource(World.Bunker), true, false);
            Explosion explosion = World.VFX.GetExplosion();
            Vector3 pos = World.Bunker.StackTop.gameObject.transform.position;
            pos.y += 5;
            explosion.transform.position = pos;
            explosion.Explode(2.0f); // 2 sec till it ends...
            GameObject scorch = World.VFX.CreateBunkerGunScorchMark();
            
            scorch.transform.position = pos;
        }
    }

    protected void UpdateRaideeZombies()
    {
        // If any zombie is or became enraged this frame, all existing cones widen toward the 60
        // degree cap.
        bool enrageTownHall = UpdateEnragedZombies();

        if (enrageTownHall)
        {
            UpdateEnragementCone(MAX_RAID_ENRAGEMENT_CONE);
        }

        foreach (Direction direction in Enum.GetValues(typeof(Direction)))
        {
            // Each direction gets a cone only once, the first time its wall section is found
            // breached, with its theta starting at 0.
            if (World.PerimeterWall.IsPerimeterWallComprimised(direction) && !mEnragementCones.ContainsKey(direction))
            {
                RaidEnragementCone entry = new RaidEnragementCone();
                Vector2 origin = World.PerimeterWall.FindHoleInWall(direction);
                entry.EnragementOrigin = origin - World.GetCenterCell();
                entry.EnragementOriginMagnitude = entry.EnragementOrigin.magnitude;
                mEnragementCones[direction] = entry;

                // Find first zombie alive
                float distance = float.MaxValue;
                UnitBase enrageUnit = null;
                // search for a person, enrage first person in the Horde that's available
                foreach (var unit in World.Horde.Units)
                {
                    // The nearest living horde unit to the hole is chosen by squared distance,
                    // which orders the same as real distance without a square root.
                    float unitDistance = (origin - unit.EntityState.CurrentCell).sqrMagnitude;
                    if (unit.EntityState.IsAlive && unitDistance < distance)
                    {
                        enrageUnit = unit;
                        distance = unitDistance;
                    }
                }
                if (enrageUnit)
                {
                    // Enraging this unit makes the next UpdateEnragedZombies call report an
                    // enraged zombie, which starts the new cone widening.
                    enrageUnit.EntityState.Enrage();
                }
            }
        }
    }

    #region Hero Effects
    /// <summary>
    /// The local hero is kept in the world when defeated, so it retreats toward the bunker instead
    /// of leaving the map.
    /// </summary>
    protected void Hero_ImmortalEntityDefeated(EntityBase sender, EffectSource effectSource, EventArgs e)
    {
        // For the local hero, we don't remove him from the world.  So we use a slightly different behavior for the retreat.
        MakeHeroRetreat();
    }

    /// <summary>
    /// Makes the local hero untargetable, sets its home to the bunker, and swaps in hide strategy,
    /// sprint movement, worker collision and null attack and target agents so it only runs home.
    /// </summary>
    protected void MakeHeroRetreat()
    {
        Hero hero = World.LocalHero;
        if (hero != null)
        {
            hero.EntityState.IsTargetable = false;
            hero.EntityState.Home = World.BuildingList.FindBunker();
            hero.EntityState.ChangeAgent(StrategyAgent.STRATEGY_HIDE);
            hero.EntityState.ChangeAgent(MoveAgent.MOVE_SPRINT);
            hero.EntityState.ChangeAgent(CollisionAgent.COLLISION_WORKER);
            hero.EntityState.ChangeAgent(AttackAgent.ATTACK_NULL);
            hero.EntityState.ChangeAgent(TargetAgent.TARGET_NULL);
        }
    }

    // If the hero defeated tell him to run off the map.
    protected void RaidHero_ImmortalEntityDefeated(EntityBase sender, EffectSource effectSource, EventArgs e)
    {
        // One-shot: it detaches itself before sending the raid hero off, so a second defeat event
        // does nothing.
        sender.EntityState.ImmortalEntityDefeated -= RaidHero_ImmortalEntityDefeated;
        MakeRaidHeroRetreat(sender);
    }

    /// <summary>
    /// The defeated raid hero becomes untargetable and sprints out of town through the leave-town
    /// strategy.
    /// </summary>
    protected void MakeRaidHeroRetreat(EntityBase raidHero)
    {
        raidHero.EntityState.IsTargetable = false;
        raidHero.EntityState.ChangeAgent(MoveAgent.MOVE_SPRINT);
        raidHero.EntityState.ChangeAgent(StrategyAgent.STRATEGY_LEAVETOWN);
    }
    #endregion // Hero Effects

    #region Raid Toolbar Management
    /// <summary>
    /// Attaches the toolbar button handlers and shows the toolbar for the current reserve;
    /// HideTroopToolbar detaches the same two handlers.
    /// </summary>
    protected virtual void ShowTroopToolbar()
    {
        mUiEventProxy.RaidModeTroopToolButtonSelected += OnUiRaidModeTroopToolButtonSelected;
        mUiEventProxy.RaidModeTroopToolButtonEnableStatusChanged += OnUiRaidModeTroopToolButtonEnableStatusChanged;
        mUINavigator.ShowRaidTroopToolbar(mCurrentReserveTroops);
    }

    protected void HideTroopToolbar()
    {
        mUiEventProxy.RaidModeTroopToolButtonSelected -= OnUiRaidModeTroopToolButtonSelected;
        mUiEventProxy.RaidModeTroopToolButtonEnableStatusChanged -= OnUiRaidModeTroopToolButtonEnableStatusChanged;
        mUINavigator.HideRaidTroopToolbar();
    }
    /// <summary>
    /// Selecting any troop type re-enables dropping; the enable-status handler can then turn it off
    /// again for that type.
    /// </summary>
    protected void OnUiRaidModeTroopToolButtonSelected(string name)
    {
        mSelectedTroopName = name;
        PlaceRaider.IsAllowedToDropTroops = true;
    }

    private void OnUiRaidModeTroopToolButtonEnableStatusChanged(string selectedName, bool enabled)
    {
        // Only changes in the enable status of the currently selected troop affect whether drops
        // are allowed.
        if (mSelectedTroopName == selectedName)
        {
            PlaceRaider.IsAllowedToDropTroops = enabled;
        }
    }
    #endregion // Raid Toolbar Management

    #region Enragement

    /// <summary>
    /// First settles zombies at the bunker. It then enrages any living horde zombie that is inside
    /// the wall or inside an open cone, and returns true if any living zombie is or becomes
    /// enraged.
    /// </summary>
    protected bool UpdateEnragedZombies()
    {
        bool enrageAllZombies = false; // Once we start to enrage we should enrage all zombies; the wall is compromised, and it will remain that we lost our wall.

        CheckForZombiesAtBunker(World.Bunker);

        foreach (UnitBase zombie in World.Horde.Units)
        {
            if (zombie.EntityState.IsAlive)
            {
                if (zombie.EntityState.Enraged)
                {
                    enrageAllZombies = true;
                }
                else
                {
                    // If a zombie walks inside the wall, he instantly enrages
                    if (World.PerimeterWall.IsPointInsideWall(zombie.EntityState.CurrentCell))
                    {
                        zombie.EntityState.Enrage();
                        enrageAllZombies = true;
                    }
                    else if (IsZombieInEnragementCone(zombie))
                    {
                        // If we are not enraged, but we will be moving a line that represents an un/enrage boundary
                        zombie.EntityState.Enrage();
                        enrageAllZombies = true;
                    }
                }
            }
        }
        return enrageAllZombies;
    }

    /// <summary>
    /// Widens each existing cone by rate times frame time, capped at maxEnragementAngle. For
    /// example, at PI/15 rad/s and 0.1 s per frame, theta grows about 0.021 rad per frame, and the
    /// 60 degree cap is reached after 5 seconds.
    /// </summary>
    protected void UpdateEnragementCone(float maxEnragementAngle)
    {
        foreach (Direction direction in Enum.GetValues(typeof(Direction)))
        {
            if (mEnragementCones.ContainsKey(direction))
            {
                RaidEnragementCone entry = mEnragementCones[direction];
                entry.EnragementTheta += mEnragementRadiansPerSecond * global::World.DeltaTime;
                entry.EnragementTheta = Mathf.Min(entry.EnragementTheta, maxEnragementAngle);
                mEnragementCones[direction] = entry;

                // Debug aid: draws the cone's center line in green and its two edges, rotated plus
                // and minus theta, in yellow.
                if (DebugLineManager.sDefendMode.EnragementTheta)
                {
                    Debug.DrawLine(World.GridToWorldPosition(World.GetCenterCell()), World.GridToWorldPosition(World.GetCenterCell() + entry.EnragementOrigin), Color.green);
                    Quaternion rotation = Quaternion.AngleAxis(Mathf.Rad2Deg * entry.EnragementTheta, Vector3.forward);
                    Vector3 theta = rotation * (Vector3)entry.EnragementOrigin;
                    Debug.DrawLine(World.GridToWorldPosition(World.GetCenterCell()), World.GridToWorldPosition((Vector3)World.GetCenterCell() + theta), Color.yellow);
                    rotation = Quaternion.AngleAxis(Mathf.Rad2Deg * entry.EnragementTheta, Vector3.back);
                    theta = rotation * (Vector3)entry.EnragementOrigin;
                    Debug.DrawLine(World.GridToWorldPosition(World.GetCenterCell()), World.GridToWorldPosition((Vector3)World.GetCenterCell() + theta), Color.yellow);
                }
            }
        }
    }

    /// <summary>
    /// Measures the angle between the zombie's offset from the world center and each cone's origin
    /// vector using acos of the normalized dot product. The zombie is inside when that angle is
    /// within theta on either side, for example 0.3 rad against a theta of 0.5.
    /// </summary>
    protected bool IsZombieInEnragementCone(UnitBase zombie)
    {
        bool enraged = false;

        Vector2 zombieVector = zombie.EntityState.CenterCell - World.GetCenterCell();
        float zombieVectorMagnitude = zombieVector.magnitude;

        foreach (Direction direction in Enum.GetValues(typeof(Direction)))
        {
            if (mEnragementCones.ContainsKey(direction))
            {
                RaidEnragementCone entry = mEnragementCones[direction];

                float dot = Vector2.Dot(entry.EnragementOrigin, zombieVector);
                float theta = Mathf.Acos(dot / (entry.EnragementOriginMagnitude * zombieVectorMagnitude));
                if (theta <= entry.EnragementTheta)
                {
                    return true;
                }
            }
        }
        return enraged;
    }

    /// <summary>
    /// Every living horde zombie and attacker zombie standing at the bunker entrance with its
    /// destination reached is counted. Despawning waits until after both loops so any change it
    /// makes to those unit collections stays out of the enumerations.
    /// </summary>
    protected void CheckForZombiesAtBunker(BuildingBase bunker)
    {
        List<UnitBase> zombiesAtBunker = new List<UnitBase>();

        foreach (UnitBase zombie in World.Horde.Units)
        {
            if (zombie.EntityState.IsAlive && bunker.EntityState.IsAtEntrance(zombie.EntityState) && zombie.EntityState.AtDestination())
            {
                HandleZombieAtBunker(zombie);
                zombiesAtBunker.Add(zombie);
            }
        }

        foreach(UnitBase attacker in World.AttackerTroops.Units)
        {
            if (attacker.IsOfType(EntityType.Zombie) && attacker.EntityState.IsAlive && 
                bunker.EntityState.IsAtEntrance(attacker.EntityState) &&
                attacker.EntityState.AtDestination())
            {
                HandleZombieAtBunker(attacker);
                zombiesAtBunker.Add(attacker);
            }
        }

        foreach (UnitBase zombie in zombiesAtBunker)
        {
            zombie.Despawn(UnitDespawnOptions.None);
        }
    }

    /// <summary>
    /// With a threshold of 5, arrivals 1 to 4 update the death count and the fifth hides the
    /// indicator. The shield shows 4, 3, 2, 1 and then 0, and a sixth arrival leaves the shield
    /// unchanged.
    /// </summary>
    protected virtual void HandleZombieAtBunker(UnitBase zombie)
    {
        ++mNumZombiesReachedTownHall;

        if (mNumZombiesReachedTownHall >= mMaxZombiesReachedTownHall)
        {
            if (mPopEatenIndicator.gameObject.activeSelf)
            {
                mPopEatenIndicator.gameObject.SetActive(false);
            }
        }
        else
        {
            mPopEatenIndicator.SetDeathCount(mNumZombiesReachedTownHall);
        }

        if (mNumZombiesReachedTownHall <= mMaxZombiesReachedTownHall)
        {
            mTownHallShield.UpdateShieldProgress(mMaxZombiesReachedTownHall - mNumZombiesReachedTownHall);
        }
    }

    /// <summary>
    /// Turns range indicators on/off to show ranges of Attractors and Armed.  Called when activating/deactivating raid/level.
    /// </summary>
    protected void SetBuildingRangeIndicatorsEnabled(bool flag)
    {
        // On enable, attractors switch to nearest-enemy-attraction mode and armed buildings to
        // nearest-enemy-target mode; on disable, both go to manual mode and have their indicators
        // hidden.
        RangeIndicatedBuilding.Mode mode = (flag ? RangeIndicatedBuilding.Mode.NearestEnemyAttraction : RangeIndicatedBuilding.Mode.Manual);
        List<BuildingBase> attractors = World.BuildingList.FilterBuildings(EntityType.Attractor, EntityType.None);
        foreach (BuildingBase attractor in attractors)
        {
            if (attractor is RangeIndicatedBuilding)
            {
                RangeIndicatedBuilding r = attractor as RangeIndicatedBuilding;
                // Only buildings that are stocked get to show a range indicator at this point.  There is some weirdness
                // when an unstocked building shows a range indicator without any sprites.  Events later will turn the 
                // range indicatos back to manual.  We just don't do the first step of setting automatic for unstocked buildings.
                if (attractor.EntityState.IsStocked && attractor.EntityState.ConstructionState == ConstructionState.State_Complete)
                {
                    r.CurrentMode = mode;
                    r.RangeIndicatesAttraction = true;
                    r.UpdateIndicatorPosition();
                    r.HideMaxRange = false;

                    if (flag == false)
                    {
                        r.HideRangeIndicators();
                    }
                }
                else
                {
                    r.CurrentMode = RangeIndicatedBuilding.Mode.Manual;
                    r.HideRangeIndicators();
                }
            }
        }

        mode = (flag ? RangeIndicatedBuilding.Mode.NearestEnemyTarget : RangeIndicatedBuilding.Mode.Manual);
        List<BuildingBase> armedBuildings = World.BuildingList.FilterBuildings(EntityType.Armed, EntityType.None);
        foreach (BuildingBase armedBuilding in armedBuildings)
        {
            if (armedBuilding is RangeIndicatedBuilding)
            {
                RangeIndicatedBuilding r = armedBuilding as RangeIndicatedBuilding;
                if (r.EntityState.IsConstructionComplete)
                {
                    r.CurrentMode = mode;
                    r.RangeIndicatesAttraction = false;
                    r.UpdateIndicatorPosition();

                    if (flag == false)
                    {
                        r.HideRangeIndicators();
                    }
                    else
                    {
                        // Armed buildings stacked on the bunker hide their maximum range ring
                        // while raiding.
                        r.HideMaxRange = (armedBuilding.StackBase != null && armedBuilding.StackBase.IsOfType(EntityType.Bunker));
                    }
                }
                else
                {
                    r.CurrentMode = RangeIndicatedBuilding.Mode.Manual;
                    r.HideRangeIndicators();
                }
            }
        }
    }
    #endregion // Enragement

    protected virtual void ShowRaidResults()
    {
        // The world is paused once the results are shown, freezing the simulation behind the
        // summary.
        mUINavigator.ShowRaidResults(mRaidResultsInfo, false);
        World.Pause();
    }

    /// <summary>
    /// Generates the ambient horde between the two times with replay logging and random logging
    /// forced on and the random generator reset, so the result can be reproduced. It then pauses
    /// the horde until StartRaid's queued resume, and restores both logging flags to their earlier
    /// values.
    /// </summary>
    protected void GenerateAmbientZombies(DateTime startTime, DateTime endTime)
    {
        bool logState = DebugLog.Instance.ReplayLogEnabled;
        bool logRandom = World.AIEngine.RandomLogging;
        DebugLog.Instance.ReplayLogEnabled = true;
        World.AIEngine.RandomLogging = true;
        World.AIEngine.ResetRandom();

        AmbientZombieGenerator.GenerateSinceTime(startTime, endTime);
        World.Horde.Pause();

        World.AIEngine.RandomLogging = logRandom;
        DebugLog.Instance.ReplayLogEnabled = logState;
    }
}
