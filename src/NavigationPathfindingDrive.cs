using System.Collections.Generic;

/// <summary>
/// Driving navigation: no diagonal moves, waypoints skipped only along an axis, and recalculations
/// spaced by at least RECALC_MIN_TIME seconds.
/// </summary>
public class NavigationPathfindingDrive : NavigationPathfindingBase
{
    private static float NODE_SKIP_MARGIN = 0.001f;
    private static float RECALC_MIN_TIME = 1.5f;
    private static string KEY_LAST_RECALC = "pth_reclc_tm";

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);

        entity.EntityState.PathFinder.EnableDiagonalSearch = false;

        if (entity.EntityState.AgentStateStore.ContainsKey(KEY_LAST_RECALC))
        {
            entity.EntityState.AgentStateStore.Remove(KEY_LAST_RECALC);
        }

        // A timestamp far in the past lets the first recalculation pass the time throttle straight
        // away.
        entity.EntityState.AgentStateStore.Add(KEY_LAST_RECALC, -1000.0f);
    }

    /// <summary>
    /// Skips a node only when both nodes have the same cost, the straight line has no obstacle, and
    /// the next node is on the same row or column as the entity (within NODE_SKIP_MARGIN).
    /// </summary>
    protected override bool CanSkipNextWaypoint(EntityBase entity)
    {
        bool canSkip = false;

        EntityState entityState = entity.EntityState;
        if (entityState.PathFinder.Solution.Count > 1)
        {
            PathNode node = entityState.PathFinder.Solution[0];
            PathNode nextNode = entityState.PathFinder.Solution[1];

            if (!nextNode.KnownUnskippable)
            {
                if (node.CellCost == nextNode.CellCost)
                {
                    PathFinder.ObstacleType obstacleType = entity.EntityState.PathFinder.SafeGetObstaclesInDirectPath(entityState.CurrentCell, nextNode.GetCellCentre(), PathFinder.ObstacleType.CostChange | PathFinder.ObstacleType.Destructible | PathFinder.ObstacleType.Impassible);
                    bool isDirectPath = PathFinder.ObstacleType.None == obstacleType;
                    if (isDirectPath)
                    {
                        float xDist = UnityEngine.Mathf.Abs(nextNode.X - entityState.CurrentCell.x);
                        float yDist = UnityEngine.Mathf.Abs(nextNode.Y - entityState.CurrentCell.y);
                        canSkip = xDist <= NODE_SKIP_MARGIN || yDist <= NODE_SKIP_MARGIN;
                    }
                    else
                    {
                        // Blocked lines are cached on the node so the obstacle test is not
                        // repeated for it.
                        nextNode.KnownUnskippable = true;
                    }
                }
            }
        }

        return canSkip;
    }

    protected override bool ShouldRecalculatePath(EntityBase entity, out bool forceNoOptimizations)
    {
        // The stored value is boxed, so the float cast relies on Enter having written a float.
        float lastResetPath = (float)entity.EntityState.AgentStateStore[KEY_LAST_RECALC];
        // Example: last recalculation at 10.0 s gives no recalculation before 11.5 s. The
        // timestamp updates only after a successful recalculation.
        if (World.ElapsedTime - lastResetPath >= RECALC_MIN_TIME)
        {
            return base.ShouldRecalculatePath(entity, out forceNoOptimizations);
        }

        forceNoOptimizations = false;
        return false;
    }

    protected override void OnRecalculatePathSuccessful(EntityBase entity)
    {
        base.OnRecalculatePathSuccessful(entity);
        entity.EntityState.AgentStateStore[KEY_LAST_RECALC] = World.ElapsedTime;
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);

        if (entity.EntityState.AgentStateStore.ContainsKey(KEY_LAST_RECALC))
        {
            entity.EntityState.AgentStateStore.Remove(KEY_LAST_RECALC);
        }
    }
}
