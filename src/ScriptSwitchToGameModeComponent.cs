/*
 * Switches to the game mode named by the first argument and, by default, completes only after the
 * mode transition overlay has finished showing and then hiding. The handlers chain: the
 * ShowComplete handler unsubscribes itself and subscribes to HideComplete, whose handler
 * unsubscribes and completes.
 */
using UnityEngine;
using System;
using TorviVia;

/// <summary>
/// Component to switch to a different game mode (town/rescue mission).
/// </summary>
public class ScriptSwitchToGameModeComponent : ScriptComponent
{
    private string mGameMode;
    private bool mWaitForTransition;
    private ModeTransitionOverlay mTransitionOverlay;

    public ScriptSwitchToGameModeComponent(ScriptArguments args) : base(args)
    {
        mGameMode = Convert.ToString(args.Args[0]);
        mWaitForTransition = true;
        // Optional second argument; false makes Start complete right away.
        if (args.Args.Count > 1)
        {
            mWaitForTransition = Convert.ToBoolean(args.Args[1]);
        }
        // The content manager is found by GameObject name in the constructor, so it must exist at
        // that point.
        UiContentManager contentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        mTransitionOverlay = contentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_OVERLAY_MODETRANSITION).GetComponent<ModeTransitionOverlay>();
    }

    public override void Start()
    {
        // Set the target game mode.
        if (mWaitForTransition)
        {
            // Subscribing before TransitionToMode puts the handler in place even if the overlay
            // finishes showing during that call.
            mTransitionOverlay.ShowComplete += new ModeTransitionOverlay.AnimationComplete(TransitionOverlay_ShowComplete);
        }
        else
        {
            Complete = true;        // not animating
        }
        GameModeType mode = EnumUtils<GameModeType>.FromString(mGameMode);
        CurrentGameMode.Instance.TransitionToMode(mode);
    }

    // Called when UI has been shown.
    private void TransitionOverlay_ShowComplete(object sender, EventArgs e)
    {
        mTransitionOverlay.ShowComplete -= new ModeTransitionOverlay.AnimationComplete(TransitionOverlay_ShowComplete);
        // HideComplete is watched only after the show has finished, so an earlier hide cannot
        // complete the step.
        mTransitionOverlay.HideComplete += new ModeTransitionOverlay.AnimationComplete(TransitionOverlay_HideComplete);
    }

    // Called when UI has been hidden.
    private void TransitionOverlay_HideComplete(object sender, EventArgs e)
    {
        mTransitionOverlay.HideComplete -= new ModeTransitionOverlay.AnimationComplete(TransitionOverlay_HideComplete);
        Complete = true;        // done (with any wait)
    }
}
