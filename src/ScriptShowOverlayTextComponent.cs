/*
 * Shows a text message after an optional delay, at a given vertical position and for a given time.
 * Start fixes the show time from the server clock, and Evaluate shows the message once that time
 * has passed. The step then completes at once or, when asked to wait, leaves completion to the
 * end-message callback.
 */
using UnityEngine;
using System;

using TorviVia;

class ScriptShowOverlayTextComponent : ScriptComponent
{
    private string mMessage;
    private float mVerticalPosition;
    private float mDisplayTime;
    private float mDelayTime;
    private bool mWaitOnComplete;
    private DateTime mShowTime;

    public ScriptShowOverlayTextComponent(ScriptArguments args)
        : base(args)
    {
        int argsCount = args.Args.Count;
        mMessage = Convert.ToString(args.Args[0]);
        mVerticalPosition = 0f;
        // Defaults are position 0, a display time of 2 seconds, no delay and no waiting.
        mDisplayTime = 2f;
        mDelayTime = 0f;
        mWaitOnComplete = false;

        if (argsCount > 1)
        {
            mVerticalPosition = Convert.ToSingle(args.Args[1]);
        }
        if (argsCount > 2)
        {
            mDisplayTime = Convert.ToSingle(args.Args[2]);
        }
        if (argsCount > 3)
        {
            mDelayTime = Convert.ToSingle(args.Args[3]);
        }
        if (argsCount > 4)
        {
            mWaitOnComplete = Convert.ToBoolean(args.Args[4]);
        }
    }

    /// <summary>
    /// Shared no-op callback, used when nothing should follow the message closing.
    /// </summary>
    private static readonly Action NullCallback = () => {};

    public override void Start()
    {
        mShowTime = ServerClock.Now;
        // With a delay of 1.5, the message appears on the first Evaluate that runs more than 1.5
        // seconds after Start.
        mShowTime = mShowTime.AddSeconds(mDelayTime);
    }

    public override void Evaluate()
    {
        if (!EvalutionCondition && ServerClock.Now > mShowTime)
        {
            EvalutionCondition = true;
            ScriptManager.ShowMessage(mMessage, mVerticalPosition, mDisplayTime, mWaitOnComplete ? EndMessageClosedCallback : NullCallback);
            // complete or wait for complete
            if (!mWaitOnComplete)
            {
                Complete = true;
            }
        }
    }
}
