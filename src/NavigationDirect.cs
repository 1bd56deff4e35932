/*
 * Sets an entity's next waypoint each time its destination changes. It aims straight at the
 * destination, or, for entities that treat some types as obstacles, at the point where the
 * PathFinder's direct path stops. With path debugging enabled, it also draws the waypoint and the
 * solution.
 */
using UnityEngine;
using TorviVia;

public class NavigationDirect : NavigationBase
{
    public NavigationDirect()
	{
	}

    public override void Update(EntityBase entity, float deltatime)
    {
        // Calculate waypoint if new destination.
        if (entity.EntityState.CurrentDestinationCell != entity.EntityState.PreviousDestinationCell)
        {
            // Recording the destination makes later updates skip this work until a new destination
            // is set.
            entity.EntityState.PreviousDestinationCell = entity.EntityState.CurrentDestinationCell;
			// By default the waypoint is the destination itself; this stands unless the obstacle
			// check below finds something.
			entity.EntityState.CurrentWaypointCell = entity.EntityState.CurrentDestinationCell;
			
            // Get DirectPathIsOK as to whether there are any EntityTypeDestructableOrImpassible in the way.
            if (entity.EntityState.HasDestructableOrImpassibleTypes())
            {
                // When the direct path does not return −1, the returned value is used as an index
                // into Solution.
                int count = entity.EntityState.PathFinder.GetDirectPath(entity.EntityState.CurrentCell, entity.EntityState.CurrentDestinationCell, PathFinder.HaltOnObstacle.Halt);

                // If valid then set waypoint to destination and early out.
                if (count != -1)
                {
                    PathNode pn0 = entity.EntityState.PathFinder.Solution[count];
                    PathNode pn1 = (entity.EntityState.PathFinder.Solution.Count > count + 1) ? entity.EntityState.PathFinder.Solution[count + 1] : null;

                    // With a parent, the waypoint is placed 1% of the way from the parent's centre
                    // toward pn0's centre. With centres at (2.5, 3.5) for the parent and (3.5,
                    // 3.5) for pn0, the waypoint is (2.51, 3.5).
                    if( pn0.Parent != null )
                    {
                        // Move towards cell center.
                        float delta = 0.01f;
                        
                        Vector2 c0 = pn0.GetCellCentre();
                        Vector2 c1 = pn0.Parent.GetCellCentre();
                        Vector2 d = c0 - c1;
                        
                        entity.EntityState.CurrentWaypointCell = c1 + d * delta;
                    }
                    else if( pn1 != null)
                    {
                        // With no parent, the next node's centre is used. With no next node
                        // either, the waypoint is the current cell, so the entity stays where it
                        // is.
                        entity.EntityState.CurrentWaypointCell = pn1.GetCellCentre();
                    }
                    else
                    {
                        entity.EntityState.CurrentWaypointCell = entity.EntityState.CurrentCell;
                    }
                }
            }

            // The debug lines are drawn only on updates where the destination changed: green from
            // the entity to the waypoint for 1 second, red along each solution segment for 0.5
            // seconds.
            if (DebugLineManager.sPathfinder.DirectNavigation)
            {
                Debug.DrawLine(World.GetInstance().GridToWorldPosition(entity.EntityState.CurrentCell),
                               World.GetInstance().GridToWorldPosition(entity.EntityState.CurrentWaypointCell),
                                Color.green, 1f, false);

                for (int i = 0; i < entity.EntityState.PathFinder.Solution.Count; ++i)
                {
                    // The first segment starts at the entity's own cell rather than at a node
                    // centre.
                    Vector2 nodeStart = (i == 0) ? entity.EntityState.CurrentCell : entity.EntityState.PathFinder.Solution[i-1].GetCellCentre();
                    Vector2 nodeEnd   = entity.EntityState.PathFinder.Solution[i].GetCellCentre();

                    Vector3 nodeStartPos = World.GetInstance().GridToWorldPosition(nodeStart);
                    Vector3 nodeEndPos = World.GetInstance().GridToWorldPosition(nodeEnd);

                    Debug.DrawLine(nodeStartPos, nodeEndPos, Color.red, 0.5f, false);
                }
            }
        }
    }
	
    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
        // Leaving this agent shuts the PathFinder down.
        entity.EntityState.PathFinder.ShutDown();
    }
}
