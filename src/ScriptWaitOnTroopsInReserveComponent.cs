/*
 * Guides the player through training a named unit at the graveyard until the attacker reserves
 * hold at least the required count. Each Evaluate picks one step from the current state: select
 * the first graveyard building, then open training through the selection menu's train button, then
 * press the unit's training button until queued plus reserve units reach the count, then press
 * finish training. It also switches the tracked objective's destination between the building and
 * the training menu. It sets the volatile script variable UI_DisableFinishTrainingButton, which
 * End resets to 0.
 */
using System.Collections.Generic;

using UnityEngine;

using TorviVia;

public class ScriptWaitOnTroopsInReserveComponent : ScriptComponent
{
    private string mUnitName;
    private int mUnitCount;
    private bool mShowIndicatorArrow;

    private SelectBuilding mSelectBuilding;
    private UiIndicator mObjectiveIndicator;

    /// <summary>
    /// Found from the objective manager by this script's thread and may be null, in which case
    /// destinations are left alone.
    /// </summary>
    private TorviVia.Objective mObjective;

    public ScriptWaitOnTroopsInReserveComponent(ScriptArguments args)
        : base(args)
    {
        mUnitName = System.Convert.ToString(args.Args[0]);
        mUnitCount = System.Convert.ToInt32(args.Args[1]);

        // Argument 2 is optional; without it the arrow stays hidden.
        if (args.Args.Count > 2)
        {
            mShowIndicatorArrow = System.Convert.ToBoolean(args.Args[2]);
        }
    }

    public override void Start()
    {
        mObjectiveIndicator = ScriptManager.GetObjectiveIndicator(this);
        mObjective = ScriptManager.ObjectiveManager.FindObjectiveByThread(Args.ScriptThread);

        // The selection object may be missing; Evaluate then looks for it again.
        GameObject graveyardSelect = GameObject.Find("SelectBuilding");
        if (graveyardSelect)
        {
            mSelectBuilding = graveyardSelect.GetComponent<SelectBuilding>();            
        }
    }

    public override void End()
    {
        mObjectiveIndicator.TargetObject = null;
        ScriptManager.ReleaseObjectiveIndicator(this);

        ScriptManager.SetVolatileScriptVariable("UI_DisableFinishTrainingButton", 0);
    }

    public override void Evaluate()
    {
        // Start may not have found the selection object, so each Evaluate looks again until it has
        // one.
        if (mSelectBuilding == null)
        {
            GameObject graveyardSelect = GameObject.Find("SelectBuilding");
            if (graveyardSelect)
            {
                mSelectBuilding = graveyardSelect.GetComponent<SelectBuilding>();
            }
        }

        List<BuildingBase> graveyards = ScriptManager.BuildingList.GetBuildingInstances("Graveyard");
        // No step runs and completion is not checked while no graveyard building exists.
        if (graveyards.Count > 0)
        {
            // Only the first graveyard instance is used.
            Barracks graveyard = (graveyards[0] as Barracks);

            if (!EvalutionCondition)
            {
                if (ConditionComplete())
                {
                    Complete = true;
                    mObjectiveIndicator.TargetObject = null;
                }
                else if (mSelectBuilding == null || mSelectBuilding.CurrentSelection != graveyard)
                {
                    mObjectiveIndicator.TargetObject = graveyard.gameObject;

                    if (mObjective != null && mObjective.ObjectiveDestination.DestinationType != ObjectiveDestinationType.Building)
                    {
                        mObjective.ObjectiveDestination = new ObjectiveDestination(ObjectiveDestinationType.Building, "Graveyard", -1);
                    }
                }
                else if (false == ScriptManager.TrainingHud.gameObject.activeSelf)
                {
                    ScmTrainButton trainingButton = mSelectBuilding.SelectionContextMenu.GetComponentInChildren<ScmTrainButton>();
                    if (trainingButton != null)
                    {
                        mObjectiveIndicator.TargetObject = trainingButton.gameObject;
                    }
                }
                else
                {
                    if (mObjective != null && mObjective.ObjectiveDestination.DestinationType != ObjectiveDestinationType.UiContent)
                    {
                        mObjective.ObjectiveDestination = new ObjectiveDestination(ObjectiveDestinationType.UiContent, "CONTENT_UNIT_TRAINING_MENU", -1);
                    }

                    int unitsInReserves = World.Instance.AttackerReserves.GetTotalUnitsByName(mUnitName);
                    // Example: with mUnitCount 5, 2 queued and 1 in reserve, 3 < 5, so the unit
                    // button is targeted and finish training is disabled. At 3 queued plus 2 in
                    // reserve, the finish button is targeted and enabled.
                    if (graveyard.UnitCountInQueue(mUnitName) + unitsInReserves < mUnitCount)
                    {
                        ScriptManager.SetVolatileScriptVariable("UI_DisableFinishTrainingButton", 1);

                        UiUnitTrainingMenuButton button = ScriptManager.TrainingHud.GetTrainingMenuButton(mUnitName);
                        mObjectiveIndicator.TargetObject = button.gameObject;
                    }
                    else
                    {
                        ScriptManager.SetVolatileScriptVariable("UI_DisableFinishTrainingButton", 0);

                        mObjectiveIndicator.TargetObject = ScriptManager.TrainingHud.FinishTrainingButton.gameObject;
                    }
                }
            }
        }

        if (mShowIndicatorArrow == true)
        {
            ScriptManager.ShowIndicator(mObjectiveIndicator.TargetObject, false);
        }
    }

    private bool ConditionComplete()
    {
        // Only reserves count here, not units still in the training queue.
        return (World.Instance.AttackerReserves.GetTotalUnitsByName(mUnitName) >= mUnitCount);
    }
}
