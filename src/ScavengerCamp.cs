/*
 * Runs a resource-gathering building: when saved data is loaded, it fills its own stores from the
 * elapsed time and loot rate, capped by spare capacity. When it is selected, it moves the stored
 * steel and then ammo into the world's resource manager. mLastLootTime links these paths: setup,
 * construction, collection and loading set it, and boosting and loading use it to work out the
 * boost discount. Each UpdateEntity shows or hides a floating collect icon, and two flags remember
 * which icon is registered. Start must run before the icon logic means anything, since it replaces
 * the default minimum collection amount.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using TorviVia;

public class ScavengerCamp : BuildingBase 
{
	public GameObject BoostEffect;
	
	/// <summary>
	/// Static, so every camp shares it; each Start overwrites it with the tuned value for that
	/// camp's level, and that value becomes the fallback for the next lookup.
	/// </summary>
	private static float MIN_COLLECTION_TIME = 60.0f;
	
    /// <summary>
    /// Server time of the last collection, setup or construction completion; saved as
    /// "LastLootTime".
    /// </summary>
    private DateTime mLastLootTime;
    
    /// <summary>
    /// Together with mIsIconFull, records what is registered with the icon manager, so nothing is
    /// registered again unless the icon kind changes.
    /// </summary>
    private bool mIsShowingCollectionIcon;
    private bool mIsIconFull;
    private ResourceType mResourceType;

    private bool mIsSelected;
    
    UiResourceCollectionAnimManager mResourceCollectionAnimManager;
    UiFloatingIconManager mFloatingIconManager;
    UiNonInteractiveMessaging mNonInteractiveMessaging;

	public override void Start()
	{
		base.Start();
		
		mResourceCollectionAnimManager = GameObject.Find("ResourceCollectionAnimManager").GetComponent<UiResourceCollectionAnimManager>();

        UiContentManager uiManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        mNonInteractiveMessaging = uiManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_NONINTERACTIVE_MESSAGING).GetComponent<UiNonInteractiveMessaging>();

        if (GameObject.Find("FloatingIconManager"))
        {
            mFloatingIconManager = GameObject.Find("FloatingIconManager").GetComponent<UiFloatingIconManager>();
        }

		MIN_COLLECTION_TIME = TuningVariables.Instance().GetIndexedVariableAsFloat("Collect Icon Trigger Times", EntityDefinition.Level, MIN_COLLECTION_TIME);

		// The loot rate is read per minute, as in DeserializeAdditionalData, so dividing by 60
		// gives a rate per second. For example, a tuned time of 90 with a rate of 40 gives
		// Round(90 × 40/60) = 60.
		mMinCollectionAmount = (int) Math.Round(MIN_COLLECTION_TIME * ((float)EntityDefinition.LootRate.PrimaryResourceCount / 60.0f));
	}

    public override void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);

        mLastLootTime = ServerClock.Now;
        mResourceType = definition.ResourceCapacity.PrimaryResource;

        // The effect stays off until UpdateEntity sees Boosted.
        BoostEffect.SetActive(false);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Unregisters any floating icon so the manager keeps no reference to this building.
        HideCollectionIcon();
    }

	public override void UpdateEntity()
	{
		// Calls SetActive only when the state differs from what is wanted.
		if (Boosted)
		{
			if(BoostEffect.activeSelf == false)
			{
				BoostEffect.SetActive(true);
			}
		}
		else
		{
			if(BoostEffect.activeSelf)
			{
				BoostEffect.SetActive(false);
			}
		}
		
        base.UpdateEntity();
		
		// A selected camp never shows the icon; otherwise it needs the minimum amount, the
		// scavenge strategy and the active state.
		if(mIsSelected)
		{
	        HideCollectionIcon();
		}
		else if (this.EntityState.GetTotalResources() >= GetMinCollectionAmount()
			&& this.EntityState.AgentStrategy.CurrentAgentID == (int)StrategyAgent.STRATEGY_SCAVENGE
			&& this.BuildingState == BuildingState.State_Active)
		{
            ShowCollectionIcon();			
		}
		else
		{
			HideCollectionIcon();
		}
		
        // The first value marks the minimum collectable share of capacity, and the second is the
        // fill level scaled by health. With a minimum of 60 and capacity 300 the mark is 0.2; at
        // full health, 150 stored gives 0.5.
        SpriteState.SetBuildingSpriteFill((float) GetMinCollectionAmount() / EntityDefinition.ResourceCapacity.PrimaryResourceCount,  // min gather amt
                                          (EntityState.GetTotalResources() / (float)EntityDefinition.ResourceCapacity.PrimaryResourceCount)
                                          * (EntityState.CurrentHealth / EntityDefinition.MaxHealth));
	}

    public bool CollectResources(bool userInitiated = true)
    {
        // steel first
        int resourceAmt = EntityState.GetCurrentResources(ResourceType.Steel);

        int steelAmt = 0;
        if (resourceAmt > 0)
        {
            // StoreResources returns how much was accepted, and only that much is removed, so any
            // excess stays here when storage is full.
            steelAmt = World.ResourceManager.StoreResources(ResourceType.Steel, resourceAmt);
            EntityState.RemoveResources(ResourceType.Steel, steelAmt);

            if (steelAmt > 0)
            {
                mResourceCollectionAnimManager.RequestPlayAnim(ResourceType.Steel, steelAmt, gameObject.transform.position.x, gameObject.transform.position.y);
                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UICollectSteel, this.gameObject);
            }
        }
        
        // then ammo
        int ammoResourceAmt = EntityState.GetCurrentResources(ResourceType.Ammo);
        int ammoAmt = 0;
        if (ammoResourceAmt > 0)
        {
            ammoAmt = World.ResourceManager.StoreResources(ResourceType.Ammo, ammoResourceAmt);
            EntityState.RemoveResources(ResourceType.Ammo, ammoAmt);

            if (ammoAmt > 0)
            {
                mResourceCollectionAnimManager.RequestPlayAnim(ResourceType.Ammo, ammoAmt, gameObject.transform.position.x, gameObject.transform.position.y);
                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UICollectAmmo, this.gameObject);
            }
        }

        // Runs only if some resource moved: it clears the boost discount, restarts the loot clock,
        // and sends a transaction listing just the nonzero amounts.
        if (ammoAmt > 0 || steelAmt > 0) 
        {
            ResetAccumulatedBoostDiscount();
            mLastLootTime = ServerClock.Now;

            Dictionary<ResourceType, int> collectedResources = new Dictionary<ResourceType, int>();
            if (ammoAmt > 0) collectedResources.Add(ResourceType.Ammo, ammoAmt);
            if (steelAmt > 0) collectedResources.Add(ResourceType.Steel, steelAmt);
            Transaction collectTransaction = TransactionFactory.CreateResourceCollectTransaction(ID, collectedResources);
            World.ServerSync.EnqueueTransaction(collectTransaction);


            Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateResourcesCollectedEvent(Level, steelAmt, ammoAmt));
            return true;
        }
        else if (userInitiated)
        {
            // Nothing moved but something was held, so global storage was full; when both are
            // held, the steel message wins.
            if (ammoResourceAmt > 0 || resourceAmt > 0)
            {
                if (resourceAmt > 0)
                {
                    // steel full
                    mNonInteractiveMessaging.ShowMessage(LocalizationUtil.LocPrint("TXT_ALERT_COLLECTION_STEEL_STORAGE_FULL"), UiNonInteractiveMessaging.MessageType.Alert);
                }
                else
                {
                    // ammo full
                    mNonInteractiveMessaging.ShowMessage(LocalizationUtil.LocPrint("TXT_ALERT_COLLECTION_AMMO_STORAGE_FULL"), UiNonInteractiveMessaging.MessageType.Alert);
                }
            }
        }

        return false;
    }

    public override bool OnSelected()
    {
        bool ret = base.OnSelected();

		// A successful collection returns false and leaves mIsSelected unset, so the tap collects
		// instead of selecting.
		if(EntityState.AgentStrategy.CurrentAgentID == (int)StrategyAgent.STRATEGY_SCAVENGE &&
			EntityState.GetTotalResources() >= GetMinCollectionAmount() &&
			CollectResources(true))
		{
			return false;
		}
		
        mIsSelected = ret;

        return ret;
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

    public override void SerializeAdditionalData(Dictionary<string, object> buildingDict)
    {
        buildingDict.Add("LastLootTime", ServerClock.ToTimestamp(mLastLootTime));
    }

    public override void DeserializeAdditionalData(Dictionary<string, object> buildingDict)
    {
        object lastLootTimeObj;
        // A missing key leaves null, which Convert.ToInt64 turns into 0, so the branch below falls
        // back to now.
        buildingDict.TryGetValue("LastLootTime", out lastLootTimeObj);

        long lastLootTime = Convert.ToInt64(lastLootTimeObj);
        if (lastLootTime > 0)
        {
            mLastLootTime = ServerClock.ToDateTime(lastLootTime);
        }
        else
        {
            mLastLootTime = ServerClock.Now;
        }

        // Offline generation: elapsed time plus the accumulated boost discount, times the
        // per-minute rate, rounded down and capped by spare capacity. For example, 30 minutes at
        // rate 4 gives 120, and with 100 spare, 100 is stored.
        TimeSpan timePassed = ServerClock.Now - mLastLootTime;
        if (timePassed.TotalSeconds > 0)
        {
			// The discount is added before it lengthens timePassed.
			AccumulateBoostDiscount(CalculateBoostDiscount(mLastLootTime));
			
            timePassed += EntityState.AccumulatedBoostDiscount;
			
            // store some resources
            foreach(ResourceType type in ResourceTypeUtil.Values)
            {
                int genAmt = Mathf.FloorToInt(EntityDefinition.LootRate[type] * (float)timePassed.TotalMinutes);
                EntityState.StoreResources(type, Mathf.Min(GetSpareResourceCapacity(type), genAmt));
            }
        }
        else
        {
            mLastLootTime = ServerClock.Now;
        }
    }

	public override void BoostBuilding()
	{
		// Books the discount earned since the last loot time before the base boost runs.
		AccumulateBoostDiscount(CalculateBoostDiscount(mLastLootTime));
		
		base.BoostBuilding();
	}

	/// <summary>
	/// Used until Start replaces it.
	/// </summary>
	private int mMinCollectionAmount = 100;

	private int GetMinCollectionAmount()
    {
        return mMinCollectionAmount;
    }

    /// <summary>
    /// Any resource other than steel maps to the ammo icons.
    /// </summary>
    private UiFloatingIconId GetIconIdForResource(bool isFull)
    {
        if (isFull)
        {
            switch (mResourceType)
            {
                case ResourceType.Steel:
                    return UiFloatingIconId.COLLECT_STEEL_FULL;
                default:
                    return UiFloatingIconId.COLLECT_AMMO_FULL;
            }
        }
        else
        {
            switch (mResourceType)
            {
                case ResourceType.Steel:
                    return UiFloatingIconId.COLLECT_STEEL;
                default:
                    return UiFloatingIconId.COLLECT_AMMO;
            }
        }
    }

    private void ShowCollectionIcon()
    {
        // The full variant is used when global storage has no capacity left for this camp's
        // primary resource.
        if (World.ResourceManager.GetStoredResources(false).GetResource(mResourceType).AvailableCapacity <= 0)
        {
            if (mFloatingIconManager)
            {
                // The icon is registered again only when nothing is shown or the shown icon is the
                // other variant.
                if (!mIsShowingCollectionIcon || !mIsIconFull)
                {
                    mFloatingIconManager.RegisterForIcon(this, GetIconIdForResource(true));
                    mIsShowingCollectionIcon = true;
                    mIsIconFull = true;
                }
            }
        }
        else
        {
            if (mFloatingIconManager)
            {
                if (!mIsShowingCollectionIcon || mIsIconFull)
                {
                    mFloatingIconManager.RegisterForIcon(this, GetIconIdForResource(false));
                    mIsShowingCollectionIcon = true;
                    mIsIconFull = false;
                }
            }
        }
    }

    private void HideCollectionIcon()
    {
        if (mFloatingIconManager)
        {
            if (mIsShowingCollectionIcon)
            {
                mFloatingIconManager.UnregisterForIcon(this);
                mIsShowingCollectionIcon = false;
            }
        }
    }
}
