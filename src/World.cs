/*
 * Runs a city simulation in a Unity scene. A single World component registers itself as a static
 * instance in Awake and holds references to the unit lists, buildings, navigation, wall and
 * managers. Update ticks buildings, troops, the horde and projectiles each frame, while LateUpdate
 * advances a fixed-step game clock that Pause and Unpause stop and restart. Saving builds nested
 * string-keyed dictionaries through SerializeWorldData. Loading runs as a coroutine that clears
 * the world and rebuilds buildings, wall, resources and horde over several frames, plus army and
 * heroes for the offense group; an in-progress flag suspends per-frame updates until WorldLoaded
 * is raised. Helpers convert between the square grid and isometric screen space, answer range,
 * cone and quadrant queries over the unit lists, and drive debug upgrades, day/night switches and
 * logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorviVia;
using UnityEngine;

//
// This class coordinates all the major systems in the game and also is where the player
// has their world (city) which they are able to expand and defend.
//
public class World : MonoBehaviour
{
    /// <summary>
    /// Game seconds added to ElapsedTime per unpaused frame. Unpause, which Start calls, sets it to
    /// SecondsPerGameFrame, and Pause sets it to 0, so anything scaled by it sees zero while the
    /// world is paused.
    /// </summary>
    public static float DeltaTime = SecondsPerGameFrame;
    public static int GameFramesPerSecond = 30;
    /// <summary>
    /// One game frame lasts 1/30 s, matching GameFramesPerSecond. The clock advances by this fixed
    /// step once per rendered frame, not by the real time that passed.
    /// </summary>
    public static float SecondsPerGameFrame = 1f / 30f;
    public static float GridToWorldRotation = 0.78539816339744827f;
    // The game's framecount will stop its framecount once the world has been paused
    public static int FrameCount = 0;
    /// <summary>
    /// Grows by DeltaTime in each unpaused LateUpdate, so 30 unpaused frames add 1.0 however long
    /// those frames really took.
    /// </summary>
    public static float ElapsedTime = 0;

    /// <summary>
    /// Signature for ExplosionEvent subscribers. DispatchExplosionEvent passes the center cell,
    /// radius, magnitude and explosion settings through unchanged.
    /// </summary>
    public delegate void AoeHandler(Vector2 centerCell, float radius, float magnitude, ExplosionParams explosionParams);

    /// <summary>
    /// Map size in tiles. Valid grid coordinates run from 0 up to but excluding these values (see
    /// IsPointInsideWorld), and the grid/world projections subtract half of each so the map's
    /// center lands on the world origin.
    /// </summary>
    public int WidthInTiles;
    public int HeightInTiles;

    /// <summary>
    /// Besides its AI role, this is the random source used here for edge spawn points, in-direction
    /// points and circle offsets.
    /// </summary>
    public AIEngine AIEngine;
    public BuildingList BuildingList;
    /// <summary>
    /// Start tags this list with UnitCategory.AttackerTroops, and the Find/Has queries select it by
    /// that flag bit.
    /// </summary>
    public HumanTroops AttackerTroops;
    /// <summary>
    /// Holds both local heroes as well as defending troops; InstantiateDefendHero and
    /// InstantiateRaidHero add them here.
    /// </summary>
    public HumanTroops DefenderTroops;
    public UnitList Townsfolk;
    /// <summary>
    /// Refreshed once buildings and wall are loaded, again at the end of each load, and after each
    /// debug-built building; IsOpen reads its EntityTypeGrid.
    /// </summary>
    public NavigationGrid NavigationGrid;
    /// <summary>
    /// Used for clamping and inside-wall tests, and saved under its own key. Walls and gates are
    /// skipped in building data and come back through its Deserialize instead.
    /// </summary>
    public PerimeterWall PerimeterWall;
    public RaidReplay RaidReplay;
    public MissionReplay MissionReplay;
    public ResourceManager ResourceManager;
    /// <summary>
    /// IsLocalPlayer compares the owner id with its LocalAccountId; debug upgrades queue hurry
    /// transactions on it and flush it.
    /// </summary>
    public ServerSync ServerSync;
    public Terrain TerrainTemplate;
    public UnitFactory UnitFactory;
    /// <summary>
    /// Overwritten at the start of each DeserializeBuildingData with the component on a scene
    /// object named BuildingFactory, so any earlier assignment is replaced on load.
    /// </summary>
    public BuildingFactory BuildingFactory;
    public VFX VFX;
    /// <summary>
    /// Zombies restored by a load are added here one per frame, and the list is paused once all are
    /// placed.
    /// </summary>
    public ZombieHorde Horde;
    public Population Population;
    public Happiness Happiness;
    public DebugMenu DebugMenu;

    public ScriptManager ScriptManager;
    public ObjectiveManager ObjectiveManager;
    public WorldEffectManager WorldEffectManager;
    public JumpPointManager JumpPointManager;
    public TargetIndicationManager TargetIndicationManager;
    public ProjectilePool ProjectilePool;
    public TargetingReticleManager ReticleManager;

    /// <summary>
    /// Recreated on each offense load from accountLevel and accountXP (defaults 1 and 0), and set
    /// to null by loads for any other group.
    /// </summary>
    public AccountProgressManager AccountProgressManager;
    public MissionLogManager MissionLogManager;
    public RaidLogManager OffensiveRaidLogManager;
    public RaidLogManager DefensiveRaidLogManager;
    public UserNameCache UserNameCache;

    // This class is used to keep track of who is targeting whom, so that precise numbers of
    // troops can be assigned to specific buildings, and so that an empty target bin can be
    // found quickly (in contrast to iterating through troops to find targets).
    public AggroList AggroList;

    /// <summary>
    /// Restored from the history entry on offense loads, or reset when that entry is missing; other
    /// groups leave it untouched.
    /// </summary>
    public MissionHistory MissionHistory;

    /// <summary>
    /// Raised through DispatchExplosionEvent, which skips the call when no handler is attached.
    /// </summary>
    public event AoeHandler ExplosionEvent;

    // Called when someone casts a spell in the world
    public delegate void SpellCastEventHandler(World sender, Spell spell);
    /// <summary>
    /// Raised through OnSpellCast with this world as sender.
    /// </summary>
    public event SpellCastEventHandler SpellCastEvent;

    public delegate void WorldLoadedEventHandler(object sender, WorldLoadedEventArgs e);
    /// <summary>
    /// Raised once at the end of each load coroutine, after IsDeserializing has turned false,
    /// carrying the saved active mission or null.
    /// </summary>
    public event WorldLoadedEventHandler WorldLoaded;

    public delegate void OwnerNameChangedEventHandler(string newName);
    /// <summary>
    /// Raised by SetOwnerName on every call, even when the new name equals the old one.
    /// </summary>
    public event OwnerNameChangedEventHandler OwnerNameChanged;

    /// <summary>
    /// Pause and Unpause call GetComponent&lt;AnimateBase&gt;() on this camera and use the result
    /// directly, so Start needs that component to be present.
    /// </summary>
    public Camera Camera;
    public GameObject CameraContainer;

    /// <summary>
    /// True while a load coroutine runs. During that time Update and LateUpdate skip entity updates
    /// and BuildingList_Changed stops re-caching Bunker.
    /// </summary>
    private bool mIsDeserializing = false;

    /// <summary>
    /// These tile metrics are derived in Start. Before Start runs they are zero, and
    /// GridToWorldPosition then returns the zero vector for every input.
    /// </summary>
    private float kTileHalfHeight;
    private float kTileHalfWidth;
    /// <summary>
    /// With the 4-by-3 tile this is sqrt(2 * 2 + 1.5 * 1.5) = 2.5.
    /// </summary>
    private float kTileDistance;  // non-isometric hypotenuse
    /// <summary>
    /// Screen angle of the grid x axis, atan2(1.5, 2). Its cosine and sine are 0.8 and 0.6, so one
    /// grid step moves 2.0 world units across and 1.5 up.
    /// </summary>
    private float kXAxisAngle;
    private float mCosXAxisAngle;
    private float mSinXAxisAngle;
    /// <summary>
    /// Tile footprint in world units. Only Start reads these, so a change made later does not reach
    /// the projections.
    /// </summary>
    private float kTileHeight = 3;
    private float kTileWidth = 4;
    /// <summary>
    /// Writing this public field directly skips the OwnerNameChanged event that SetOwnerName
    /// raises.
    /// </summary>
    public string mOwnerName = string.Empty;
    /// <summary>
    /// Starts empty; IsLocalPlayer compares it with the server's local account id.
    /// </summary>
    public string mOwnerId = string.Empty;
    /// <summary>
    /// NextId is saved and restored with the world, and volatile ids are reset at the start of each
    /// load.
    /// </summary>
    private IdManager mIdManager = new IdManager();
    /// <summary>
    /// Set by the first World to wake. Later instances leave it unchanged, so Instance keeps
    /// returning the first one.
    /// </summary>
    private static World sWorld = null;
    private DateTime mTimeStamp;
    /// <summary>
    /// Counts every LateUpdate, paused or not, unlike FrameCount.
    /// </summary>
    public static int RealFrameCount = 0;
    /// <summary>
    /// Created empty in Start, emptied by Clear, and replaced from the saved army data on offense
    /// loads.
    /// </summary>
    public ArmyManifest AttackerReserves;

    private bool mPauseEntities = false;
    private Hero mLocalHero;
    private Hero mLocalRaidHero;
    private HeroStats mLocalRaidHeroStats;
    private PointOfInterestManager mPoiManager;
    /// <summary>
    /// Cached result of BuildingList.FindBunker. It is refreshed on building add, remove and
    /// complete outside of loading, and set explicitly at the end of DeserializeBuildingData.
    /// </summary>
    private BuildingBase mBunker;
    /// <summary>
    /// Clone of TerrainTemplate made by CreateTerrain and parented under this object.
    /// </summary>
    private Terrain mTerrain;

    public DateTime TimeStamp
    {
        get
        {
            return mTimeStamp;
        }
        set
        {
            mTimeStamp = value;
        }
    }

    public bool EntityPause
    {
        get
        {
            return mPauseEntities;
        }
    }

    public Hero LocalHero
    {
        get
        {
            return mLocalHero;
        }
        private set
        {
            mLocalHero = value;
        }
    }

    public Hero LocalRaidHero
    {
        get
        {
            return mLocalRaidHero;
        }
        private set
        {
            mLocalRaidHero = value;
        }
    }

    public HeroStats LocalRaidHeroStats
    {
        get
        {
            return mLocalRaidHeroStats;
        }
        private set
        {
            mLocalRaidHeroStats = value;
        }
    }

    public PointOfInterestManager PoiManager
    {
        get
        {
            return mPoiManager;
        }
        private set
        {
            mPoiManager = value;
        }
    }

    public BuildingBase Bunker
    {
        get
        {
            return mBunker;
        }
        private set
        {
            mBunker = value;
        }
    }

    public Terrain Terrain
    {
        get
        {
            return mTerrain;
        }
        private set
        {
            mTerrain = value;
        }
    }

    /// <summary>
    /// activeMission is null for non-offense loads, for null world data, and when the save has no
    /// mission entry.
    /// </summary>
    protected virtual void OnWorldLoaded(Dictionary<string, object> activeMission)
    {
        if (WorldLoaded != null)
        {
            WorldLoadedEventArgs args = new WorldLoadedEventArgs();
            args.ActiveMission = activeMission;
            WorldLoaded(this, args);
        }
    }

    /// <summary>
    /// Keeps the first World as the static instance; a second World waking later does not replace
    /// it.
    /// </summary>
    void Awake()
    {
        if (null == sWorld)
        {
            sWorld = GetComponent<World>();
        }
    }

    // Use this for initialization
    void Start()
    {
        // Tile metrics are computed first because the grid/world conversions depend on them. The
        // steps after that create the terrain, tag the unit list categories and subscribe to
        // building changes, which OnDestroy undoes.
        kTileHalfHeight = kTileHeight / 2;
        kTileHalfWidth = kTileWidth / 2;
        kTileDistance = Mathf.Sqrt(kTileHalfWidth * kTileHalfWidth + kTileHalfHeight * kTileHalfHeight);
        kXAxisAngle = Mathf.Atan2(kTileHalfHeight, kTileHalfWidth);
        mCosXAxisAngle = Mathf.Cos(kXAxisAngle);
        mSinXAxisAngle = Mathf.Sin(kXAxisAngle);

		// Terrain must exist before any load, because Clear calls Terrain.ClearIntersections, so
		// loading needs Start to have run.
		CreateTerrain();

		// Sets DeltaTime to one game frame and resumes the camera animation, so the world starts
		// unpaused.
		Unpause();
        DebugMenu = DebugMenu.Instance;

        AttackerReserves = new ArmyManifest();
        // Each list is tagged with its category. FindActiveUnits and the other queries select
        // lists by testing these same flag bits in their filter.
        AttackerTroops.Category = UnitCategory.AttackerTroops;
        DefenderTroops.Category = UnitCategory.DefenderTroops;
        Townsfolk.Category = UnitCategory.Townsfolk;
        Horde.Category = UnitCategory.Horde;
        PoiManager = new PointOfInterestManager(this);
        // All three building events go to BuildingList_Changed, which re-caches Bunker when no
        // load is in progress.
        BuildingList.BuildingAdded += BuildingList_Changed;
        BuildingList.BuildingRemoved += BuildingList_Changed;
        BuildingList.BuildingCompleted += BuildingList_Changed;

        // Initialize the notification manager
        Notification.NotificationManager.Instance.Init();

		SundownAudioManager.Instance.StartMusic();

        SundownNimbleLoginConductor.Instance.RefreshDebugMenu();
    }

    /// <summary>
    /// Flips verbose replay logging and applies the new value to seven log categories. Console echo
    /// is switched off while verbose logging is on and back on when it is off, and the button label
    /// shows "On" or "Off".
    /// </summary>
    private void DebugToggleVerboseLogging(DebugMenuButtonInfo info)
    {
        DebugLog log = DebugLog.Instance;

        bool newSetting = !log.EnableVerboseReplayLogging;
        if (newSetting)
        {
            log.EnableVerboseReplayLogging = newSetting;
            log.EchoToConsole = false;
        }
        else
        {
            log.EnableVerboseReplayLogging = newSetting;
            log.EchoToConsole = true;
        }

        // Set some more verbose settings
        log.SetCategoryEnabled(DebugLog.Category.Random, newSetting);
        log.SetCategoryEnabled(DebugLog.Category.Replay, newSetting);
        log.SetCategoryEnabled(DebugLog.Category.Gameplay, newSetting);
        log.SetCategoryEnabled(DebugLog.Category.Damage, newSetting);
        log.SetCategoryEnabled(DebugLog.Category.Pathfinding, newSetting);
        log.SetCategoryEnabled(DebugLog.Category.AI, newSetting);
        log.SetCategoryEnabled(DebugLog.Category.Raid, newSetting);

        info.Value = newSetting ? "On" : "Off";
    }

	/// <summary>
	/// Removes the three handlers that Start added, so the building list no longer calls into this
	/// destroyed world, then shuts down the purchase manager.
	/// </summary>
	public void OnDestroy()
	{
		BuildingList.BuildingAdded -= BuildingList_Changed;
		BuildingList.BuildingRemoved -= BuildingList_Changed;
		BuildingList.BuildingCompleted -= BuildingList_Changed;

        SundownNimbleMTXManager.Instance.Shutdown();
	}

    /// <summary>
    /// Ticks buildings, attackers, defenders, townsfolk, the horde and projectiles in that order.
    /// Pause does not stop this; only an active load does, so half-loaded entities are never
    /// updated.
    /// </summary>
    public void Update()
    {
        if (mIsDeserializing == false)
        {
            BuildingList.UpdateEntities();
            AttackerTroops.UpdateEntities();
            DefenderTroops.UpdateEntities();
            Townsfolk.UpdateEntities();
            Horde.UpdateEntities();
            ProjectilePool.UpdateProjectiles();
        }
    }

    /// <summary>
    /// Advances the game clock only when not paused, refreshes the server-time estimate every
    /// frame, and late-updates buildings unless a load is running. RealFrameCount increases on
    /// every call.
    /// </summary>
    private void LateUpdate()
    {
        if (!EntityPause)
        {
            World.FrameCount++;
            World.ElapsedTime += World.DeltaTime;
        }

        // Update local simulation time
        ServerClock.Now = ServerClock.ToServerTime(DateTime.UtcNow) - ServerClock.TimeOffset;

        // Like Update, building late updates wait until loading finishes.
        if (mIsDeserializing == false)
       {
           BuildingList.LateUpdateEntities();
       }
        RealFrameCount++;
    }

    /// <summary>
    /// Stops FrameCount and ElapsedTime in LateUpdate and sets DeltaTime to 0. Update keeps calling
    /// entity updates, which then see a zero step.
    /// </summary>
    public void Pause()
    {
        mPauseEntities = true;
        World.DeltaTime = 0;
        Camera.GetComponent<AnimateBase>().PauseAnimation();
    }

    /// <summary>
    /// Restores the fixed step of 1/30 s and resumes the camera animation.
    /// </summary>
    public void Unpause()
    {
        mPauseEntities = false;
        World.DeltaTime = World.SecondsPerGameFrame;
        Camera.GetComponent<AnimateBase>().ResumeAnimation();
    }

    /// <summary>
    /// Stores the name and then notifies listeners with it.
    /// </summary>
    public void SetOwnerName(string value)
    {
        mOwnerName = value;
        if (OwnerNameChanged != null)
        {
            OwnerNameChanged(mOwnerName);
        }
    }

    public string GetOwnerName()
    {
        return mOwnerName;
    }

    public void SetOwnerId(string value)
    {
        mOwnerId = value;
    }

    public string GetOwnerId()
    {
        return mOwnerId;
    }

    /// <summary>
    /// Compares the stored owner id with the server's local account id; an owner id that was never
    /// set is the empty string.
    /// </summary>
    public bool IsLocalPlayer
    {
        get
        {
            return GetOwnerId().Equals(ServerSync.LocalAccountId);
        }
    }

    /// <summary>
    /// Raid mode needs a raid hero above level 0. Loads create one only for the offense group and
    /// only at level 1 or more, so this is false until such a load finishes.
    /// </summary>
    public bool IsRaidModeUnlocked()
    {
        return LocalRaidHero != null && LocalRaidHero.Stats.Level > 0;
    }

    /// <summary>
    /// Needs a cached Bunker above level 1, so it is false before the first load sets Bunker.
    /// </summary>
    public bool IsUnstackUnlocked()
    {
        return Bunker != null && Bunker.Level > 1;
    }

    public IdManager IdManager
    {
        get 
        {
            return mIdManager;
        }
    }

    /// <summary>
    /// Returns the first World that woke, or null if no World has woken yet.
    /// </summary>
    public static World GetInstance()
    {
        return sWorld;
    }

    public static World Instance
    {
        get
        {
            return GetInstance();
        }
    }
    
    /// <summary>
    /// The vector's z is taken as height in tiles; see the three-float overload.
    /// </summary>
    public Vector3 GridToWorldPosition(Vector3 gridPos)
    {
        return GridToWorldPosition(gridPos.x, gridPos.y, gridPos.z);
    }

    public Vector3 GridToWorldPosition(Vector2 gridPos)
    {
        return GridToWorldPosition(gridPos.x, gridPos.y);
    }

    public Vector3 GridToWorldPosition(float gridx, float gridy)
    {
        return GridToWorldPosition(gridx, gridy, 0.0f);
    }

    /// <summary>
    /// Centers the map on the origin and rotates it into isometric screen space. With the default
    /// tile size on a 40-by-40 map, grid (21, 20, 0) gives offsets (1, 0) and world (2, 1.5).
    /// Raising z by 1 shifts both offsets equally, moving the point straight up by 3 world units.
    /// The returned z is always 0.
    /// </summary>
    public Vector3 GridToWorldPosition(float gridx, float gridy, float gridz)
    {
        // gridx and gridy are offset by gridz since right angle triangle if center on left
        float xOffsetVal = gridx + gridz - WidthInTiles / 2.0f;
        float yOffsetVal = gridy + gridz - HeightInTiles / 2.0f;

        return new Vector3((xOffsetVal - yOffsetVal) * kTileDistance * mCosXAxisAngle,
                            (xOffsetVal + yOffsetVal) * kTileDistance * mSinXAxisAngle,
                            0.0f);
    }

    /// <summary>
    /// Same rotation without the centering or height term, for converting a displacement. Grid (1,
    /// 1) becomes (0, 3, 1), and the z component is always 1.
    /// </summary>
    public Vector3 GridToWorldOffset(float gridx, float gridy)
    {
        return new Vector3((gridx - gridy) * kTileDistance * mCosXAxisAngle,
						   (gridx + gridy) * kTileDistance * mSinXAxisAngle,
						   1.0f);
    }

    /// <summary>
    /// Dividing by the cosine and sine undoes the rotation. For example, world (2, 1.5) gives x =
    /// (2.5 + 2.5) / 5 = 1 and y = (2.5 - 2.5) / 5 = 0, which become (21, 20) on a 40-by-40 map.
    /// World z is ignored, so the result is always the ground-plane cell.
    /// </summary>
    public Vector2 WorldToGridPosition(float worldx, float worldy)
    {
        // This is just the inverse of GridToWorldPos, see above
        float x = (worldx / mCosXAxisAngle + worldy / mSinXAxisAngle) / (2 * kTileDistance);
        float y = (worldy / mSinXAxisAngle - worldx / mCosXAxisAngle) / (2 * kTileDistance);

        x = x + WidthInTiles / 2.0f;
        y = y + HeightInTiles / 2.0f;

        return new Vector2(x, y);
    }

    public Vector2 WorldToGridPosition(Vector3 worldPos)
    {
        return WorldToGridPosition(worldPos.x, worldPos.y);
    }

    /// <summary>
    /// Floors each coordinate to the cell containing the point, so (3.7, -0.2) becomes (3, -1).
    /// </summary>
    public Vector2 SnapPositionToGrid(Vector2 position)
    {
        return new Vector2(Mathf.Floor(position.x),
                           Mathf.Floor(position.y));
    }

    /// <summary>
    /// Uses float halves, so a 41-wide map gives 20.5. GridToWorldPosition maps this point to the
    /// world origin.
    /// </summary>
    public Vector2 GetCenterCell()
    {
        return new Vector2(GetWidthInTiles() / 2.0f, GetHeightInTiles() / 2.0f);
    }

    public int GetWidthInTiles()
    {
        return WidthInTiles;
    }

    public int GetHeightInTiles()
    {
        return HeightInTiles;
    }

    /// <summary>
    /// Counts every entry in BuildingList.Buildings, without the type filtering that other building
    /// queries use.
    /// </summary>
    public int GetBuildingCount()
    {
        List<BuildingBase> list = BuildingList.Buildings;
        return list.ToArray().GetLength(0);
    }

    /// <summary>
    /// The lower bound is inclusive and the upper bound exclusive: on a 40-wide map x = 0 is inside
    /// but x = 40 is not.
    /// </summary>
    public bool IsPointInsideWorld(Vector2 point)
    {
        return point.x >= 0.0f && point.x < WidthInTiles &&
               point.y >= 0.0f && point.y < HeightInTiles;
    }

    // Clamp a point so that the AI doesn't get confused trying to path to it. **not exhaustive
    public Vector2 ClampPointInsideWorld(Vector2 point)
    {
        // Keeps each coordinate 0.01 inside the map. On a 40-wide map x = -3 becomes 0.01 and x =
        // 40 becomes 39.99, and both then pass IsPointInsideWorld.
        return new Vector2
        {
            x = Mathf.Clamp(point.x, 0.01f, WidthInTiles - 0.01f),
            y = Mathf.Clamp(point.y, 0.01f, HeightInTiles - 0.01f)
        };
    }

    // Clamp a point so that it is on the boundary of and not in the wall.
    public Vector2 ClampPointOutsideWall(Vector2 point)
    {
        return PerimeterWall.ClampPointOutsideWall(point);
    }

    // Clamp a point so that it is within the wall but as close to the wall as feasibly possible.
    public Vector2 ClampPointInsideWall(Vector2 point)
    {
        return PerimeterWall.ClampPointInsideWall(point);
    }
    
    /// <summary>
    /// Builds the save dictionary under fixed keys: id counter, premium currency, reward points,
    /// population, resources, buildings, defender troops ("army"), horde by direction, script
    /// variables, wall and both heroes. Currency and population values are read live from their
    /// managers at call time.
    /// </summary>
    public Dictionary<string, object> SerializeWorldData()
    {
        Dictionary<string,object> data = new Dictionary<string, object>();
        data.Add("nextId", mIdManager.NextId);
        data.Add("pc", ResourceManager.PremiumCurrencyBalance);
        data.Add("rewardpoints", StoreRewardManager.Instance.CurrentRewardPoints);

        // Only a positive timestamp is written. An unset attrition start is left out, and a load
        // then keeps whatever value Happiness already holds.
        long timestamp = ServerClock.ToTimestamp(Happiness.AttritionIntervalStart);
        if (timestamp > 0)
        {
            data.Add("attritionStart", timestamp);
        }
        
        data.Add("population", Population.TotalPopulation);
        data.Add("resources", SerializeResourceData());
        data.Add("buildings", SerializeBuildingData());
        data.Add("army", SerializeUnitList(DefenderTroops.Units));
        data.Add("horde", SerializeDirectionalUnitList(Horde.Units));
        data.Add("tutorialvariables", this.ScriptManager.SerializeScriptData());
        data.Add("perimeterwall", PerimeterWall.Serialize());
        // Dereferences LocalHero, which loads create only for the offense group when a hero entry
        // exists. The raid hero key is written only when a raid hero exists.
        data.Add("hero", LocalHero.Stats.Serialize());
        if (LocalRaidHero != null)
        {
            data.Add("raidhero", LocalRaidHero.Stats.Serialize());
        }

        return data;
    }

    /// <summary>
    /// Empties terrain intersections, buildings, horde, both troop lists, the reserves manifest and
    /// the wall, then removes both heroes. Townsfolk and the cached Bunker are left as they are.
    /// </summary>
    public void Clear()
    {
        Terrain.ClearIntersections();
        BuildingList.ClearBuildings();
        Horde.Clear();
        AttackerTroops.Clear();
        DefenderTroops.Clear();
        AttackerReserves.Clear();
        PerimeterWall.Clear();

        // Despawn runs first, then the GameObject is destroyed and the reference cleared, so later
        // null checks see no hero.
        if (LocalHero != null)
        {
            LocalHero.Despawn();
            Destroy(LocalHero.gameObject);
            LocalHero = null;
        }

        if (LocalRaidHero != null)
        {
            LocalRaidHero.Despawn();
            Destroy(LocalRaidHero.gameObject);
            LocalRaidHero = null;
        }
    }

    /// <summary>
    /// Starts the load coroutine on this component and returns at once. Callers learn of completion
    /// through WorldLoaded or by watching IsDeserializing.
    /// </summary>
    public void DeserializeWorldData(Dictionary<string, object> worlddata, EntityGroup group)
    {
        StartCoroutine(DeserializeWorldDataDeferred(worlddata, group));
    }

    /// <summary>
    /// Loads a saved world over several frames. It clears the current world, restores counters and
    /// currency, then buildings and wall, navigation, resources, horde, and for the offense group
    /// army, mission, script variables, heroes, account progress and history. After that it
    /// refreshes navigation, initializes projectiles, clears the loading flag and raises
    /// WorldLoaded. The group argument decides which sections are read, and it is passed on to each
    /// created entity.
    /// </summary>
    public IEnumerator DeserializeWorldDataDeferred(Dictionary<string, object> worlddata, EntityGroup group)
    {
        // Set first, so per-frame entity updates and Bunker re-caching stop while the world is
        // half built.
        mIsDeserializing = true;
        this.Clear();
        // Volatile ids restart for each load; the persistent counter is restored from nextId just
        // below.
        IdManager.ResetVolatileIds();
        Dictionary<string, object> activeMission = null;

        // With null data every section is skipped, but navigation, projectiles, the loading flag
        // and WorldLoaded still run, leaving an empty world with no mission.
        if (worlddata != null)
        {
            object nextId = null;
            object pcBalance = null;
            object rewardPoints = null;
            object population = null;
            object attritionStart = null;
            object buildings = null;
            object resources = null;
            object army = null;
            object horde = null;
            object unitLevels = null;
            object raids = null;
            object mission = null;
            object tutorial = null;
            object hero = null;
            object raidHero = null;
            object missionHistory = null;
            object perimeterWall = null;
            
            worlddata.TryGetValue("nextId", out nextId);
            // Convert.ToInt64 of a missing (null) value gives 0, so an absent nextId resets the
            // counter to 0. A missing pc or rewardpoints likewise becomes 0.
            mIdManager.NextId = Convert.ToInt64(nextId);

            worlddata.TryGetValue("pc", out pcBalance);
            ResourceManager.PremiumCurrencyBalance = Convert.ToInt32(pcBalance);

            worlddata.TryGetValue("rewardpoints", out rewardPoints);
            StoreRewardManager.Instance.CurrentRewardPoints = Convert.ToInt32(rewardPoints);

            // Only an attrition entry that is present overwrites Happiness; the timestamp is
            // converted back through ServerClock.
            if (worlddata.TryGetValue("attritionStart", out attritionStart))
            {
                Happiness.AttritionIntervalStart = ServerClock.ToDateTime(Convert.ToInt64(attritionStart));
            }

            // raids and unit levels are only stored in the offense world for now
            if (group == EntityGroup.Offense)
            {
                // A missing raids count becomes 0 in the Raids script variable.
                worlddata.TryGetValue("raids", out raids);
                this.ScriptManager.SetVolatileScriptVariable("Raids", Convert.ToInt32(raids));

                // Unit levels are applied only when the key exists and its value is not null.
                if (worlddata.TryGetValue("unitlevels", out unitLevels))
                {
                    if (unitLevels != null)
                    {
                        this.DeserializeUnitLevels(unitLevels as Dictionary<string, object>);
                    }
                }
            }

            if (worlddata.TryGetValue("population", out population))
            {
				Population.SetPopulation(Convert.ToInt32(population));
            }

            // Buildings load first because DeserializeBuildingData sets Bunker, and the horde step
            // reads Bunker's level while heroes spawn at its entrance. The coroutine waits here
            // until every building has been placed.
            if (worlddata.TryGetValue("buildings", out buildings))
            {
                yield return StartCoroutine(DeserializeBuildingData(buildings as List<object>, group));
            }

            if (worlddata.TryGetValue("perimeterwall", out perimeterWall))
            {
                // The wall loads after the buildings and restores the walls and gates that
                // building data skips.
                yield return StartCoroutine(this.PerimeterWall.Deserialize(perimeterWall as Dictionary<string, object>, group));
            }

            // Navigation is rebuilt once buildings and wall are in place, and a frame passes
            // before units are added.
            NavigationGrid.RefreshImmediate();
            yield return new WaitForEndOfFrame();

            if (worlddata.TryGetValue("resources", out resources))
            {
                // A missing or non-list value still reaches DeserializeResourceData as null, which
                // empties storage without refilling it.
                DeserializeResourceData(resources as List<object>);
            }

            if (worlddata.TryGetValue("horde", out horde))
            {
                // Reads per-direction zombie lists, trims the total to the cap for the bunker's
                // level, then spawns each zombie at a random edge position on its own side.
                Dictionary<Direction, List<EntityDefinition>> units = DeserializeDirectionalUnitList(horde as Dictionary<string, object>);
                ConstrainAmbientZombies(units, this.Bunker.EntityDefinition.Level);

                foreach (KeyValuePair<Direction, List<EntityDefinition>> pair in units)
                {
                    foreach (UnitDefinition definition in pair.Value)
                    {
                        // Each zombie is made hostile to town and raiders and updated once before
                        // the next frame is awaited. One frame passes per zombie, so a large horde
                        // takes many frames to place.
                        UnitBase zombie = Horde.AddUnit(definition as UnitDefinition, group, GetEdgePosition(pair.Key));
                        zombie.TeamsAggressiveAgainst = EntityTeam.Town | EntityTeam.Raider;
                        zombie.UpdateEntity();

                        yield return new WaitForEndOfFrame();
                    }
                }

                // The horde is paused only after all zombies exist.
                Horde.Pause();
            }

            if (group == EntityGroup.Offense)
            {
                if (worlddata.TryGetValue("army", out army))
                {
                    // The saved army replaces the reserves created in Start or left empty by
                    // Clear.
                    this.AttackerReserves = ArmyManifest.CreateFromSerializedData(army as Dictionary<string, object>);
                }

                if (worlddata.TryGetValue("mission", out mission))
                {
                    activeMission = mission as Dictionary<string, object>;
                }

                if (worlddata.TryGetValue("tutorialvariables", out tutorial))
                {
                	// Script variables are restored first, and then their persistent set is pushed
                	// into the store model.
                	this.ScriptManager.DeserializeScriptData(tutorial as Dictionary<string, object>);
                    StoreDefinitionsModel.Instance().UpdateScriptVariables(this.ScriptManager.ScriptPersistentVariables);
                }

                // Without a hero entry these stats go unused and no defend hero is created,
                // leaving LocalHero null; SerializeWorldData then cannot run.
                HeroStats stats = new HeroStats();
                if (worlddata.TryGetValue("hero", out hero))
                {
                    stats.Deserialize(hero as Dictionary<string, object>);
                    InstantiateDefendHero(stats, group);
                }

                // Account progress defaults to level 1 with 0 experience when the keys are
                // missing.
                int accountLevel = 1;
                int accountExperience = 0;
                object value = null;
                if (worlddata.TryGetValue("accountLevel", out value))
                {
                    accountLevel = Convert.ToInt32(value);
                }

                if (worlddata.TryGetValue("accountXP", out value))
                {
                    accountExperience = Convert.ToInt32(value);
                }

                this.AccountProgressManager = new AccountProgressManager(accountLevel, accountExperience);
            }
            else
            {
                // Non-offense loads drop any previous account progress.
                this.AccountProgressManager = null;
            }

            if (group == EntityGroup.Offense)
            {
                // Fresh stats replace the old ones on every offense load, even without a raid hero
                // entry. The hero spawns only at level 1 or higher, which matches
                // IsRaidModeUnlocked.
                LocalRaidHeroStats = new HeroStats();
                if (worlddata.TryGetValue("raidhero", out raidHero) && raidHero != null)
                {
                    LocalRaidHeroStats.Deserialize(raidHero as Dictionary<string, object>);
                    if (LocalRaidHeroStats.Level > 0)
                    {
                        InstantiateRaidHero(LocalRaidHeroStats, group);
                    }
                }
            }

			if ( group == EntityGroup.Offense )
            {
                // Mission history is restored when saved, otherwise reset, so a previous world's
                // history never carries over into an offense load.
                if (worlddata.TryGetValue("history", out missionHistory))
                {
                    this.MissionHistory.Deserialize(missionHistory as Dictionary<string, object>);
                }
                else
                {
                    this.MissionHistory.ResetMissionHistory();
                }
			}
		}

        // Read from tuning data with a default of 1.0, and applied to all path nodes through a
        // static field.
        PathNode.BARRIER_DESTRUCTION_CONSIDERATION = TuningVariables.Instance().GetVariableAsFloat("Barrier Consideration", 1.0f);
        // This refresh and the projectile setup run even when the world data was null.
        NavigationGrid.RefreshImmediate();
        yield return new WaitForEndOfFrame();

        ProjectilePool.Initialize();
        yield return new WaitForEndOfFrame();

        // The flag clears before WorldLoaded fires, so handlers see IsDeserializing as false, and
        // per-frame updates resume on the next frame. The aggro list is rebuilt after the handlers
        // have run.
        mIsDeserializing = false;
        OnWorldLoaded(activeMission);
        AggroList.RebuildAggroList();

        //Start up the MTX Manager and verify any unfinalized transactions
        SundownNimbleMTXManager.Instance.Initialize();
        // Purchases left unfinished are restored once the world is loaded.
        SundownNimbleMTXManager.Instance.RestorePurchasedTransactions();

        // The social login is refreshed only when the login conductor reports that it needs it.
        if ( SundownNimbleLoginConductor.Instance.FacebookLoginNeedsRefresh() )
        {
            SundownNimbleLoginConductor.Instance.RefreshFacebookLogin();
        }

        yield break;
    }

    // Ideally we would like the same number of ambient zombies in every world,
    // but GetValidAmbientBuildingIndex in AIEngine might return no index,
    // if all the zombies are too close to buildings (particularly for large maps).
    // So we should keep the number of ambient zombies constant. We use town hall level
    // to determine the constant because at level 0 we are supposed to spawn no ambient zombies.
    private void ConstrainAmbientZombies(Dictionary<Direction, List<EntityDefinition>> zombies, int townHallLevel)
    {
        // Trims the lists in place, round-robin in dictionary order: each pass removes the first
        // entry of every non-empty direction until the excess is gone. Example: a cap of 20 with
        // North 10, East 8, South 4 and West 2 (24 in all) removes one from each direction in the
        // first pass, leaving 9, 7, 3 and 1.
        int zombieCount = 0;
        foreach (var zombieGroup in zombies)
        {
            zombieCount += zombieGroup.Value.Count;
        }

        // The cap comes from a tuning variable named after the bunker level, so level 3 reads "Max
        // Zombie Count Level3", with 20 as the default.
        int constrainedCount = TuningVariables.Instance().GetVariableAsInt("Max Zombie Count Level" + townHallLevel.ToString(), 20);
        if (zombieCount > constrainedCount)
        {
            int toRemove = zombieCount - constrainedCount;
            // Bounds the number of passes. This ends the loop when every list empties before
            // toRemove reaches zero, for example when the tuned cap is negative.
            int maxTries = 100;

            do
            {
                foreach (var zombieGroup in zombies)
                {
                    if (zombieGroup.Value.Count > 0)
                    {
                        zombieGroup.Value.RemoveAt(0);
                        toRemove--;

                        if (toRemove <= 0)
                            break;
                    }
                }

                if (toRemove <= 0)
                    break;
            }
            while (--maxTries > 0);
        }
    }

    /// <summary>
    /// Only levels above 1 are written, so only upgraded units appear in the result.
    /// </summary>
    public Dictionary<string, object> SerializeUnitLevels()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        Dictionary<string, int> unitLevels = this.ScriptManager.BuildMode.UnitLevels;
        foreach (var unitUnlock in unitLevels)
        {
            if (unitUnlock.Value > 1)
            {
                data.Add(unitUnlock.Key, unitUnlock.Value);
            }
        }

        return data;
    }

    /// <summary>
    /// Builds a new level map that replaces BuildMode.UnitLevels outright. The research lab gets
    /// only the levels for units it already lists, and a unit missing from the saved data keeps the
    /// lab's existing value.
    /// </summary>
    public void DeserializeUnitLevels(Dictionary<string, object> mapJson)
    {
        Dictionary<string, int> unitLevels = new Dictionary<string, int>();
        foreach (var kvPair in mapJson)
        {
            string unitName = kvPair.Key;
            int unitLevel = Convert.ToInt32(kvPair.Value);

            unitLevels.Add(unitName, unitLevel);
        }

        // Synchronize the research lab's view with the level data
        ResearchBuilding researchLab = this.BuildingList.FindResearchLab();
        if (null != researchLab)
        {
            Dictionary<string, int> researchLabUnitLevels = researchLab.UnitLevel;
            foreach (var kvPair in unitLevels)
            {
                if (researchLabUnitLevels.ContainsKey(kvPair.Key))
                {
                    researchLabUnitLevels[kvPair.Key] = kvPair.Value;
                }
            }
        }

        this.ScriptManager.BuildMode.UnitLevels = unitLevels;
    }

    /// <summary>
    /// Spawns the raid hero at the bunker entrance offset by (-1, -1), homed at the bunker, hostile
    /// to the horde, and listed with the defender troops.
    /// </summary>
    public void InstantiateRaidHero(HeroStats stats, EntityGroup group)
    {
        Vector2 entranceCell = BuildingList.FindBunker().EntityState.EntranceCell;
        LocalRaidHero = UnitFactory.CreateHero(Hero.HeroType.Raider, stats, entranceCell - Vector2.one, group);
        LocalRaidHero.EntityState.Home = BuildingList.FindBunker();
        LocalRaidHero.TeamsAggressiveAgainst = EntityTeam.Horde;
        DefenderTroops.AddUnit(LocalRaidHero);

        // Removing the handler before adding it keeps it attached exactly once, even when
        // OnRaidHeroLevelUp calls this again with the same stats object.
        LocalRaidHero.Stats.HeroLevelUp -= OnRaidHeroLevelUp;
        LocalRaidHero.Stats.HeroLevelUp += OnRaidHeroLevelUp;
    }

    /// <summary>
    /// Like InstantiateRaidHero, but the hero stands on the bunker entrance itself and is stored as
    /// LocalHero.
    /// </summary>
    public void InstantiateDefendHero(HeroStats stats, EntityGroup group)
    {
        Vector2 entranceCell = BuildingList.FindBunker().EntityState.EntranceCell;
        LocalHero = UnitFactory.CreateHero(Hero.HeroType.Defender, stats, entranceCell, group);
        LocalHero.EntityState.Home = BuildingList.FindBunker();
        LocalHero.TeamsAggressiveAgainst = EntityTeam.Horde;
        DefenderTroops.AddUnit(LocalHero);

        // Same remove-then-add pattern, so respawns in OnHeroLevelUp do not stack handlers on the
        // reused stats.
        LocalHero.Stats.HeroLevelUp -= OnHeroLevelUp;
        LocalHero.Stats.HeroLevelUp += OnHeroLevelUp;
    }

    /// <summary>
    /// Rebuilds the hero only when its stats level is above the level of the definition it was
    /// created from. The same stats and group are reused, and the old cell and facing are copied
    /// onto the new hero so it appears where the old one stood.
    /// </summary>
    private void OnHeroLevelUp(HeroStats sender, EventArgs e)
    {
        if (LocalHero.EntityDefinition.Level < LocalHero.Stats.Level)
        {
            HeroStats stats = LocalHero.Stats;
            EntityGroup group = LocalHero.EntityState.EntityGroup;
            Vector3 position = LocalHero.EntityState.CurrentCell;
            float direction = LocalHero.EntityState.AnimationState.FacingDirection;

            LocalHero.Despawn();
            InstantiateDefendHero(stats, group);
            LocalHero.EntityState.CurrentCell = position;
            LocalHero.EntityState.AnimationState.FacingDirection = direction;
        }
    }

    private void OnRaidHeroLevelUp(HeroStats sender, EventArgs e)
    {
        // Guards against a level-up arriving after Clear has removed the raid hero; otherwise it
        // follows the same respawn steps as OnHeroLevelUp.
        if (LocalRaidHero != null && LocalRaidHero.EntityDefinition.Level < LocalRaidHero.Stats.Level)
        {
            HeroStats stats = LocalRaidHero.Stats;
            EntityGroup group = LocalRaidHero.EntityState.EntityGroup;
            Vector3 position = LocalRaidHero.EntityState.CurrentCell;
            float direction = LocalRaidHero.EntityState.AnimationState.FacingDirection;

            LocalRaidHero.Despawn();
            InstantiateRaidHero(stats, group);
            LocalRaidHero.EntityState.CurrentCell = position;
            LocalRaidHero.EntityState.AnimationState.FacingDirection = direction;
        }
    }

    /// <summary>
    /// Writes one dictionary per building. Names starting with "Wall" or "Gate" are skipped because
    /// the perimeter wall saves those pieces itself.
    /// </summary>
    List<object> SerializeBuildingData()
    {
        List<BuildingBase> buildingList = BuildingList.FilterBuildings(EntityType.All, EntityType.None);
		List<object> jsonList = new List<object>();

        foreach (BuildingBase inbuilding in buildingList)
        {
			string name = inbuilding.EntityDefinition.Name;
            Vector2 pos = inbuilding.EntityState.CurrentCell;
			DateTime ctime  = inbuilding.EntityState.ActionTime;

			Dictionary<string, object> buildingJson = new Dictionary<string, object>();
			if (name.StartsWith("Wall") || name.StartsWith("Gate") )
			{
			}
			else
			{
				buildingJson.Add("ID", inbuilding.ID);
				buildingJson.Add("BuildingName", name);
				buildingJson.Add("Level", inbuilding.EntityDefinition.Level);
				buildingJson.Add("ConstructionTime", ServerClock.ToTimestamp(ctime));

				// A completed building is saved as Type_None, so it loads back as finished.
				// Otherwise the building's own construction type is saved.
				ConstructionType type = ConstructionType.Type_New;
				if( inbuilding.EntityState.ConstructionState == ConstructionState.State_Complete )
				{
					type = ConstructionType.Type_None;
				}
				else
				{
					type = inbuilding.EntityState.ConstructionType;
				}

				// Written as the enum's number in string form; the loader's Convert.ToInt32 parses
				// it back.
				buildingJson.Add("ConstructionType", ((int)type).ToString());

				// Cells are rounded to integers, so (12.6, 3.2) is saved as (13, 3).
				buildingJson.Add("CellX", Mathf.RoundToInt(pos.x));
				buildingJson.Add("CellY", Mathf.RoundToInt(pos.y));
				// Saved as the string "true" or "false"; Convert.ToBoolean on load accepts either
				// case.
				buildingJson.Add("Active", inbuilding.EntityState.Active.ToString().ToLower());

				if( inbuilding.IsOfType(EntityType.ResearchLab) )
				{
					ResearchBuilding rb = inbuilding as ResearchBuilding;
					buildingJson.Add("ResearchStartTime", rb.ResearchStartTime.Ticks.ToString());
					buildingJson.Add("CurrentResearchUnit", rb.CurrentResearchUnit.ToString());
				}

				// Written only when false; the loader treats a missing entry as stocked.
				if ( false == inbuilding.EntityState.IsStocked )
				{
				    buildingJson.Add("IsStocked", false);
				}

				// Written only when set, since the loader uses MinValue for a missing end time.
				if (inbuilding.EntityState.ActionEndTime != DateTime.MinValue)
				{
					buildingJson.Add("ActionEndTime", ServerClock.ToTimestamp(inbuilding.EntityState.ActionEndTime));
				}

				// Lets each building type add its own fields; DeserializeBuildingData passes the
				// same dictionary to DeserializeAdditionalData.
				inbuilding.SerializeAdditionalData(buildingJson);

				jsonList.Add(buildingJson);
			}
        }

        return jsonList;
    }

    /// <summary>
    /// Recreates buildings from saved dictionaries, one per frame. Each building is created as
    /// constructing or completed, added to BuildingList, and given its timing, boost and stock
    /// state, plus training or research state for offense loads. When all are placed, stacking is
    /// updated, Bunker is cached and made untargetable, and the resource manager is told about the
    /// change.
    /// </summary>
    public IEnumerator DeserializeBuildingData(List<object> buildings, EntityGroup group)
    {
        BuildingFactory = GameObject.Find("BuildingFactory").GetComponent<BuildingFactory>();

        foreach (object buildingObject in buildings)
        {
            Dictionary<string, object> buildingDict = buildingObject as Dictionary<string, object>;

            object value = null;

            buildingDict.TryGetValue("ID", out value);
            long id = Convert.ToInt64(value);

            buildingDict.TryGetValue("BuildingName", out value);
            string name = value as string;

            // Walls and gates are skipped before any other field is read, and without waiting a
            // frame, since the wall loads them separately.
            if (name.StartsWith("Wall") || name.StartsWith("Gate") )
            {
                continue;
            }

            buildingDict.TryGetValue("Level", out value);
            int level = Convert.ToInt32(value);

            buildingDict.TryGetValue("ConstructionTime", out value);
			// The saved value is seconds since the Unix epoch; one second is 10,000,000 ticks, so
			// 1000 becomes 10,000,000,000 ticks. Negative values are clamped to 0, which means the
			// epoch itself.
			long ticks = Convert.ToInt64(value) * 10000000;
			if( ticks < 0 )
				ticks = 0;

            ConstructionType constructionType = ConstructionType.Type_New;
            // A missing type means a finished building (Type_None). The Type_New starting value is
            // always overwritten by one branch or the other.
            if (buildingDict.TryGetValue("ConstructionType", out value))
            {
                constructionType = (ConstructionType)Convert.ToInt32(value);
            }
            else
            {
                constructionType = ConstructionType.Type_None;
            }

            buildingDict.TryGetValue("CellX", out value);
            int cellX = Convert.ToInt32(value);

            buildingDict.TryGetValue("CellY", out value);
            int cellY = Convert.ToInt32(value);

            buildingDict.TryGetValue("Active", out value);
            bool active = Convert.ToBoolean(value);

            Vector2 cell = new Vector2(cellX, cellY);

            bool wasUnderConstruction = false;

            wasUnderConstruction = !(constructionType == ConstructionType.Type_None);

            BuildingBase building = null;

			// Buildings still under construction are created with their start time and type, and
			// are forced inactive whatever the saved flag says.
			if( wasUnderConstruction )
			{
				System.DateTime constructionStartTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				constructionStartTime = constructionStartTime.AddTicks((long)ticks);

				double secondsSinceConstructionStart = (ServerClock.Now - constructionStartTime).TotalSeconds;
                int newLevel = constructionType == ConstructionType.Type_New ? level : (level + 1);
                int buildTime = BuildingTemplateModel.Instance().GetTemplateByName(name).FindDefinitionByLevel(newLevel).BuildTime;

                building = BuildingFactory.CreateConstructingBuilding(name, level, cell, group,
					constructionType, constructionStartTime, id);
				active = false;
			}
			else
			{
				building = BuildingFactory.CreateCompletedBuilding(name, level, cell, group, id);
			}

			// When the factory returns null, all state restoration is skipped, but the frame wait
			// below still happens.
			if (building != null)
			{
				BuildingList.AddBuilding(building);

				// Each optional timing field falls back to MinValue or Zero when it is absent, and
				// also when conversion throws, so one bad value does not abort the load.
				if (buildingDict.TryGetValue("BoostStartTime", out value))
				{
					try
					{
						building.EntityState.BoostStartTime = ServerClock.ToDateTime(Convert.ToInt64(value));
					}
					catch
					{
						building.EntityState.BoostStartTime = DateTime.MinValue;
					}
				}
				else
				{
					building.EntityState.BoostStartTime = DateTime.MinValue;
				}

                if (buildingDict.TryGetValue("BoostDuration", out value))
                {
                    try
                    {
                        building.EntityState.BoostDuration = ServerClock.ToTimeSpan(Convert.ToInt64(value));
                    }
                    catch
                    {
                        building.EntityState.BoostDuration = TimeSpan.Zero;
                    }
                }
                else
                {
                    building.EntityState.BoostDuration = TimeSpan.Zero;
                }

                if (buildingDict.TryGetValue("AccumulatedBoostDiscount", out value))
				{
					try
					{
						building.EntityState.AccumulatedBoostDiscount = ServerClock.ToTimeSpan(Convert.ToInt64(value));
					}
					catch
					{
						building.EntityState.AccumulatedBoostDiscount = TimeSpan.Zero;
					}
				}
				else
				{
					building.EntityState.AccumulatedBoostDiscount = TimeSpan.Zero;
				}

				if (buildingDict.TryGetValue("LastBoostAccumulationTime", out value))
				{
					try
					{
						building.EntityState.LastBoostAccumulationTime = ServerClock.ToDateTime(Convert.ToInt64(value));
					}
					catch
					{
						building.EntityState.LastBoostAccumulationTime = DateTime.MinValue;
					}
				}
				else
				{
					building.EntityState.LastBoostAccumulationTime = DateTime.MinValue;
				}

				if (buildingDict.TryGetValue("ActionEndTime", out value))
				{
					try
					{
						building.EntityState.ActionEndTime = ServerClock.ToDateTime(Convert.ToInt64(value));
					}
					catch
					{
						building.EntityState.ActionEndTime = DateTime.MinValue;
					}
				}
				else
				{
					building.EntityState.ActionEndTime = DateTime.MinValue;
				}

				// A missing IsStocked means stocked, matching the serializer, which writes it only
				// when false.
				if (buildingDict.TryGetValue("IsStocked", out value))
				{
					building.EntityState.IsStocked = Convert.ToBoolean(value);
				}
				else
				{
					building.EntityState.IsStocked = true;
				}

				if (buildingDict.TryGetValue("ConstructionDiscountApplied", out value))
				{
					building.EntityState.ConstructionDiscountApplied = Convert.ToBoolean(value);
				}
				else
				{
					building.EntityState.ConstructionDiscountApplied = false;
				}

				// ActionTime uses the same epoch-plus-ticks value as the construction start.
				DateTime actionStartTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				building.EntityState.ActionTime = actionStartTime.AddTicks((long)ticks);
				building.EntityState.Active = active;

				// Training queues and research state are restored only for the offense group.
				if (group == EntityGroup.Offense)
				{
					// Graveyards are handled through the Barracks type; a queue entry that is null
					// or fails to parse is dropped.
					if (building.IsOfType(EntityType.Graveyard))
					{
						Barracks barracks = building as Barracks;

						if (buildingDict.TryGetValue("TrainQueue", out value))
						{
							List<object> data = value as List<object>;
							if (data != null)
							{
								int queuecount = data.Count;
								buildingDict.TryGetValue("TrainStart", out value);
								long startticks = Convert.ToInt64(value);
								List<Barracks.TrainingGroup> trainqueue = new List<Barracks.TrainingGroup>();

								for (int i = 0; i < queuecount; i++)
								{
									Barracks.TrainingGroup group2 = Barracks.TrainingGroup.CreateFromSerializedData(data[i] as Dictionary<string, object>);
									if (group2 != null)
									{
										trainqueue.Add(group2);
									}
								}

                                // TrainStart is taken as raw DateTime ticks, unlike the epoch
                                // seconds used for construction times.
                                barracks.CurrentUnitStartTime = new DateTime(startticks);
								barracks.BuildQueue = trainqueue;
							}
						}
					}

					// Research state is read back from ResearchStartTime and CurrentResearchUnit,
					// the fields SerializeBuildingData writes for research labs, and handed to
					// StartResearch.
					if (building.IsOfType(EntityType.ResearchLab))
					{
						ResearchBuilding researchLab = building as ResearchBuilding;
						buildingDict.TryGetValue("ResearchStartTime", out value);
						long startticks = Convert.ToInt64(value);
						buildingDict.TryGetValue("CurrentResearchUnit", out value);
						string researchUnit = Convert.ToString(value);

                        researchLab.StartResearch(researchUnit, ServerClock.ToDateTime(startticks));
					}
				}

				// Type-specific fields are read last, after the shared state is in place.
				building.DeserializeAdditionalData(buildingDict);
			}

			// One frame passes per saved entry, whether or not a building was created.
			yield return new WaitForEndOfFrame();
        }

        // Prepares stacking state, but note that resource rates are recomputed below.
        foreach (BuildingBase building in BuildingList.Buildings)
        {
            // The stacking pass runs only after every building exists, so each building sees the
            // full set.
            building.UpdateStack();
        }

        // Dereferences the bunker, so the loaded buildings must include one. The bunker is made
        // untargetable, and resource rates are recomputed from the final building set.
        Bunker = BuildingList.FindBunker();
        Bunker.EntityState.IsTargetable = false;
		ResourceManager.OnBuildingsUpdated();
    }

    /// <summary>
    /// Writes one amount per resource type, in the order of ResourceTypeUtil.Values.
    /// </summary>
    List<object> SerializeResourceData()
    {
        List<object> jsonList = new List<object>();
        ResourceStorage storage = ResourceManager.GetStoredResources(true);
		foreach( ResourceType resourceType in ResourceTypeUtil.Values )
		{
			jsonList.Add(storage.GetResource(resourceType).Amount);
		}

        return jsonList;
    }

    /// <summary>
    /// Position i is read back as ResourceType i, so the order of ResourceTypeUtil.Values must
    /// match the enum numbering. Storage is cleared first, so missing entries end at their cleared
    /// amount.
    /// </summary>
    public void DeserializeResourceData(List<object> resources)
    {
        ResourceManager.ClearStoredResources();

        if (resources != null)
        {
            for (int i = 0; i < resources.Count; ++i)
            {
                ResourceType resType = (ResourceType)(i);
                int resAmount = Convert.ToInt32(resources[i]);
                ResourceManager.StoreResources(resType, resAmount);
            }
        }
    }

    /// <summary>
    /// Groups units by name and then by level string, skipping heroes. Two level-1 units named A
    /// and one level-2 A give {"A": {"1": 2, "2": 1}}.
    /// </summary>
    public Dictionary<string, object> SerializeUnitList(List<UnitBase> unitList)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();

        foreach (UnitBase unit in unitList)
        {
            if (unit is Hero)
            {
                continue;
            }

            string name = unit.EntityDefinition.Name;
            int level = unit.EntityDefinition.Level;

            if (!data.ContainsKey(name))
            {
                data.Add(name, new Dictionary<string, object>());
            }

            Dictionary<string, object> levels = (Dictionary<string, object>)data[name];
            if (!levels.ContainsKey(level.ToString()))
            {
                levels.Add(level.ToString(), 0);
            }

            // Counts are stored boxed, so each one is cast back to int, incremented and stored
            // again.
            levels[level.ToString()] = (int)levels[level.ToString()] + 1;
        }

        return data;
    }

    /// <summary>
    /// Keys by name only: the level comes from the first unit of each name, and later units of that
    /// name just add to the count. Heroes are included, unlike in SerializeUnitList. Writing count
    /// back to the dictionary keeps the increment even if UnitCount is a value type.
    /// </summary>
    public Dictionary<string, UnitCount> CalculateUnitCountsForUnitList(List<UnitBase> unitList)
    {
        Dictionary<string, UnitCount> data = new Dictionary<string, UnitCount>();

        foreach (UnitBase unit in unitList)
        {
            UnitCount count;
            if (!data.ContainsKey(unit.EntityDefinition.Name))
            {
                count = new UnitCount(unit.EntityDefinition.Name, unit.EntityDefinition.Level, 1);
            }
            else
            {
                count = data[unit.EntityDefinition.Name];
                count.Count++;
            }

            data[unit.EntityDefinition.Name] = count;
        }

        return data;
    }

    // The data dictionary is a 4-level dictionary:
    //  Direction ->
    //      Unit Name (string) ->
    //          Unit Level (int) ->
    //              Count (int)
    public Dictionary<string, Dictionary<string, object>> SerializeDirectionalUnitList(List<UnitBase> unitList)
    {
        // All four directions are present even with no units, so the saved data always holds every
        // quadrant key. Each unit is filed under GetQuadrant of its current cell.
        Dictionary<string, Dictionary<string, object>> data = new Dictionary<string, Dictionary<string, object>>();
        data.Add(Direction.North.ToString(), new Dictionary<string, object>());
        data.Add(Direction.East.ToString(), new Dictionary<string, object>());
        data.Add(Direction.South.ToString(), new Dictionary<string, object>());
        data.Add(Direction.West.ToString(), new Dictionary<string, object>());

        foreach (UnitBase unit in unitList)
        {
            string quadrant = GetQuadrant(unit.EntityState.CurrentCell).ToString();

            if (unit is Hero)
            {
                continue;
            }

            string name = unit.EntityDefinition.Name;
            int level = unit.EntityDefinition.Level;

            if (!data[quadrant].ContainsKey(name))
            {
                data[quadrant].Add(name, new Dictionary<string, object>());
            }

            Dictionary<string, object> levels = (Dictionary<string, object>)data[quadrant][name];
            if (!levels.ContainsKey(level.ToString()))
            {
                levels.Add(level.ToString(), 0);
            }

            levels[level.ToString()] = (int)levels[level.ToString()] + 1;
        }

        return data;
    }

    /// <summary>
    /// Turns the nested counts back into flat lists of definitions per direction, repeating a
    /// definition once per counted unit. All four directions exist in the result even for null
    /// input.
    /// </summary>
    public static Dictionary<Direction, List<EntityDefinition>> DeserializeDirectionalUnitList(Dictionary<string, object> mapJson)
    {
        Dictionary<Direction, List<EntityDefinition>> data = new Dictionary<Direction, List<EntityDefinition>>();

        data.Add(Direction.North, new List<EntityDefinition>());
        data.Add(Direction.East, new List<EntityDefinition>());
        data.Add(Direction.South, new List<EntityDefinition>());
        data.Add(Direction.West, new List<EntityDefinition>());

        if (mapJson != null)
        {
            foreach (KeyValuePair<string, object> quadrant in mapJson)
            {
                // Enum.Parse throws on a key that is not a Direction name, which ends the whole
                // load coroutine.
                Direction direction = (Direction)Enum.Parse(typeof(Direction), quadrant.Key);
                List<EntityDefinition> units = data[direction];

                Dictionary<string, object> unitData = quadrant.Value as Dictionary<string, object>;

                foreach (KeyValuePair<string, object> inUnit in unitData)
                {
                    string dataName = inUnit.Key;
                    // Unknown unit names and levels without a definition are skipped silently, so
                    // their counts are lost.
                    UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(dataName);
                    if (template != null)
                    {
                        Dictionary<string, object> levels = (Dictionary<string, object>)inUnit.Value;
                        foreach (KeyValuePair<string, object> levelEntry in levels)
                        {
                            int level = Convert.ToInt32(levelEntry.Key);

                            UnitDefinition unitDef = template.FindDefinitionByLevel(level);
                            if (unitDef != null)
                            {
                                int count = Convert.ToInt32(levelEntry.Value);
                                // The same definition object is added count times; {"1": 3} yields
                                // three references to the level-1 definition.
                                for (int i = 0; i < count; i++)
                                {
                                    units.Add(unitDef);
                                }
                            }
                        }
                    }
                }

                data[direction] = units;
            }
        }

        return data;
    }

    /// <summary>
    /// Flat version of DeserializeDirectionalUnitList. It returns an empty list for null input and
    /// skips unknown names and levels in the same way.
    /// </summary>
    public static List<UnitDefinition> DeserializeUnitList(Dictionary<string, object> unitJson)
    {
        List<UnitDefinition> unitDefList = new List<UnitDefinition>();
        if (unitJson != null)
        {
            foreach (KeyValuePair<string, object> inUnit in unitJson)
            {
                string dataName = inUnit.Key;
                UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(dataName);
                if (template != null)
                {
                    Dictionary<string, object> levels = (Dictionary<string, object>)inUnit.Value;
                    foreach (KeyValuePair<string, object> levelEntry in levels)
                    {
                        int level = Convert.ToInt32(levelEntry.Key);

                        UnitDefinition unitDef = template.FindDefinitionByLevel(level);
                        if (unitDef != null)
                        {
                            int count = Convert.ToInt32(levelEntry.Value);
                            for (int i = 0; i < count; i++)
                            {
                                unitDefList.Add(unitDef);
                            }
                        }
                    }
                }
            }
        }

        return unitDefList;
    }

    // Return the total housing space of all units in the attacker reserves manifest.
    public int CalculateAttackerReservesHousingSpace()
    {
        // Adds count times housing space for each entry. Three units with housing space 2 and one
        // with 5 give 11. Entries whose template or level cannot be found add nothing.
        int total = 0;
        foreach (var kvPair in this.AttackerReserves.UnitCounts)
        {
            UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(kvPair.Key);
            if (template != null)
            {
                UnitDefinition def = template.FindDefinitionByLevel(kvPair.Value.Level);
                if (def != null)
                {
                    total += kvPair.Value.Count * def.HousingSpace;
                }
            }
        }
        return total;
    }

    // Return the army serialized as a dictionary.
    public Dictionary<string, object> SerializeArmyData()
    {
        // Wraps only the reserves manifest under the "army" key, the same key that offense loads
        // read into AttackerReserves.
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("army", AttackerReserves.Serialize());
        return data;
    }

    /// <summary>
    /// Searches buildings, then horde, defenders, attackers and townsfolk, and returns the first
    /// match in that order, or null.
    /// </summary>
    public EntityBase FindFirstEntityWithName(string name)
    {
        EntityBase result = BuildingList.FindFirstBuildingWithName(name);

        if (null == result)
        {
            result = Horde.FindFirstUnitWithName(name);
        }

        if (null == result)
        {
            result = DefenderTroops.FindFirstUnitWithName(name);
        }

        if (null == result)
        {
            result = AttackerTroops.FindFirstUnitWithName(name);
        }

        if (null == result)
        {
            result = Townsfolk.FindFirstUnitWithName(name);
        }

        return result;
    }

    /// <summary>
    /// Keeps only damageable buildings whose type is in includedTypes and not in excludedTypes, and
    /// whose footprint lies within radius of the center according to IsBuildingInRange.
    /// </summary>
    public List<BuildingBase> FindBuildingsInRange(Vector2 centerCell, float radius, EntityType includedTypes = EntityType.All,
                                                   EntityType excludedTypes = EntityType.None)
    {
        List<BuildingBase> results = new List<BuildingBase>();

        foreach (BuildingBase building in BuildingList.Buildings)
        {
            if (building.IsDamageable == false)
            {
                continue;
            }

            if (!building.IsOfType(includedTypes))
            {
                continue;
            }

            if (building.IsOfType(excludedTypes))
            {
                continue;
            }

            if (IsBuildingInRange(building, centerCell, radius) == false)
            {
                continue;
            }

            results.Add(building);
        }

        return results;
    }

    /// <summary>
    /// Tests a circle against the building's footprint rectangle, which spans from its cell to cell
    /// plus Width on x and plus Height on y. Example: a 2-by-2 building at (10, 10) with center (8,
    /// 8) and radius 2 passes the box test, but the center lies beyond a corner, and the distance
    /// squared to (10, 10) is 8 &gt; 4, so the result is false.
    /// </summary>
    public bool IsBuildingInRange(BuildingBase building, Vector2 centerCell, float radius)
    {
        Vector2 buildingPosition = building.EntityState.CurrentCell;

        float outerRadius = radius;
        float outerRadius2 = outerRadius * outerRadius;

        float buildingNearZ = buildingPosition.x;
        float buildingFarZ = buildingPosition.x + building.EntityDefinition.Width;
        float buildingNearX = buildingPosition.y;
        float buildingFarX = buildingPosition.y + building.EntityDefinition.Height;

        // The footprint is grown by the radius on all sides; a center outside that grown box
        // cannot touch the circle.
        if (centerCell.x < buildingNearZ - radius ||
            centerCell.x > buildingFarZ + radius ||
            centerCell.y < buildingNearX - radius ||
            centerCell.y > buildingFarX + radius)
        {
            return false;  // early out
        }

        // At this point enough bounds are overlapping to guarantee there is some intersection. Not sure yet if it's in the
        // outer radius.
        bool inCircleRadius = true;
        // Only centers diagonally outside a corner need an exact distance check against that
        // corner. Centers beside an edge are already within radius after the box test.
        if (centerCell.x < buildingNearZ)
        {
            if (centerCell.y < buildingNearX)
            {
                if ((centerCell - buildingPosition).sqrMagnitude > outerRadius2)
                {
                    inCircleRadius = false;
                }
            }
            else if (centerCell.y > buildingFarX)
            {
                if ((centerCell - new Vector2(buildingNearZ, buildingFarX)).sqrMagnitude > outerRadius2)
                {
                    inCircleRadius = false;
                }
            }
        }
        else if (centerCell.x > buildingFarZ)
        {
            if (centerCell.y < buildingNearX)
            {
                if ((centerCell - new Vector2(buildingFarZ, buildingNearX)).sqrMagnitude > outerRadius2)
                {
                    inCircleRadius = false;
                }
            }
            else if (centerCell.y > buildingFarX)
            {
                if ((centerCell - new Vector2(buildingFarZ, buildingFarX)).sqrMagnitude > outerRadius2)
                {
                    inCircleRadius = false;
                }
            }
        }

        return inCircleRadius;
    }

    /// <summary>
    /// Collects active units within the radius (inclusive) from each list whose category bit is
    /// set, in the order horde, defenders, attackers, townsfolk.
    /// </summary>
    public List<UnitBase> FindActiveUnitsInRange(Vector2 centerCell, float radius, UnitCategory categoryFilter = UnitCategory.All,
                                                 bool insideWallOnly = false, EntityType includedTypes = EntityType.All,
                                                 EntityType excludedTypes = EntityType.None)
    {
        float radius2 = radius * radius;
        List<UnitBase> results = new List<UnitBase>();

        if ((categoryFilter & UnitCategory.Horde) != 0)
        {
            AddActiveUnitInListInRange(Horde.Units, centerCell, radius2, results, insideWallOnly, includedTypes, excludedTypes);
        }

        if ((categoryFilter & UnitCategory.DefenderTroops) != 0)
        {
            AddActiveUnitInListInRange(DefenderTroops.Units, centerCell, radius2, results, insideWallOnly, includedTypes, excludedTypes);
        }
        
        if ((categoryFilter & UnitCategory.AttackerTroops) != 0)
        {
            AddActiveUnitInListInRange(AttackerTroops.Units, centerCell, radius2, results, insideWallOnly, includedTypes, excludedTypes);
        }

        if ((categoryFilter & UnitCategory.Townsfolk) != 0)
        {
            AddActiveUnitInListInRange(Townsfolk.Units, centerCell, radius2, results, insideWallOnly, includedTypes, excludedTypes);
        }
    
        return results;
    }

    /// <summary>
    /// Stops at the first qualifying unit, checking horde, attackers, defenders, then townsfolk.
    /// Units that resist the ignored effect types, and burning units when excludeOnFireUnits is
    /// set, do not count.
    /// </summary>
    public bool HasActiveUnitsInRange(Vector2 centerCell, float radius, UnitCategory categoryFilter = UnitCategory.All,
                                      bool insideWallOnly = false, EntityType includedTypes = EntityType.All,
                                      EntityType excludedTypes = EntityType.None, EntityEffectType ignoredEffectResistances = EntityEffectType.None,
                                      bool excludeOnFireUnits = false)
    {
        float radius2 = radius * radius;

        if ((categoryFilter & UnitCategory.Horde) != 0)
        {
            if (HasActiveUnitInListInRange(Horde.Units, centerCell, radius2, insideWallOnly, includedTypes, excludedTypes, ignoredEffectResistances, excludeOnFireUnits))
                return true;
        }

        if ((categoryFilter & UnitCategory.AttackerTroops) != 0)
        {
            if (HasActiveUnitInListInRange(AttackerTroops.Units, centerCell, radius2, insideWallOnly, includedTypes, excludedTypes, ignoredEffectResistances, excludeOnFireUnits))
                return true;
        }

        if ((categoryFilter & UnitCategory.DefenderTroops) != 0)
        {
            if (HasActiveUnitInListInRange(DefenderTroops.Units, centerCell, radius2, insideWallOnly, includedTypes, excludedTypes, ignoredEffectResistances, excludeOnFireUnits))
                return true;
        }

        if ((categoryFilter & UnitCategory.Townsfolk) != 0)
        {
            if (HasActiveUnitInListInRange(Townsfolk.Units, centerCell, radius2, insideWallOnly, includedTypes, excludedTypes, ignoredEffectResistances, excludeOnFireUnits))
                return true;
        }

        return false;
    }

    /// <summary>
    /// The cone is a triangle from the cone point to a chord through the circle center,
    /// perpendicular to the aim, combined with the circle. Example: point (0, 0), center (4, 0) and
    /// radius 2 give p2 = (4, -2) and p3 = (4, 2), so units in that triangle or within 2 of (4, 0)
    /// are returned.
    /// </summary>
    public List<UnitBase> FindActiveUnitsInCone(Vector2 conePointCell, Vector2 circleCenterCell, float radius,
                                                UnitCategory categoryFilter = UnitCategory.All, bool insideWallOnly = false,
                                                EntityType includedTypes = EntityType.All, EntityType excludedTypes = EntityType.None)
    {
        float radius2 = radius * radius;
        List<UnitBase> results = new List<UnitBase>();

        Vector2 p1 = conePointCell;
        Vector2 perp = circleCenterCell - conePointCell;
        Vector2 unitPerp = new Vector2(perp.y, -perp.x).normalized;
        Vector2 p2 = circleCenterCell + (unitPerp * radius);
        Vector2 p3 = circleCenterCell - (unitPerp * radius);

        if (DebugLineManager.Instance.AI.AOEAttacks == true)
        {
            float debugMapTime = 6.0f;
            Debug.DrawLine(GridToWorldPosition(p1), GridToWorldPosition(p2), Color.white, debugMapTime);
            Debug.DrawLine(GridToWorldPosition(p1), GridToWorldPosition(p3), Color.white, debugMapTime);
            DebugLineUtil.DrawDebugCircleInGridSpace(circleCenterCell, radius, Color.white, debugMapTime);
        }

        // When circleCenterCell equals conePointCell the perpendicular is zero, all three points
        // coincide and this is 0. The triangle test then adds nothing, and only the circle counts.
        float triangleBarycentricDenominator = ((p2.y - p3.y) * (p1.x - p3.x) + (p3.x - p2.x) * (p1.y - p3.y));  // only once, for speed

        float triangleBoundsMinX = Mathf.Min(p1.x, Mathf.Min(p2.x, p3.x));
        float triangleBoundsMaxX = Mathf.Max(p1.x, Mathf.Max(p2.x, p3.x));
        float triangleBoundsMinY = Mathf.Min(p1.y, Mathf.Min(p2.y, p3.y));
        float triangleBoundsMaxY = Mathf.Max(p1.y, Mathf.Max(p2.y, p3.y));

        // The circle runs before the triangle for each list, so the triangle pass can skip units
        // the circle already added.
        if ((categoryFilter & UnitCategory.Horde) != 0)
        {
            AddActiveUnitInListInRange(Horde.Units, circleCenterCell, radius2, results, insideWallOnly, includedTypes, excludedTypes);

            AddActiveUnitInListInTriangle(Horde.Units, p1, p2, p3, triangleBoundsMinX, triangleBoundsMaxX,
                                          triangleBoundsMinY, triangleBoundsMaxY, triangleBarycentricDenominator, results,
                                          insideWallOnly, includedTypes, excludedTypes);
        }

        if ((categoryFilter & UnitCategory.DefenderTroops) != 0)
        {
            AddActiveUnitInListInRange(DefenderTroops.Units, circleCenterCell, radius2, results, insideWallOnly, includedTypes, excludedTypes);

            AddActiveUnitInListInTriangle(DefenderTroops.Units, p1, p2, p3, triangleBoundsMinX, triangleBoundsMaxX,
                                          triangleBoundsMinY, triangleBoundsMaxY, triangleBarycentricDenominator, results,
                                          insideWallOnly, includedTypes, excludedTypes);
        }

        if ((categoryFilter & UnitCategory.AttackerTroops) != 0)
        {
            AddActiveUnitInListInRange(AttackerTroops.Units, circleCenterCell, radius2, results, insideWallOnly, includedTypes, excludedTypes);

            AddActiveUnitInListInTriangle(AttackerTroops.Units, p1, p2, p3, triangleBoundsMinX, triangleBoundsMaxX,
                                          triangleBoundsMinY, triangleBoundsMaxY, triangleBarycentricDenominator, results,
                                          insideWallOnly, includedTypes, excludedTypes);
        }

        if ((categoryFilter & UnitCategory.Townsfolk) != 0)
        {
            AddActiveUnitInListInRange(Townsfolk.Units, circleCenterCell, radius2, results, insideWallOnly, includedTypes, excludedTypes);

            AddActiveUnitInListInTriangle(Townsfolk.Units, p1, p2, p3, triangleBoundsMinX, triangleBoundsMaxX,
                                          triangleBoundsMinY, triangleBoundsMaxY, triangleBarycentricDenominator, results,
                                          insideWallOnly, includedTypes, excludedTypes);
        }

        return results;
    }
    
    /// <summary>
    /// The team is turned into a category filter by UnitList, and all active units of those lists
    /// are returned.
    /// </summary>
    public List<UnitBase> FindActiveUnitsOfSingleTeam(EntityTeam team, bool insideWallOnly = false)
    {
        UnitCategory categoryFilter = UnitList.GetFilterByEntityTeamSingle(team);
        return FindActiveUnits(categoryFilter, insideWallOnly);
    }

    public List<UnitBase> FindActiveUnitsOfTeams(EntityTeam teams, bool insideWallOnly = false)
    {
        UnitCategory categoryFilter = UnitList.GetFilterByEntityTeams(teams);
        return FindActiveUnits(categoryFilter, insideWallOnly);
    }

    public List<UnitBase> FindActiveUnitsNotOfTeams(EntityTeam excludedTeams, bool insideWallOnly = false)
    {
        UnitCategory categoryFilter = UnitList.GetInverseFilterByEntityTeams(excludedTeams);
        return FindActiveUnits(categoryFilter, insideWallOnly);
    }

    /// <summary>
    /// Adds every affectable unit from each selected list, with no range or type filtering.
    /// </summary>
    public List<UnitBase> FindActiveUnits(UnitCategory categoryFilter, bool insideWallOnly = false)
    {
        List<UnitBase> results = new List<UnitBase>();
        
        if ((categoryFilter & UnitCategory.Horde) != 0)
        {
            AddActiveUnitInList(Horde.Units, results, insideWallOnly);
        }

        if ((categoryFilter & UnitCategory.DefenderTroops) != 0)
        {
            AddActiveUnitInList(DefenderTroops.Units, results, insideWallOnly);
        }
        
        if ((categoryFilter & UnitCategory.AttackerTroops) != 0)
        {
            AddActiveUnitInList(AttackerTroops.Units, results, insideWallOnly);
        }

        if ((categoryFilter & UnitCategory.Townsfolk) != 0)
        {
            AddActiveUnitInList(Townsfolk.Units, results, insideWallOnly);
        }

        return results;
    }

    /// <summary>
    /// Returns true as soon as any selected list has an affectable unit that passes the type
    /// filters.
    /// </summary>
    public bool HasActiveUnits(UnitCategory categoryFilter, bool insideWallOnly = false, EntityType includedTypes = EntityType.All,
                               EntityType excludedTypes = EntityType.None)
    {
        if ((categoryFilter & UnitCategory.Horde) != 0)
        {
            if (HasActiveUnitInList(Horde.Units, insideWallOnly, includedTypes, excludedTypes))
                return true;
        }

        if ((categoryFilter & UnitCategory.DefenderTroops) != 0)
        {
            if (HasActiveUnitInList(DefenderTroops.Units, insideWallOnly, includedTypes, excludedTypes))
                return true;
        }

        if ((categoryFilter & UnitCategory.AttackerTroops) != 0)
        {
            if (HasActiveUnitInList(AttackerTroops.Units, insideWallOnly, includedTypes, excludedTypes))
                return true;
        }

        if ((categoryFilter & UnitCategory.Townsfolk) != 0)
        {
            if (HasActiveUnitInList(Townsfolk.Units, insideWallOnly, includedTypes, excludedTypes))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Filters only on IsUnitAffectable; no type filters are applied here.
    /// </summary>
    void AddActiveUnitInList(List<UnitBase> list, List<UnitBase> results, bool limitToInsideWall = false)
    {
        foreach (UnitBase unit in list)
        {
            if (IsUnitAffectable(unit, limitToInsideWall))
            {
                results.Add(unit);
            }
        }
    }

    /// <summary>
    /// Range is compared squared and inclusive, so a unit exactly radius away is included.
    /// </summary>
    void AddActiveUnitInListInRange(List<UnitBase> list, Vector2 centerCell, float rangeSquared, List<UnitBase> results,
                                    bool limitToInsideWall = false, EntityType includedTypes = EntityType.All,
                                    EntityType excludedTypes = EntityType.None)
    {
        foreach (UnitBase unit in list)
        {
            if (!unit.IsOfType(includedTypes)) continue;
            if (unit.IsOfType(excludedTypes)) continue;
            if (IsUnitAffectable(unit, limitToInsideWall) == false) continue;

            Vector2 position = unit.EntityState.CurrentCell;
            Vector2 difference = position - centerCell;
            float distancesquared = difference.sqrMagnitude;
            if (distancesquared <= rangeSquared)
            {
                results.Add(unit);
            }
        }
    }

    /// <summary>
    /// Convenience overload that computes the triangle's bounding box and barycentric denominator
    /// before running the main test.
    /// </summary>
    void AddActiveUnitInListInTriangle(List<UnitBase> list, Vector2 p1, Vector2 p2, Vector3 p3, List<UnitBase> results,
                                       bool limitToInsideWall = false, EntityType includedTypes = EntityType.All,
                                       EntityType excludedTypes = EntityType.None)
    {
        float barycentricDenominator = ((p2.y - p3.y) * (p1.x - p3.x) + (p3.x - p2.x) * (p1.y - p3.y));  // only once, for speed
        
        float triangleBoundsMinX = Mathf.Min(p1.x, Mathf.Min(p2.x, p3.x));
        float triangleBoundsMaxX = Mathf.Max(p1.x, Mathf.Max(p2.x, p3.x));
        float triangleBoundsMinY = Mathf.Min(p1.y, Mathf.Min(p2.y, p3.y));
        float triangleBoundsMaxY = Mathf.Max(p1.y, Mathf.Max(p2.y, p3.y));

        AddActiveUnitInListInTriangle(list, p1, p2, p3, triangleBoundsMinX, triangleBoundsMaxX,
                                      triangleBoundsMinY, triangleBoundsMaxY, barycentricDenominator, results,
                                      limitToInsideWall, includedTypes, excludedTypes);
    }

    /// <summary>
    /// Uses barycentric coordinates relative to p3. The denominator and these four numerators
    /// depend only on the triangle, so they are computed once per list rather than per unit.
    /// </summary>
    void AddActiveUnitInListInTriangle(List<UnitBase> list, Vector2 p1, Vector2 p2, Vector3 p3,
                                       float minX, float maxX, float minY, float maxY, float barycentricDenominator,
                                       List<UnitBase> results, bool limitToInsideWall = false,
                                       EntityType includedTypes = EntityType.All, EntityType excludedTypes = EntityType.None)
    {
        float triangleBarycentricP1Numerator = (p2.y - p3.y);
        float triangleBarycentricP2Numerator = (p3.x - p2.x);
        float triangleBarycentricP3Numerator = (p3.y - p1.y);
        float triangleBarycentricP4Numerator = (p1.x - p3.x);

        foreach (UnitBase unit in list)
        {
            Vector2 position = unit.EntityState.CurrentCell;
            if (!unit.IsOfType(includedTypes)) continue;
            if (unit.IsOfType(excludedTypes)) continue;
            if (IsUnitAffectable(unit, limitToInsideWall) == false) continue;
            // A cheap bounding-box test and a duplicate check run before the barycentric math;
            // units already in results, such as those found by the circle pass, are skipped.
            if (position.x < minX || position.x > maxX || position.y < minY || position.y > maxY || (results.Contains(unit) == true)) continue;

            float barycentricTestPointX = position.x - p3.x;
            float barycentricTestPointY = position.y - p3.y;

            float barycentricTestPoint1 = (triangleBarycentricP1Numerator * barycentricTestPointX +
                                            triangleBarycentricP2Numerator * barycentricTestPointY) /
                                          barycentricDenominator;

            float barycentricTestPoint2 = (triangleBarycentricP3Numerator * barycentricTestPointX +
                                            triangleBarycentricP4Numerator * barycentricTestPointY) /
                                          barycentricDenominator;

            // The three weights always sum to 1; the point lies in the triangle, edges included,
            // when each weight is between 0 and 1.
            float barycentricTestPoint3 = 1.0f - barycentricTestPoint1 - barycentricTestPoint2;

            if ((barycentricTestPoint1 >= 0.0f && barycentricTestPoint1 <= 1.0f) &&
                (barycentricTestPoint2 >= 0.0f && barycentricTestPoint2 <= 1.0f) &&
                (barycentricTestPoint3 >= 0.0f && barycentricTestPoint3 <= 1.0f))
            {
                results.Add(unit);
            }
        }
    }

    /// <summary>
    /// Returns at the first affectable unit that passes the type filters.
    /// </summary>
    bool HasActiveUnitInList(List<UnitBase> list, bool limitToInsideWall = false, EntityType includedTypes = EntityType.All,
                             EntityType excludedTypes = EntityType.None)
    {
        foreach (UnitBase unit in list)
        {
            if (!unit.IsOfType(includedTypes)) continue;
            if (unit.IsOfType(excludedTypes)) continue;
            if (IsUnitAffectable(unit, limitToInsideWall))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cheap type and effect filters run before the affectable and distance checks, and the first
    /// unit within the inclusive range ends the search.
    /// </summary>
    bool HasActiveUnitInListInRange(List<UnitBase> list, Vector2 centerCell, float rangeSquared,
                                    bool limitToInsideWall = false, EntityType includedTypes = EntityType.All,
                                    EntityType excludedTypes = EntityType.None, EntityEffectType ignoredEffectResistances = EntityEffectType.None,
                                    bool excludeOnFireUnits = false)
    {
        foreach (UnitBase unit in list)
        {
            if (!unit.IsOfType(includedTypes)) continue;
            if (unit.IsOfType(excludedTypes)) continue;
            if (unit.EntityDefinition.ResistsEffect(ignoredEffectResistances)) continue;
            if (excludeOnFireUnits && unit.EntityState.IsOnFire) continue;
            if (IsUnitAffectable(unit, limitToInsideWall) == false) continue;
            
            Vector2 position = unit.EntityState.CurrentCell;
            Vector2 difference = position - centerCell;
            float distancesquared = difference.sqrMagnitude;
            if (distancesquared <= rangeSquared)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A unit is affectable when it is active, alive and not hidden. With limitToInsideWall, its
    /// current cell must also be inside the perimeter wall.
    /// </summary>
    bool IsUnitAffectable(UnitBase unit, bool limitToInsideWall = false)
    {
        return unit.EntityState.Active && unit.EntityState.IsAlive && unit.Hidden == false &&
               (limitToInsideWall == false || PerimeterWall.IsPointInsideWall(unit.EntityState.CurrentCell));
    }

    /// <summary>
    /// A random value from RandomRange(0, 4) picks the side: 0 North, 1 East, 2 South, 3 West. Any
    /// other value leaves North.
    /// </summary>
    public Vector2 GetEdgePosition()
    {
        int direction = 0;
        Direction quadrant = Direction.North;

        direction = AIEngine.RandomRange(0, 4);

        switch (direction)
        {
            case 0:
                quadrant = Direction.North;
                break;
            case 1:
                quadrant = Direction.East;
                break;
            case 2:
                quadrant = Direction.South;
                break;
            case 3:
                quadrant = Direction.West;
                break;
        }

        return GetEdgePosition(quadrant);
    }

    /// <summary>
    /// Picks a random point two tiles in from the chosen side. On a 40-wide map xrange is 39, so
    /// North gives x from RandomRange(2, 37) at y = 37, and South uses y = 2.
    /// </summary>
    public Vector2 GetEdgePosition(Direction edge)
    {
        Vector2 point = new Vector2(0, 0);

        int xrange = GetWidthInTiles() - 1;
        int yrange = GetHeightInTiles() - 1;

        switch (edge)
        {
            case Direction.North:
                point = new Vector2(AIEngine.RandomRange(2, xrange - 2), yrange - 2);
                break;
            case Direction.South:
                point = new Vector2(AIEngine.RandomRange(2, xrange - 2), 2);
                break;
            case Direction.East:
                point = new Vector2(xrange - 2, AIEngine.RandomRange(2, yrange - 2));
                break;
            case Direction.West:
                point = new Vector2(2, AIEngine.RandomRange(2, yrange - 2));
                break;
        }

        return point;
    }

    /// <summary>
    /// Normalizing puts the result on the circle's edge, at exactly radius from centerPoint. The
    /// zero check avoids normalizing a zero vector by using (0, 1) instead.
    /// </summary>
    public Vector2 GetPositionWithinCircle(Vector2 centerPoint, float radius)
    {
        // Pick a random point in the unit circle, and then scale it to the desired radius.
        Vector2 randomOffset = AIEngine.RandomInsideUnitCircle();

        // Numerically it's possible we got a bad value.
        if (randomOffset.sqrMagnitude == 0f)
        {
            randomOffset.Set(0.0f, 1.0f);
        }

        randomOffset = randomOffset.normalized * radius;
        return centerPoint + randomOffset;
    }

    /// <summary>
    /// Picks a random point in the half of the map on the given side, kept inside the wall's start
    /// offsets. On a 40-by-40 map with wall start 5, xstart is 6 and North draws x from
    /// RandomRange(6, 33) and y from RandomRange(19, 33), since 39 / 2 is 19 in integer division.
    /// </summary>
    public Vector2 GetRandomPositionInDirection(Direction quadrant)
    {
        Vector2 point = new Vector2(0, 0);

        int xrange = GetWidthInTiles() - 1;
        int yrange = GetHeightInTiles() - 1;
        int xstart = PerimeterWall.StartX + 1;
        int ystart = PerimeterWall.StartY + 1;

        switch (quadrant)
        {
            case Direction.North:
                point = new Vector2(AIEngine.RandomRange(xstart, xrange - xstart), AIEngine.RandomRange(yrange / 2, yrange - ystart));
                break;
            case Direction.South:
                point = new Vector2(AIEngine.RandomRange(xstart, xrange - xstart), AIEngine.RandomRange(ystart, yrange / 2));
                break;
            case Direction.East:
                point = new Vector2(AIEngine.RandomRange(xrange / 2, xrange - xstart), AIEngine.RandomRange(ystart, yrange - ystart));
                break;
            case Direction.West:
                point = new Vector2(AIEngine.RandomRange(xstart, xrange / 2), AIEngine.RandomRange(ystart, yrange - ystart));
                break;
        }

        return point;
    }

    /// <summary>
    /// A cell counts as open when it is inside the wall and its grid type has no bits outside roads
    /// and grass. The subset test also passes a cell whose type value is 0.
    /// </summary>
    public bool IsOpen(Vector2 cell)
    {
        // check pathing
        if (PerimeterWall.IsPointInsideWall(cell))
        {
            EntityType mask = EntityType.MainRoad | EntityType.SecondaryRoad | EntityType.Grass | EntityType.TertiaryRoad;
            EntityType result = NavigationGrid.EntityTypeGrid.GridValue(cell);
            if ((result & mask) == result)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans square rings of radius 1 to 9 around the cell: first the top and bottom rows, then the
    /// side columns without their corners. For radius 1 the order is (-1,-1), (-1,1), (0,-1),
    /// (0,1), (1,-1), (1,1), (-1,0), (1,0). If nothing is open, the original cell is returned.
    /// </summary>
    public Vector2 GetNearestOpenPosition(Vector2 cell)
    {
        if (IsOpen(cell)) 
            return cell;
        
        for (int radius = 1; radius < 10; radius++)
        {
            for (int i = -radius; i <= radius; i++)
            {
                Vector2 newspot = cell + new Vector2(i, -radius);
                if (IsOpen(newspot))
                    return newspot;
                
                newspot = cell + new Vector2(i, radius);
                if (IsOpen(newspot))
                    return newspot;
            }

            for (int i = -radius + 1; i <= radius - 1; i++)
            {
                Vector2 newspot = cell + new Vector2(-radius, i);
                if (IsOpen(newspot))
                    return newspot;
                
                newspot = cell + new Vector2(radius, i);
                if (IsOpen(newspot))
                    return newspot;
            }
        }
        return cell;
    }

    /// <summary>
    /// Splits the map along its diagonals into four triangles. On a 100-by-100 map, (50, 10) is
    /// South, (10, 50) is West, (90, 50) is East and (50, 90) is North.
    /// </summary>
    public Direction GetQuadrant(Vector2 cell)
    {
        float width = WidthInTiles;
        float height = HeightInTiles;
        float midwidth = width * 0.5f;
        float midheight = height * 0.5f;

        float xpercent = cell.x / width;
        float ypercent = cell.y / height;

        if (cell.y < midheight && cell.x >= width * ypercent && cell.x < width - width * ypercent)
        {
            return Direction.South;
        }

        if (cell.y > midheight && cell.x > width * (1f - ypercent) && cell.x <= width - width * (1f - ypercent))
        {
            return Direction.North;
        }

        if (cell.x < midwidth && cell.y > height * xpercent && cell.y <= height - height * xpercent)
        {
            return Direction.West;
        }

        if (cell.x > midwidth && cell.y >= height * (1f - xpercent) && cell.y < height - height * (1f - xpercent))
        {
            return Direction.East;
        }

        // Cells matching no triangle, such as the exact center (50, 50) of a 100-by-100 map, fall
        // back to North.
        return Direction.North;
    }

	/// <summary>
	/// True from the start of a load coroutine until just before WorldLoaded is raised.
	/// </summary>
	public bool IsDeserializing
	{
		get { return mIsDeserializing; }
	}

    /// <summary>
    /// Passes the arguments to all subscribers; with none attached nothing happens.
    /// </summary>
    public void DispatchExplosionEvent(Vector2 centerCell, float radius, float magnitude, ExplosionParams explosionParams)
    {
        if (ExplosionEvent != null)
        {
            ExplosionEvent(centerCell, radius, magnitude, explosionParams);
        }
    }

    /// <summary>
    /// Virtual, so a subclass can extend what happens when a spell is cast.
    /// </summary>
    public virtual void OnSpellCast(Spell spell)
    {
        if (this.SpellCastEvent != null)
        {
            SpellCastEvent(this, spell);
        }
    }

    /// <summary>
    /// Forces the opposite of the current day/night sprite set through player preferences, then
    /// destroys the UI root and reloads the login scene so the choice takes effect.
    /// </summary>
    public void ToggleDayNightAssets(DebugMenuButtonInfo buttonInfo)
    {
        if (SpriteManager.Instance.IsNightManager)
        {
            PlayerPrefs.SetInt("forceday", 1);
            PlayerPrefs.SetInt("forcenight", 0);
        }
        else
        {
            PlayerPrefs.SetInt("forceday", 0);
            PlayerPrefs.SetInt("forcenight", 1);
        }

        GameObject gameRoot = GameObject.Find("UI Root");
        if (gameRoot != null)
        {
            gameRoot.SetActive(false);
            Destroy(gameRoot);
        }

        Application.LoadLevel("login");
    }

    /// <summary>
    /// Clones the template, names the clone "Terrain", activates it and parents it under this
    /// object; Start calls this once.
    /// </summary>
    public void CreateTerrain()
    {
        //  ---- terrain --------
        Terrain = GameObject.Instantiate(TerrainTemplate) as Terrain;
        Terrain.gameObject.name = "Terrain";
        Terrain.gameObject.SetActive(true);
        Terrain.gameObject.transform.parent = this.gameObject.transform;
    }

    /// <summary>
    /// Deactivates the terrain before destroying it; the Terrain property keeps pointing at the
    /// destroyed object.
    /// </summary>
    public void DestroyTerrain()
    {
        //  ---- terrain --------
        Terrain.gameObject.SetActive(false);
        Destroy(Terrain.gameObject);
    }

    /// <summary>
    /// Clears both force flags so the server decides day or night, then reloads the login scene as
    /// ToggleDayNightAssets does.
    /// </summary>
    public void RevertToServerDayNight(DebugMenuButtonInfo buttonInfo)
    {
        PlayerPrefs.SetInt("forceday", 0);
        PlayerPrefs.SetInt("forcenight", 0);

        GameObject gameRoot = GameObject.Find("UI Root");
        if (gameRoot != null)
        {
            gameRoot.SetActive(false);
            Destroy(gameRoot);
        }

        Application.LoadLevel("login");
    }

    /// <summary>
    /// Aims one level above the current bunker level.
    /// </summary>
    public void DebugUpgradeTownHall(DebugMenuButtonInfo buttonInfo)
    {
        DebugUpgradeTownHall(Bunker.Level + 1);
    }

    // Upgrade the game world to a specific town hall level
	public void DebugUpgradeTownHall(int maxLevel)
	{
        // Fills both storages to their build limit first. Each non-wall, non-bunker, non-gate
        // building is then upgraded at most one level, with resources and currency topped up
        // before each attempt. The bunker rises one level only if below maxLevel, and its success
        // completes non-value objectives. Reaching a target therefore takes repeated calls;
        // IsDebugUpgradeTownHallFinished reports when no more are needed.
        DebugCreateMaximumFinishedBuildings("Ammo Storage");
        DebugCreateMaximumFinishedBuildings("Steel Storage");

        List<BuildingBase> buildings = BuildingList.FilterBuildings(EntityType.All, EntityType.Wall | EntityType.Bunker | EntityType.Gate);

        foreach ( var building in buildings)
		{
		    ResourceManager.DebugAddAmmo();
		    ResourceManager.DebugAddSteel();
		    ResourceManager.DebugAddPremiumCurrency(10000);
            DebugUpgradeBuilding(building);
		}

	    if (Bunker.Level < maxLevel)
	    {
	        if (DebugUpgradeBuilding(Bunker))
	        {
	            ObjectiveManager.DBG_CompleteAllNonValueBasedObjectives();
	        }
	    }

    	// Pushes the queued hurry transactions to the server in one flush.
    	ServerSync.Flush();
	}

    /// <summary>
    /// True once the bunker has reached the target level. With debugUpgradeEverything, every other
    /// building must also either be at its max level or have a next level that needs a higher
    /// bunker.
    /// </summary>
    public bool IsDebugUpgradeTownHallFinished(int debugTownhallLevel, bool debugUpgradeEverything)
    {
        if (Bunker.Level < debugTownhallLevel)
        {
            return false;
        }

        if (debugUpgradeEverything)
        {
            List<BuildingBase> buildings = BuildingList.FilterBuildings(EntityType.All, EntityType.Wall | EntityType.Bunker | EntityType.Gate);

            foreach (var building in buildings)
            {
                BuildingDefinition nextDef = building.GetUpgradeDefinition();
                BuildingDefinition maxDef = building.GetMaxLevelDefinition();

                // A building still counts as upgradable only when a next definition exists, the
                // bunker allows it, and it is below the max level.
                if (nextDef != null &&
                    nextDef.MinBunkerLevel <= Bunker.Level &&
                    building.EntityDefinition.Level < maxDef.Level)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Adds finished buildings until the count allowed for the level-1 definition is reached. With
    /// a limit of 3 and one existing building, two are added.
    /// </summary>
    public void DebugCreateMaximumFinishedBuildings(string buildingName)
    {
        BuildingTemplate template = BuildingTemplateModel.Instance().GetTemplateByName(buildingName);
        BuildingDefinition level1Def = template.FindDefinitionByLevel(1);
        int maxBuildings = BuildModeVariables.Instance().GetMaxBuildings(level1Def, this);
        List<BuildingBase> existingBuildings = this.BuildingList.FindBuildingsWithName(buildingName);

        for (int i = existingBuildings.Count; i < maxBuildings; i++)
        {
            this.DebugCreateFinishedBuilding(buildingName);
        }
    }

	/// <summary>
	/// Places a reward building through the AddBuildingDialog scene object, then completes its
	/// construction immediately and refreshes navigation.
	/// </summary>
	public void DebugCreateFinishedBuilding(string buildingName)
	{
        ResourceManager.DebugAddAmmo();
        ResourceManager.DebugAddSteel();

        AddBuilding add_building = GameObject.Find("AddBuildingDialog").GetComponent<AddBuilding>();

        BuildingBase building = null;
        building = add_building.AddRewardBuilding(buildingName);

        building.UpdateMoved();
        building.FinishConstruction(true);
        NavigationGrid.RefreshImmediate();
    }

    /// <summary>
    /// Attempts a single upgrade, then finishes it at once and queues a zero-cost hurry
    /// transaction. Returns false when the building is missing or destroyed, has no next level,
    /// needs a higher bunker, or the upgrade request fails.
    /// </summary>
    public bool DebugUpgradeBuilding(BuildingBase building)
    {
        if (building)
        {
            BuildingDefinition upgradeDefinition = building.GetUpgradeDefinition();
            if (upgradeDefinition != null)
            {
                if (Bunker.EntityDefinition.Level >= upgradeDefinition.MinBunkerLevel)
                {
                    int upgradeCost = building.GetUpgradeCost();
                    ResourceType resourceType = building.GetUpgradeResource();

                    // Adds just the missing population; with 40 needed and 25 present, 15 are
                    // added.
                    if (this.Population.TotalPopulation < upgradeDefinition.MinPopulation)
                    {
                        this.Population.DebugAddPopulation((upgradeDefinition.MinPopulation - World.GetInstance().Population.TotalPopulation));
                    }

                    ResourceManager.DebugAddAmmo();
                    ResourceManager.DebugAddSteel();

                    if (building.RequestUpgrade())
                    {
                        building.FinishConstruction(true);
                        Transaction transaction = TransactionFactory.CreateBuildingHurryTransaction(building.ID, 0);
                        World.GetInstance().ServerSync.EnqueueTransaction(transaction);
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps Bunker cached after building changes outside of loading; during a load,
    /// DeserializeBuildingData sets it once all buildings exist.
    /// </summary>
    void BuildingList_Changed(BuildingList sender, BuildingBase building)
    {
        if (IsDeserializing == false)
        {
            Bunker = BuildingList.FindBunker();
        }
    }
}
