/*
 * Shows a full-screen overlay of image frames that are revealed one by one and later hidden one by
 * one, and blocks UI camera touch and mouse input while it is up. Callers are reference-counted
 * per invoker, so the overlay starts hiding only once every Show has been matched by a Hide.
 * Update drives both animations on a fixed timer through the states HIDDEN, ANIMATING_IN, SHOWN,
 * ANIMATING_OUT and back to HIDDEN. The input flags saved on the first show are restored when the
 * out-animation ends, which also raises HideComplete. A lava lamp object is switched on three
 * seconds after a show if the overlay is still active by then.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ModeTransitionOverlay : MonoBehaviour
{
  public UI2DSprite[] ImageFrames;
  public UICamera MainUICamera;
  public TorviVia.UiEventProxy EventProxy;

  public GameObject LavaLamp;

  public UiTimeDelayedActionManager DelayedActionManager;

  public event AnimationComplete ShowComplete;
  public event AnimationComplete HideComplete;

  public delegate void AnimationComplete(object sender, EventArgs e);

  /// <summary>
  /// Seconds between toggling two frames. The timer starts at this value, so with 5 frames the
  /// first appears after 0.2 s and the last after 1.0 s.
  /// </summary>
  private static float ANIM_DELAY_BETWEEN_FRAMES = 0.2f;

  private TorviVia.UiAnimationStateBasic mAnimationState;
  private float mTimer;
  /// <summary>
  /// Index into ImageFrames of the next frame to toggle. It is reset to 0 at the start of each
  /// animation, and both directions walk upward from 0.
  /// </summary>
  private int mNextAffectedFrameIndex;
  /// <summary>
  /// Camera input flags captured when showing from HIDDEN and written back in OnAnimateOutComplete.
  /// </summary>
  private bool mWasUsingTouch;
  private bool mWasUsingMouse;
  /// <summary>
  /// Maps each invoker to its number of outstanding Show calls. The overlay stays up while any
  /// entry remains.
  /// </summary>
  private Dictionary<object, int> mInvokerList;

  #region Properties

  public bool IsActive
  {
    get { return (mAnimationState != TorviVia.UiAnimationStateBasic.HIDDEN); }
  }
  #endregion

  private void Awake()
  {
    // Show and Hide both use this dictionary, so they depend on Awake having run first.
    mInvokerList = new Dictionary<object, int>();
  }

  public void Show(MonoBehaviour invoker, bool skipAnimation = false)
  {
    // Only a hidden or hiding overlay changes state here. If it is already animating in or shown,
    // only the invoker count below is updated.
    if ((mAnimationState == TorviVia.UiAnimationStateBasic.HIDDEN) || (mAnimationState == TorviVia.UiAnimationStateBasic.ANIMATING_OUT))
    {
      // When a show interrupts an out-animation, the camera flags are still the false values set
      // by this overlay, so the values saved earlier are kept instead of reading the camera again.
      mWasUsingTouch = (mAnimationState == TorviVia.UiAnimationStateBasic.HIDDEN) ? MainUICamera.useTouch : mWasUsingTouch;
      mWasUsingMouse = (mAnimationState == TorviVia.UiAnimationStateBasic.HIDDEN) ? MainUICamera.useMouse : mWasUsingMouse;
      MainUICamera.useTouch = false;
      MainUICamera.useMouse = false;

      // The input-disabled event goes out only on a fresh show. An interrupted out-animation has
      // not yet dispatched the matching enabled event.
      if (mAnimationState == TorviVia.UiAnimationStateBasic.HIDDEN)
      {
        EventProxy.Dispatch_InputDisabledEvent();
      }

      // An interrupted out-animation jumps straight to fully shown instead of replaying the
      // reveal.
      if (skipAnimation || mAnimationState == TorviVia.UiAnimationStateBasic.ANIMATING_OUT)
      {
        ShowAllImageFrames();
        OnAnimateInComplete();
      }
      else
      {
        HideAllImageFrames();
        mNextAffectedFrameIndex = 0;
        mTimer = ANIM_DELAY_BETWEEN_FRAMES;
        mAnimationState = TorviVia.UiAnimationStateBasic.ANIMATING_IN;
      }

      gameObject.SetActive(true);
      // The lamp is reset to off on every show and re-evaluated by TurnOnLavaLamp after 3 seconds.
      if (LavaLamp.gameObject.activeSelf)
      {
        LavaLamp.gameObject.SetActive(false);
      }
      DelayedActionManager.AddDelayedAction(TurnOnLavaLamp, 3.0f, true);
    }

    // Counting runs on every call, including calls that left the animation state unchanged.
    if (mInvokerList.ContainsKey(invoker))
    {
      mInvokerList[invoker] += 1;
    }
    else
    {
      mInvokerList.Add(invoker, 1);
    }
  }

  public void Hide(MonoBehaviour invoker)
  {
    // Only an invoker with an entry is decremented, but the empty-list check below runs in every
    // case. A Hide while the list is already empty therefore still reaches the hide logic.
    if (mInvokerList.ContainsKey(invoker))
    {
      var invokerCount = mInvokerList[invoker];
      if (invokerCount <= 1)
      {
        mInvokerList.Remove(invoker);
      }
      else
      {
        mInvokerList[invoker] -= 1;
      }
    }

    if (mInvokerList.Count == 0)
    {
      // A reveal still in progress is completed at once, which raises ShowComplete, so the state
      // becomes SHOWN and the out-animation can start from a full set of frames.
      if (mAnimationState == TorviVia.UiAnimationStateBasic.ANIMATING_IN)
      {
        ShowAllImageFrames();
        OnAnimateInComplete();
      }

      // From HIDDEN or ANIMATING_OUT nothing restarts, so repeated hides do not reset an
      // out-animation.
      if (mAnimationState == TorviVia.UiAnimationStateBasic.SHOWN)
      {
        mNextAffectedFrameIndex = 0;
        mTimer = ANIM_DELAY_BETWEEN_FRAMES;
        mAnimationState = TorviVia.UiAnimationStateBasic.ANIMATING_OUT;
      }
      // This is the same manager that received the lamp action queued in Show.
      DelayedActionManager.ClearDelayedAction();
    }
  }

  private void Update()
  {
    if ((mAnimationState == TorviVia.UiAnimationStateBasic.ANIMATING_IN) || (mAnimationState == TorviVia.UiAnimationStateBasic.ANIMATING_OUT))
    {
      // One frame is toggled per elapsed interval. Any overshoot past zero is discarded when the
      // timer is reset below, so a long frame still advances only one image.
      mTimer -= Time.deltaTime;
      if (mTimer <= 0.0f)
      {
        if (mAnimationState == TorviVia.UiAnimationStateBasic.ANIMATING_IN)
        {
          ImageFrames[mNextAffectedFrameIndex].gameObject.SetActive(true);
          mNextAffectedFrameIndex++;
          if (mNextAffectedFrameIndex >= ImageFrames.Length)
          {
            // Completion changes the state away from ANIMATING_IN, which stops further indexing in
            // later updates.
            OnAnimateInComplete();
          }
        }
        else
        {
          // Frames are hidden in the same order they were shown, starting from index 0.
          ImageFrames[mNextAffectedFrameIndex].gameObject.SetActive(false);
          mNextAffectedFrameIndex++;
          if (mNextAffectedFrameIndex >= ImageFrames.Length)
          {
            OnAnimateOutComplete();
          }
        }
        mTimer = ANIM_DELAY_BETWEEN_FRAMES;
      }
    }
  }

  private void HideAllImageFrames()
  {
    foreach (var frame in ImageFrames)
    {
      frame.gameObject.SetActive(false);
    }
  }

  private void ShowAllImageFrames()
  {
    foreach (var frame in ImageFrames)
    {
      frame.gameObject.SetActive(true);
    }
  }

  private void OnAnimateInComplete()
  {
    mAnimationState = TorviVia.UiAnimationStateBasic.SHOWN;
    if (ShowComplete != null)
    {
      ShowComplete(this, EventArgs.Empty);
    }
  }

  private void OnAnimateOutComplete()
  {
    // The overlay object is deactivated and the saved input flags are restored before listeners
    // hear that hiding finished.
    mAnimationState = TorviVia.UiAnimationStateBasic.HIDDEN;
    gameObject.SetActive(false);
    MainUICamera.useTouch = mWasUsingTouch;
    MainUICamera.useMouse = mWasUsingMouse;
    EventProxy.Dispatch_InputEnabledEvent();

    if (HideComplete != null)
    {
      HideComplete(this, EventArgs.Empty);
    }
  }

  private void TurnOnLavaLamp()
  {
    // Runs once the delay has passed. The overlay may have been hidden meanwhile, in which case
    // the lamp is forced off.
    if (IsActive)
    {
      LavaLamp.gameObject.SetActive(true);
    }
    else
    {
      LavaLamp.gameObject.SetActive(false);
    }
  }
}
