using System;
using TorviVia;
using UnityEngine;


/// <summary>
/// Sniper post whose faceplate timer counts down its remaining duty time.
/// </summary>
public class SniperChair : BuildingBase
{

	static private readonly int kUpdateInterval = 30;

    private DateTime mCachedActionEndTime = new DateTime();

    private UiTimerBar mGrannyTimerBar;     //Countdown timer that appears on the granny faceplate to display how much longer she'll sniper for today

    public bool TimerEnabled
    {
        get;
        set;
    }

    public override void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);

        mGrannyTimerBar = GameObject.Find("UiFaceplateManager").GetComponent<UiFaceplateManager>().RegisterForTimerBar(this as BuildingBase, String.Empty);
        mGrannyTimerBar.Initialize(this as BuildingBase, "ui_bar_solid_pink", "ui_bar_bg_black", false, false, 0.0f, 80, -450, true, "ui_icon_granny_tombstone");

        UiWorldPositionHandler pos_handler = mGrannyTimerBar.UpdatePosition;
        // Removing before adding keeps the handler from being attached twice if Setup runs again.
        BuildingMoved -= pos_handler;
        BuildingMoved += pos_handler;
    }

    public override void OnEntityStateSetup()
    {
        base.OnEntityStateSetup();
        UpdateActionEndTime();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (mGrannyTimerBar != null)
        {
            UiWorldPositionHandler pos_handler = mGrannyTimerBar.UpdatePosition;
            BuildingMoved -= pos_handler;

            // The faceplate manager may already be gone during teardown, so its absence is
            // tolerated.
            var fpm_obj = GameObject.Find("UiFaceplateManager");
            if (fpm_obj != null)
            {
                fpm_obj.GetComponent<UiFaceplateManager>().UnregisterForTimerBar(this as BuildingBase, String.Empty);
            }

            mGrannyTimerBar = null;
        }
    }

    public override void UpdateEntity()
    {
		base.UpdateEntity();

        //Don't need to update this every frame.  Once every 30 or so is plenty for this type of thing.
        if (global::World.FrameCount % kUpdateInterval == 0)
        {
            UpdateActionEndTime();
        }

	    //Faceplate stuff
        if (mGrannyTimerBar != null)
        {
            DateTime actionEndTime = GetActionEndTime();
            TimeSpan timeLeft = actionEndTime - ServerClock.Now;

            //Only show the timer with 1 hour or less remaining, or while the building is selected.
            if (TimerEnabled && actionEndTime > ServerClock.Now && (timeLeft.TotalHours <= 1 || SelectBuilding != null && SelectBuilding.CurrentSelection == StackBase))
            {
                int totalDurationSeconds = GetTotalDurationSeconds();

                mGrannyTimerBar.UpdateDisplay(LocalizationUtil.TimeSpanToString(timeLeft), Convert.ToInt32(timeLeft.TotalSeconds), totalDurationSeconds);
                mGrannyTimerBar.Show();
            }
            else
            {
                mGrannyTimerBar.Hide();
            }
        }
    }

    public override DateTime GetActionEndTime()
    {
        return mCachedActionEndTime;
    }
    
    protected override void TransferEntityState(EntityState currentEntity, EntityState newEntity)
    {
        base.TransferEntityState(currentEntity, newEntity);

        UpdateActionEndTime();
    }

    //Don't want to call GetBingoBonusDurationSeconds every frame, use this when we *know* that the underlying value's changed
    private void UpdateActionEndTime()
    {
        mCachedActionEndTime = EntityState.ActionEndTime;
        // MinValue means no active duty, so no bonus is added.
        if (mCachedActionEndTime != DateTime.MinValue)
        {
            int bonusSeconds = GetBingoBonusDurationSeconds();
            if (bonusSeconds > 0)
            {
                mCachedActionEndTime += new TimeSpan(0, 0, bonusSeconds);
            }
        }
    }

    private int GetBingoBonusDurationSeconds()
    {
        int durationSeconds = 0;

        BuildingBase bingoHall = BuildingList.FindFirstBuildingWithName("Bingo Hall");
        if (bingoHall != null && !bingoHall.IsUnderNewConstruction)
        {
            //Always use the lowest level available for the value of the bonus, if we're upgrading
            int level = bingoHall.Level;
            if (bingoHall.IsUnderUpgradeConstruction)
            {
                // During an upgrade the previous level is used, never below 1.
                level = Math.Max(1, level - 1);
            }

            //Convert from hours
            durationSeconds += Mathf.FloorToInt(TuningVariables.Instance().GetIndexedVariableAsFloat("Sniper Durations", level, 1.0f) * 3600);
        }

        return durationSeconds;
    }

    private int GetTotalDurationSeconds()
    {
        // Full bar length is the default duration plus the bingo bonus, matching the cached end
        // time.
        int totalDurationSeconds = Mathf.FloorToInt(TuningVariables.Instance().GetVariableAsFloat("Default Sniper Duration", 1.0f) * 3600);    //Convert from hours
        totalDurationSeconds += GetBingoBonusDurationSeconds();
        return totalDurationSeconds;
    }
}
