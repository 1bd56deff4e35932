/*
 * Spawns ambient zombies into the world's horde over elapsed server time, up to a cap that depends
 * on the bunker level. Each update, GenerateSinceTime replays the spawn ticks between the last
 * generation time and now, aligned to day/night boundaries. Each tick spawns a share of the cap,
 * picking units by weighted chance. Each spawned unit is reported to the server as a transaction.
 * Tuning values are loaded lazily by Initialize before the first generation or activation.
 */
using System;
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

public class AmbientZombieGenerator : ActivatedBehavior
{
    /// <summary>
    /// Placeholders only; Initialize replaces both intervals with tuned values.
    /// </summary>
    private TimeSpan mDayGenerationInterval = TimeSpan.FromMinutes(1);
    private TimeSpan mNightGenerationInterval = TimeSpan.FromMinutes(1);
    private float mDayGenerationPercent;
    private float mNightGenerationPercent;
    private float mDayToNightGenerationPercent;
    private float mNightToDayGenerationPercent;
    private World mWorld;
    private ZombieHorde mHorde;
    private float mZombieSpawnPercent;
    /// <summary>
    /// Stays DateTime.MinValue until OnActivated or a generation run sets it; each run sets it to
    /// the end of the span it covered.
    /// </summary>
    private DateTime mLastGenerationTime;
    /// <summary>
    /// These three caches are keyed by bunker level and filled together by CacheSpawnableUnits; the
    /// two probability maps hold the summed spawn weights for that level.
    /// </summary>
    private Dictionary<int, int> mDayProbabilities = new Dictionary<int, int>();
    private Dictionary<int, int> mNightProbabilities = new Dictionary<int, int>();
    private Dictionary<int, List<UnitDefinition>> mSpawnableUnits = new Dictionary<int, List<UnitDefinition>>();
    private long mDayNightInterval;
    private bool mInitialized;
    private int mFrameCounter;
    private static readonly int kUpdateInterval = World.GameFramesPerSecond;

    public AmbientZombieGenerator()
    {
    }

    public int MaxZombies
    {
        get
        {
            BuildingBase bunker = mWorld.BuildingList.FindBunker();
            // The tuning key takes the bunker level as a suffix, or "1" when FindBunker returns
            // null; the default cap is 20. The casts use Unity's object equality, so a destroyed
            // bunker also counts as null.
            return TuningVariables.Instance().GetVariableAsInt("Max Zombie Count Level" +
                ((UnityEngine.Object)bunker == (UnityEngine.Object)null ? "1" : bunker.EntityDefinition.Level.ToString()), 20);
        }
    }

    protected virtual void Update()
    {
        // The post-increment means frame 0 triggers, then one call every kUpdateInterval frames.
        if (mFrameCounter++ % kUpdateInterval == 0)
            GenerateSinceTime(mLastGenerationTime);
    }

    public void GenerateSinceTime(DateTime time)
    {
        GenerateSinceTime(time, ServerClock.Now);
    }

    public void GenerateSinceTime(DateTime time, DateTime endTime)
    {
        if (!mInitialized)
            Initialize();
        if (!(endTime > time))
            return;
        // The first loop starts at the boundary before `time` and steps by the phase interval
        // until it passes `time`, so ticks stay aligned to that boundary. Example: boundary 12:00,
        // interval one hour, time 14:30 gives 15:00.
        DateTime transitionTimeBefore = DayNightUtil.GetTransitionTimeBefore(time);
        DateTime dateTime1 = transitionTimeBefore;
        bool playSpawnSfx = true;
        while (dateTime1 <= time)
        {
            dateTime1 = !DayNightUtil.IsNight(dateTime1) ? dateTime1 + mDayGenerationInterval : dateTime1 + mNightGenerationInterval;
            DateTime transitionTimeBefore2 = DayNightUtil.GetTransitionTimeBefore(dateTime1);
            if (transitionTimeBefore2 != transitionTimeBefore)
            {
                // A step that crosses into another phase jumps to mDayNightInterval minutes after
                // the starting boundary instead.
                dateTime1 = transitionTimeBefore.AddMinutes(mDayNightInterval);
                break;
            }
        }
        // Catches up every tick before endTime, but stops once the horde is full.
        while (dateTime1 < endTime && mHorde.Units.Count < MaxZombies)
        {
            bool isNight = DayNightUtil.IsNight(dateTime1);
            bool isTransition = false;
            DateTime transitionTimeBefore2 = DayNightUtil.GetTransitionTimeBefore(dateTime1);
            // When a tick falls in a new phase, it snaps back to that phase's boundary and uses
            // the transition percent for this one tick.
            if (transitionTimeBefore2 != transitionTimeBefore)
            {
                transitionTimeBefore = transitionTimeBefore2;
                dateTime1 = transitionTimeBefore;
                isTransition = true;
                isNight = DayNightUtil.IsNight(dateTime1);
            }
            if (isNight)
            {
                if (isTransition)
                    CreateZombie(Mathf.RoundToInt(MaxZombies * mDayToNightGenerationPercent), isNight, playSpawnSfx);
                else
                    CreateZombie(Mathf.RoundToInt(MaxZombies * mNightGenerationPercent), isNight, playSpawnSfx);
                dateTime1 += mNightGenerationInterval;
            }
            else
            {
                if (isTransition)
                    CreateZombie(Mathf.RoundToInt(MaxZombies * mNightToDayGenerationPercent), isNight, playSpawnSfx);
                else
                    CreateZombie(Mathf.RoundToInt(MaxZombies * mDayGenerationPercent), isNight, playSpawnSfx);
                dateTime1 += mDayGenerationInterval;
            }
            // Only the first tick of a run plays the spawn sound.
            playSpawnSfx = false;
        }
        // Set even when the run ended early on a full horde, so skipped ticks are not spawned
        // later.
        mLastGenerationTime = endTime;
    }

    public void GenerateZombies(int count, bool isNight, bool playSpawnSfx = false)
    {
        CreateZombie(count, isNight, playSpawnSfx);
    }

    private void CreateZombie(int count, bool isNight, bool playSpawnSfx = false)
    {
        // The cap is checked before each unit. A null selection still uses up one of the `count`
        // attempts.
        for (int index = 0; index < count && mHorde.Units.Count < MaxZombies; ++index)
        {
            UnitDefinition unitToCreate = SelectUnit(isNight);
            if (unitToCreate != null)
            {
                UnitBase unit = mHorde.AddUnit(unitToCreate, EntityGroup.Build, playSpawnSfx ? UnitSpawnOptions.PlaySpawnSound : UnitSpawnOptions.None);
                // Makes the zombie aggressive toward both the town and raider teams.
                unit.TeamsAggressiveAgainst = EntityTeam.Town | EntityTeam.Raider;
                OnZombieCreated(unit);
            }
        }
    }

    protected virtual void OnZombieCreated(UnitBase zombie)
    {
        // Reports the unit definition and the quadrant of the cell it spawned in.
        Transaction t = TransactionFactory.CreateZombieGeneratedTransaction(zombie.EntityDefinition, mWorld.GetQuadrant(zombie.EntityState.CurrentCell));
        mWorld.ServerSync.EnqueueTransaction(t);
    }

    protected override void OnActivated()
    {
        if (!mInitialized)
            Initialize();
        mWorld.DebugMenu.RegisterDebugMenuItem("BuildMode", "Spawn Zombies", DEBUG_SpawnZombie, true);
        // Keeps any generation time already set; only a first activation takes the world's
        // timestamp.
        if (DateTime.MinValue != mLastGenerationTime)
            return;
        mLastGenerationTime = mWorld.TimeStamp;
    }

    protected override void OnDeactivated()
    {
        mWorld.DebugMenu.UnregisterDebugMenuItem("BuildMode", "Spawn Zombies");
    }

    protected virtual void Initialize()
    {
        mWorld = World.GetInstance();
        mHorde = mWorld.Horde;
        mDayNightInterval = TuningVariables.Instance().GetVariableAsLong("Day/Night Duration", 0L);
        // The duration is clamped to at least one minute because it is also used as a fallback
        // interval.
        if (mDayNightInterval < 1L)
            mDayNightInterval = 1L;
        // Tuned intervals are in minutes, and 600,000,000 ticks make one minute. Example: the
        // default 60 gives 36,000,000,000 ticks, one hour.
        mDayGenerationInterval = new TimeSpan((long) (TuningVariables.Instance().GetVariableAsFloat("Day Generation Interval", 60f) * 600000000f));
        mNightGenerationInterval = new TimeSpan((long) (TuningVariables.Instance().GetVariableAsFloat("Night Generation Interval", 60f) * 600000000f));
        // A zero interval falls back to one whole day/night duration.
        if (mDayGenerationInterval == TimeSpan.Zero)
            mDayGenerationInterval = new TimeSpan(mDayNightInterval * 600000000L);
        if (mNightGenerationInterval == TimeSpan.Zero)
            mNightGenerationInterval = new TimeSpan(mDayNightInterval * 600000000L);
        mDayGenerationPercent = TuningVariables.Instance().GetVariableAsFloat("Day Generation Percent", 0.1f);
        mNightGenerationPercent = TuningVariables.Instance().GetVariableAsFloat("Night Generation Percent", 0.25f);
        mDayToNightGenerationPercent = TuningVariables.Instance().GetVariableAsFloat("Day->Night Generation Percent", 1f);
        mNightToDayGenerationPercent = TuningVariables.Instance().GetVariableAsFloat("Night->Day Generation Percent", 0f);
        mInitialized = true;
    }

    private void DEBUG_SpawnZombie(DebugMenuButtonInfo buttonInfo)
    {
        // Debug action: tries 50 spawns for the current phase, still limited by the cap.
        CreateZombie(50, DayNightUtil.IsNightNow());
    }

    private void CacheSpawnableUnits(int level)
    {
        int totalDayChance = 0;
        int totalNightChance = 0;
        List<UnitDefinition> spawnableUnitDefinitions = new List<UnitDefinition>();
        foreach (KeyValuePair<string, UnitTemplate> template in UnitTemplateModel.Instance().Templates)
        {
            // Only units with a day or night chance above zero enter the pool, and each adds its
            // chance to the matching total.
            UnitDefinition unitDefinition = MissionUtil.FindUnitDefinitionToSpawn(template.Value, level, false);
            if (unitDefinition != null && (unitDefinition.DaySpawnChance > 0 || unitDefinition.NightSpawnChance > 0))
            {
                totalDayChance += unitDefinition.DaySpawnChance;
                totalNightChance += unitDefinition.NightSpawnChance;
                spawnableUnitDefinitions.Add(unitDefinition);
            }
        }
        // Dictionary.Add throws on a repeated key, so this runs only for levels SelectUnit has not
        // cached.
        mSpawnableUnits.Add(level, spawnableUnitDefinitions);
        mNightProbabilities.Add(level, totalNightChance);
        mDayProbabilities.Add(level, totalDayChance);
    }

    private UnitDefinition SelectUnit(bool isNight)
    {
        int level = mWorld.Bunker.EntityDefinition.Level;
        if (!mSpawnableUnits.ContainsKey(level))
            CacheSpawnableUnits(level);
        // Weighted pick: the roll is taken up to the phase total, then weights are summed in pool
        // order. Example: weights 3 and 1 with roll 2 give the first unit; roll 3 gives the
        // second.
        int roll = mWorld.AIEngine.RandomRange(0, isNight ? mNightProbabilities[level] : mDayProbabilities[level]);
        List<UnitDefinition> spawnableUnitDefinition = mSpawnableUnits[level];
        int runningWeight = 0;
        foreach (UnitDefinition unitDefinition in spawnableUnitDefinition)
        {
            runningWeight += isNight ? unitDefinition.NightSpawnChance : unitDefinition.DaySpawnChance;
            // Returns the first unit whose running weight exceeds the roll. Returns null if the
            // pool for this level is empty.
            if (runningWeight > roll)
                return unitDefinition;
        }
        return null;
    }
}
