/*
 * Drives one card in a scrolling list of rescue missions. It picks one of four display states
 * (available, short on stamina, locked, cooling down), loads and releases the mission portrait as
 * the card nears the view, and plays the poster-flip unlock animation. Update does nothing until
 * Initialize has stored the world, mission and parent selection and chosen the first state. After
 * that, Update polls visibility, the cooldown clock and stamina each frame, and redraws only when
 * affordability changes or a cooldown ends. Button and tween callbacks report to the parent
 * selection, and finishing the unlock fade stores a persistent script variable so later cards are
 * not treated as new unlocks.
 */
using System;
using UnityEngine;

namespace TorviVia
{
    public class RescueMissionButton : ActivatedBehavior
    {
        /// <summary>
        /// Joined with the mission's UiAssetId to build the portrait key that is passed both to
        /// fetch and to release the sprite, and also handed to the parent when the poster is
        /// pressed.
        /// </summary>
        private const string ASSET_TYPE_RESCUE_MISSION_PATH = "ui/art/missionportraits/";
        /// <summary>
        /// Prefix plus mission id names a persistent script variable; its existence marks the
        /// mission's unlock reveal as already seen.
        /// </summary>
        public const string UNLOCKED_RESCUE_MISSION_SCRIPT_VARIABLE_PREFIX = "UI_UnlockedRescueMission_";
        /// <summary>
        /// Margin in scaled units added to each side of the scroll view's clip region in IsVisible,
        /// so portraits start loading before the card scrolls in; with clip centre 0 and width 1000
        /// the bounds become -700 to 700.
        /// </summary>
        private const float ASSET_PRELOAD_OFFSET = 200f;

        public UIWidget FrontSide;
        public UILabel CostLabel;
        public UILabel DifficultyTitleLabel;
        public UILabel DIfficultyDescLabel;
        public UILabel RewardsTitleLabel;
        public UILabel RewardsDescLabel;
        public UILabel RequirementLabel;
        public UILabel PlayLabel;
        public UILabel CooldownLabel;
        public UILabel CooldownTimeLabel;
        public UI2DSprite PortraitImage;
        public UI2DSprite CostIcon;
        public UI2DSprite CostBacking;
        public UI2DSprite ComingSoon;
        public UIButton PlayButton;
        public UIDragScrollView[] DragScrollViews;
        public TweenAlpha ComingSoonAlphaTween;
        public TweenRotation PosterStartRotationTween;
        public TweenRotation PosterFinishRotationTween;
        public UiSpriteGrayscaleSwitcher[] GrayScaleSwitchers;
        public UiSpriteGrayscaleSwitcher PosterGrayScaleSwitcher;
        public UiPosterLights PosterLights;

        private World mWorld;
        private MissionInfo mMissionInfo;
        private MissionHistory mMissionHistory;
        private int mButtonIndex;
        private UiRescueMissionSelection mMissionSelectionRef;
        private bool mCanAffordStamina;
        private bool mIsRequiredLevelReached;
        private bool mShouldOnlyShowPoster;
        /// <summary>
        /// True when level and prerequisites are met but the unlock variable is absent and the card
        /// is not index 0; while true the card stays in the locked look until
        /// OnComingSoonAlphaTweenComplete clears it.
        /// </summary>
        private bool mIsNewUnlock;
        private bool mIsCoolingDown;
        /// <summary>
        /// Starts true so an empty prerequisite list counts as met.
        /// </summary>
        private bool mArePrerequisitesMet = true;

        /// <summary>
        /// These colours are read from the UiUtil singleton once, when the class is first
        /// initialised, so later changes to UiUtil are not picked up.
        /// </summary>
        private static readonly Color COLOUR_TEXT_MISSION_AVAILABLE =
            UiUtil.Instance().ColorTextStandard;

        private static readonly Color COLOUR_TEXT_OUTLINE_MISSION_AVAILABLE =
            UiUtil.Instance().ColorTextOutlineStandard;

        private static readonly Color COLOUR_TEXT_MISSION_UNAVAILABLE =
            UiUtil.Instance().ColorTextDisabled;

        private static readonly Color COLOUR_TEXT_OUTLINE_MISSION_UNAVAILABLE =
            UiUtil.Instance().ColorTextOutlineDisabled;

        private static readonly Color COLOUR_TEXT_STAMINA_INSUFFICIENT =
            UiUtil.Instance().ColorTextAlert;

        /// <summary>
        /// Resets the poster lights to a non-flashing state each time the card becomes active.
        /// </summary>
        protected override void OnActivated()
        {
            if (PosterLights != null)
            {
                PosterLights.IsFlashing = false;
                PosterLights.Initialize();
            }
        }

        protected override void OnDeactivated()
        {
            // Releases the portrait only when a sprite is currently assigned, clearing the
            // reference first.
            if (PortraitImage.sprite2D != null)
            {
                PortraitImage.sprite2D = null;

                UISpriteManager.Instance.ReleaseSpriteFromWWWResource(ASSET_TYPE_RESCUE_MISSION_PATH + mMissionInfo.UiAssetId);
            }

            if (PosterLights != null)
            {
                PosterLights.IsFlashing = false;
                PosterLights.Hide();
            }
        }

        /// <summary>
        /// Must be called before the card does anything; stores its context, then works out
        /// affordability, prerequisites, level and new-unlock status to choose the starting state.
        /// </summary>
        public void Initialize(UiRescueMissionSelection missionSelectionRef, int buttonIndex, World world, MissionInfo missionInfo, UIScrollView scrollView, bool shouldOnlyShowPoster = false)
        {
            mWorld = world;
            mMissionHistory = mWorld.MissionHistory;
            mMissionSelectionRef = missionSelectionRef;
            mButtonIndex = buttonIndex;
            mMissionInfo = missionInfo;
            mShouldOnlyShowPoster = shouldOnlyShowPoster;

            // In poster-only mode every direct child is hidden and then only the front side is
            // shown again.
            if (mShouldOnlyShowPoster)
            {
                foreach (Transform t in gameObject.transform)
                {
                    t.gameObject.SetActive(false);
                }
                FrontSide.gameObject.SetActive(true);
            }

            CostLabel.text = missionInfo.StaminaCost.ToString();
            CooldownLabel.text = LocalizationUtil.LocPrint("TXT_RESQ_MISSION_COOLDOWN");

            // Cached so Update can spot the moment stamina crosses the cost in either direction.
            mCanAffordStamina = mWorld.LocalHero.Stats.Stamina >= missionInfo.StaminaCost;

            mArePrerequisitesMet = true;
            // One prerequisite mission with a dispatch count of zero or less is enough to fail;
            // the loop stops at the first one.
            foreach (int prereq in missionInfo.Prerequisites)
            {
                if (mWorld.MissionHistory.MissionDispatchCount(prereq) <= 0)
                {
                    mArePrerequisitesMet = false;
                    break;
                }
            }

            mIsRequiredLevelReached = mWorld.Bunker.Level >= missionInfo.BunkerLevel;

            // Index 0 is never a new unlock, so the first card never waits on the reveal
            // animation.
            mIsNewUnlock = mIsRequiredLevelReached &&
                           mArePrerequisitesMet &&
                           !mWorld.ScriptManager.ContainsScriptVariable(UNLOCKED_RESCUE_MISSION_SCRIPT_VARIABLE_PREFIX + mMissionInfo.Id) &&
                           buttonIndex != 0;

            // Only fully unlocked, already revealed cards reach this branch, and cooldown wins
            // over stamina: a card on cooldown shows the timer even if the hero can afford it.
            if (mArePrerequisitesMet && mIsRequiredLevelReached && !mIsNewUnlock)
            {
                mIsCoolingDown = RemainingCooldownSeconds > 0;

                if (mIsCoolingDown)
                {
                    SetMissionCooldownState();
                }
                else if (mCanAffordStamina)
                {
                    SetMissionAvailableState();
                }
                else
                {
                    SetMissionUnaffordableState();
                }
            }
            else
            {
                SetMissionUnavailableState();
                // The requirement text always names the bunker level, even when the block came
                // from prerequisites or a pending reveal.
                RequirementLabel.text = LocalizationUtil.LocPrint("TXT_RESQ_MISSION_TH_REQUIRED", missionInfo.BunkerLevel.ToString());
            }

            foreach (UIDragScrollView dragScrollView in DragScrollViews)
            {
                // Lets drags that start on this card scroll the parent list.
                dragScrollView.scrollView = scrollView;
            }
        }

        /*
         *  Monobehaviour overrides
         */

        public void Update()
        {
            // Guards against frames that run before Initialize.
            if (mWorld != null && mMissionInfo != null)
            {
                bool isVisible = IsVisible() || mShouldOnlyShowPoster;
                // While the parent is dragging, a visible card neither loads nor releases its
                // portrait.
                if (isVisible && !mMissionSelectionRef.IsDragging)
                {
                    // logic in here to avoid dealing with any kind of onenable/activate logic,
                    // since we really only need to be checking this information when the button is visible
                    bool isNullPortraitOnLoad = PortraitImage.sprite2D == null;

                    // Called every frame while visible; the sprite can stay null until the
                    // resource arrives, so the null-to-set change marks the first frame it
                    // appears.
                    PortraitImage.sprite2D = UISpriteManager.Instance.GetSpriteFromWWWResource(ASSET_TYPE_RESCUE_MISSION_PATH + mMissionInfo.UiAssetId);

                    if (isNullPortraitOnLoad && PortraitImage.sprite2D != null)
                    {
                        // Locked cards and pending reveals get a grey poster; the fade-in plays
                        // once per arrival.
                        PosterGrayScaleSwitcher.SetGrayscale(!(mArePrerequisitesMet && mIsRequiredLevelReached && !mIsNewUnlock));

                        TweenAlpha posterAlphaTween = PortraitImage.GetComponent<TweenAlpha>();
                        if (posterAlphaTween != null)
                        {
                            posterAlphaTween.ResetToBeginning();
                            posterAlphaTween.PlayForward();
                        }
                    }
                }
                else if (!isVisible)
                {
                    // Each frame the card is out of range the sprite is cleared and released
                    // again.
                    PortraitImage.sprite2D = null;

                    UISpriteManager.Instance.ReleaseSpriteFromWWWResource(ASSET_TYPE_RESCUE_MISSION_PATH + mMissionInfo.UiAssetId);
                }

                // Remembers whether a cooldown was running so a cooldown ending this frame forces
                // a redraw even if affordability did not change.
                bool wasCoolingDown = mIsCoolingDown;

                if (mIsCoolingDown)
                {
                    double remaining = RemainingCooldownSeconds;
                    mIsCoolingDown = remaining > 0;
                    // The timer label is refreshed every frame during cooldown, including the
                    // final zero.
                    UpdateCooldownTimeLabel(remaining);
                }

                if (!mIsCoolingDown)
                {
                    bool canAffordStamina = mWorld.LocalHero.Stats.Stamina >= mMissionInfo.StaminaCost;

                    // Redraws only on a change: stamina rising to the cost, or a cooldown ending
                    // while affordable. For example, with cost 5 and stamina going from 4 to 5,
                    // the card turns available once and later frames skip this branch.
                    if (canAffordStamina && (!mCanAffordStamina || wasCoolingDown))
                    {
                        // Checks the bunker level live here rather than the value cached in
                        // Initialize.
                        if (mArePrerequisitesMet && mWorld.Bunker.Level >= mMissionInfo.BunkerLevel && !mIsNewUnlock)
                        {
                            SetMissionAvailableState();
                        }
                        else
                        {
                            SetMissionUnavailableState();
                        }

                        mCanAffordStamina = true;
                    }
                    else if (!canAffordStamina && (mCanAffordStamina || wasCoolingDown))
                    {
                        if (mArePrerequisitesMet && mWorld.Bunker.Level >= mMissionInfo.BunkerLevel && !mIsNewUnlock)
                        {
                            SetMissionUnaffordableState();
                        }
                        else
                        {
                            SetMissionUnavailableState();
                        }
                        mCanAffordStamina = false;
                    }
                }
            }
        }

        /// <summary>
        /// Rewinds and starts the poster rotation tweens and the coming-soon fade together.
        /// </summary>
        public void ShowUnlockAnimation()
        {
            PosterStartRotationTween.ResetToBeginning();
            PosterFinishRotationTween.ResetToBeginning();
            ComingSoonAlphaTween.ResetToBeginning();

            PosterStartRotationTween.PlayForward();
            PosterFinishRotationTween.PlayForward();
            ComingSoonAlphaTween.PlayForward();
        }

        /// <summary>
        /// Applies the reveal result straight away and then starts the lights flashing.
        /// </summary>
        public void FinishPosterRotation()
        {
            // ensure we get through the tween callbacks in a timely manner
            OnComingSoonAlphaTweenComplete();

            if (PosterLights != null)
            {
                PosterLights.IsFlashing = true;
            }
        }

        /*
         *  Event handlers
         */

        public void OnButtonPressed()
        {
            // Presses on cards with unmet prerequisites are ignored; the parent's return value
            // decides whether lights flash and the click sound plays.
            if (mArePrerequisitesMet)
            {
                if (mMissionSelectionRef.OnMissionButtonPressed(mButtonIndex))
                {
                    if (PosterLights != null)
                    {
                        PosterLights.IsFlashing = true;
                    }

                    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
                }
            }
        }

        public void OnPosterPressed()
        {
            mMissionSelectionRef.OnPortraitPressed(mMissionInfo, ASSET_TYPE_RESCUE_MISSION_PATH + mMissionInfo.UiAssetId, mButtonIndex);

            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
        }

        public void OnInfoButtonPressed()
        {
            // Tells the parent to leave its static mode.
            mMissionSelectionRef.SetStatic(false);

            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
        }

        // Animation responses
        public void OnComingSoonAlphaTweenComplete()
        {
            // Storing the value makes ContainsScriptVariable true in later Initialize calls, so
            // this mission is no longer a new unlock.
            mWorld.ScriptManager.SetPersistentScriptVariable(UNLOCKED_RESCUE_MISSION_SCRIPT_VARIABLE_PREFIX + mMissionInfo.Id, 1);

            mIsNewUnlock = false;

            // Only picks between available and unaffordable; cooldown and bunker level are not
            // checked again here.
            if (mCanAffordStamina)
            {
                SetMissionAvailableState();
            }
            else
            {
                SetMissionUnaffordableState();
            }

            if (PortraitImage.sprite2D != null)
            {
                // With mIsNewUnlock now false, the grey poster depends only on prerequisites and
                // cached level.
                PosterGrayScaleSwitcher.SetGrayscale(!(mArePrerequisitesMet && mIsRequiredLevelReached && !mIsNewUnlock));
            }
        }

        public void OnPosterFlipComplete()
        {
            // Hands control back to the parent so the next card's reveal can follow in sequence.
            mMissionSelectionRef.ShowNextUnlockAnimation();
        }

        /*
         *  Accessors
         */

        public int MissionId
        {
            // Returns -1 before Initialize has supplied a mission.
            get { return mMissionInfo == null ? -1 : mMissionInfo.Id; }
        }

        public bool IsNewUnlock
        {
            get { return mIsNewUnlock; }
        }

        /*
         *  Private methods
         */

        private bool IsVisible()
        {
            // Without a parent scroll view the card counts as not visible.
            if (mMissionSelectionRef.ScrollView != null)
            {
                // determine if any part of this element is within the bounds of the scrollview
                Vector4 clipRegion = mMissionSelectionRef.ScrollView.panel.finalClipRegion;
                // Position and width are scaled by the current UI scale factor before the
                // horizontal overlap test. For example, bounds -700 to 700 and a card at x 750
                // with width 200 give a left edge of 650, which is within bounds, so the card is
                // visible.
                Vector3 position = transform.localPosition * UiScaleController.Instance.GetCurrentScaleFactor();
                float width = PortraitImage.GetComponent<UIWidget>().width * UiScaleController.Instance.GetCurrentScaleFactor();
                float svBoundsLeft = clipRegion.x - (clipRegion.z * 0.5f) - ASSET_PRELOAD_OFFSET;
                float svBoundsRight = clipRegion.x + (clipRegion.z * 0.5f) + ASSET_PRELOAD_OFFSET;
                float posLeft = position.x - (width * 0.5f);
                float posRight = position.x + (width * 0.5f);

                if (posRight >= svBoundsLeft && posLeft <= svBoundsRight)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Normal colours on all text, play and cost shown, and the button turned on through both
        /// enabled and isEnabled.
        /// </summary>
        private void SetMissionAvailableState()
        {
            CostLabel.color = COLOUR_TEXT_MISSION_AVAILABLE;

            PlayLabel.color = COLOUR_TEXT_MISSION_AVAILABLE;
            DifficultyTitleLabel.color = COLOUR_TEXT_MISSION_AVAILABLE;
            DIfficultyDescLabel.color = COLOUR_TEXT_MISSION_AVAILABLE;
            RewardsTitleLabel.color = COLOUR_TEXT_MISSION_AVAILABLE;
            RewardsDescLabel.color = COLOUR_TEXT_MISSION_AVAILABLE;

            PlayLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_AVAILABLE;
            DifficultyTitleLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_AVAILABLE;
            DIfficultyDescLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_AVAILABLE;
            RewardsTitleLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_AVAILABLE;
            RewardsDescLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_AVAILABLE;

            ComingSoon.gameObject.SetActive(false);
            RequirementLabel.gameObject.SetActive(false);
            PlayLabel.gameObject.SetActive(true);
            CostLabel.gameObject.SetActive(true);
            CostIcon.gameObject.SetActive(true);
            CooldownLabel.gameObject.SetActive(false);
            CooldownTimeLabel.gameObject.SetActive(false);

            PlayButton.enabled = true;
            PlayButton.isEnabled = true;

            foreach (UiSpriteGrayscaleSwitcher switcher in GrayScaleSwitchers)
            {
                // Only switchers whose own object is active are changed.
                if (switcher.gameObject.activeSelf)
                {
                    switcher.SetGrayscale(false);
                }
            }
        }

        /// <summary>
        /// Cost shown in the alert colour and other text dimmed, but the play button stays enabled,
        /// so presses still reach the parent.
        /// </summary>
        private void SetMissionUnaffordableState()
        {
            CostLabel.color = COLOUR_TEXT_STAMINA_INSUFFICIENT;

            DifficultyTitleLabel.color = COLOUR_TEXT_MISSION_UNAVAILABLE;
            DIfficultyDescLabel.color = COLOUR_TEXT_MISSION_UNAVAILABLE;
            RewardsTitleLabel.color = COLOUR_TEXT_MISSION_UNAVAILABLE;
            RewardsDescLabel.color = COLOUR_TEXT_MISSION_UNAVAILABLE;

            PlayLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_UNAVAILABLE;
            DifficultyTitleLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_UNAVAILABLE;
            DIfficultyDescLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_UNAVAILABLE;
            RewardsTitleLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_UNAVAILABLE;
            RewardsDescLabel.effectColor = COLOUR_TEXT_OUTLINE_MISSION_UNAVAILABLE;

            ComingSoon.gameObject.SetActive(false);
            RequirementLabel.gameObject.SetActive(false);
            PlayLabel.gameObject.SetActive(true);
            CostLabel.gameObject.SetActive(true);
            CostIcon.gameObject.SetActive(true);
            CooldownLabel.gameObject.SetActive(false);
            CooldownTimeLabel.gameObject.SetActive(false);

            PlayButton.enabled = true;

            foreach (UiSpriteGrayscaleSwitcher switcher in GrayScaleSwitchers)
            {
                if (switcher.gameObject.activeSelf)
                {
                    switcher.SetGrayscale(true);
                }
            }
        }

        private void SetMissionUnavailableState()
        {
            // Builds on the unaffordable look, then swaps cost and play for coming-soon and the
            // requirement text, and disables the button component.
            SetMissionUnaffordableState();

            ComingSoon.gameObject.SetActive(true);
            RequirementLabel.gameObject.SetActive(true);
            PlayLabel.gameObject.SetActive(false);
            CostLabel.gameObject.SetActive(false);
            CostIcon.gameObject.SetActive(false);
            CooldownLabel.gameObject.SetActive(false);
            CooldownTimeLabel.gameObject.SetActive(false);

            PlayButton.enabled = false;
        }

        private void SetMissionCooldownState()
        {
            // Builds on the unaffordable look, greys the cost instead of alerting, and replaces
            // the play label with the cooldown text and timer.
            SetMissionUnaffordableState();

            CostLabel.color = COLOUR_TEXT_MISSION_UNAVAILABLE;

            PlayLabel.gameObject.SetActive(false);
            CooldownLabel.gameObject.SetActive(true);
            CooldownTimeLabel.gameObject.SetActive(true);

            PlayButton.enabled = false;

            UpdateCooldownTimeLabel(RemainingCooldownSeconds);
        }

        private void UpdateCooldownTimeLabel(double remainingSeconds)
        {
            CooldownTimeLabel.text = LocalizationUtil.TimeToString(remainingSeconds);
        }

        public double RemainingCooldownSeconds
        {
            // Remaining time is last completion plus CooldownPeriod minus server time, floored at
            // zero; a mission completed 2700 seconds ago with a 3600-second cooldown gives 900.
            get
            {
                DateTime lastMissionCompletionTime = mMissionHistory.GetLastCompletionTime(mMissionInfo.Id);
                DateTime readyTime = lastMissionCompletionTime.AddSeconds(mMissionInfo.CooldownPeriod);
                TimeSpan remaining = readyTime - ServerClock.Now;
                return Math.Max(0d, remaining.TotalSeconds);
            }
        }
    }
}
