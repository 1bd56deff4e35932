using System;
using TorviVia;
using UnityEngine;

/// <summary>
/// A gate of the perimeter wall. Opening and closing play the gate's sprite frames one per update
/// (first frame shut, last frame open); the gate lets units through only once fully open, and
/// blocks them again as soon as it starts closing. Its jump point lets units leap over it.
/// </summary>
public class Gate : BuildingBase
{
    public delegate void GateOpenedEventHandler(Gate sender, EventArgs e);

    /// <summary>
    /// Raised when the gate starts to open, from within OpenGate.
    /// </summary>
    public event GateOpenedEventHandler GateOpened;

    private enum GatePhase
    {
        Closed,
        Opening,
        Open,
        Closing,
    }

    private const string GATE_NAME_PREFIX = "Gate ";
    private const float JUMP_POINT_DISTANCE = 2.0f;
    private const float JUMP_POINT_RADIUS = 1.0f;

    private GatePhase mPhase = GatePhase.Closed;
    private JumpPoint mJumpPoint;

    /// <summary>
    /// The side of the town the gate faces, from its name ("Gate South" and so on).
    /// </summary>
    public Direction Direction
    {
        get { return DirectionUtil.StringToDirection(EntityDefinition.Name.Replace(GATE_NAME_PREFIX, string.Empty)); }
    }

    public bool IsClosed
    {
        get { return mPhase == GatePhase.Closed; }
    }

    public bool IsOpen
    {
        get { return mPhase == GatePhase.Open; }
    }

    public bool IsAnimating
    {
        get { return mPhase == GatePhase.Opening || mPhase == GatePhase.Closing; }
    }

    public bool Passible
    {
        get { return mPhase == GatePhase.Open; }
    }

    public bool OpeningOrPassible
    {
        get { return mPhase == GatePhase.Opening || mPhase == GatePhase.Open; }
    }

    public bool ClosingAndImpassible
    {
        get { return mPhase == GatePhase.Closing; }
    }

    /// <summary>
    /// Switches the jump point over this gate on or off; it is made on first use.
    /// </summary>
    public bool JumpPointsActive
    {
        set
        {
            if (mJumpPoint == null)
            {
                Vector2 outward = DirectionUtil.GetUnitVector(Direction) * JUMP_POINT_DISTANCE;
                Vector2 inside = EntityState.EntranceCell - outward;
                Vector2 outside = EntityState.EntranceCell + outward;
                mJumpPoint = new JumpPoint(this, new Vector2(Mathf.Floor(inside.x), Mathf.Floor(inside.y)),
                                           new Vector2(Mathf.Floor(outside.x), Mathf.Floor(outside.y)), JUMP_POINT_RADIUS);
                mWorld.JumpPointManager.RegisterJumpPoint(mJumpPoint);
                mWorld.NavigationGrid.RequestRefresh(this, ChangeType.Addition);
            }
            mJumpPoint.Active = value;
            // Paths may cross a shut gate while its jump point carries units over it.
            if (!Passible)
            {
                SetPassible(value);
            }
        }
    }

    /// <summary>
    /// Starts opening a closed or closing gate; an open or opening gate is left as it is.
    /// </summary>
    public void OpenGate()
    {
        if (mPhase == GatePhase.Closed || mPhase == GatePhase.Closing)
        {
            mPhase = GatePhase.Opening;

            if (GateOpened != null)
            {
                GateOpened(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Starts closing an open or opening gate; it is impassible from now on.
    /// </summary>
    public void CloseGate()
    {
        if (mPhase == GatePhase.Open || mPhase == GatePhase.Opening)
        {
            bool wasPassible = Passible;
            mPhase = GatePhase.Closing;

            if (wasPassible)
            {
                SetPassible(false);
            }
        }
    }

    public override void UpdateEntity()
    {
        base.UpdateEntity();

        if (mPhase == GatePhase.Opening)
        {
            if (SpriteState.GetCurrentFrame() < SpriteState.GetNumSpriteIndices() - 1)
            {
                SpriteState++;
            }
            else
            {
                mPhase = GatePhase.Open;
                SetPassible(true);
            }
        }
        else if (mPhase == GatePhase.Closing)
        {
            if (SpriteState.GetCurrentFrame() > 0)
            {
                SpriteState--;
            }
            else
            {
                mPhase = GatePhase.Closed;
            }
        }
    }

    public override void OnDestroy()
    {
        if (mJumpPoint != null)
        {
            mWorld.JumpPointManager.UnregisterJumpPoint(mJumpPoint);
            mJumpPoint = null;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// A passible gate leaves no mark on the navigation grid; the grid is refreshed with the gate as
    /// the source, so pathing units can react to it.
    /// </summary>
    private void SetPassible(bool passible)
    {
        EntityState.IsTraversalCostEnabled = !passible;
        mWorld.NavigationGrid.RequestRefresh(this, ChangeType.Modification);
    }
}
