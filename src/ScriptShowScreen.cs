/*
 * Opens one of a few known UI screens and completes when that screen reports it is fully shown.
 * The screen id is parsed from the first argument by enum name. Evaluate subscribes to the
 * screen's animation event and triggers the show only once.
 */
using UnityEngine;
using System;
using TorviVia;

public class ScriptShowScreen : ScriptComponent
{
    private TorviVia.UiContentManager.UiContentId mScreenId;
    private bool mHaveTriggeredShow;

    public ScriptShowScreen(TorviVia.ScriptArguments args) : base(args)
    {
        // Enum.Parse throws if the argument is not a member name of UiContentId.
        mScreenId = (UiContentManager.UiContentId)Enum.Parse(typeof(UiContentManager.UiContentId), Convert.ToString(args.Args[0]));
    }

    public override void Evaluate()
    {
        if (!mHaveTriggeredShow)
        {
            UiScreenBase contentScreen = ScriptManager.UiNavigator.ContentManager.GetUiContent(mScreenId).GetComponent<UiScreenBase>();
            UiNavigator navigator = ScriptManager.UiNavigator;

            // use this so conditions can properly open screens when they don't wish the player to see anything happen
            contentScreen.AnimationStateChanged -= OnScreenAnimationStateChanged;
            // Paired with the removal just above, this leaves exactly one subscription even if the
            // handler was already attached.
            contentScreen.AnimationStateChanged += OnScreenAnimationStateChanged;
            switch (mScreenId)
            {
                case UiContentManager.UiContentId.CONTENT_PLAY_NOW:
                    navigator.ShowPlayNowScreen();
                    break;

                case UiContentManager.UiContentId.CONTENT_RESCUEMISSION_SELECTION:
                    navigator.ShowRescueMissionScreen(ScriptManager.ObjectiveManager.CurrentObjectiveDestination.ID);
                    break;

                case UiContentManager.UiContentId.CONTENT_STORE:
                    navigator.ShowStore();
                    break;

                // For any other id nothing is opened here, so completion depends on the screen
                // reaching SHOWN by other means.
                default:
                    // nothing here
                    break;
            }

            mHaveTriggeredShow = true;
        }
    }

    private void OnScreenAnimationStateChanged(UiScreenBase sender, UiAnimationStateBasic newState)
    {
        if (newState == UiAnimationStateBasic.SHOWN)
        {
            // The handler unsubscribes itself once the screen is shown.
            sender.AnimationStateChanged -= OnScreenAnimationStateChanged;
            Complete = true;
        }
    }
}
