using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared pathfinding navigation: decides when to recalculate a route, keeps the solution list
/// trimmed to the next waypoint, and feeds the waypoint cell to movement.
/// </summary>
public class NavigationPathfindingBase : NavigationBase
{
    protected BuildingList mBuildingList;
    protected NavigationGrid mNavigationGrid;
    protected World mWorld;
    protected int FramesPerUpdate = 1;

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);

        if (mNavigationGrid == null)
        {
            mNavigationGrid = World.GetInstance().NavigationGrid;
        }

        if (mBuildingList == null)
        {
            mBuildingList = World.GetInstance().BuildingList;
        }

        if (mWorld == null)
        {
            mWorld = World.GetInstance();
        }

        // Fixed at 2 on every Enter, so IsUpdateFrame sees priorities cycle 0..3 and recalculation
        // checks run at most once every four frames per entity.
        FramesPerUpdate = 2;
        // Seeding the priority from the ID spreads entities across frames; with 2, even IDs start
        // at 0 and odd IDs at 1, so they do not all recalculate on the same frame.
        entity.EntityState.PathFinderPriority = (int)entity.ID % FramesPerUpdate;

        // Marks the entity as current with the grid as it is now, so earlier grid changes do not
        // trigger a recalculation on the first update.
        entity.EntityState.PathGridUpdateTime = mNavigationGrid.LastChangeInfo.UpdateFrame;
        mNavigationGrid.PathFindingScheduler.Add(entity);
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);

        // The entity is taken out of the scheduler before its path finder is shut down.
        mNavigationGrid.PathFindingScheduler.Remove(entity);
        entity.EntityState.PathFinder.ShutDown();
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        // Recalculation is throttled by IsUpdateFrame, but UpdatePath below runs every frame while
        // no solution exists.
        if (IsUpdateFrame(entity))
        {
            bool forceWithoutOptimizations = false;
            if (ShouldRecalculatePath(entity, out forceWithoutOptimizations))
            {
                try {
                    // An exception here is swallowed, and OnRecalculatePathSuccessful is then
                    // skipped, so PathGridUpdateTime stays old and the check repeats on a later
                    // update frame.
                    FindPath(entity, forceWithoutOptimizations);
                    OnRecalculatePathSuccessful(entity);
                } catch (System.Exception ex) {
                }
            }
        }

        if (ShouldUpdatePathFinding(entity))
        {
            try {
                UpdatePath(entity);
            } catch (System.Exception ex) {
            }
        }

        // A non-empty solution drives the waypoint; an empty one falls back to the centre of the
        // current cell below.
        if (entity.EntityState.PathFinder.Solution.Count > 0)
        {
            #region [DEBUG]
            if (DebugLineManager.sPathfinder.PathfinderSolution)
            {
                for (int x = 0; x < entity.EntityState.PathFinder.Solution.Count; x++)
                {
                    Vector2 rNodeFrom = entity.EntityState.CurrentCell;
                    if (x > 0)
                    {
                        rNodeFrom = entity.EntityState.PathFinder.Solution[x - 1].GetCellCentre();
                    }

                    Vector2 rNodeTo = entity.EntityState.PathFinder.Solution[x].GetCellCentre();

                    Vector3 vFrom = mWorld.GridToWorldPosition(rNodeFrom);
                    Vector3 vTo = mWorld.GridToWorldPosition(rNodeTo);

                    UnityEngine.Debug.DrawLine(vFrom, vTo, UnityEngine.Color.red, 0, false);

                    UnityEngine.Debug.DrawLine(vTo + new Vector3(0.5f, 0.5f, 0.0f), vTo + new Vector3(-0.5f, -0.5f, 0.0f), UnityEngine.Color.yellow, 0, false);
                    UnityEngine.Debug.DrawLine(vTo + new Vector3(-0.5f, 0.5f, 0.0f), vTo + new Vector3(0.5f, -0.5f, 0.0f), UnityEngine.Color.yellow, 0, false);
                }
            }
            #endregion

            // Waypoint skipping is opt-in through CanSkipNextWaypoint; the base version always
            // returns false.
            if (entity.EntityState.AtWaypoint() || CanSkipNextWaypoint(entity))
            {
                // The last node is never removed, so Solution[0] stays valid after RemoveAt.
                if (entity.EntityState.PathFinder.Solution.Count > 1)
                {
                    PathNode node = entity.EntityState.PathFinder.Solution[0];
                    EntityType entityType = mWorld.NavigationGrid.EntityTypeGrid.GridValue(node.X, node.Y);
                    // A node on a destructible, non-ignored cell is kept as the waypoint so the
                    // entity stops there instead of passing through it.
                    if (!entity.EntityState.IsTypeDestructableAndNotIgnored(entityType))
                    {
                        entity.EntityState.PathFinder.Solution.RemoveAt(0);
                        entity.EntityState.CurrentWaypointCell = entity.EntityState.PathFinder.Solution[0].GetCellCentre();
                        if (DebugLog.Instance.EnableVerboseReplayLogging)
                        {
                        }
                    }
                }
                else
                {
                    // last node in solution list
                    // It is possible that the final destination of the path finder is different than current destination cell
                    // This generally happens when the current destination cell is considered impassible. In this case we
                    // will simply use the center of the last cell that the entity can reach instead of the destination entity
                    Vector2 destinationAtLastCell = entity.EntityState.PathFinder.FinalDestination;
                    // When the path ends at the requested cell, use that exact position rather
                    // than the path finder's cell centre.
                    if (GridUtils.AreCellsEquivalent(destinationAtLastCell, entity.EntityState.CurrentDestinationCell))
                    {
                        entity.EntityState.CurrentWaypointCell = entity.EntityState.CurrentDestinationCell;
                    }
                    else
                    {
                        entity.EntityState.CurrentWaypointCell = destinationAtLastCell;
                    }
                }
            }
        }
        else
        {
            #region [DEBUG]
            if (DebugLineManager.sPathfinder.PathfinderSolution)
            {
                Vector3 vFrom = mWorld.GridToWorldPosition(entity.EntityState.CurrentCell);
                Vector3 vTo = mWorld.GridToWorldPosition(entity.EntityState.CurrentDestinationCell);

                UnityEngine.Debug.DrawLine(vFrom, vTo, UnityEngine.Color.yellow, 0, false);
            }
            #endregion

            // fallback case
            // Revert back into center of own cell instead of stopping in borderline of cells
            entity.EntityState.CurrentWaypointCell = entity.EntityState.CurrentCell;
            if (DebugLog.Instance.EnableVerboseReplayLogging)
            {
            }
        }
    }

    /// <summary>
    /// Returns true when the entity may drop Solution[0] before reaching it.
    /// </summary>
    protected virtual bool CanSkipNextWaypoint(EntityBase entity)
    {
        // skipping waypoints is opt-in, regardless of strategy... strategies can overwrite this behavior
        return false;
    }

    /// <summary>
    /// Builds a straight path when nothing blocks the direct line, and otherwise runs a full
    /// search, which may finish over later frames through UpdatePath.
    /// </summary>
    public void FindPath(EntityBase entity, bool forceWithoutOptimizations = false)
    {
        EntityState entityState = entity.EntityState;
        // Stores the destination this path is being built for before any path-finder call.
        entityState.PreviousDestinationCell = entityState.CurrentDestinationCell;

        PathFinder.ObstacleType blockingObstacles = PathFinder.ObstacleType.CostChange | PathFinder.ObstacleType.Destructible | PathFinder.ObstacleType.Impassible;
        // A cost change counts as blocking too, so a straight path is used only across cells of
        // equal cost.
        bool obstacleExists = entityState.PathFinder.SafeGetObstaclesInDirectPath(entityState.CurrentCell, entityState.CurrentDestinationCell, blockingObstacles) != PathFinder.ObstacleType.None;

        if (!obstacleExists)
        {
            entityState.PathFinder.GetDirectPath(entityState.CurrentCell, entityState.CurrentDestinationCell);

            // GetDirectPath is relied on to leave at least one node, since Solution[0] is read
            // without a count check.
            PathNode firstNode = entityState.PathFinder.Solution[0];
            // The first node is dropped only when another one follows, so the list never becomes
            // empty here.
            if (entityState.PathFinder.Solution.Count > 1 &&
                GridUtils.AreCellsEquivalent(firstNode.GetCell(), entityState.CurrentCell)) // destinations at different cost energy level should still path to middle of current cell
            {
                entityState.PathFinder.Solution.RemoveAt(0);
            }

            entityState.CurrentWaypointCell = entityState.PathFinder.Solution[0].GetCellCentre();
            if (DebugLog.Instance.EnableVerboseReplayLogging)
            {
            }
        }
        else
        {
            entityState.PathFinder.FindPath(entityState.CurrentDestinationCell, entityState.TargetEntity, forceWithoutOptimizations);
        }
    }

    public void UpdatePath(EntityBase entity)
    {
        // The waypoint changes only when UpdatePath reports a new solution.
        if (entity.EntityState.PathFinder.UpdatePath())
        {
            entity.EntityState.CurrentWaypointCell = entity.EntityState.PathFinder.Solution[0].GetCellCentre();

            if (DebugLog.Instance.EnableVerboseReplayLogging)
            {
            }
        }
    }

    /// <summary>
    /// Decides whether to search again. Checks are ordered by priority: an explicit refresh
    /// request, then a new destination, then grid changes since PathGridUpdateTime.
    /// </summary>
    protected virtual bool ShouldRecalculatePath(EntityBase entity, out bool forceNoOptimizations)
    {
        bool shouldRecalculatePath = false;
        forceNoOptimizations = false;

        bool inDestructable = entity.EntityState.IsTypeDestructableOrImpassible(mNavigationGrid.EntityTypeGrid.GridValue(Mathf.FloorToInt(entity.EntityState.CurrentCell.x), Mathf.FloorToInt(entity.EntityState.CurrentCell.y)));
        // No recalculation while standing in a destructible or impassible cell, because the search
        // would start from a blocked cell.
        if (inDestructable)
        {
            return false;
        }

        if (entity.EntityState.PathRefreshRequested)
        {
            entity.EntityState.PathRefreshRequested = false;
            // A requested refresh always runs the full search without optimisations and clears the
            // request flag so it fires once.
            forceNoOptimizations = true;
            shouldRecalculatePath = true;
        }
        else if (!GridUtils.AreCellsEquivalent(entity.EntityState.CurrentDestinationCell, entity.EntityState.PathFinder.FinalDestination))
        {
            // When the destination cell changes, always recalculate the path.
            // Old destination could have been unreachable!
            if (DebugLog.Instance.EnableVerboseReplayLogging)
            {
            }
            shouldRecalculatePath = true;
        }
        else if (mNavigationGrid.LastChangeInfo.UpdateFrame > entity.EntityState.PathGridUpdateTime)
        {
            // A grid change with no recorded sources cannot be filtered, so every entity
            // recalculates.
            if (mNavigationGrid.LastChangeInfo.ChangeSources.Count == 0)
            {
                shouldRecalculatePath = true;
            }
            else if (mWorld.PerimeterWall.IsPointOutsideWall(entity.EntityState.CurrentCell))
            {
                foreach (NavigationGridChangeInfo.ChangeSource source in mNavigationGrid.LastChangeInfo.ChangeSources)
                {
                    bool shouldRecalculate = source.SourceEntity == mWorld.PerimeterWall.FindClosestPassibleGate(entity.EntityState.CenterCell);
                    if (shouldRecalculate)
                    {
                        shouldRecalculatePath = true;
                        break;
                    }

                    // The check against the nearest passable gate above applies to every entity;
                    // the gate checks below apply only to zombies.
                    if (entity.IsOfType(EntityType.Zombie))
                    {
                        bool isGateFromCriticalNavZone = source.SourceEntity.IsOfType(EntityType.Gate);

                        if (isGateFromCriticalNavZone)
                        {
                            Gate gateChange = source.SourceEntity as Gate;
                            if (gateChange.ClosingAndImpassible)
                            {
                                // Recalculate the path only if the gate is currently part of the critical navigation zone and it is ClosingAndImpassable. This must be kept in sync with
                                // the definition of the perimeter gate critical path that the zombie AI / walk logic sets in their move agent. 
                                if (entity.EntityState.PathFinder.HasSolution)
                                {
                                    // Walkers recalculate only if the node is actually in their path
                                    List<PathNode> path = entity.EntityState.PathFinder.Solution;
                                    foreach (PathNode node in path)
                                    {
                                        if (gateChange == node.EntityAtNode)
                                        {
                                            shouldRecalculatePath = true;
                                            break;
                                        }
                                    }
                                }
                                else if (gateChange.Direction == mWorld.GetQuadrant(entity.EntityState.CurrentCell))
                                {
                                    shouldRecalculatePath = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Inside the wall, wall and gate changes are ignored; other modifications force a
                // full unoptimised search.
                foreach (NavigationGridChangeInfo.ChangeSource source in mNavigationGrid.LastChangeInfo.ChangeSources)
                {
                    bool ignoreRecalc = source.SourceEntity.IsOfType(EntityType.Wall | EntityType.Gate);
                    if (!ignoreRecalc && source.ChangeType == ChangeType.Modification) // only recalc when stuff changed...don't recalc when stuff comes back due to repair
                    {
                        forceNoOptimizations = true;
                        shouldRecalculatePath = true;
                        break;
                    }
                }
            }

            // Grid changes judged irrelevant are marked as seen so the same change is not checked
            // again each update frame.
            if (!shouldRecalculatePath)
            {
                entity.EntityState.PathGridUpdateTime = mNavigationGrid.LastChangeInfo.UpdateFrame;
            }
        }

        if (DebugLog.Instance.EnableVerboseReplayLogging)
        {
        }

        return shouldRecalculatePath;
    }

    protected virtual void OnRecalculatePathSuccessful(EntityBase entity)
    {
        // Recording the grid frame after success stops the same grid change from triggering again.
        entity.EntityState.PathGridUpdateTime = mNavigationGrid.LastChangeInfo.UpdateFrame;
    }

    public bool ShouldUpdatePathFinding(EntityBase entity)
    {
        return (!entity.EntityState.PathFinder.HasSolution);
    }

    /// <summary>
    /// Counts the priority up every frame and resets it when it exceeds FramesPerUpdate. With 2
    /// this returns true once every four frames.
    /// </summary>
    public bool IsUpdateFrame(EntityBase entity)
    {
        if (entity.EntityState.PathFinderPriority > FramesPerUpdate)
        {
            entity.EntityState.PathFinderPriority = 0;
            return true;
        }
        entity.EntityState.PathFinderPriority++;
        return false;
    }
}
