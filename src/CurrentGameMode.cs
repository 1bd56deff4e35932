/*
 * Drives switches between game modes as a per-frame state machine. Requests from TransitionToMode,
 * or the UI proxy's build-mode event, only queue a target. When Update finds the machine idle with
 * a queued target, it asks the current mode to prepare and shows the transition overlay. Once the
 * overlay reports shown, the old mode's object is deactivated, the next target is dequeued, and
 * assets are unloaded if the day/night setting changes. Update then steps through spin-in,
 * activate and spin-out phases, each gated by a frame count and the asset loader, before hiding
 * the overlay and returning to idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

public class CurrentGameMode : ActivatedBehavior
{
    /// <summary>
    /// Minimum number of Update calls each of the three timed phases lasts; with 5, a transition
    /// takes at least 15 frames after the overlay is shown.
    /// </summary>
    private const int TRANSITION_SPIN_COUNT = 5;

    private GameModeBase mCurrentGameMode;
    /// <summary>
    /// Pending targets in request order; EnqueueMode keeps each mode at most once, and each
    /// transition consumes one entry.
    /// </summary>
    private Queue<GameModeBase> mTargetModeQueue = new Queue<GameModeBase>();
    /// <summary>
    /// Transitioning matches none of Update's branches, so it holds until the overlay's
    /// ShowComplete callback moves the state to TransitionSpinIn.
    /// </summary>
    private TransitionState mState = TransitionState.Idle;
    private UiEventProxy mUiEventProxy;
    private UiContentManager mUiContentManager;
    private GameObject mTransitionOverlayGo;
    private ModeTransitionOverlay mTransitionOverlay;

    public GameModeBase StartMode;
    public GameModeBase BuildMode;
	public GameModeBase MissionReplayMode;
	public GameModeBase IntroMode;
	public RaidMode RaidMode;
	public GameModeBase RaidTutorialIntroMode;
    public GameModeBase RaidTutorialMainMode;
	public GameModeBase RaidReplayMode;
    public GameModeBase EditorMode;
    public GameModeBase TestBedMode;

    private enum TransitionState
    {
        Idle,
        Transitioning,
        TransitionSpinIn,
        TransitionActivate,
        TransitionSpinOut
    }

    private int mTransitionSpinCount = 0;

    /// <summary>
    /// Set in Awake and read through Instance, which returns null before any Awake has run.
    /// </summary>
    private static CurrentGameMode sInstance = null;

    private void Awake()
    {
        // The start mode counts as current from the outset; OnActivated later switches its object
        // on.
        mCurrentGameMode = StartMode;
        CurrentGameMode.sInstance = this;
    }

    protected override void OnActivated()
    {
        GameObject proxy = GameObject.Find("UIEventProxy");

        mUiEventProxy = proxy.GetComponent<UiEventProxy>();
        if (mUiEventProxy == null)
        {
        }
        else
        {
            // Lets the UI request a switch to build mode; OnDeactivated removes this handler
            // again.
            mUiEventProxy.NavigateToBuildModeRequested += TransitionToBuildMode;
        }

        this.mCurrentGameMode.gameObject.SetActive(true);

        mUiContentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        // Overlay that covers the screen while modes swap; Update and the completion handler both
        // handle a missing component.
        mTransitionOverlayGo = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_OVERLAY_MODETRANSITION);
        mTransitionOverlay = mTransitionOverlayGo.GetComponent<ModeTransitionOverlay>();
    }

    protected override void OnDeactivated()
    {
        if (mUiEventProxy != null)
        {
            mUiEventProxy.NavigateToBuildModeRequested -= TransitionToBuildMode;
        }
    }

    void Update()
    {
        if ((TransitionState.Idle == mState) && (mTargetModeQueue.Count > 0))
        {
            // Leaving Idle here keeps further queued requests waiting until this transition
            // returns to Idle.
            mState = TransitionState.Transitioning;
            mTransitionSpinCount = 0;

            // The outgoing mode prepares while it is still current and active.
            mCurrentGameMode.BeforeTransition();

            // Hide
            if (mTransitionOverlay != null)
            {
                mTransitionOverlay.ShowComplete += ModeTransitionOverlay_ShowComplete;
                mTransitionOverlay.Show(this, false);
            }
            else
            {
                // Without an overlay the completion handler runs at once, so the swap happens
                // within this same Update call.
                ModeTransitionOverlay_ShowComplete(this, EventArgs.Empty);
            }
        }
        else if (mState == TransitionState.TransitionSpinIn)
        {
            mTransitionSpinCount++;
            if (mTransitionSpinCount >= TRANSITION_SPIN_COUNT)
            {
                // True when the sprite manager's night flag differs from the new mode's, an
                // exclusive-or written out; for example, night sprites loaded with a day mode
                // gives true.
                if ((SpriteManager.Instance.IsNightManager && !mCurrentGameMode.IsNightNow()) ||
                    (mCurrentGameMode.IsNightNow() && !SpriteManager.Instance.IsNightManager))
                {
                    if (AsyncLoader.Instance.IsLoaded)
                    {
                        StartCoroutine(AsyncLoader.Instance.LoadAssets(mCurrentGameMode.IsNightNow()));
                        // Returning leaves the counter at or above the threshold, so this check
                        // repeats on the next frame.
                        return;
                    }
                }

                // Spin-in ends only once the sprite manager load reports done, however many frames
                // pass.
                if (AsyncLoader.Instance.SpriteManagerAsync.isDone)
                {
                    mTransitionSpinCount = 0;
                    mState = TransitionState.TransitionActivate;
                }
            }
        }
        else if (mState == TransitionState.TransitionActivate)
        {
            mTransitionSpinCount++;
            if (mTransitionSpinCount >= TRANSITION_SPIN_COUNT)
            {
                // After the frame count, activation still waits for the loader to report complete.
                if (AsyncLoader.Instance.IsComplete())
                {
                    mTransitionSpinCount = 0;
                    mState = TransitionState.TransitionSpinOut;

                    // The new mode's object is switched on only after loading has finished.
                    if (!mCurrentGameMode.gameObject.activeSelf)
                    {
                        this.mCurrentGameMode.gameObject.SetActive(true);
                    }
                }
            }
        }
        else if (mState == TransitionState.TransitionSpinOut)
        {
            mTransitionSpinCount++;
            if (mTransitionSpinCount >= TRANSITION_SPIN_COUNT)
            {
                mTransitionSpinCount = 0;
                // Back in Idle, a later Update can start the next queued transition.
                mState = TransitionState.Idle;

                if (mTransitionOverlay != null)
                {
                    mTransitionOverlay.Hide(this);
                }
            }
        }
    }

    private void ModeTransitionOverlay_ShowComplete(object sender, EventArgs e)
    {
        if (mTransitionOverlay != null)
        {
            // Unsubscribing makes each Show call trigger this handler once.
            mTransitionOverlay.ShowComplete -= ModeTransitionOverlay_ShowComplete;
        }

        this.mCurrentGameMode.gameObject.SetActive(false);
        // Update only starts a transition when the queue has entries, so one is available here.
        this.mCurrentGameMode = mTargetModeQueue.Dequeue();

        if ((SpriteManager.Instance.IsNightManager && !mCurrentGameMode.IsNightNow()) ||
            (mCurrentGameMode.IsNightNow() && !SpriteManager.Instance.IsNightManager))
        {
            // Unloading happens only on a day/night change; TransitionSpinIn then waits on the
            // loader.
            AsyncLoader.Instance.UnloadAssets();
        }

        mState = TransitionState.TransitionSpinIn;
    }



    public void TransitionToMode(GameModeBase targetMode)
    {
        EnqueueMode(targetMode);
    }

    public void TransitionToMode(GameModeType targetMode)
    {
		// Types without a case here (Unknown, PvP, BattlePit, Max) and unassigned mode fields
		// leave this null, so the request is ignored.
		GameModeBase targetModeBase = null;
		
		switch (targetMode)
        {
            case GameModeType.Build:
                targetModeBase = BuildMode;
                break;

            case GameModeType.MissionReplay:
                targetModeBase = MissionReplayMode;
				break;

            case GameModeType.Intro:
				targetModeBase = IntroMode;
				break;

            case GameModeType.Raid:
                targetModeBase = RaidMode;
				break;

            case GameModeType.RaidTutorialIntro:
                targetModeBase = RaidTutorialIntroMode;
                break;

            case GameModeType.RaidTutorialMain:
                targetModeBase = RaidTutorialMainMode;
                break;

            case GameModeType.RaidReplay:
				targetModeBase = RaidReplayMode;
                break;

            case GameModeType.Editor:
                targetModeBase = EditorMode;
                break;
            
            case GameModeType.Testbed:
                targetModeBase = TestBedMode;
                break;
            
            default:
                break;
        }
        
        if (null != targetModeBase)
        {
			EnqueueMode(targetModeBase);
        }
    }

    public void TransitionToBuildMode()
    {
        TransitionToMode(BuildMode);
    }

    private void EnqueueMode(GameModeBase mode)
    {
        // Only the queue is checked, so a repeat of a pending mode is dropped while the current
        // mode can still be queued.
        if (!mTargetModeQueue.Contains(mode))
        {
            mTargetModeQueue.Enqueue(mode);
        }
        else
        {
            // Already queued, do nothing
        }
    }

    public static CurrentGameMode Instance
    {
        get
        {
            return sInstance;
        }
    }

    public GameModeBase GameMode
    {
        get
        {
            return mCurrentGameMode;
        }
    }

    public GameModeType GameModeType
    {
        get
        {
            return mCurrentGameMode.GetGameModeType();
        }
    }

}
