/*
 * Shows one group in the unit training queue with a portrait and, for groups larger than one, a
 * count label, and plays a scale pulse when the group grows or is tapped. Initialize is called
 * again whenever the group changes, and it compares the new count with the last stored one.
 * OnUnqeue forwards presses and releases to the menu, and Update ends the pulse once its duration
 * has passed.
 */
using UnityEngine;

namespace TorviVia
{
    public class UiUnitTrainingQueueTile : MonoBehaviour
    {
        private Barracks.TrainingGroup mUnitTrainingGroup;
        private UiUnitTrainingMenu mMenu;

        public UILabel UnitCountLabel;
        public UI2DSprite Portrait;
        public TweenScale ScaleTween;

        /// <summary>
        /// Starts at -1 so the first Initialize always counts as growth and plays the pulse.
        /// </summary>
        private int mUnitCount = -1;
        /// <summary>
        /// Despite its name, this accumulates seconds since the current pulse began.
        /// </summary>
        private float mStartTime = 0f;
        private bool mIsAnimating = false;

        private static string ASSET_PREFIX_PORTRAIT = "ui_unit_portrait_small_";

        public void Initialize(Barracks.TrainingGroup group, UnitDefinition definition, UiUnitTrainingMenu menu)
        {
            mUnitTrainingGroup = group;
            mMenu = menu;

            // A group of one hides the count, so "x1" is never shown.
            if(group.Count <= 1)
            {
                UnitCountLabel.gameObject.SetActive(false);
            }
            else
            {
                // The label text is only rebuilt when the count differs from the last one stored.
                if(group.Count != mUnitCount)
                {
                    UnitCountLabel.text = LocalizationUtil.LocPrint("TXT_TIMES_NUMBER", group.Count.ToString());
                }
                UnitCountLabel.gameObject.SetActive(true);
            }

            Portrait.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_PREFIX_PORTRAIT + definition.UiAssetId);

            // The pulse plays only when the group grew, for example 2 to 3, and not when it
            // shrank.
            if(mUnitCount < group.Count)
            {
                PlayTween();
            }
            mUnitCount = group.Count;
        }

        public void OnUnqeue(bool isPressed)
        {
            if(isPressed)
            {
                if (!mIsAnimating)
                {
                    PlayTween();
                }
                // The menu receives the group's Template, not the group itself.
                mMenu.OnUnqueueUnitButtonPressed(mUnitTrainingGroup.Template);
            }
            else
            {
                mMenu.OnUnqueueUnitButtonReleased();
            }
        }

        //If the animation method is once then Play won't start an animation
        //if there is one already in progress.  Have to do it manually...
        public void PlayTween()
        {
            // mIsAnimating only becomes true when ScaleTween exists, which lets Update read its
            // duration without a null check.
            if (ScaleTween != null)
            {
                mIsAnimating = true;
                ScaleTween.enabled = true; //Have to re-anable it because UIPlayTweenAnim will set it to false
                ScaleTween.style = UITweener.Style.Once;
                ScaleTween.ResetToBeginning();
                ScaleTween.PlayForward();
            }
        }

        void Update()
        {
            if (mIsAnimating)
            {
                mStartTime += Time.deltaTime;

                // After ScaleTween.duration seconds of frame time the tween is disabled, reset,
                // and the timer cleared for the next pulse.
                if (mStartTime >= ScaleTween.duration)
                {
                    ScaleTween.enabled = false; //It gets set to true in PlayReverse and can't be skipped due TimeWarp coroutine
                    ScaleTween.ResetToBeginning();
                    mIsAnimating = false;
                    mStartTime = 0f;
                }
            }
        }

    }

}
