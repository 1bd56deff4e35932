/// <summary>
/// Walking navigation: skips to the next node whenever the straight line is clear and the cost does
/// not rise.
/// </summary>
public class NavigationPathfindingWalk : NavigationPathfindingBase
{
    protected override bool CanSkipNextWaypoint(EntityBase entity)
    {
        EntityState entityState = entity.EntityState;
        if (entityState.PathFinder.Solution.Count > 1)
        {
            PathNode node = entityState.PathFinder.Solution[0];
            PathNode nextNode = entityState.PathFinder.Solution[1];

            if (!nextNode.KnownUnskippable)
            {
                // Skipping is allowed only when moving to an equal or cheaper cell, so a walker
                // never skips into higher cost.
                if (node.CellCost >= nextNode.CellCost)
                {
                    PathFinder.ObstacleType obstacleType = entity.EntityState.PathFinder.SafeGetObstaclesInDirectPath(entityState.CurrentCell, nextNode.GetCellCentre(), PathFinder.ObstacleType.CostChange | PathFinder.ObstacleType.Destructible | PathFinder.ObstacleType.Impassible);
                    bool isDirectPath = PathFinder.ObstacleType.None == obstacleType;
                    // Caches the result both ways: a clear line stays skippable, a blocked one is
                    // marked unskippable for good.
                    nextNode.KnownUnskippable = !isDirectPath;
                    return isDirectPath;
                }
            }
        }

        return false;
    }
}
