/*
 * An objective backed by script variables. Value-based objectives (non-empty value key) read a
 * counter and track progress through a list of targets, one level per target with an optional
 * reward each; the others are complete only once MarkAsComplete is called. RefreshValue pulls the
 * counter, recomputes the current level and target, then refreshes the viewed flag, so it should
 * run before progress or completion is read. Viewed state, last-viewed progress and claimed flags
 * are script variables keyed by the objective key, sometimes a level number, and a suffix
 * constant. Claiming a reward pays currency and experience, persists a claimed flag and sends a
 * telemetry event.
 */
using System.Collections.Generic;

namespace TorviVia
{
    public class Objective
    {
        public enum ObjectiveIconType
        {
            None,
            Build,
            Upgrade,
            Rescue
        }

        /// <summary>
        /// IsClaimed is set by ClaimRewardForLevel and is what RefreshValue checks to decide
        /// whether a reached level can be skipped.
        /// </summary>
        public class ObjectiveReward
        {
            public int Xp = 0;
            public int PremiumCurrency = 0;
            public bool IsClaimed = false;

            public ObjectiveReward()
            {
            }
        }

        public Objective(ObjectiveManager manager,
            ScriptThread thread,
            string key,
            string objectiveName,
            int objectivePriority,
            string valueKey,
            List<int> valueTargets,
            List<ObjectiveReward> valueRewards,
            ObjectiveIconType iconType)
        {
            mScriptThread = thread;
            mKey = key;
            mName = objectiveName;
            mDescription = objectiveName + "_DESC";
            mPriority = objectivePriority;
            mCurrentValue = 0;
            // Level and target stay at zero until RefreshValue runs.
            mValueTarget = 0;
            mCurrentLevel = 0;
            mValueKey = valueKey;
            mValueTargets = valueTargets;
            mValueRewards = valueRewards;
            mObjectiveManager = manager;
            mHasBeenViewed = false;
            mIsMarkedAsComplete = false;
            mObjectiveDestination = ObjectiveDestination.None;
            mIconType = iconType;
        }

        public void RefreshValue()
        {
            if (IsValueBased)
            {
                mCurrentValue = mObjectiveManager.ScriptManager.GetScriptVariable(mValueKey);

                // The level is rebuilt from zero on each call by walking the targets in order.
                mCurrentLevel = 0;

                for (int i = 0; i < mValueTargets.Count; ++i)
                {
                    // Determine the number of completed levels; this is the number of levels with value targets at or below the current value whose rewards have been claimed.
                    // We only want to skip values where the quest counter has reached the target if the reward for that level has already been claimed
                    // Skipping claimed quest thresholds prevents us from repeatedly claiming the quest completion reward in the case where we have already completed the quest
                    // and have skipped ahead to a value that is greater than the next quest target
                    bool isLevelRewardUnclaimed = mValueRewards != null &&
                                                    i < mValueRewards.Count &&
                                                    !mValueRewards[i].IsClaimed;
                    
                    // A level is skipped only when its target is reached and its reward is claimed
                    // or missing. Example: targets 5, 10, 20, only level 0 claimed, value 12:
                    // index 0 is skipped so the level becomes 1, then at index 1 the value reaches
                    // 10 but the reward is unclaimed, so the target becomes 10 and the loop stops
                    // at level 1.
                    if (mCurrentValue >= mValueTargets[i] &&
                        isLevelRewardUnclaimed == false)
                    {
                        // The level never passes the last index; on the final level a reached and
                        // claimed target only sets the target, so with all three claimed and value
                        // 25 the level ends at 2 with target 20.
                        if (mCurrentLevel < NumLevels - 1)
                        {
                            mCurrentLevel++;
                        }
                        else
                        {
                            // we can only count the current level as complete...
                            mValueTarget = mValueTargets[i];
                        }
                    }
                    else
                    {
                        // The first target not passed becomes the goal that Progress measures
                        // against.
                        mValueTarget = mValueTargets[i];
                        break;
                    }
                }
            }

            RefreshViewedStatus();
        }

        public void RefreshViewedStatus()
        {
            // Any nonzero stored value counts as viewed.
            mHasBeenViewed = (mObjectiveManager.ScriptManager.GetScriptVariable(mKey + SCRIPT_KEY_SUFFIX_VIEWED) == 0) ? false : true;
        }

        public ObjectiveReward GetRewardForLevel(int level)
        {
            ObjectiveReward reward = null;

            // Returns null when there is no reward list or the level is past its end.
            if (mValueRewards != null &&
                level < mValueRewards.Count)
            {
                reward = mValueRewards[level];
            }

            return reward;
        }

        public bool ClaimRewardForLevel(int level)
        {
            ObjectiveReward reward = null;

            // Returns false without side effects when the level has no reward or it was already
            // claimed, so a second claim pays nothing.
            if (mValueRewards != null &&
                level < mValueRewards.Count &&
                mValueRewards[level].IsClaimed == false)
            {
                World world = World.GetInstance();

                reward = mValueRewards[level];

                reward.IsClaimed = true;

                world.ResourceManager.StorePremiumCurrency(reward.PremiumCurrency, 0, mKey + level.ToString());

                if (world.AccountProgressManager != null)
                {
                    world.AccountProgressManager.AddExperience(reward.Xp, /* Do not transact - this event is resultant of a transaction */ false);
                }

				string objectiveKey = string.Empty;
				// Value-based objectives keep one claimed flag per level (key plus level number);
				// the others use the bare key.
				if (IsValueBased) 
				{
					objectiveKey = mKey + level.ToString();
				}
				else
				{
					objectiveKey = mKey;
				}

                mObjectiveManager.ScriptManager.SetPersistentScriptVariable(objectiveKey + SCRIPT_KEY_SUFFIX_CLAIMED, 1);

                // This event signals to our backend systems that the player's current quest level has ended.
                Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateObjectiveCompletedEvent(objectiveKey));

                return true;
            }

            return false;
        }

        public int GetLastViewedValue()
        {
            // Reads the stored progress for the current level; for key "q" at level 1 the variable
            // is "q1_vp".
            return mObjectiveManager.ScriptManager.GetScriptVariable(mKey + mCurrentLevel.ToString() + SCRIPT_KEY_SUFFIX_VIEW_PROGRESS);
        }

        public void UpdateLastValueViewed()
        {
            if (IsValueBased)
            {
                string key = mKey + mCurrentLevel.ToString() + SCRIPT_KEY_SUFFIX_VIEW_PROGRESS;

                // Writes only when the stored value differs, avoiding a redundant persistent
                // write.
                if (mCurrentValue != mObjectiveManager.ScriptManager.GetScriptVariable(key))
                {
                    mObjectiveManager.ScriptManager.SetPersistentScriptVariable(key, mCurrentValue);
                }
            }

            if (IsCurrentLevelComplete)
            {
                // The claim-viewed flag is set as volatile, unlike the persistent viewed and
                // progress keys.
                mObjectiveManager.ScriptManager.SetVolatileScriptVariable(mKey + CurrentLevel + SCRIPT_KEY_SUFFIX_CLAIMVIEWED, 1);
            }
        }

        public void OnObjectiveViewed()
        {
            // The persistent viewed flag is written once; later calls only update the stored
            // progress.
            if (!HasBeenViewed)
            {
                mObjectiveManager.ScriptManager.SetPersistentScriptVariable(mKey + SCRIPT_KEY_SUFFIX_VIEWED, 1);
                HasBeenViewed = true;
            }

            UpdateLastValueViewed();
        }

        public void MarkAsComplete()
        {
            mIsMarkedAsComplete = true;
        }

        public void Cleanup()
        {
            // Removes only the viewed flag; the per-level progress and claimed keys stay stored.
            mObjectiveManager.ScriptManager.RemovePersistentScriptVariable(mKey + SCRIPT_KEY_SUFFIX_VIEWED);
        }

        public void Navigate()
        {
            // Makes this the priority objective before navigating; the destination is
            // ObjectiveDestination.None unless it was set.
            mObjectiveManager.SetPriorityObjective(this);

            mObjectiveManager.NavigateTo( this.ObjectiveDestination );
        }

        public bool IsLastLevelComplete
        {
            get
            {
                if (IsValueBased)
                {
                    // True once the counter reaches the final target, whatever rewards are
                    // claimed, so it can hold while CurrentLevel is lower.
                    return mCurrentValue >= mValueTargets[mValueTargets.Count - 1];
                }
                else
                {
                    return mIsMarkedAsComplete;
                }
            }
        }

        public bool IsCurrentLevelComplete
        {
            get
            {
                if (IsValueBased)
                {
                    // Checks the target at CurrentLevel, which is the level RefreshValue last
                    // settled on.
                    return mCurrentValue >= mValueTargets[mCurrentLevel];
                }
                else
                {
                    return mIsMarkedAsComplete;
                }
            }
        }

        public int CurrentLevel
        {
            get { return mCurrentLevel; }
        }

        public int NumLevels
        {
            get { return mValueTargets == null ? 0 : mValueTargets.Count; }
        }

        public bool IsValueBased
        {
            get { return (mValueKey.Length > 0); }
        }

        public bool IsRewardClaimed
        {
            get
            {
                // Counts as claimed when there is no reward for the current level.
                return mValueRewards == null || 
                       mValueRewards.Count <= mCurrentLevel || 
                       mValueRewards[mCurrentLevel].IsClaimed;
            }
        }

        public bool HasBeenViewed
        {
            get { return mHasBeenViewed; }
            private set { mHasBeenViewed = value; }
        }

        public int Priority
        {
            get { return mPriority; }
        }

        public string Name
        {
            get { return mName; }
        }

        public string Description
        {
            get { return mDescription; }
        }

        public Objective.ObjectiveIconType IconType
        {
            get { return mIconType; }
        }

        public string Key
        {
            get { return mKey; }
        }

        public string ValueKey
        {
            get { return mValueKey; }
        }

        public ScriptThread ScriptThread
        {
            get { return mScriptThread; }
        }

        public float Progress
        {
            // Uses float division: value 12 against target 20 gives 0.6, and a target of zero
            // yields infinity or NaN instead of throwing.
            get { return (float)mCurrentValue / (float)mValueTarget; }
        }

        public int CurrentValue
        {
            get { return mCurrentValue; }
            set { mCurrentValue = value; }
        }

        public int ValueTarget
        {
            get { return mValueTarget; }
            set { mValueTarget = value; }
        }

        public ObjectiveDestination ObjectiveDestination
        {
            get { return mObjectiveDestination; }
            set { mObjectiveDestination = value; }
        }

        public static readonly string SCRIPT_KEY_SUFFIX_VIEWED = "_v";
        public static readonly string SCRIPT_KEY_SUFFIX_VIEW_PROGRESS = "_vp";
        public static readonly string SCRIPT_KEY_SUFFIX_CLAIMVIEWED = "_cv"; // cv = claim viewed
        public static readonly string SCRIPT_KEY_SUFFIX_CLAIMED = "_c"; // c = claimed


        string mName;
        string mDescription;
        int mPriority;
        string mKey;
        ObjectiveIconType mIconType;
        ScriptThread mScriptThread;
        int mCurrentValue;
        int mValueTarget;

        int mCurrentLevel;
        string mValueKey;
        List<int> mValueTargets;
        List<ObjectiveReward> mValueRewards;

        bool mHasBeenViewed;
        bool mIsMarkedAsComplete;

        ObjectiveDestination mObjectiveDestination;

        ObjectiveManager mObjectiveManager;
    }
}
