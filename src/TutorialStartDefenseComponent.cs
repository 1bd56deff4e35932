/*
 * Drives a tutorial objective that is met once a chosen rescue mission has been dispatched and the
 * active mission is back in its inactive phase, optionally also requiring a script variable to
 * reach a value. Start wires up the objective indicator, the play button and the objective
 * destination, and subscribes to mission dispatch. Evaluate is polled to test completion and to
 * move the indicator between the play button and the mission's button. End removes the
 * subscription and releases the indicator.
 */
using System;
using TorviVia;
using UnityEngine;

public class TutorialStartDefenseComponent : ScriptComponent
{
    private UiRescueMissionSelection mRescueMission;
    private bool mEnableIndicator;
    private int mMissionNumber;
    private bool mMissionStarted;
    private UiIndicator mObjectiveIndicator;
    private string mCompletionVariable;
    private int mCompletionVariableValue;
    private bool mShowIndicatorArrow;
    private Objective mObjective;
    private bool mRequireMissionStart;

    public TutorialStartDefenseComponent(ScriptArguments args)
        : base(args)
    {
        // Arguments are positional. Argument 0 turns the indicator on and argument 1 names the
        // mission. Arguments 2 to 5 are optional and default to no completion variable, a required
        // value of 1, no arrow and requiring the mission start.
        mEnableIndicator = Convert.ToBoolean(args.Args[0]);
        mMissionNumber = Convert.ToInt32(args.Args[1]);
        mMissionStarted = false;

        mCompletionVariable = string.Empty;
        if (args.Args.Count > 2)
        {
            mCompletionVariable = Convert.ToString(args.Args[2]);
        }

        mCompletionVariableValue = 1;
        if (args.Args.Count > 3)
        {
            mCompletionVariableValue = Convert.ToInt32(args.Args[3]);
        }

        mShowIndicatorArrow = false;
        if (args.Args.Count > 4)
        {
            mShowIndicatorArrow = Convert.ToBoolean(args.Args[4]);
        }

        mRequireMissionStart = true;
        if (args.Args.Count > 5)
        {
            mRequireMissionStart = Convert.ToBoolean(args.Args[5]);
        }
    }


    public override void Start()
    {
        mObjectiveIndicator = ScriptManager.GetObjectiveIndicator(this);
        mRescueMission = ScriptManager.RescueMission;
        // The play button is active only when the script variable UI_EnablePlayButton equals 1.
        ScriptManager.MissionButton.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnablePlayButton") == 1);

        mObjective = ScriptManager.ObjectiveManager.FindObjectiveByThread(Args.ScriptThread);
        if (mObjective != null)
        {
            mObjective.ObjectiveDestination = new ObjectiveDestination(ObjectiveDestinationType.UiContent, "CONTENT_PLAY_NOW",
                              mMissionNumber);
        }

        ScriptManager.BuildMode.ActiveMission.MissionDispatched += ActiveMission_MissionDispatched;
    }

    public override void Evaluate()
    {
        if (!EvalutionCondition)
        {
            if (ConditionComplete())
            {
                // Completion is latched, so later calls skip this block, although the arrow check
                // below still runs.
                EvalutionCondition = true;
                mObjectiveIndicator.TargetObject = null;
                Complete = true;
            }
            // Set a visible indicator
            else if (mEnableIndicator)
            {
                // If the store is open do not point at the play button
                if (ScriptManager.Store.gameObject.activeSelf || World.DeltaTime == 0)
                {
                    // A zero frame time also clears the target, just as an open store does.
                    mObjectiveIndicator.TargetObject = null;
                }
                // Point at play button if the rescu missions are not showing
                else if (!mRescueMission.gameObject.activeSelf)
                {
                    // The play button is pointed at only while no mission is running.
                    if (ScriptManager.BuildMode.ActiveMission.CurrentPhase == MissionState.Phase.Inactive)
                    {
                        mObjectiveIndicator.TargetObject = ScriptManager.MissionButton;
                    }
                    else
                    {
                        mObjectiveIndicator.TargetObject = null;
                    }
                }
                // If rescue missions are showing, find our mission and point at it
                else if (mRescueMission.MissionButtonCache != null)
                {
                    foreach (GameObject buttonGameObject in mRescueMission.MissionButtonCache)
                    {
                        RescueMissionButton button = buttonGameObject.GetComponent<RescueMissionButton>();
                        // Buttons are matched by mission id; if no cached button matches, the
                        // indicator keeps its previous target.
                        if (button.MissionId == mMissionNumber)
                        {
                            mObjectiveIndicator.TargetObject = button.CostBacking.gameObject;
                            ScriptManager.RescueMission.SetStatic(false);
                            break;
                        }
                    }
                }
            }
        }

        // Runs on every call, before and after completion, whenever the mission is inactive.
        if (mShowIndicatorArrow && ScriptManager.BuildMode.ActiveMission.CurrentPhase == MissionState.Phase.Inactive)
        {
            ScriptManager.ShowIndicator(mObjectiveIndicator.TargetObject, false);
        }
    }

    private bool ConditionComplete()
    {
        if (mMissionStarted || !mRequireMissionStart)
        {
            if (ScriptManager.BuildMode.ActiveMission.CurrentPhase == MissionState.Phase.Inactive)
            {
                // An empty variable name makes this check pass; otherwise the variable must be at
                // least mCompletionVariableValue, which is 1 by default.
                if (string.IsNullOrEmpty(mCompletionVariable)
                    || (!string.IsNullOrEmpty(mCompletionVariable)) && ScriptManager.GetScriptVariable(mCompletionVariable) >= mCompletionVariableValue)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override void End()
    {
        ScriptManager.BuildMode.ActiveMission.MissionDispatched -= ActiveMission_MissionDispatched;
        mObjectiveIndicator.TargetObject = null;
        ScriptManager.ReleaseObjectiveIndicator(this);
        if (mShowIndicatorArrow)
        {
            ScriptManager.HideIndicator();
        }
    }

    void ActiveMission_MissionDispatched(ActiveMission sender, System.EventArgs e)
    {
        // Dispatches of other missions are ignored.
        if (sender.CurrentMissionId == mMissionNumber)
        {
            mMissionStarted = true;
        }
    }
}
