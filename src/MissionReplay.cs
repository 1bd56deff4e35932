/*
 * Records a mission session as replay events and plays such a recording back. RecordStart writes
 * one Start event with a world snapshot, the raw mission data, the slotted decoy names and an
 * ID/level/name/cell record for each horde, townsfolk and builder unit and for both heroes; the
 * other Record methods add one small event per player action. On playback, LoadReplayWorld reads
 * the Start event, waits for the base world load, rebuilds those snapshots and pushes them onto
 * the live entities while the world stays paused. StartReplay unpauses the world, and
 * PlaybackEvent sends each later event to its handler. The argument keys written by each Record
 * method must match the keys its handler reads.
 */
using System.Collections;
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

public class MissionReplay : ReplayBase
{
    public FireDefense FireDefense;
    public SpellManager SpellManager;
    public ActiveMission ActiveMission;
    
    /// <summary>
    /// Reads mMissionState, which is only assigned in LoadReplayWorld, so this throws
    /// NullReferenceException before a replay world has been loaded.
    /// </summary>
    public  MissionInfo MissionInfo { get { return mMissionState.MissionInfo; } }

    public System.Collections.Generic.Dictionary<string,object> MissionData { get { return mMissionData; } }

    /// <summary>
    /// Only set through SetReplayData.
    /// </summary>
    public  string ID { get; private set; }
    
    private SpellHud           mSpellHud;
    
    private Dictionary<string, object> mMissionData;

    private List<string> mSelectedDecoys;
    
    private MissionState mMissionState;
    
    private List<ReplayEntityState> mHordeStates;
    
    private List<ReplayEntityState> mTownsfolkStates;
    
    /// <summary>
    /// Keyed by the builder unit's ID, stored under "BuildingID" by SerializeBuilders, and matched
    /// against live builder IDs during reconciliation.
    /// </summary>
    private Dictionary<long, ReplayEntityState> mBuilderStates;
    
	private ReplayEntityState mHeroState;
	
	private ReplayEntityState mRaidHeroState;
    
    private readonly string kReplayFile = "mission_replay.txt";
    
    public override void Start()
    {
        base.Start();
        // Finds the UI manager by object name; if no such object exists, Find returns null and
        // this line throws.
        UiContentManager manager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        mSpellHud = manager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_SPELLS).GetComponent<SpellHud>();
    }

    public override IEnumerator LoadReplayWorld()
    {   
        // Peek leaves the first event in place; it is expected to be the Start event written by
        // RecordStart.
        ReplayActionEvent startAction = mReplayActionEvents.Peek();
        
        object val = null;
        
        // reset counts
        World.FrameCount = startAction.Frame;
        
        startAction.Arguments.TryGetValue("World", out val);
        // The world snapshot is assigned before the base coroutine is awaited, so it is in place
        // when the base load runs.
        mReplayWorld = (Dictionary<string, object>)val;
        
        // Waits for the whole base load, so the Horde, Townsfolk, DefenderTroops and hero entities
        // exist before they are reconciled below.
        yield return StartCoroutine(base.LoadReplayWorld());
        
        startAction.Arguments.TryGetValue("MissionState", out val);
        // If the key is missing, val stays null and the cast yields null, so DeserializeMission
        // receives null.
        mMissionData = (Dictionary<string,object>)val;
        
        mMissionState = new MissionState();
        mMissionState.DeserializeMission(mMissionData);
        
        // Decoys
        startAction.Arguments.TryGetValue("SelectedDecoys", out val);
        var spells = (List<object>)val;
        // Each stored decoy name is turned back into a string; a missing key leaves spells null,
        // and ConvertAll then throws.
        mSelectedDecoys = spells.ConvertAll<string>(x => x.ToString());
        
        // Horde
        startAction.Arguments.TryGetValue("Horde", out val);
        List<object> hordeData = (List<object>)val;
        mHordeStates = new List<ReplayEntityState>();
        int dataCount = hordeData.Count;
        // Entries keep the order of World.Horde.Units at record time, because
        // ReconcileEntityStates pairs them with live units by index.
        for (int i = 0; i < dataCount; i++)
        {
            Dictionary<string, object> zombieData = (Dictionary<string, object>)hordeData[i];
            mHordeStates.Add(DeserializeEntityState(zombieData));
        }
        
        // Townsfolk
        startAction.Arguments.TryGetValue("Townsfolk", out val);
        List<object> townsfolkData = (List<object>)val;
        mTownsfolkStates = new List<ReplayEntityState>();
        dataCount = townsfolkData.Count;
        for (int i = 0; i < dataCount; i++)
        {
            Dictionary<string, object> citizenData = (Dictionary<string, object>)townsfolkData[i];
            mTownsfolkStates.Add(DeserializeEntityState(citizenData));
        }
        
        // Builders
        startAction.Arguments.TryGetValue("Builders", out val);
        DeserializeBuilders((List<object>)val);
        
		// Hero
		startAction.Arguments.TryGetValue("Hero", out val);
		Dictionary<string, object> heroData = (Dictionary<string, object>)val;
		// If the hero was null when recorded, its table is empty and the result has ID 0, level 0,
		// an empty name and cell (0,0).
		mHeroState = DeserializeEntityState(heroData);
        
		// Raid hero
		startAction.Arguments.TryGetValue("RaidHero", out val);
		heroData = (Dictionary<string, object>)val;
		mRaidHeroState = DeserializeEntityState(heroData);
		
        // Reconciliation needs every snapshot built above; the world is then paused so nothing
        // moves until StartReplay.
        ReconcileEntityStates();
        World.Pause();
    }

    /// <summary>
    /// Horde and townsfolk states are paired with live units by index, up to the shorter list. For
    /// example, with 5 recorded and 3 live units, only the first 3 are set and the other 2 states
    /// are ignored. Builders are matched by ID instead, and the two heroes are set directly;
    /// SetupEntityState skips a null entity.
    /// </summary>
    public void ReconcileEntityStates()
    {
        int numEntities = 0;
        
        // Reconcile Horde
        numEntities = mHordeStates.Count;
        int numOfUnits = World.Horde.Units.Count;
        for (int i = 0; i < numEntities && i < numOfUnits; i++)
        {
            ReplayEntityState state = mHordeStates[i];
            EntityBase entity = World.Horde.Units[i];
            
            SetupEntityState(state, entity);
        }
        
        // Reconcile Townsfolk
        numEntities = mTownsfolkStates.Count;
        numOfUnits = World.Townsfolk.Units.Count;
        for (int i = 0; i < numEntities && i < numOfUnits; i++)
        {
            ReplayEntityState state = mTownsfolkStates[i];
            EntityBase entity = World.Townsfolk.Units[i];
            
            SetupEntityState(state, entity);
        }
        
        // Reconcile Builders
        var builders = World.DefenderTroops.GetAllUnitsByType("Builder");
        
        foreach (var builder in mBuilderStates)
        {
            foreach (var defenderTroopBuilder in builders)
            {
                // A recorded builder with no live builder of the same ID is dropped without any
                // effect.
                if (defenderTroopBuilder.ID == builder.Key)
                {
                    SetupEntityState(builder.Value, defenderTroopBuilder);
                }
            }
        }
        
		// Reconcile Hero
		SetupEntityState(mHeroState, World.LocalHero);
        
		// Reconcile Raid Hero
		SetupEntityState(mRaidHeroState, World.LocalRaidHero);
    }
    
    public override void PlaybackEvent(ReplayActionEvent action)
    {
        // Each mission action runs its handler before the base call below; any other action,
        // including Start, goes only to the base.
        switch (action.ReplayAction)
        {
            case ReplayAction.OpenGate:
                HandleOpenGateAction(action);
                break;
            case ReplayAction.FireShot:
                HandleFireShotAction(action);
                break;
            case ReplayAction.ManualReload:
                HandleManualReloadAction(action);
                break;
            case ReplayAction.ActivateDecoy:
                HandleActivateDecoyAction(action);
                break;
            case ReplayAction.RestockDecoys:
                HandleRestockDecoysAction(action);
                break;
            case ReplayAction.HeroHurry:
                HandleHeroHurry(action);
                break;
        }
        
        base.PlaybackEvent(action);
    }
    
    public override void Reset()
    {
        base.Reset();
    }
    
    /// <summary>
    /// The base start runs first, then the world paused by LoadReplayWorld is resumed.
    /// </summary>
    public override void StartReplay()
    {
        base.StartReplay();
        World.Unpause();
        
        // Pushing decoys selected before replay here to avoid problems that can be caused while reopening map
        if (mSelectedDecoys.Count > 0)
        {
            SpellManager.SetDefenseSpellsToBeSlotted(mSelectedDecoys);
        }
    }
    
    /// <summary>
    /// Stores the raw replay data in the base field and the ID exposed by the ID property.
    /// </summary>
    public void SetReplayData(Dictionary<string, object> data, string id)
    {
        mReplayData = data;
        this.ID = id;
    }
    
    public override void RecordStart(GameModeBase gameMode)
    {
        Reset();
        
        // The mission data comes from the build mode's active mission, not from the ActiveMission
        // field that HandleHeroHurry uses.
        ActiveMission mission = World.ScriptManager.BuildMode.ActiveMission;
        var startEventArgs = new Dictionary<string, object>();
        // RandomSeed, FrameCount and Timestamp are written, but this class does not read them back
        // on load; LoadReplayWorld takes the frame count from the event's Frame.
        startEventArgs.Add("RandomSeed", World.AIEngine.GetRandomSeed());
        startEventArgs.Add("FrameCount", World.FrameCount);
        startEventArgs.Add("Timestamp", ServerClock.ToTimestamp(ServerClock.Now));
        startEventArgs.Add("World", World.SerializeWorldData());
        startEventArgs.Add("MissionState", mission.RawMissionData);
        startEventArgs.Add("SelectedDecoys", SerializeDecoys());
        startEventArgs.Add("Horde", SerializeHorde());
        startEventArgs.Add("Townsfolk", SerializeTownsfolk());
        startEventArgs.Add("Builders", SerializeBuilders());
		startEventArgs.Add("Hero", SerializeEntityState(World.LocalHero));
		startEventArgs.Add("RaidHero", SerializeEntityState(World.LocalRaidHero));
        var startAction = new ReplayActionEvent(ReplayAction.Start, startEventArgs);
        RecordEvent(startAction);
    }
    
    /// <summary>
    /// The direction is stored as the enum value; HandleOpenGateAction reads it through ToString
    /// and StringToDirection.
    /// </summary>
    public void RecordGateOpened(Direction direction)
    {
        var gateActionEventArgs = new Dictionary<string, object>();
        gateActionEventArgs.Add("Direction", direction);
        var openGateAction = new ReplayActionEvent(ReplayAction.OpenGate, gateActionEventArgs);
        RecordEvent(openGateAction);
    }
    
    public void RecordShotFired(Vector2 cell)
    {
        var shotActionEventArgs = new Dictionary<string, object>();
        // Coordinates are stored as strings, and HandleFireShotAction turns them back into floats
        // with Convert.ToSingle.
        shotActionEventArgs.Add("CellX", cell.x.ToString());
        shotActionEventArgs.Add("CellY", cell.y.ToString());
        var shotAction = new ReplayActionEvent(ReplayAction.FireShot, shotActionEventArgs);
        RecordEvent(shotAction);
    }
    
    public void RecordManualReload()
    {
        var manualReloadAction = new ReplayActionEvent(ReplayAction.ManualReload, new Dictionary<string, object>());
        RecordEvent(manualReloadAction);
    }

    public void RecordDecoyActivated(Spell spell)
    {
        var actionEventArgs = new Dictionary<string, object>();
        // Only the template name is recorded; playback triggers the spell by that name through
        // SpellManager.TriggerSpell.
        actionEventArgs.Add("Name", spell.SpellTemplate.Name);
        var activateDecoyAction = new ReplayActionEvent(ReplayAction.ActivateDecoy, actionEventArgs);
        RecordEvent(activateDecoyAction);
    }

    public void RecordDecoysRestocked()
    {
        var restockDecoysAction = new ReplayActionEvent(ReplayAction.RestockDecoys, new Dictionary<string, object>());
        RecordEvent(restockDecoysAction);
    }
    
    public void RecordHeroHurry()
    {
        var heroHurry = new ReplayActionEvent(ReplayAction.HeroHurry, new Dictionary<string, object>());
        RecordEvent(heroHurry);
    }
    
    protected override EntityGroup GetWorldEntityGroup()
    {
        return EntityGroup.Build;
    }
    
    protected override string GetReplayFile()
    {
        return kReplayFile;
    }
    
    private List<string> SerializeDecoys()
    {
        List<string> spellNames = new List<string>();
        // A null slot list gives an empty result, and StartReplay then skips slotting decoys.
        if (SpellManager.SpellsToBeSlotted != null)
        {
            foreach (SpellDefinition def in SpellManager.SpellsToBeSlotted)
            {
                spellNames.Add(def.Template.Name);
            }
        }
        return spellNames;
    }

    private List<object> SerializeHorde()
    {
        List<object> entries = new List<object>();
        foreach(UnitBase unit in World.Horde.Units)
        {
            entries.Add(SerializeEntityState(unit));
        }
        return entries;
    }
    
    private List<object> SerializeTownsfolk()
    {
        List<object> entries = new List<object>();
        foreach(UnitBase unit in World.Townsfolk.Units)
        {
            entries.Add(SerializeEntityState(unit));
        }
        return entries;
    }
    
    private List<object> SerializeBuilders()
    {
        List<object> entries = new List<object>();
        List<BuildingBase> defBuilderList = World.BuildingList.FindAllBuilders();
        List<UnitBase> buildersTroop = global::World.Instance.DefenderTroops.GetAllUnitsByType("Builder");
        foreach(UnitBase unit in buildersTroop)
        {
            Dictionary<string, object> table = new Dictionary<string, object>();
            // The unit's own ID is stored under "BuildingID"; this is the key DeserializeBuilders
            // uses and ReconcileEntityStates matches.
            table.Add("BuildingID", unit.ID);
            table.Add("State", SerializeEntityState(unit));
            entries.Add(table);
        }
        return entries;
    }
    
    /// <summary>
    /// A null entity gives an empty table, which DeserializeEntityState reads back as ID 0, level
    /// 0, an empty name and cell (0,0).
    /// </summary>
    private Dictionary<string, object> SerializeEntityState(EntityBase entity)
    {
        Dictionary<string, object> table = new Dictionary<string, object>();
        if (null != entity)
        {
            table.Add("ID", entity.ID);
            table.Add("Lvl", entity.EntityDefinition.Level);
            table.Add("Name", entity.EntityDefinition.Name);
            table.Add("PosX", entity.EntityState.CurrentCell.x);
            table.Add("PosY", entity.EntityState.CurrentCell.y);
        }
        return table;
    }
    
    /// <summary>
    /// Each missing key leaves val null, and the Convert calls turn null into 0 or an empty string,
    /// so missing fields get defaults instead of throwing.
    /// </summary>
    private ReplayEntityState DeserializeEntityState(Dictionary<string, object> data)
    {
        ReplayEntityState state = new ReplayEntityState();
        
        object val = null;
        
        // ID
        data.TryGetValue("ID", out val);
        state.ID = System.Convert.ToInt64(val);
        
        // Level
        data.TryGetValue("Lvl", out val);
        state.Level = System.Convert.ToInt32(val);
        
        // Name
        data.TryGetValue("Name", out val);
        state.Name = System.Convert.ToString(val);
        
        //  Position
        data.TryGetValue("PosX", out val);
        float x = System.Convert.ToSingle(val);
        data.TryGetValue("PosY", out val);
        float y = System.Convert.ToSingle(val);
        state.Position = new Vector2(x,y);
        return state;
    }
    
    /// <summary>
    /// Rebuilds the builder map from scratch on each load; a duplicate ID makes Dictionary.Add
    /// throw ArgumentException.
    /// </summary>
    private void DeserializeBuilders(List<object> buildersData)
    {
        mBuilderStates = new Dictionary<long, ReplayEntityState>();
        object val = null;
        foreach(var buildingObj in buildersData)
        {
            var building = buildingObj as Dictionary<string, object>;
            building.TryGetValue("BuildingID", out val);
            long buildingID = System.Convert.ToInt64(val);
            building.TryGetValue("State", out val);
            var builderState = (Dictionary<string, object>)val;
            mBuilderStates.Add(buildingID, DeserializeEntityState(builderState));
        }
    }
    
    /// <summary>
    /// Always overwrites the entity's ID and cell. The definition is rebuilt only when the recorded
    /// name or level differs. For example, a live level-2 unit recorded at level 3 gets the level-3
    /// definition from the same template, has its state re-initialized and gets new agents. If the
    /// template or the level is not found, the entity keeps its old definition but still takes the
    /// new ID and cell.
    /// </summary>
    private void SetupEntityState(ReplayEntityState state, EntityBase entity)
    {
        if (null != entity)
        {
            entity.ID = state.ID;
            entity.EntityState.CurrentCell = state.Position;
			
            if (entity.EntityDefinition.Name != state.Name || entity.EntityDefinition.Level != state.Level)
            {
                UnitTemplate idleTemplate = UnitTemplateModel.Instance().GetTemplateByName(state.Name);
                if (idleTemplate != null)
                {
                    UnitDefinition unitDefinition = idleTemplate.FindDefinitionByLevel(state.Level);
                        
                    if (unitDefinition != null)
                    {
                        entity.Setup(unitDefinition, state.ID);
                        // The state is re-initialized with the new definition while the entity's
                        // existing group and creation time are kept.
                        entity.EntityState.SetupEntityState(entity.EntityState.EntityGroup, unitDefinition, entity.EntityState.CreationTime);
                        entity.OnEntityStateSetup();
                        // The brain is looked up by the entity's group and the new definition's
                        // brain ID; no agents are set if none is found.
                        BrainDefinition brainDef = BrainDefinitionsModel.Instance().GetDefinition(entity.EntityState.EntityGroup, unitDefinition.BrainId);
                        if (brainDef != null)
                        {
                            entity.SetInitialAgents(brainDef);
                        }
                    }
                }
            }
        }
    }
    
    private void HandleOpenGateAction(ReplayActionEvent action)
    {
        object val = null;
        action.Arguments.TryGetValue("Direction", out val);
        // A missing Direction argument leaves val null, and ToString then throws.
        Direction direction = (TorviVia.DirectionUtil.StringToDirection(val.ToString()));
        Gate gate = global::World.Instance.PerimeterWall.GetGate(direction);
        // A direction with no gate on the perimeter wall is ignored.
        if (null != gate)
        {
            gate.OpenGate();
        }
    }

    private void HandleFireShotAction(ReplayActionEvent action)
    {
        object val = null;
        action.Arguments.TryGetValue("CellX", out val);
        float x = System.Convert.ToSingle(val);
        action.Arguments.TryGetValue("CellY", out val);
        float y = System.Convert.ToSingle(val);
        FireDefense.FireBunkerTurret(new Vector2(x, y));
    }

    private void HandleManualReloadAction(ReplayActionEvent action)
    {
        FireDefense.Reload();
    }

    private void HandleActivateDecoyAction(ReplayActionEvent action)
    {
        object val = null;
        action.Arguments.TryGetValue("Name", out val);
        string spellName = System.Convert.ToString(val);
        SpellManager.TriggerSpell(spellName);
    }

    private void HandleRestockDecoysAction(ReplayActionEvent action)
    {
        // mSpellHud is null when the HUD content had no SpellHud component, and then the restock
        // is skipped.
        if (null != mSpellHud)
        {
            mSpellHud.ResetSpells();
        }
    }
    
    private void HandleHeroHurry(ReplayActionEvent action)
    {
        ActiveMission.HurryHero();
    }
    
    /// <summary>
    /// A snapshot of one entity; its fields match the keys ID, Lvl, Name and PosX/PosY written by
    /// SerializeEntityState.
    /// </summary>
    private class ReplayEntityState
    {
        public long ID;
        public int Level;
        public string Name;
        public Vector2 Position;
    }
}
