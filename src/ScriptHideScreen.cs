/*
 * Hides a UI screen named by its enum identifier and completes only when the screen reports that
 * its hide animation reached the hidden state.
 */
using UnityEngine;
using System;
using TorviVia;

public class ScriptHideScreen : ScriptComponent
{
    private UiContentManager.UiContentId    mScreenId;
    private bool mHaveTriggeredHide;

    public ScriptHideScreen(ScriptArguments args) : base(args)
    {
        // Get the screen Id to use.
        string screenIdStr = System.Convert.ToString(args.Args[0]);
        // Argument 0 must exactly match a UiContentId member name; an unknown name makes
        // Enum.Parse throw during construction.
        mScreenId = (UiContentManager.UiContentId)System.Enum.Parse(typeof(UiContentManager.UiContentId), screenIdStr);
    }

    public override void Evaluate()
    {
        if (!mHaveTriggeredHide)
        {
            UiScreenBase theScreen = ScriptManager.UiNavigator.ContentManager.GetUiContent(mScreenId).GetComponent<UiScreenBase>();
            // Removing before adding leaves exactly one subscription, even if this handler was
            // already attached.
            theScreen.AnimationStateChanged -= OnScreenAnimationStateChanged;
            theScreen.AnimationStateChanged += OnScreenAnimationStateChanged;
            theScreen.Hide();

            // Evaluate runs repeatedly, so this flag keeps Hide from being triggered more than
            // once.
            mHaveTriggeredHide = true;
        }
    }

    private void OnScreenAnimationStateChanged( UiScreenBase sender, UiAnimationStateBasic newState )
    {
        if ( newState == UiAnimationStateBasic.HIDDEN )
        {
            // Other animation states are ignored, and the handler detaches only once the screen is
            // hidden.
            sender.AnimationStateChanged -= OnScreenAnimationStateChanged;
            Complete = true;
        }
    }

}
