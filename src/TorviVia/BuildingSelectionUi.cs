/*
 * Shows a fading name-and-level label over the selected building and keeps it on the building as
 * it moves. A four-state fade state machine handles reselection of a building. Selecting another
 * building first fades out and then fades back in at the new building; selecting the same one
 * while it fades out fades it back in. OnAnimateComplete, the end of each fade, decides the next
 * step from the switching and reselecting flags. Update re-renders the text only when the level,
 * the construction state or a camp's live housing numbers can have changed.
 */
using UnityEngine;

namespace TorviVia
{
    public class BuildingSelectionUi : MonoBehaviour
    {
        private enum AnimationState
        {
            STATE_HIDDEN,
            STATE_ANIMATING_IN,
            STATE_SHOWN,
            STATE_ANIMATING_OUT
        }

        private const string LEVEL_STRING_ID = "TXT_LEVEL_VALUE";

        private const float ANIM_DURATION_NORMAL = 0.2f;

        private const float ANIM_DURATION_FAST = 0.15f;

        private AnimationState mAnimationState;

        private bool mIsSwitchingBuildings;

        private bool mIsReselectingBuilding;

        private bool mWasConstructing;

        private BuildingBase mCurrentBuilding;

        private int mCurrentBuildingLevel = -1;

        private int mFloatTextHeight;

        private bool mHasDynamicNameText;

        public float YOffsetConstruction;

        public TweenAlpha AlphaTween;

        public GameObject LabelContainer;

        public UILabel NameLabel;

        public UILabel LevelLabel;

        public void Show(BuildingBase building)
        {
            // Z is forced to 0, so only the building's X and Y are taken.
            base.gameObject.transform.position = new Vector3(building.transform.position.x, building.transform.position.y, 0f);
            if (mAnimationState != 0)
            {
                // The same building at the same level counts as a reselection. If it is fading out
                // it fades back in; in any other visible state nothing changes. This branch
                // returns early, so it subscribes to BuildingMoved on its own; the -= before +=
                // keeps exactly one subscription.
                if (mCurrentBuilding != null && mCurrentBuilding.ID == building.ID && mCurrentBuilding.EntityDefinition.Level == building.EntityDefinition.Level)
                {
                    if (mAnimationState == AnimationState.STATE_ANIMATING_OUT)
                    {
                        mIsReselectingBuilding = true;
                        mCurrentBuilding.BuildingMoved -= OnPositionUpdate;
                        mCurrentBuilding.BuildingMoved += OnPositionUpdate;
                        AnimateIn(true);
                    }
                    return;
                }
                // A different building while the label is shown or fading in: fade out fast. The
                // switch to the new building happens in OnAnimateComplete once the fade-out ends.
                if (mAnimationState != AnimationState.STATE_ANIMATING_OUT)
                {
                    AnimateOut(true);
                }
                // While this flag is set, Update and OnPositionUpdate leave the label alone, so
                // the old text and position stay during the fade-out even though mCurrentBuilding
                // already points at the new building.
                mIsSwitchingBuildings = true;
                if (mCurrentBuilding != null)
                {
                    mCurrentBuilding.BuildingMoved -= OnPositionUpdate;
                }
                mCurrentBuilding = building;
            }
            else
            {
                // From hidden, the label is set up and fades in at normal speed straight away.
                mFloatTextHeight = building.EntityDefinition.FloatTextHeight;
                mCurrentBuilding = building;
                if (!base.gameObject.activeSelf)
                {
                    base.gameObject.SetActive(true);
                }
                PopulateText();
                bool isConstructing = mCurrentBuilding.EntityState.ConstructionState != ConstructionState.State_Complete;
                PositionText(isConstructing);
                AnimateIn(false);
            }
            // Camp names include housing counts that can change at any time, so this flag makes
            // Update re-render and reposition every frame.
            mHasDynamicNameText = mCurrentBuilding != null && mCurrentBuilding.IsOfType(EntityType.Camp);
            mCurrentBuilding.BuildingMoved += OnPositionUpdate;
        }

        public void Hide()
        {
            // Clearing both flags cancels any pending switch or reselection, so the next completed
            // fade-out goes to the hidden branch of OnAnimateComplete. When the label is hidden or
            // already fading out, no new fade starts.
            mIsSwitchingBuildings = false;
            mIsReselectingBuilding = false;
            if (mCurrentBuilding != null)
            {
                mCurrentBuilding.BuildingMoved -= OnPositionUpdate;
            }
            if (mAnimationState == AnimationState.STATE_SHOWN || mAnimationState == AnimationState.STATE_ANIMATING_IN)
            {
                AnimateOut(false);
            }
        }

        public void Update()
        {
            if (mAnimationState != 0 && !mIsSwitchingBuildings && !(mCurrentBuilding == null))
            {
                // PopulateText stores the level it rendered, so a level change is picked up here
                // one frame later.
                if (mCurrentBuilding.EntityDefinition.Level != mCurrentBuildingLevel || mHasDynamicNameText)
                {
                    PopulateText();
                }
                bool isConstructing = mCurrentBuilding.EntityState.ConstructionState != ConstructionState.State_Complete;
                if (isConstructing != mWasConstructing || mHasDynamicNameText)
                {
                    PositionText(isConstructing);
                }
            }
        }

        public long GetCurrentBuildingId()
        {
            if (mCurrentBuilding == null)
            {
                // Returns -1 when no building has been shown.
                return -1L;
            }
            return mCurrentBuilding.ID;
        }

        /// <summary>
        /// Called at the end of each fade. Any state other than fading out is treated as the end of
        /// a fade-in and becomes shown.
        /// </summary>
        public void OnAnimateComplete()
        {
            if (mAnimationState == AnimationState.STATE_ANIMATING_OUT)
            {
                // The bool cast uses Unity's object test, so a destroyed building skips the switch
                // and the label hides instead.
                if (mIsSwitchingBuildings && (bool)mCurrentBuilding)
                {
                    mIsSwitchingBuildings = false;
                    // Unlike Show, this copies the building's full position, including Z.
                    base.gameObject.transform.position = mCurrentBuilding.transform.position;
                    mFloatTextHeight = mCurrentBuilding.EntityDefinition.FloatTextHeight;
                    if (!base.gameObject.activeSelf)
                    {
                        base.gameObject.SetActive(true);
                    }
                    PopulateText();
                    bool isConstructing = mCurrentBuilding.EntityState.ConstructionState != ConstructionState.State_Complete;
                    PositionText(isConstructing);
                    AnimateIn(true);
                }
                else if (mIsReselectingBuilding)
                {
                    mIsReselectingBuilding = false;
                    if (!base.gameObject.activeSelf)
                    {
                        base.gameObject.SetActive(true);
                    }
                    AnimateIn(true);
                }
                else
                {
                    // Nothing is pending, so the label goes hidden and its GameObject is
                    // deactivated until the next Show.
                    mAnimationState = AnimationState.STATE_HIDDEN;
                    base.gameObject.SetActive(false);
                }
            }
            else
            {
                if (mIsReselectingBuilding)
                {
                    mIsReselectingBuilding = false;
                    if (!base.gameObject.activeSelf)
                    {
                        base.gameObject.SetActive(true);
                    }
                }
                mAnimationState = AnimationState.STATE_SHOWN;
            }
        }

        /// <summary>
        /// BuildingMoved handler. Moves are ignored during a switch so the fading label stays over
        /// the old building.
        /// </summary>
        public void OnPositionUpdate(float xCoord, float yCoord)
        {
            if (!mIsSwitchingBuildings)
            {
                base.gameObject.transform.position = new Vector3(xCoord, yCoord, 0f);
            }
        }

        private void PopulateText()
        {
            mCurrentBuildingLevel = mCurrentBuilding.EntityDefinition.Level;
            if (mCurrentBuilding.IsOfType(EntityType.Camp))
            {
                World instance = World.Instance;
                // A camp's name is followed by a bracketed fraction: the attacker reserves'
                // housing space over the total housing space from the world's building list.
                NameLabel.text = Localization.Get(mCurrentBuilding.EntityDefinition.LocName) + " " + LocalizationUtil.LocPrint("TXT_FRACTION_WITH_BRACKETS", 
				    new string[] {
                        instance.CalculateAttackerReservesHousingSpace().ToString(),
                        instance.BuildingList.GetTotalHousingSpace().ToString()
                    }
			    );
			}
			else
			{
				NameLabel.text = Localization.Get(mCurrentBuilding.EntityDefinition.LocName);
			}
			// The level line is blank for a building that is not upgradeable and at level 1, or
			// for one with a premium build cost.
			if ((!mCurrentBuilding.GetUpgradeable() && mCurrentBuilding.Level == 1) || mCurrentBuilding.EntityDefinition.PremiumCurrencyBuildCost > 0)
			{
				LevelLabel.text = string.Empty;
			}
			else
			{
				LevelLabel.text = LocalizationUtil.LocPrint("TXT_LEVEL_VALUE", LocalizationUtil.LocalizeNumber(mCurrentBuildingLevel));
			}
		}

		private void PositionText(bool isConstructing)
		{
			if (isConstructing)
			{
				// A building under construction raises the label by YOffsetConstruction above its
				// definition's float text height.
				LabelContainer.transform.localPosition = new Vector3(0f, mFloatTextHeight + YOffsetConstruction);
			}
			else
			{
				LabelContainer.transform.localPosition = new Vector3(0f, mFloatTextHeight);
			}
			// Update compares against this to reposition only when the construction state flips.
			mWasConstructing = isConstructing;
		}

		private void AnimateIn(bool fast)
		{
			mAnimationState = AnimationState.STATE_ANIMATING_IN;
			// Both fades share one AlphaTween, played forward to show and in reverse to hide. The
			// fast 0.15 s duration is used for switches and reselections, 0.2 s otherwise.
			AlphaTween.duration = (fast ? 0.15f : 0.2f);
			AlphaTween.PlayForward();
		}

		private void AnimateOut(bool fast)
		{
			mAnimationState = AnimationState.STATE_ANIMATING_OUT;
			AlphaTween.duration = (fast ? 0.15f : 0.2f);
			AlphaTween.PlayReverse();
		}
	}
}
