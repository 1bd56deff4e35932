/*
 * Runs a building that holds premium currency in its entity state and lets the player collect it
 * by selecting it. UpdateEntity shows a floating collect icon when currency is present, the agent
 * strategy is in agent 14 and the building is not selected. OnSelected with the same test moves
 * the currency into the resource manager, plays the animation and sound, sends telemetry and
 * suppresses the normal building action. The last collection time is saved, and on load the
 * currency for the elapsed time is stored, capped at capacity.
 */
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

public class PCGeneratorBuilding : RangeIndicatedBuilding
{
    private const int READY_TO_COLLECT_PC_AGENT_ID = 14;

    private System.DateTime mLastLootTime;

    /// <summary>
    /// Keeps Register and Unregister calls paired: each is made only when the icon state changes.
    /// </summary>
    private bool mIsShowingCollectionIcon;
    private bool mIsSelected;

    /// <summary>
    /// Start expects an object named ResourceCollectionAnimManager carrying this component to be in
    /// the scene.
    /// </summary>
    private UiResourceCollectionAnimManager mResourceCollectionAnimManager;
    private TorviVia.UiFloatingIconManager mFloatingIconManager;
    
    public override void Start()
    {
        base.Start();
        mResourceCollectionAnimManager = GameObject.Find("ResourceCollectionAnimManager").GetComponent<UiResourceCollectionAnimManager>();

        GameObject floatingIconManagerObj = GameObject.Find("FloatingIconManager");
        if (floatingIconManagerObj)
        {
            mFloatingIconManager = floatingIconManagerObj.GetComponent<TorviVia.UiFloatingIconManager>();
        }
    }
    
    public override void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);
        mLastLootTime = ServerClock.Now;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        HideCollectionIcon();
    }

    public override void UpdateEntity()
    {
        base.UpdateEntity();
        if (mIsSelected)
        {
            HideCollectionIcon();
        }
        else if (EntityState.CurrentPremiumCurrency > 0 && EntityState.AgentStrategy.CurrentAgentID == READY_TO_COLLECT_PC_AGENT_ID)
        {
            ShowCollectionIcon();
        }
        else
        {
            HideCollectionIcon();
        }
    }

    public override bool OnSelected()
    {
        bool doBuildingAction = base.OnSelected();
        if (EntityState.CurrentPremiumCurrency > 0 && EntityState.AgentStrategy.CurrentAgentID == READY_TO_COLLECT_PC_AGENT_ID)
        {
            // The amount is read once, so storing, removal, animation and telemetry all use the
            // same value.
            int collectedPremiumCurrency = EntityState.CurrentPremiumCurrency;
            World.ResourceManager.StorePremiumCurrency(collectedPremiumCurrency, ID, string.Empty);
            EntityState.RemovePremiumCurrency(collectedPremiumCurrency);
            mResourceCollectionAnimManager.RequestPlayPremiumCurrencyAnim(collectedPremiumCurrency, transform.position.x, transform.position.y);

            // Play Sfx
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UICollectFuel, gameObject);
            
            // Telemetry
            Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencyCollectedEvent(EntityDefinition.Name, Level, collectedPremiumCurrency));
            
            mLastLootTime = ServerClock.Now;
            // Returning false stops the base building action after a collection.
            doBuildingAction = false;
        }
        else
        {
            // mIsSelected mirrors whether the base accepted the selection and hides the icon until
            // OnDeselected.
            mIsSelected = doBuildingAction;
        }
        return doBuildingAction;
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
        object lastLootTimeObject;
        buildingDict.TryGetValue("LastLootTime", out lastLootTimeObject);
        long lastLootTime = System.Convert.ToInt64(lastLootTimeObject);
        if (lastLootTime > 0)
        {
            mLastLootTime = ServerClock.ToDateTime(lastLootTime);
            System.TimeSpan timeSinceLastLoot = ServerClock.Now - mLastLootTime;
            // Offline earnings are the rate times the elapsed minutes, floored and capped by
            // GetPremiumCurrencyCapacity. Example: rate 0.5 and 125 minutes give 62, and with
            // capacity 50 only 50 is stored. A missing or zero timestamp skips this and restarts
            // the clock.
            int collectedPremiumCurrency = Mathf.FloorToInt(EntityDefinition.PremiumCurrencyLootRate * (float)timeSinceLastLoot.TotalMinutes);
            EntityState.StorePremiumCurrency(Mathf.Min(collectedPremiumCurrency, GetPremiumCurrencyCapacity()));
        }
        else
        {
            mLastLootTime = ServerClock.Now;
        }
    }

    private void ShowCollectionIcon()
    {
        if (mFloatingIconManager && !mIsShowingCollectionIcon)
        {
            mFloatingIconManager.RegisterForIcon(this, UiFloatingIconId.COLLECT_PC);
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
}
