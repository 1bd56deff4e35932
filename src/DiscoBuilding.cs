using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

/// <summary>
/// Party building that stores happiness over time and, when tapped, spends it to run a timed dance
/// field with a point of interest and music.
/// </summary>
public class DiscoBuilding : RangeIndicatedBuilding 
{
	private const string DISCO_EFFECT_DURATION_TIMER_ID = "disco";
	
	public UiTimerBar EffectDurationBar;
	
	private DateTime mLastLootTime;
	
	private bool mIsShowingCollectionIcon = false;
	
	private bool mIsSelected = false;
	
	private UiResourceCollectionAnimManager mResourceCollectionAnimManager;
	private UiFloatingIconManager mFloatingIconManager;
	
	private WorldEffectManager mWorldEffectManager;
	
	// data for currently active dance session
	private bool mIsDanceTimerActive = false;
	private PointOfInterestBase mDancePoi = null;
	private PoiAttraction mDancePoiAttraction = null;
	private WeDanceField mDanceFieldWorldEffect = null;
	private SpellDefinition mSpellDefinition = null;
	
	public override void Start()
	{
		base.Start();
		// Find returns null if the object is absent and GetComponent would then throw, so this
		// manager must exist in the scene, unlike the floating icon manager below.
		mResourceCollectionAnimManager = GameObject.Find("ResourceCollectionAnimManager").GetComponent<UiResourceCollectionAnimManager>();	
		
		GameObject floatingIconManagerObject = GameObject.Find("FloatingIconManager");
		
		if(floatingIconManagerObject)
		{
			mFloatingIconManager = floatingIconManagerObject.GetComponent<UiFloatingIconManager>();
		}
	}
	
	public override void Setup(EntityDefinition definition, long id = 0) 
	{
		base.Setup(definition, id);
		
		// Collection time starts from placement; saved data replaces it later in
		// DeserializeAdditionalData.
		mLastLootTime = ServerClock.Now;
		
		// subscribe to building moved notification
		World.GetInstance().BuildingList.BuildingMoved += new BuildingList.BuildingMovedEventHandler(OnBuildingMoved);
		
		// save reference to world effect manager
		mWorldEffectManager = World.GetInstance().WorldEffectManager;
		
		// register for a timer bar to show the effect duration
		EffectDurationBar = GameObject.Find("UiFaceplateManager").GetComponent<UiFaceplateManager>().RegisterForTimerBar(this, DISCO_EFFECT_DURATION_TIMER_ID);
		EffectDurationBar.Initialize(this, "ui_bar_solid_green", "ui_bar_bg_white", false);
		
		// subscribe the timer bar to our own moved event (this happens on mBuildingMoved which only happens for construction)
		BuildingMoved -= EffectDurationBar.UpdatePosition;
		// Removing before adding keeps one subscription even if Setup runs more than once on this
		// object.
		BuildingMoved += EffectDurationBar.UpdatePosition;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		// unsubscribe from building moved notification
		World.GetInstance().BuildingList.BuildingMoved -= new BuildingList.BuildingMovedEventHandler(OnBuildingMoved);
		
		HideCollectionIcon();
		
		RemoveDancePoi();
		RemoveDanceWorldEffect();
		
		// unsubscribe from bar's moved event and unregister the bar
		if(EffectDurationBar != null)
		{
			BuildingMoved -= EffectDurationBar.UpdatePosition;
			GameObject faceplateManagerObject = GameObject.Find("UiFaceplateManager");
			if(faceplateManagerObject != null)
			{
				faceplateManagerObject.GetComponent<UiFaceplateManager>().UnregisterForTimerBar(this, DISCO_EFFECT_DURATION_TIMER_ID);
			}
			EffectDurationBar = null;
		}
	}
	
	public override void UpdateEntity()
	{
		base.UpdateEntity();
		
		if(mIsSelected)
		{
			HideCollectionIcon();
		}
		else
		{
			int storedBuffCount = GetCollectedDanceBuff();

			// The icon shows only when happiness is stored, no dance is already running, and the
			// strategy agent is the happiness collector.
			if (!mIsDanceTimerActive && storedBuffCount > 0 && this.EntityState.AgentStrategy.CurrentAgentID == (int)StrategyAgent.CollectHappiness)
			{
				ShowCollectionIcon();
			}
			else
			{
				HideCollectionIcon();
			}
		}
	}
	
	public override bool OnSelected()
	{
		bool returnValue = base.OnSelected();
		
		int storedBuffCount = GetCollectedDanceBuff();
		
		// Tapping with stored happiness collects it and starts the dance instead of selecting the
		// building.
		if (!mIsDanceTimerActive && storedBuffCount > 0 && this.EntityState.AgentStrategy.CurrentAgentID == (int)StrategyAgent.CollectHappiness )
		{
            // Stored happiness is reset before the session starts, so a failed spell lookup still
            // consumes it.
            this.EntityState.AgentStateStore[StrategyCollectHappinessBuff.KEY_HAPPINESS_STORED] = 0;
			mLastLootTime = ServerClock.Now;

			StartBuildModeDanceSession();
			
			// mIsSelected stays false on this path, so the collection icon logic keeps running.
			return false;	// do not show the disco building's faceplate in this case
		}
		
		mIsSelected = returnValue;
		
		return returnValue;
	}
	
	public override void OnDeselected()
	{
		mIsSelected = false;
	}
	
	public override void OnConstructionComplete()
	{
		base.OnConstructionComplete();
		mLastLootTime = ServerClock.Now;
	}
	
	/// <summary>
	/// Serializes the building and adds it to the dictionary passed in
	/// </summary>
	/// <param name="buildingDict">Building dictionary</param>
	public override void SerializeAdditionalData(Dictionary<string, object> buildingDict)
	{
		buildingDict.Add("LastLootTime", ServerClock.ToTimestamp(mLastLootTime));
	}
	
	/// <summary>
	/// Deserializes the building dictionary and assigns the values to the building object
	/// </summary>
	/// <param name="buildingDict">Building dictionary</param>
	public override void DeserializeAdditionalData(Dictionary<string, object> buildingDict)
	{
		object lastLootTime;

		buildingDict.TryGetValue("LastLootTime", out lastLootTime);
			
		// A missing key leaves lastLootTime null, and Convert.ToInt64(null) gives 0, which falls
		// through to the current time.
		long timestamp = Convert.ToInt64(lastLootTime);
		
		if (timestamp > 0)
		{
			mLastLootTime = ServerClock.ToDateTime(timestamp);
		}
		else
		{
			mLastLootTime = ServerClock.Now; //set to the current time
		}
	}
	
	private void ShowCollectionIcon()
	{
		if (mFloatingIconManager && !mIsShowingCollectionIcon)
		{
			mFloatingIconManager.RegisterForIcon(this, UiFloatingIconId.COLLECT_HAPPINESS);
			mIsShowingCollectionIcon = true;
		}
	}
	
	private void HideCollectionIcon()
	{
		if (mFloatingIconManager && mIsShowingCollectionIcon)
		{
			mFloatingIconManager.UnregisterForIcon(this);
			mIsShowingCollectionIcon = false;
		}
	}
	
	private int GetCollectedDanceBuff()
	{
        if (this.EntityState.AgentStateStore.ContainsKey(StrategyCollectHappinessBuff.KEY_HAPPINESS_STORED))
        {
            // Cast to int unboxes directly, so the stored value must be a boxed int; any other
            // numeric type throws InvalidCastException.
            return (int)(this.EntityState.AgentStateStore[StrategyCollectHappinessBuff.KEY_HAPPINESS_STORED]);
        }
        else
        {
            return 0;
        }
	}
	
	private void StartBuildModeDanceSession()
	{
		// No "Dance" template or no definition for this building's level means no session starts
		// and mIsDanceTimerActive stays false.
		mSpellDefinition = GetDanceSpellDefinition();
		
		if (mSpellDefinition != null)
		{
			CreateDancePoi(mSpellDefinition);
			CreateDanceWorldEffect(mSpellDefinition);
			
			mIsDanceTimerActive = true;
		}
	}
	
	private void CreateDancePoi(SpellDefinition spellDef)
	{
		// remove existing Dance POI first (if any)
		RemoveDancePoi();
		
		// get attraction center from disco center offset
		Vector2 offset = EntityState.CenterOffset;
		
		// get attraction radius from dance's effect radius
		float poiRadius = spellDef.Radius;
		
		// get the required obstruction radius for the POI
		float obstructionRadius = Mathf.Max(offset.x,offset.y) + 1f;
		
		// define the interaction type for Buildings
		PointOfInterestBase.InteractionType poiInteractionType = PointOfInterestBase.InteractionType.Dance;
		
		// create a new POI
		mDancePoi = new PointOfInterestAreaCircle(offset, this, 10f, 10f, poiRadius, obstructionRadius, poiInteractionType, true);
		
		// create a new attraction for the POI
		mDancePoiAttraction = new PoiAttractionCircle(mDancePoi, 1.0f, offset, this, poiRadius, poiRadius*2f);
		
		// add POI and attraction to POI manager
		mWorld.PoiManager.AddAttractivePoi(mDancePoi, mDancePoiAttraction);
	}
	
	/// <summary>
	/// Called when the effect finishes on its own; the effect reference is dropped without removal
	/// because the effect has already ended.
	/// </summary>
	private void OnDanceWorldEffectEnded(WorldEffectBase effect)
	{
		mIsDanceTimerActive = false;
		
		// remove poi and attraction
		RemoveDancePoi();
		
		mDanceFieldWorldEffect = null;
		
		// stop disco music
		SundownAudioManager.Instance.PopMusicState();
	}
	
	private void CreateDanceWorldEffect(SpellDefinition spellDef)
	{
		// remove exiting dance field world effect (if any)
		RemoveDanceWorldEffect();
		
		mDanceFieldWorldEffect = mWorldEffectManager.CreateDanceFieldEffect(this.EntityState.CenterCell, spellDef.Radius, spellDef.Duration1, this.TeamsAggressiveAgainst, this);
		mDanceFieldWorldEffect.gameObject.SetActive(true);
		
		// subscribe to the effect's notification so we know when the effect is finished
		mDanceFieldWorldEffect.EffectEnded += OnDanceWorldEffectEnded;
		
		// play disco music
		SundownAudioManager.Instance.PushMusicState(SundownAudioManager.MusicState.Disco);
	}
	
	private void RemoveDanceWorldEffect()
	{
		if(mDanceFieldWorldEffect != null)
		{
			// Unsubscribing before removal keeps OnDanceWorldEffectEnded from running, so the
			// music pop is done here instead.
			mDanceFieldWorldEffect.EffectEnded -= OnDanceWorldEffectEnded;
			mWorldEffectManager.RemoveEffect(mDanceFieldWorldEffect);
			mDanceFieldWorldEffect = null;
			
			// stop disco music, unless a new town is loading: its mode has set its own music
			if(!mWorld.IsDeserializing)
			{
				SundownAudioManager.Instance.PopMusicState();
			}
		}
	}
	
	private void RemoveDancePoi()
	{
		if(mDancePoi != null)
		{
			// The attraction is removed before the POI it refers to.
			mWorld.PoiManager.RemoveAttractionForPoi(mDancePoi);
			mWorld.PoiManager.RemovePoi(mDancePoi);
			
			mDancePoi = null;
			mDancePoiAttraction = null;
		}
	}
	
	private SpellDefinition GetDanceSpellDefinition()
	{
		SpellDefinition spellDef = null;

		SpellTemplate template = SpellTemplateModel.Instance().GetTemplateByName("Dance");

		if (template != null)
		{
			spellDef = template.FindDefinitionByLevel(this.EntityDefinition.Level);
		}

		return spellDef;
	}
	
	private void OnBuildingMoved(BuildingList sender, BuildingBase building, Vector2 movementVector)
	{
		// Only this building's own moves matter; the POI is rebuilt at the new center while the
		// existing effect is moved in place.
		if(building.ID == ID && mIsDanceTimerActive && mSpellDefinition != null)
		{
			// update dance world effect and poi positions
			CreateDancePoi(mSpellDefinition);
			mDanceFieldWorldEffect.SetGridPosition(this.EntityState.CenterCell);
		}
	}
}
