/*
 * Runs a movable road intersection inside a terrain quadrant. While the intersection is selected,
 * it tints that quadrant's east-west and north-south roads green or red according to the
 * quadrant's validity checks, and it limits dragging to one axis. SetMovementClamps picks the axis
 * from the grabbed cell, UpdateFeedback reads the clamp flags, and GetClampedPosition applies them
 * while keeping the intersection away from the quadrant edges. mQuadrant is looked up lazily in
 * UpdateActive, so the tint and selection helpers depend on the building having been active at
 * least once.
 */
using UnityEngine;

public class Intersection : BuildingBase
{
    private Quadrant mQuadrant;
    private bool mClampXMovement = false;
    private bool mClampYMovement = false;

    private readonly int MIN_DISTANCE_FROM_WALLS = 8;
    
    override public void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);
        base.UpdatePosition();
        // Intersections are excluded from targeting.
        EntityState.IsTargetable = false;
    }

    override public void UpdateEntity()
    {
        switch (BuildingState)
        {
            case TorviVia.BuildingState.State_Construction:
                UpdateConstruction();

                // Agents are updated here only during construction; the active and destroyed
                // states skip them.
                float deltaTime = World.DeltaTime;
                EntityState.UpdateAgents(this, deltaTime);
                break;

            case TorviVia.BuildingState.State_Active:
                UpdateActive();
                break;

            case TorviVia.BuildingState.State_Destroyed:
                UpdateDestroyed();
                break;
        }
    }

    override protected void UpdateActive()
    {
        if (mQuadrant == null)
        {
            mQuadrant = World.Instance.Terrain.GetQuadrant(EntityState.CurrentCell, false);
        }
        UpdatePosition();
        UpdateFeedback();
    }
    public void UpdateFeedback()
    {
        // Tints apply only while this intersection is the current selection.
        if (SelectBuilding != null && (SelectBuilding.CurrentSelection == this))
        {
            // When Y is not clamped the east-west road row can move, so that row gets the feedback
            // tint.
            if (!ClampYMovement)
            {
                Color ewTint = mQuadrant.IsEWRoadValid() ? Color.green : Color.red;

                foreach (Road road in mQuadrant.Roads)
                {
                    if (road.Cell.y == mQuadrant.CurrentEWRoadPos)
                    {
                        road.Tint(ewTint);
                    }
                }

                mQuadrant.IntersectionChildEW.Tint(ewTint);
            }
            

            if (!ClampXMovement)
            {
                Color nsTint = mQuadrant.IsNSRoadValid() ? Color.green : Color.red;

                foreach (Road road in mQuadrant.Roads)
                {
                    if (road.Cell.x == mQuadrant.CurrentNSRoadPos)
                    {
                        road.Tint(nsTint);
                    }
                }

                mQuadrant.IntersectionChildNS.Tint(nsTint);
            }
        }
    }

    private void ClearTints()
    {
        foreach (Road road in mQuadrant.Roads)
        {
            road.Tint(Color.white);
        }
        mQuadrant.IntersectionChildNS.Tint(Color.white);
        mQuadrant.IntersectionChildEW.Tint(Color.white);
    }

    /// <summary>
    /// Treats a cell as a hit when its row is CurrentEWRoadPos or the next one, or its column is
    /// CurrentNSRoadPos or the next one; the int casts truncate fractional cells.
    /// </summary>
    public bool GetFuzzySelection(Vector2 cell)
    {
        //ew
        if ((mQuadrant.CurrentEWRoadPos == (int)cell.y) || (mQuadrant.CurrentEWRoadPos + 1 == (int)cell.y))
        {
            return true;
        }
        //ns
        else if ((mQuadrant.CurrentNSRoadPos == (int)cell.x) || (mQuadrant.CurrentNSRoadPos + 1 == (int)cell.x))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Grabbing the east-west rows fixes X, so the drag moves that road vertically, and grabbing
    /// the north-south columns fixes Y. The east-west test comes first, so a cell on both locks X.
    /// Example: CurrentEWRoadPos 20 and cell (35,21) lock X.
    /// </summary>
    public void SetMovementClamps( Vector2 cell)
    {
        // The reset applies to this instance, while the new flag is set on
        // mQuadrant.IntersectionBuilding.
        ClampXMovement = false;
        ClampYMovement = false;

        if ((mQuadrant.CurrentEWRoadPos == (int)cell.y) || (mQuadrant.CurrentEWRoadPos + 1 == (int)cell.y))
        {
            mQuadrant.IntersectionBuilding.ClampXMovement = true;
        }
        else if ((mQuadrant.CurrentNSRoadPos == (int)cell.x) || (mQuadrant.CurrentNSRoadPos + 1 == (int)cell.x))
        {
            mQuadrant.IntersectionBuilding.ClampYMovement = true;
        }
    }

    public override bool OnSelected()
    {
        return true;
    }

    public override void OnDeselected()
    {
        // Deselecting clears both locks and returns every road in the quadrant and both child
        // pieces to white.
        ClampXMovement = false;
        ClampYMovement = false;
        ClearTints();
    }

    public override Vector2 GetClampedPosition(Vector2 inCell)
    {
        int intersectionMinDistanceFromWalls = MIN_DISTANCE_FROM_WALLS;
        
        // With the bunker at level 1, or the DisableIntersectionMovement script variable nonzero,
        // the intersection stays at its current cell.
        if (World.Instance.Bunker.Level == 1 || World.Instance.ScriptManager.GetScriptVariable("DisableIntersectionMovement") != 0)
        {
            return EntityState.CurrentCell;
        }
        
        Vector2 position = inCell;

        if (mClampXMovement)
        {
            position.x = EntityState.CurrentCell.x;
        }
        
        if (mClampYMovement)
        {
            position.y = EntityState.CurrentCell.y;
        }

        // A coordinate within MIN_DISTANCE_FROM_WALLS - 1 of an edge snaps to exactly
        // MIN_DISTANCE_FROM_WALLS from it. Example: with origin x 0, size x 64 and width 2, x 3
        // becomes 8 and x 60 becomes 54, while 7.5 and 54.5 pass unchanged.
        Quadrant quadrant = World.Terrain.GetQuadrant(EntityState.CurrentCell, false);
        
        if (position.x <= quadrant.Origin.x + (intersectionMinDistanceFromWalls - 1))
        {
            position.x = quadrant.Origin.x + intersectionMinDistanceFromWalls;
        }

        if (position.x >= quadrant.Origin.x + quadrant.Size.x - EntityDefinition.Width - (intersectionMinDistanceFromWalls - 1))
        {
            position.x = quadrant.Origin.x + quadrant.Size.x - EntityDefinition.Width - intersectionMinDistanceFromWalls;
        }

        if (position.y <= quadrant.Origin.y + (intersectionMinDistanceFromWalls - 1))
        {
            position.y = quadrant.Origin.y + intersectionMinDistanceFromWalls;
        }

        if (position.y >= quadrant.Origin.y + quadrant.Size.y - EntityDefinition.Height - (intersectionMinDistanceFromWalls - 1))
        {
            position.y = quadrant.Origin.y + quadrant.Size.y - EntityDefinition.Height - intersectionMinDistanceFromWalls;
        }

        return position;
    }

    public bool ClampYMovement
    {
        set
        {
            mClampYMovement = value;
        }

        get
        {
            return mClampYMovement;
        }
    }

    public bool ClampXMovement
    {
        set
        {
            mClampXMovement = value;
        }

        get
        {
            return mClampXMovement;
        }
    }
}
