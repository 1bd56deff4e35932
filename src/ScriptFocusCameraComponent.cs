/*
 * Pans and zooms the camera to an entity chosen by a name prefix from the script arguments. It
 * reuses the base class's pan, popup and completion logic, but supplies a target point that moves
 * with the entity. Start runs the lookup, and Evaluate retries it every tick until a target is
 * found. After that, Evaluate advances the pan, shows an indicator on the target once the pan
 * finishes or at once if the camera began close, and completes when the pan time has elapsed and
 * the start message was dismissed. The lookup searches entity groups in a fixed priority order and
 * then picks the collected match closest to the current camera position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

public class ScriptFocusCameraComponent : ScriptFocusCameraPointComponent
{
    // Horde units at or above this altitude are not focused on.
    public static readonly float SCRIPT_FOCUS_CAMERA_MAX_ALTITUDE = 10.0f;

    /// <summary>
    /// Matched with StartsWith against entity definition names; "PowerupGiver" makes horde matching
    /// use the IsPowerupGiver flag instead, and "Gate" enables the mission gate fallback.
    /// </summary>
    private string mEntityType;
    private EntityBase mTarget;
    /// <summary>
    /// When set, a target outside the perimeter wall is rejected, so Evaluate keeps calling
    /// FindTarget until a match lies inside.
    /// </summary>
    private bool mWaitForInsideWalls;
    private bool mIsVignetteEnabled;
    /// <summary>
    /// Set when the camera starts within one world unit of the target, so the indicator can appear
    /// before the pan fraction reaches 1.
    /// </summary>
    private bool mIsCloseEnoughForImmediateVignette;
    private bool mFocusPowerupGiver;

    public ScriptFocusCameraComponent(ScriptArguments args) : base(args)
    {
    }

    protected override void ParseParams(ScriptArguments args)
    {
        // Argument layout is 0 entity type and 1 transition seconds, then optional 2
        // wait-inside-walls, 3 start message, 4 keep popup open, 5 pose id and 6 overlay mode.
        mEntityType = System.Convert.ToString(args.Args[0]);
        if (mEntityType == "PowerupGiver") 
        {
            mFocusPowerupGiver = true;
        }
        mTransitionTime = System.Convert.ToSingle(args.Args[1]);
        if (args.Args.Count > 2) mWaitForInsideWalls = System.Convert.ToBoolean(args.Args[2]);
        if (args.Args.Count > 3) StartMsg = System.Convert.ToString(args.Args[3]);
        if (args.Args.Count > 4) mLeavePopupWindowOpenForNextComponent = System.Convert.ToBoolean(args.Args[4]);
        if (args.Args.Count > 5) mPoseId = System.Convert.ToInt32(args.Args[5]);
        if (args.Args.Count > 6)
        {
            // Unlike the base class's boolean, argument 6 is a string here; "scrim" or "vignette"
            // turns one on, and any other value leaves both off.
            mIsScrimEnabled = System.Convert.ToString(args.Args[6]) == "scrim";
            mIsVignetteEnabled = System.Convert.ToString(args.Args[6]) == "vignette";
        }
    }

    public override void Start()
    {
        // The base Start is not called, so the popup, pause and pan begin only once FindTarget
        // succeeds.
        FindTarget();
    }

    protected override Vector3 GetCameraPoint()
    {
        // Reads the target's live state on each call, so the pan follows a moving unit; x comes
        // from CurrentCell, y from CenterCell, each plus the render offset, at the target's
        // altitude.
        return ScriptManager.World.GridToWorldPosition(
                mTarget.EntityState.CurrentCell.x + mTarget.EntityState.RenderOffset.x,
                mTarget.EntityState.CenterCell.y + mTarget.EntityState.RenderOffset.y,
                mTarget.EntityState.Altitude);
    }

    public override void Evaluate()
    {
        // While no entity matches, nothing else happens this tick and the lookup is retried on the
        // next one.
        if (mTarget == null)
            FindTarget();
        else
        if (mTarget != null)
        {
            float cameraProgress = UpdateCameraPan();

            if (EvalutionCondition==false)
            {
                // The indicator is only shown when a start message was given.
                if (StartMsg.Length > 0) 
                {
                    // ShowIndicator is called again on every tick once this holds, until
                    // completion hides it.
                    if (mIsCloseEnoughForImmediateVignette || cameraProgress >= 1.0f)
                        ScriptManager.ShowIndicator(mTarget.gameObject, mIsVignetteEnabled);
                }

                if (ConditionComplete()) 
                {
                    Complete=true;
                    EvalutionCondition=true;
                    ScriptManager.HideIndicator();
                }
            }
        }
    }

    private void FindTarget()
    {
        // Matches are gathered so the closest can be picked later, while mTarget holds the latest
        // match and acts as the found-anything flag for the fallback groups below.
        var potentialTargets = new List<EntityBase>();

        // Find the attacker troops of this type.
        foreach (var entityRef in ScriptManager.World.AttackerTroops.Units)
        {
            if (entityRef.EntityDefinition.Name.StartsWith(mEntityType))
            {
                mTarget = entityRef;
                potentialTargets.Add(entityRef);
            }
        }
        
        // Find the defender troops of this type.
        foreach (var entityRef in ScriptManager.World.DefenderTroops.Units)
        {
            if (entityRef.EntityDefinition.Name.StartsWith(mEntityType))
            {
                mTarget = entityRef;
                potentialTargets.Add(entityRef);
            }
        }
        // Find the townsfolk of this type.
        if (!mTarget)
        {
            foreach (var entityRef in ScriptManager.World.Townsfolk.Units)
            {
                if (entityRef.EntityDefinition.Name.StartsWith(mEntityType))
                {
                    mTarget = entityRef;
                    potentialTargets.Add(entityRef);
                }
            }
        }
        // Find the horde units of this type that are attacking.
        if (!mTarget)
        {
            foreach (var entityRef in ScriptManager.World.Horde.Units)
            {
                // In PowerupGiver mode any horde unit flagged as a powerup giver matches, whatever
                // its name.
                bool typeMatch = mFocusPowerupGiver ? entityRef.EntityState.IsPowerupGiver : entityRef.EntityDefinition.Name.StartsWith(mEntityType);
                if (typeMatch)
                {
                    // Both horde passes skip units at altitude 10 or higher.
                    if (entityRef.EntityState.Altitude < SCRIPT_FOCUS_CAMERA_MAX_ALTITUDE)
                    {
                        // The first horde pass only takes units whose current strategy agent is
                        // one of these four; the next pass falls back to any low-flying match.
                        if ((entityRef.EntityState.AgentStrategy.CurrentAgentID == (int)StrategyAgent.STRATEGY_ENRAGED) ||
                            (entityRef.EntityState.AgentStrategy.CurrentAgentID == (int)StrategyAgent.STRATEGY_ENRAGED_HEALER) ||
                            (entityRef.EntityState.AgentStrategy.CurrentAgentID == (int)StrategyAgent.STRATEGY_ENRAGED_FIREMAN) ||
                            (entityRef.EntityState.AgentStrategy.CurrentAgentID == (int)StrategyAgent.STRATEGY_BIKERZOMBIE))
                        {
                            mTarget = entityRef;
                            potentialTargets.Add(entityRef);
                        }
                    }
                }
            }
        }
        // Find any horde units of this type.
        if (!mTarget)
        {
            foreach (var entityRef in ScriptManager.World.Horde.Units)
            {
                bool typeMatch = mFocusPowerupGiver ? entityRef.EntityState.IsPowerupGiver : entityRef.EntityDefinition.Name.StartsWith(mEntityType);
                if (typeMatch)
                {
                    if (entityRef.EntityState.Altitude < SCRIPT_FOCUS_CAMERA_MAX_ALTITUDE)
                    {
                            mTarget = entityRef;
                            potentialTargets.Add(entityRef);
                    }
                }
            }
        }

        // Focus the gate in the direction of the dispatched mission.
        if (!mTarget && mEntityType == "Gate" && ScriptManager.BuildMode.ActiveMission.CurrentPhase == MissionState.Phase.Dispatched)
        {
            // Reached only with no earlier match, so potentialTargets is empty and the gate is
            // used as is, with no closest-choice step.
            TorviVia.Direction key = ScriptManager.BuildMode.ActiveMission.Direction;
            Gate gate = ScriptManager.World.PerimeterWall.GetGate(key);
            mTarget = gate;
        }

        // Find the buildings of this type.
        if (!mTarget)
        {
            foreach (var entityRef in ScriptManager.BuildingList.Buildings)
            {
                if (entityRef.EntityDefinition.Name.StartsWith(mEntityType))
                {
                    mTarget = entityRef;
                    potentialTargets.Add(entityRef);
                }
            }
        }

        // Only the current mTarget is checked; clearing it also skips the closest-choice step and
        // the pan, so the whole lookup reruns on the next Evaluate.
        if (mTarget && mWaitForInsideWalls && !ScriptManager.World.PerimeterWall.IsPointInsideWall(mTarget.EntityState.CurrentCell))
        {
            mTarget =   null;
        }

        //  go through all possible targets save the closest to the current camera location
        if (mTarget != null && potentialTargets.Count > 0)
        {
            EntityBase   target = mTarget;
            // Starts from the latest match's distance, and a candidate replaces it only if
            // strictly closer and, when waiting for walls, inside the wall; with squared distances
            // 25 and 9, the one at 9 wins.
            float	closestSquared = (mCameraClickAndDrag.Position - target.gameObject.transform.position).sqrMagnitude;
            foreach (EntityBase t in potentialTargets)
            {
                if ((!mWaitForInsideWalls || ScriptManager.World.PerimeterWall.IsPointInsideWall(t.EntityState.CurrentCell)) &&
                    (mCameraClickAndDrag.Position - t.gameObject.transform.position).sqrMagnitude < closestSquared)
                {
                    target = t;
                    closestSquared = (mCameraClickAndDrag.Position - t.gameObject.transform.position).sqrMagnitude;
                }
            }
            mTarget = target;
        }

        if (mTarget)
        {
            StartCameraPan();

            Vector3 targetPos = GetCameraPoint();
            // Both z values are forced to -100, so the closeness test compares only x and y,
            // matching what UpdateCameraPan does.
            targetPos.z = mCameraStartPosition.z = -100f;
            if (((targetPos - mCameraStartPosition).sqrMagnitude <= 1f))
            {
                mIsCloseEnoughForImmediateVignette = true;
                // A nearby target shortens the pan, for example from 2 seconds to 1.
                mTransitionTime /= 2 ;
            }
        }
    }
}
