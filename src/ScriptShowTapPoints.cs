/*
 * Moves the movement indicator along a path of grid cells converted to world positions, placing a
 * reticle at each point interval, until a completion condition holds. The constructor reads cell
 * pairs from the arguments, starting at GetPointsArgsOffset. Start shows the indicator and
 * subscribes to its events, Evaluate polls ConditionComplete, and End hides the indicator,
 * restores its speed and unsubscribes. Derived classes change the argument offset and the
 * completion test.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

/// <summary>
/// Component that moves the coach mark from world point to world point.
/// </summary>
class ScriptShowTapPoints : ScriptComponent
{
    /// <summary>
    /// Shared with derived classes, which start and end looping on it.
    /// </summary>
    protected UiMovementIndicator mMovementIndicator;
    protected List<Vector3> mPointList;
    /// <summary>
    /// Set by the MovementCompleted event; this is the default completion test.
    /// </summary>
    protected bool mMovementComplete;

    public ScriptShowTapPoints(ScriptArguments args) : base(args)
    {
        mPointList = new List<Vector3>();
        World world = World.Instance;
        int count = args.Args.Count;

        // GetPointsArgsOffset is virtual and is called in the constructor, so a derived override
        // runs before the derived constructor body.
        for (int i = GetPointsArgsOffset(); i < count; i += 2)
        {
            // A trailing unpaired value is ignored: arguments (3, 4, 7) give one point, from cell
            // (3, 4).
            if (i + 1 < count)
            {
                float cellX = Convert.ToSingle(args.Args[i]);
                float cellY = Convert.ToSingle(args.Args[i + 1]);
                mPointList.Add(world.GridToWorldPosition(new Vector2(cellX, cellY)));
            }
        }

        mMovementIndicator = ScriptManager.MovementIndicator;
    }

    public override void Start()
    {
        if (null != mMovementIndicator)
        {
            // Speed is 2 while the path shows; End sets it back to 1.
            mMovementIndicator.Speed = 2f;

            mMovementIndicator.Show(mPointList, UiMovementIndicator.MovementIndicatorTargetType.World);
            mMovementIndicator.MovementCompleted += new UiMovementIndicator.MovementCompletedEventHandler(MovementIndicator_MovementCompleted);
            mMovementIndicator.PointIntervalReached += new UiMovementIndicator.PointIntervalReachedEventHandler(MovementIndicator_PointIntervalReached);
        }
    }

    public override void Evaluate()
    {
        if (ConditionComplete())
        {
            Complete = true;
        }
    }

    public override void End()
    {
        if (null != mMovementIndicator)
        {
            mMovementIndicator.Hide();

            mMovementIndicator.Speed = 1f;

            // Removing a newly built delegate works because delegates on the same method and
            // target compare equal.
            mMovementIndicator.PointIntervalReached -= new UiMovementIndicator.PointIntervalReachedEventHandler(MovementIndicator_PointIntervalReached);
            mMovementIndicator.MovementCompleted -= new UiMovementIndicator.MovementCompletedEventHandler(MovementIndicator_MovementCompleted);
        }
    }

    /// <summary>
    /// Child classes can override the logic for when we determine the whole coach mark sequence is done.  By
    /// default it just looks to see if the movement is complete.
    /// </summary>
    protected virtual bool ConditionComplete()
    {
        return mMovementComplete;
    }

    protected virtual int GetMinimumArgsCount()
    {
        return 2;
    }

    protected virtual int GetPointsArgsOffset()
    {
        return 0;
    }

    protected void MovementIndicator_MovementCompleted(UiMovementIndicator sender)
    {
        mMovementComplete = true;
    }

    protected void MovementIndicator_PointIntervalReached(UiMovementIndicator sender, Vector3 worldPosition)
    {
        GameObject go = World.Instance.VFX.CreatePlacementReticle();
        go.transform.position = worldPosition;
    }
}
