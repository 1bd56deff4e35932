using UnityEngine;
using System.Collections.Generic;
using TorviVia;
/// <summary>
/// Holds the sorted list of objectives, counts the unviewed ones, builds the HUD notifications and
/// handles navigation. Refreshes are batched and run from Update.
/// </summary>
public class ObjectiveManager : ActivatedBehavior {
    public UiNavigator UiNavigator;
    public UIObjectiveHud ObjectiveHud;
    public ScriptManager ScriptManager;

    private List<Objective> mObjectiveList;
    private bool mRefreshRequested;
    private Objective mCurrentPriorityObjective;
    private int mUnviewedObjectiveCount;
    private int mPreviousUnviewedObjectiveCount;

    /// <summary>
    /// The batch add refresh delay number of frames to wait/add objectives to for optimal performance.
    /// </summary>
    private static readonly int kBatchAddRereshDelayFrames = 15;

    /// <summary>
    /// How many frames have elapsed/been tested to refresh objectives after objectives have been added.
    /// </summary>
    private int mBatchAddRefreshDelay;


    #region Mono

    protected override void Start() {
        base.Start();

        mObjectiveList = new List<Objective>();
        DebugMenu.Instance.RegisterDebugMenuItem("Objectives", "Level up value based objectives",
        DBG_CompleteNextLevelOfAllValueBasedObjectives, true);
    }

    protected override void OnActivated() {
        UiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
        ObjectiveHud = UiNavigator.ContentManager.GetUiContent<UIObjectiveHud>(UiContentManager.UiContentId.CONTENT_HUD_OBJECTIVE).GetComponent<UIObjectiveHud>();
        ScriptManager = World.GetInstance().ScriptManager;
    }

    protected override void OnDeactivated() {
    }

    #endregion mono

    /// <summary>
    /// Adds the objective to our list and informs the UI to update. 
    /// Normally this happens from objectives script made via the EnqueAddObjective.
    /// /// </summary>
    /// <returns>The objective.</returns>
    /// <param name="thread">Thread.</param>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    /// <param name="priority">Priority.</param>
    /// <param name="valueKey">Value key.</param>
    /// <param name="valueTargets">Value targets.</param>
    /// <param name="valueRewards">Value rewards.</param>
    /// <param name="iconType">Icon type.</param>
    public Objective AddObjective(ScriptThread thread, string key, string value, int priority, string valueKey, List<int> valueTargets, List<Objective.ObjectiveReward> valueRewards, Objective.ObjectiveIconType iconType) {
        // Each add resets the delay, so adds that arrive close together only cause one refresh,
        // after the last of them settles.
        mBatchAddRefreshDelay = 0;
        Objective objective = new Objective(this, thread, key, value, priority, valueKey, valueTargets, valueRewards, iconType);
        mObjectiveList.Add(objective);
        // The list is kept sorted after every change. Anything that reads ObjectiveList expects
        // this order.
        mObjectiveList.Sort(new ObjectiveComparor());
        UpdateUnviewedObjectiveCount();
        RequestRefresh();
        return objective;
    }

    /// <summary>
    /// Removes the objective from our list and informs the UI to update. 
    /// Normally this happens from objectives script made via the EnqueCloseObjective.
    /// /// </summary>
    /// <param name="key">Key.</param>
    public void RemoveObjective(string key) {
        Objective objective = FindObjectiveByKey(key);
        if (objective != null) {
            // Cleanup runs before the objective leaves the list. An unknown key does nothing.
            objective.Cleanup();
            mObjectiveList.Remove(objective);
            UpdateUnviewedObjectiveCount();
            RequestRefresh();
        }
    }
        

    private void UpdateUnviewedObjectiveCount() {
        mUnviewedObjectiveCount = 0;

        foreach (Objective objective in ObjectiveList) {

            //Need to do this in ObjectiveManager, rather than in the Objectives themselves, because not all Objective changes occur via script.
            objective.RefreshViewedStatus();

            if (!objective.HasBeenViewed) {
                mUnviewedObjectiveCount++;
            }
        }

        // The HUD is updated after every recount, including calls from Add and Remove.
        ObjectiveHud.UpdateObjectives(this);

    }

    
    public void RefreshObjectives() {
        Queue<ObjectiveNotificationOccurrence> generatedNotifications = new Queue<ObjectiveNotificationOccurrence>();

        // A value of 0 makes bucketValue infinite, so both buckets floor to 0 and no progress
        // notices are made. Completion and new-objective notices still appear.
        int valueBuckets = TuningVariables.Instance().GetVariableAsInt("Objective Progress Notification Buckets", 0);
        foreach (Objective objective in ObjectiveList) {
            objective.RefreshValue();

            if (objective.IsCurrentLevelComplete) {

                //If this Objective is complete, but it hasn't had its notification occur yet, do that now.
                if (!objective.IsRewardClaimed) {

                    //But don't add it if it's already been claimed.
                    if (this.ScriptManager.GetScriptVariable(objective.Key + objective.CurrentLevel.ToString() + Objective.SCRIPT_KEY_SUFFIX_CLAIMVIEWED) == 0) {
                        generatedNotifications.Enqueue(ObjectiveNotificationOccurrence.CreateOccurrenceObjectiveCompletion(objective, ObjectiveHud.ShowObjectiveListFocusSpecificObjective));
                    }
                }
            }

            //If it's not already handled above (and not if already completed and reward claimed), check to see if it's progressed
            else if (objective.IsValueBased) {
                int currentValue = objective.CurrentValue;
                int lastValue = objective.GetLastViewedValue();

                if (currentValue != lastValue) {
                    //The 'mod' is not used here because we want to not only see if we changed buckets, but in which direction.

                    float bucketValue = (float)objective.ValueTarget / (float)valueBuckets;
                    int currentBucket = Mathf.FloorToInt(currentValue / bucketValue);
                    int lastBucket = Mathf.FloorToInt(lastValue / bucketValue);


                    if (lastBucket != currentBucket) {
                        generatedNotifications.Enqueue(ObjectiveNotificationOccurrence.CreateOccurrenceObjectiveProgress(objective, ObjectiveHud.ShowObjectiveListFocusSpecificObjective));
                    }
                }

            }
        }

        //Refresh objective count in case user claimed somehow
        UpdateUnviewedObjectiveCount();


        //Create notifications for new objectives that are newer than the last refresh.
        //(If refreshing this list only furthers progress on already displayed objectives, don't create another new objective notification.
        if (mUnviewedObjectiveCount > 0 && mUnviewedObjectiveCount != mPreviousUnviewedObjectiveCount) {
            generatedNotifications.Enqueue(ObjectiveNotificationOccurrence.CreateOccurrenceNewObjectives(mUnviewedObjectiveCount, ObjectiveHud.ShowObjectiveListFocusNew));
        }

        mPreviousUnviewedObjectiveCount = mUnviewedObjectiveCount;

        ObjectiveHud.SetNotificationList(generatedNotifications);
    }


    #region Mono

    public void Update() {
        // Refreshes wait until the delay reaches 15 frames. Paused frames do not count toward it.
        if (mBatchAddRefreshDelay < kBatchAddRereshDelayFrames) {

            //This prevents excessive value jumps on zombie kills and other counter items during non-game scenarios.
            if (!World.Instance.EntityPause ) {
                mBatchAddRefreshDelay++;
            }

        }
        else if (mRefreshRequested) {
            // A request stays pending while the list is empty and runs once objectives exist.
            if (ObjectiveList.Count > 0) {
                mRefreshRequested = false;
                RefreshObjectives();
            }
        }
    }

    #endregion mono


    #region Getters/Setters
    public void RequestRefresh() {
        mRefreshRequested = true;
    }


    public void NavigateTo(ObjectiveDestination destination) {
        CurrentObjectiveDestination = destination;
        // CurrentObjectiveDestination is set first, and the list is sorted again, because the sort
        // order may depend on it.
        mObjectiveList.Sort(new ObjectiveComparor());

        // Closes the HUD list for in-world destinations only. UI destinations keep it open.
        if (ObjectiveHud.gameObject.activeSelf && destination.DestinationType != ObjectiveDestinationType.UiContent) {
            ObjectiveHud.HideObjectiveList();            
        }

        switch (destination.DestinationType) {

        case ObjectiveDestinationType.None:
            break;


        case ObjectiveDestinationType.UiContent:

            // Enum.Parse throws when DestinationName is not a UiContentId member name.
            UiContentManager.UiContentId uiId = (UiContentManager.UiContentId)System.Enum.Parse(typeof(UiContentManager.UiContentId), destination.DestinationName);

            switch (uiId) {

            case UiContentManager.UiContentId.CONTENT_PLAY_NOW:
                ScriptManager.RunManualScript("CutToRescueMissionObjectiveAnimation");
                break;

            case UiContentManager.UiContentId.CONTENT_STORE:
                ScriptManager.RunManualScript("CutToStoreObjectiveAnimation");
                break;

            default:
                break;
            }


            break;

        case ObjectiveDestinationType.Building:
            ScriptThread thread = new ScriptThread(ScriptManager, "ObjectiveManagerNavigate", ScriptManager.DefaultScriptGroup);
            // Removes any earlier navigate thread with the same key, so only one camera move is
            // queued at a time.
            ScriptManager.RemoveScriptThread(thread.Key); // In case it exists

            List<object> args = new List<object>();
            args.Add(destination.DestinationName);
            // The arguments are the target building name and a float, in that order, for the
            // focus-camera component.
            args.Add(0.5f);
            ScriptArguments scriptArgs = new ScriptArguments(ScriptManager, thread, args);
            ScriptFocusCameraComponent camComponent = new ScriptFocusCameraComponent(scriptArgs);
            thread.Enqueue(camComponent);
            ScriptManager.AddScriptThread(thread.Key, thread);
            break;
        }
    }

    public void SetPriorityObjective(Objective objective) {
        mCurrentPriorityObjective = objective;
    }

    public void ClearPriorityObjective() {
        mCurrentPriorityObjective = null;
    }

    public void ClaimAllClaimableObjectives() {

        foreach (Objective objective in ObjectiveList) {
            if (objective.IsCurrentLevelComplete && !objective.IsRewardClaimed) {
                objective.ClaimRewardForLevel(objective.CurrentLevel);
                // The value is refreshed right after claiming, so later checks see the state after
                // the claim.
                objective.RefreshValue();
            }
        }
    }

    public Objective HighestPriorityObjective {
        get { return mCurrentPriorityObjective; }
    }

    public Objective FindObjectiveByKey(string key) {
        foreach (Objective objective in mObjectiveList) {
            if (objective.Key == key) {
                return objective;
            }
        }
        return null;
    }

    public Objective FindObjectiveByThread(ScriptThread thread) {
        foreach (Objective objective in mObjectiveList) {
            if (objective.ScriptThread == thread) {
                return objective;
            }
        }
        return null;
    }


    public int GetObjectiveCount() {
        if (mObjectiveList != null) {
            return mObjectiveList.Count;
        }
        return 0;
    }

    public int GetIncompleteObjectiveCount() {
        int count = 0;
        foreach (Objective objective in mObjectiveList) {
            if (!objective.IsCurrentLevelComplete) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Marks all non-value-based objectives as finished, claims their rewards and then removes them.
    /// </summary>
    public void DBG_CompleteAllNonValueBasedObjectives() {
        // Keys are collected first, because RemoveObjective changes mObjectiveList and cannot run
        // inside the foreach over it.
        List<string> removalList = new List<string>();
        
        foreach (Objective objective in mObjectiveList) {
            if (!objective.IsValueBased) {
                objective.MarkAsComplete();
                objective.ClaimRewardForLevel(objective.CurrentLevel);
                removalList.Add(objective.Key);
            }
        }
        
        foreach (string key in removalList) {
            RemoveObjective(key);
        }
    }

    /// <summary>
    /// Marks all value-based objectives as complete by setting the relevant script variable.
    /// </summary>
    public void DBG_CompleteNextLevelOfAllValueBasedObjectives(DebugMenuButtonInfo info) {
        
        if (Debug.isDebugBuild) {            
            foreach (Objective objective in mObjectiveList) {
                if (objective.IsValueBased) {
                    // Writes straight to the script manager, which skips the replay and enable
                    // checks done in ObjectiveEventHandlers.
                    ScriptManager.SetPersistentScriptVariable(objective.ValueKey, objective.ValueTarget);
                }
            }
            RefreshObjectives();
        }
    }
    #endregion getters/setters

    #region Getters/Setters
    public int UnviewedObjectiveCount {
        get { return mUnviewedObjectiveCount; }
        set { mUnviewedObjectiveCount = value; }
    }

    public List<Objective> ObjectiveList {
        get { return mObjectiveList; }
    }

    public ObjectiveDestination CurrentObjectiveDestination {
        get;
        private set;
    }
    #endregion getters/setters
}
