/*
 * Shows an advisor popup built from script arguments and, once the start message is dismissed,
 * shows the end message a single time. A timeout of zero pauses the world in Start, and End
 * unpauses it.
 */
using UnityEngine;
using System;

using TorviVia;

public class ScriptPopupComponent : ScriptComponent
{
    private int mTimeOut;
    private bool mLeavePopupWindowOpenForNextComponent;
    /// <summary>
    /// Stays 1 when the fourth argument is absent.
    /// </summary>
    private int mPoseId = 1;

    private bool mIsScrimEnabled = true;

    public ScriptPopupComponent(ScriptArguments args) : base(args)
    {
        StartMsg = Convert.ToString(args.Args[0]);
        mTimeOut = Convert.ToInt32(args.Args[1]);
        if (args.Args.Count > 2)
        {
            mLeavePopupWindowOpenForNextComponent = Convert.ToBoolean(args.Args[2]);
        }
        // the default is that the first pose in the advisor texture atlas should be used
        if (args.Args.Count > 3)
        {
            mPoseId = Convert.ToInt32(args.Args[3]);
        }

        // defaults to have scrim on, unless explicitly specified otherwise
        if (args.Args.Count > 4)
        {
            // Only the exact string "scrim" keeps the scrim on; any other fifth argument, such as
            // "none", turns it off.
            mIsScrimEnabled = Convert.ToString(args.Args[4]) == "scrim";
        }
    }

    public override void Start()
    {
        // With a zero timeout the world is paused while the popup waits.
        if (mTimeOut == 0)
        {
            ScriptManager.World.Pause();
        }
        ScriptManager.ShowAdvisorPopup(Header, StartMsg, mLeavePopupWindowOpenForNextComponent, mPoseId, new System.Action(StartMessageClosedCallback), mTimeOut, mIsScrimEnabled);
    }

    public override void Evaluate()
    {
        // EvalutionCondition latches, so the end message is shown only once across repeated
        // Evaluate calls.
        if (StartMessageDismissed && !EvalutionCondition)
        {
            EvalutionCondition = true;
            ScriptManager.ShowMessage(EndMsg, new System.Action(EndMessageClosedCallback));
        }
    }

    public override void End()
    {
        ScriptManager.World.Unpause();
    }
}
