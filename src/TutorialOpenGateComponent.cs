/*
 * Pauses the world and shows an advisor popup asking the player to open a gate. After the popup is
 * dismissed, it unpauses and waits until any of the four perimeter gates is opening or passable.
 * It then shows the end message and sets EvalutionCondition, which stops further checks so the end
 * message appears only once. End does nothing.
 */
using UnityEngine;

using TorviVia;

//  TutorialOpenGateComponent
//      called when the player is instructed to open a gate
public class TutorialOpenGateComponent : ScriptComponent
{
    private int mPoseId = 1; 

    public TutorialOpenGateComponent(ScriptArguments args) : base(args)
    {
        StartMsg = System.Convert.ToString(args.Args[0]);
        EndMsg = System.Convert.ToString(args.Args[1]);
        
        if (args.Args.Count > 2)
        {
            mPoseId = System.Convert.ToInt32(args.Args[2]);
        }
    }

    public override void Start()
    {
        ScriptManager.World.Pause();
        ScriptManager.ShowAdvisorPopup(Header, StartMsg, false, mPoseId, StartMessageClosedCallback, 0, true);
    }

    public override void Evaluate()
    {
        if (StartMessageDismissed && !EvalutionCondition)
        {
            // Checked on each call after dismissal, so the world is unpaused whenever EntityPause
            // is set.
            if (ScriptManager.World.EntityPause)
            {
                ScriptManager.World.Unpause();
            }

            if (ConditionComplete())
            {
                ScriptManager.ShowMessage(EndMsg, EndMessageClosedCallback);
                EvalutionCondition = true;
            }
        }
    }

    private bool ConditionComplete()
    {
        // Gates are tested North, South, East, then West, and the first gate that is opening or
        // passable skips the rest.
        return  (
                ScriptManager.World.PerimeterWall.GetGate(Direction.North).OpeningOrPassible ||
                ScriptManager.World.PerimeterWall.GetGate(Direction.South).OpeningOrPassible ||
                ScriptManager.World.PerimeterWall.GetGate(Direction.East).OpeningOrPassible ||
                ScriptManager.World.PerimeterWall.GetGate(Direction.West).OpeningOrPassible
            );
    }

    public override void End()
    {
    }
}
