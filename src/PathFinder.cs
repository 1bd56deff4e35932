/*
 * Grid pathfinding for a single entity, done as an A* search spread over many calls. FindPath
 * checks that the start and target cells are passable for the entity, then either trims or extends
 * the existing solution or resets the state through BeginPath. Each UpdatePath call then sets up
 * the next waypoint segment through BeginWaypoint and expands a bounded number of nodes. The
 * shared state is the waypoint list, the mWaypointPathed cursor into it, the open and closed
 * heaps, and mSolution, which each finished segment is appended to. Bresenham line walks supply
 * direct routes and the obstacle scans used to skip the search.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TorviVia;

public class PathFinder
{
    public delegate void PathFindSolutionFoundEventHandler(EntityState sender);
    public delegate void PathFindSolutionResetEventHandler(EntityState sender);
    /// <summary>
    /// Orders PathNode objects by TotalCost for the open and closed heaps.
    /// </summary>
    public class NodeComparer : IComparer
    {
        public NodeComparer() { }
        public int Compare(object x, object y)
        {
            PathNode node1 = (PathNode)x;
            PathNode node2 = (PathNode)y;
            // Unary minus applies to the CompareTo result, so the order is reversed: costs 3 and 5
            // give CompareTo -1, which becomes 1, so the cheaper node compares as greater.
            return -(node1.TotalCost).CompareTo(node2.TotalCost);
        }
    }

    public enum HaltOnObstacle
    {
        Halt = 0,
        Continue = 1,
    };

    /// <summary>
    /// The values are bit flags, so obstacle scans combine them with OR and test them with AND.
    /// </summary>
    [Flags]
    public enum ObstacleType
    {
        None = 0,

        CostChange = 1,
        Destructible = 2,
        Impassible = 4,
        /// <summary>
        /// Sets all eight low bits, so it contains every defined flag; SafeGetObstaclesInDirectPath
        /// returns it for routes it refuses to scan.
        /// </summary>
        All = 255,
    };

    // Solution found event
    public event PathFindSolutionFoundEventHandler SolutionFound;
    protected virtual void OnSolutionFound()
    {
        if( null != SolutionFound )
            SolutionFound(mEntityState);
    }

    // Solution reset event
    public event PathFindSolutionResetEventHandler SolutionReset;
    protected virtual void OnSolutionReset()
    {
        if( null != SolutionReset )
            SolutionReset(mEntityState);
    }

    private World mWorld;
    private NavigationGrid mNavigationGrid;
    private EntityBase mTargetEntity;
    /// <summary>
    /// Index of the waypoint the current segment leads to, so the segment runs from
    /// mWaypoints[mWaypointPathed - 1] to mWaypoints[mWaypointPathed]; when it equals
    /// mWaypoints.Count, every segment is pathed.
    /// </summary>
    private int mWaypointPathed;
    /// <summary>
    /// Gate check cursor: BeginWaypoint tests a segment for gate traversal only while this value is
    /// below mWaypointPathed, so waypoints it inserted are not tested again.
    /// </summary>
    private int mWaypointsCheckedForGateTraversal;
    private List<Vector2> mWaypoints;
    private Heap mOpenList;
    private Heap mClosedList;
    private List<PathNode> mSuccessors;
    private List<PathNode> mSolution;
    public bool EnablePathOptimizations;
    public bool EnableAdditivePathing = true;
    public bool EnableDiagonalSearch;
    private EntityState mEntityState;
    /// <summary>
    /// Counts consecutive UpdatePath calls that expanded no node; it resets to zero whenever a node
    /// is popped.
    /// </summary>
    private int mFramesSinceLastUpdate;
    /// <summary>
    /// Upper bound on node expansions per UpdatePath call; with the default of 6, a search of 30
    /// expansions needs at least five calls.
    /// </summary>
    private int mLoopsPerFrame = 6;
    private int mPathLoops;
    private int mPathLoopsThisSearch;
    private int mFramesThisSearch;
    /// <summary>
    /// Passed unchanged into every PathNode this class creates.
    /// </summary>
    private float mPathfindingQuality;

    public PathFinder(EntityState entityState)
    {
        mOpenList = new Heap(new NodeComparer());
        mClosedList = new Heap(new NodeComparer());
        mSuccessors = new List<PathNode>();
        mSolution = new List<PathNode>();
        mWaypoints = new List<Vector2>();
        mEntityState = entityState;
        // Falls back to 0 when the tuning variable is not set; the world and navigation grid are
        // cached once here, not looked up per search.
        mPathfindingQuality = TuningVariables.Instance().GetVariableAsFloat("Pathfinding Quality", 0f);
        mWorld = World.GetInstance();
        mNavigationGrid = mWorld.NavigationGrid;
    }

    /// <summary>
    /// Clears search and route state and the idle counter, but leaves mWaypointPathed and
    /// mTargetEntity as they are.
    /// </summary>
    public void ShutDown()
    {
        mOpenList.Clear();
        mClosedList.Clear();
        Solution.Clear();
        mWaypoints.Clear();
        mFramesSinceLastUpdate = 0;
    }

    /// <summary>
    /// True while some waypoint segment has not yet been added to the solution.
    /// </summary>
    public bool IsPathFindingInProgress
    {
        get
        {
            return (mWaypointPathed < mWaypoints.Count);
        }
    }

    public Vector2 FinalDestination
    {
        get
        {
            if( mWaypoints.Count > 0 )
                return mWaypoints[mWaypoints.Count - 1];
            return Vector2.zero;
        }
    }

    /// <summary>
    /// A destination sitting exactly at Vector2.zero reads as no destination, because that is also
    /// the value FinalDestination returns for an empty waypoint list.
    /// </summary>
    public bool HasDestination
    {
        get
        {
            return FinalDestination != Vector2.zero;
        }
    }

    public EntityBase TargetEntity
    {
        get { return mTargetEntity; }
    }

    public int GetDirectPath(Vector2 startcell, Vector2 endcell)
    {
        return GetDirectPath(startcell, endcell, HaltOnObstacle.Continue);
    }

    /// <summary>
    /// Builds a straight Bresenham route with no A* search and returns the index of the first node
    /// whose cell is destructible or impassible for this entity, or -1 when there is none. With
    /// Halt, the route stops at that cell, so a found index is the last node.
    /// </summary>
    public int GetDirectPath(Vector2 startcell, Vector2 endcell, HaltOnObstacle haltOnObstacle)
    {
        mOpenList.Clear();
        mClosedList.Clear();
        Solution.Clear();
        mWaypoints.Clear();

        Solution.AddRange(GetRouteBetweenCells(startcell, endcell, haltOnObstacle));

        mWaypoints.Add(startcell);
        mWaypoints.Add(endcell);
        // Marks both waypoints as pathed, so HasSolution is true as soon as the route is
        // non-empty; the route always holds at least the start cell.
        mWaypointPathed = mWaypoints.Count;

        for( int index = 0; index < mSolution.Count; ++index )
        {
            PathNode node = mSolution[index];
            if( mEntityState.IsTypeDestructableOrImpassible(node.CellType) )
                return index;
        }

        return -1;
    }

    /// <summary>
    /// When gates block this entity, only a gate it can pass is accepted, and the result may be
    /// null; otherwise the nearest gate of any kind is used.
    /// </summary>
    private Gate FindWaypointGate(Vector2 startcell)
    {
        if( mEntityState.IsTypeImpassible(EntityType.Gate) )
            return mWorld.PerimeterWall.FindClosestPassibleGate(startcell);
        return mWorld.PerimeterWall.FindClosestGate(startcell);
    }

    public void FindPath(Vector2 targetCell, EntityBase targetEntity, bool forceWithoutOptimizations = false)
    {
        FindPath(mEntityState.CurrentCell, targetCell, targetEntity, forceWithoutOptimizations);
    }

    public void FindPath(Vector2 startCell, Vector2 targetCell, EntityBase targetEntity, bool forceWithoutOptimizations = false)
    {
        // An impassible target draws 600-second debug squares (yellow around the target, cyan
        // around the start, plus a line joining them) before throwing, so the failed request stays
        // visible in the scene.
        if( mEntityState.IsTypeImpassible(mNavigationGrid.EntityTypeGrid.GridValue(Mathf.FloorToInt(targetCell.x), Mathf.FloorToInt(targetCell.y))) )
        {
            Vector3 topLeft = World.GetInstance().GridToWorldPosition(new Vector2(targetCell.x + 0.2f, targetCell.y + 0.2f));
            Vector3 topRight = World.GetInstance().GridToWorldPosition(new Vector2(targetCell.x + 0.2f, targetCell.y + 0.8f));
            Vector3 bottomRight = World.GetInstance().GridToWorldPosition(new Vector2(targetCell.x + 0.8f, targetCell.y + 0.8f));
            Vector3 bottomLeft = World.GetInstance().GridToWorldPosition(new Vector2(targetCell.x + 0.8f, targetCell.y + 0.2f));
            Debug.DrawLine(topLeft, topRight, Color.yellow, 600f);
            Debug.DrawLine(topRight, bottomRight, Color.yellow, 600f);
            Debug.DrawLine(bottomRight, bottomLeft, Color.yellow, 600f);
            Debug.DrawLine(bottomLeft, topLeft, Color.yellow, 600f);

            Vector3 topLeft2 = World.GetInstance().GridToWorldPosition(new Vector2(startCell.x + 0.2f, startCell.y + 0.2f));
            Vector3 topRight2 = World.GetInstance().GridToWorldPosition(new Vector2(startCell.x + 0.2f, startCell.y + 0.8f));
            Vector3 bottomRight2 = World.GetInstance().GridToWorldPosition(new Vector2(startCell.x + 0.8f, startCell.y + 0.8f));
            Vector3 bottomLeft2 = World.GetInstance().GridToWorldPosition(new Vector2(startCell.x + 0.8f, startCell.y + 0.2f));
            Debug.DrawLine(topLeft2, topRight2, Color.cyan, 600f);
            Debug.DrawLine(topRight2, bottomRight2, Color.cyan, 600f);
            Debug.DrawLine(bottomRight2, bottomLeft2, Color.cyan, 600f);
            Debug.DrawLine(bottomLeft2, topLeft2, Color.cyan, 600f);
            Debug.DrawLine(topLeft2, topLeft, Color.yellow, 600f);

            EntityType entityTypeTarget = mNavigationGrid.EntityTypeGrid.GridValue(Mathf.FloorToInt(targetCell.x), Mathf.FloorToInt(targetCell.y));
            throw new Exception("PathFinder::FindPath - target cell is in impassible location " + mEntityState.Parent.name + " at " + targetCell.ToString() + " EntityType = " + ((ulong)entityTypeTarget).ToString("X16") + " " + entityTypeTarget.ToString());
        }

        // An impassible start cell throws as well, without the debug drawing.
        if( mEntityState.IsTypeImpassible(mNavigationGrid.EntityTypeGrid.GridValue(Mathf.FloorToInt(startCell.x), Mathf.FloorToInt(startCell.y))) )
        {
            EntityType entityStart = mNavigationGrid.EntityTypeGrid.GridValue(Mathf.FloorToInt(startCell.x), Mathf.FloorToInt(startCell.y));
            throw new Exception("PathFinder::FindPath - startCell cell is in impassible location " + mEntityState.Parent.name + " at " + startCell.ToString() + " EntityType = " + ((ulong)entityStart).ToString("X16") + entityStart.ToString());
        }

        // The per-search statistics reset on every call, including calls that return early below.
        mPathLoopsThisSearch = 0;
        mFramesThisSearch = 0;

        // Same destination as the current route: returns without resetting and without calling
        // UpdatePath. The mWaypointPathed > 0 test excludes a pathfinder that has never had a path
        // begun.
        if( EnablePathOptimizations && !forceWithoutOptimizations && (mWaypointPathed > 0) && GridUtils.AreCellsEquivalent(targetCell, FinalDestination) )
        {
            return;
        }

        // Additive pathing applies only when the same unit target has moved next to the old final
        // destination, a complete solution exists, and both this entity and the target are inside
        // the perimeter wall; in that case the route is trimmed or extended instead of searched
        // again.
        if( EnableAdditivePathing && !forceWithoutOptimizations && (targetEntity != null) && (targetEntity == mTargetEntity) && targetEntity.IsOfType(EntityType.Unit) &&
            HasSolution && GridUtils.AreCellsAdjacent(targetCell, FinalDestination) && World.GetInstance().PerimeterWall.IsPointInsideWall(mEntityState.CenterCell) && World.GetInstance().PerimeterWall.IsPointInsideWall(targetEntity.EntityState.CenterCell) )
        {
            HandlePathAddition(targetCell);
        }
        else
        {
            // A fresh path records the new target; the additive branch keeps the earlier one,
            // which the condition above requires to be identical anyway.
            mTargetEntity = targetEntity;
            BeginPath(startCell, targetCell);
        }

        // Runs the first slice of the search straight away, so a short path can be complete when
        // FindPath returns.
        UpdatePath();
    }

    /// <summary>
    /// Tries to reconnect the moved target to the tail of the solution. On a match the solution is
    /// cut back and the last waypoint replaced; with no match, the target becomes an extra
    /// waypoint, and UpdatePath paths it from the old destination.
    /// </summary>
    private void HandlePathAddition(Vector2 targetCell)
    {
        int solutionCount = mSolution.Count;
        // Looks only at the second- and third-to-last nodes: with 10 nodes, startIndex is 7 and
        // endIndex 9, so indices 7 and 8 are checked. With a single node the loop does not run and
        // the target is appended.
        int startIndex = Mathf.Max(solutionCount - 3, 0);
        int endIndex = solutionCount - 1;
        bool bPathNodeConnectionFound = false;
        for( int index = startIndex; index < endIndex; ++index )
        {
            Vector2 cell = mSolution[index].GetCell();
            if( GridUtils.AreCellsEquivalent(targetCell, cell) )
            {
                RemoveSolutionNodesAfterIndex(index);
                bPathNodeConnectionFound = true;
                break;
            }
            else if( GridUtils.AreCellsCardinallyAdjacent(targetCell, cell) )
            {
                int indexNext = index + 1;
                // If the next node is already the target cell, the route is cut after it;
                // otherwise it is cut after the neighbour and the target is added as a new
                // waypoint, which makes HasSolution false until that segment is pathed.
                if( GridUtils.AreCellsEquivalent(targetCell, mSolution[indexNext].GetCell()) )
                {
                    RemoveSolutionNodesAfterIndex(indexNext);
                }
                else
                {
                    RemoveSolutionNodesAfterIndex(index);
                    mWaypoints.Add(targetCell);
                }
                bPathNodeConnectionFound = true;
                break;
            }
        }

        // In the branch that appended the target above, this assignment writes the same value
        // again; in the other matching branches it replaces the old final destination, so the
        // waypoint count and the pathed state stay unchanged.
        if( bPathNodeConnectionFound == true )
        {
            mWaypoints[mWaypoints.Count - 1] = targetCell;
        }
        else
        {
            mWaypoints.Add(targetCell);
        }
    }

    /// <summary>
    /// Keeps nodes 0 through newFinalIndex; with 10 nodes and index 7 it removes 2 nodes starting
    /// at 8. An index at or beyond the last node changes nothing.
    /// </summary>
    private void RemoveSolutionNodesAfterIndex(int newFinalIndex)
    {
        int currentFinalIndex = mSolution.Count - 1;
        if( newFinalIndex < currentFinalIndex )
            mSolution.RemoveRange(newFinalIndex + 1, currentFinalIndex - newFinalIndex);
    }

    /// <summary>
    /// Resets the route to a single segment from startCell to targetCell and clears the gate check
    /// cursor. The search itself begins on the next UpdatePath call, through BeginWaypoint.
    /// </summary>
    public void BeginPath(Vector2 startCell, Vector2 targetCell)
    {
        Solution.Clear();
        mWaypoints.Clear();
        mOpenList.Clear();
        mClosedList.Clear();

        mWaypointsCheckedForGateTraversal = 0;
        // Set to 1 so the first segment is waypoint 0 to waypoint 1.
        mWaypointPathed = 1;

        mWaypoints.Add(startCell);
        mWaypoints.Add(targetCell);
        mEntityState.CurrentWaypointCell = startCell;

        OnSolutionReset();
    }

    /// <summary>
    /// Returns extra waypoints for crossing the perimeter wall, and only when walls are impassible
    /// for this entity. An empty list means no change. endPointReachable false means the original
    /// goal cannot be reached and the returned point replaces it.
    /// </summary>
    private List<Vector2> CheckForGateTraversal(Vector2 startcell, Vector2 endcell, out bool endPointReachable)
    {
        List<Vector2> returnval = new List<Vector2>();
        endPointReachable = true;
        if( mEntityState.IsTypeImpassible(EntityType.Wall) )
        {
            // Outside to inside with a usable gate adds nothing. Without one, the goal is reported
            // unreachable and the entrance of the nearest gate of any kind is returned in its
            // place.
            if( mWorld.PerimeterWall.IsPointOutsideWall(startcell) && mWorld.PerimeterWall.IsPointInsideWall(endcell) )
            {
                //  TRACE: Entity is outside and target is inside.
                Vector2 topLeftCell = startcell;
                Gate closestGate = FindWaypointGate(topLeftCell);

                if( (closestGate == null) )
                {
                    endPointReachable = false;
                    Gate closestInsideGate = mWorld.PerimeterWall.FindClosestGate(startcell);
                    returnval.Add(closestInsideGate.EntityState.EntranceCell);
                }
            }
            else
            {
                if( mWorld.PerimeterWall.IsPointInsideWall(startcell) && mWorld.PerimeterWall.IsPointOutsideWall(endcell) )
                {
                    // TRACE: Entity is inside and target is outside.
                    Gate closestGate = FindWaypointGate(endcell);

                    if( (closestGate == null) )
                    {
                        endPointReachable = false;
                        Gate closestInsideGate = mWorld.PerimeterWall.FindClosestGate(startcell);
                        // No usable gate from inside: the fallback point is two cells back from
                        // the nearest gate's entrance, against the gate's direction vector. With a
                        // usable gate, that gate's entrance becomes an intermediate waypoint.
                        returnval.Add(closestInsideGate.EntityState.EntranceCell - DirectionUtil.GetUnitVector(closestInsideGate.Direction) * 2f);
                    }
                    else
                    {
                        returnval.Add(closestGate.EntityState.EntranceCell);
                    }
                }
            }
        }

        return returnval;
    }

    /// <summary>
    /// Called only from UpdatePath while the open list is empty. It either closes the current
    /// segment at once through a shortcut that appends one node and advances the cursor, or seeds
    /// the open list with a start node linked to the goal node. A shortcut leaves the open list
    /// empty, so the next segment waits for the next UpdatePath call.
    /// </summary>
    private void BeginWaypoint()
    {
        if( mWaypointPathed >= mWaypoints.Count )
            return;

        Vector2 firstWayPoint = mWaypoints[mWaypointPathed - 1];
        Vector2 secondWayPoint = mWaypoints[mWaypointPathed];

        // The segment goal must be passable; the loop counting waypoints below has no effect on
        // the outcome.
        if( mEntityState.IsTypeImpassible(mNavigationGrid.EntityTypeGrid.GridValue(secondWayPoint)) )
        {
            int debugIndex = 0;
            foreach( Vector2 waypoint in mWaypoints )
            {
                debugIndex++;
            }
            throw new Exception("Impossible Pathfind Requested");
        }

        // If both waypoints are in the same cell, don't bother pathfinding, simply move on to the next waypoint.
        if( GridUtils.AreCellsEquivalent(firstWayPoint, secondWayPoint) )
        {
            // The node is added only to an empty solution, so a zero-length segment does not
            // repeat the previous segment's last cell.
            if( mSolution.Count == 0 )
                mSolution.Add(new PathNode(mNavigationGrid, secondWayPoint, null, null, 0.0f, mPathfindingQuality, mEntityState.Parent));
            ++mWaypointPathed;
            return;
        }

        // Optimized no-search direct route...

        if( EnablePathOptimizations && GridUtils.AreCellsAdjacent(firstWayPoint, secondWayPoint) )
        {
            // Neighbouring cells need no search; the single goal node stands for the step.
            mSolution.Add(new PathNode(mNavigationGrid, secondWayPoint, null, null, 0.0f, mPathfindingQuality, mEntityState.Parent));
            ++mWaypointPathed;
            return;
        }

        // The line must be free of every obstacle kind, including cost increases; a refused
        // inside-wall check returns All, which forces a full search.
        if( EnablePathOptimizations && (SafeGetObstaclesInDirectPath(firstWayPoint, secondWayPoint, ObstacleType.CostChange | ObstacleType.Destructible | ObstacleType.Impassible) == ObstacleType.None) )
        {
            mSolution.Add(new PathNode(mNavigationGrid, secondWayPoint, null, null, 0.0f, mPathfindingQuality, mEntityState.Parent));
            ++mWaypointPathed;
            return;
        }

        // Manufacture pathfind around gates that entities should go through if they are allowed to...

        if( World.GetInstance().PerimeterWall.IsAnyGateOpeningOrPassible() )
        {
            // Gate checks run only while at least one gate is opening or passable, and at most
            // once per segment, because of the cursor.
            bool endpointReachable = true;
            if( mWaypointsCheckedForGateTraversal < mWaypointPathed )
            {
                List<Vector2> waypoints = CheckForGateTraversal(firstWayPoint, secondWayPoint, out endpointReachable);
                if( waypoints.Count > 0 )
                {
                    // An unreachable goal drops all remaining waypoints, so the inserted fallback
                    // point becomes the final destination.
                    if( endpointReachable == false )
                    {
                        // Remove waypoints that will be recomputed in the case where the status changes
                        mWaypoints.RemoveRange(mWaypointPathed, mWaypoints.Count - mWaypointPathed);
                    }

                    // Insert between last waypoint and original goal
                    mWaypoints.InsertRange(mWaypointPathed, waypoints);

                    // The segment now leads to the first inserted waypoint, not to the original
                    // goal.
                    secondWayPoint = mWaypoints[mWaypointPathed];
                }

                // Move checkpoint forward over the added waypoints
                mWaypointsCheckedForGateTraversal = mWaypointPathed + waypoints.Count;
            }
        }

        // Open route requiring pathfind, pre-process costs.
        PathNode goalNode = new PathNode(mNavigationGrid, secondWayPoint, null, null, 0.0f, mPathfindingQuality, mEntityState.Parent);
        // The diagonal setting is copied onto both nodes before the search starts.
        goalNode.EnableDiagonalSearch = EnableDiagonalSearch;
        PathNode startNode = new PathNode(mNavigationGrid, firstWayPoint, null, goalNode, 0.0f, mPathfindingQuality, mEntityState.Parent);
        startNode.EnableDiagonalSearch = EnableDiagonalSearch;

        // The heaps are cleared again here because the start node must be the only entry at the
        // start of the segment search.
        mOpenList.Clear();
        mClosedList.Clear();
        mOpenList.Add(startNode);
    }

    /// <summary>
    /// Advances the search by at most LoopsPerFrame expansions and returns HasSolution. It throws
    /// when nothing remains to search and no solution exists. SolutionFound is raised on every call
    /// that ends with a solution, not only the first.
    /// </summary>
    public bool UpdatePath()
    {
        if( DebugLog.Instance.EnableVerboseReplayLogging )
            DebugLog.Instance.WriteLineFormat("{0:F4}\tPathFinder.UpdatePath Tick {1}", Time.realtimeSinceStartup, Time.frameCount);

        if( DebugLineManager.sPathfinder.PathfinderProgress )
        {
            // Debug view: closed nodes are shaded from green to red by cost relative to the
            // cheapest and dearest closed node, and open nodes are drawn as green crosses.
            float max = 0;
            float min = float.MaxValue;

            foreach( object o in mClosedList )
            {
                PathNode tn = (PathNode)o;
                max = Mathf.Max(max, tn.TotalCost);
                min = Mathf.Min(min, tn.TotalCost);
            }
            float range = max - min;

            foreach( object o in mClosedList )
            {
                PathNode tn = (PathNode)o;
                Vector3 a = mWorld.GridToWorldPosition(tn.GetCellCentre() + new Vector2(0.3f, 0.3f));
                Vector3 b = mWorld.GridToWorldPosition(tn.GetCellCentre() + new Vector2(-0.3f, -0.3f));

                float perc = (tn.TotalCost - min) / range;

                Debug.DrawLine(a, b, new Color(perc, 1 - perc, 0), 1f);
            }

            foreach( object o in mOpenList )
            {
                PathNode tn = (PathNode)o;
                Vector3 a = mWorld.GridToWorldPosition(tn.GetCellCentre() + new Vector2(-0.3f, 0.3f));
                Vector3 b = mWorld.GridToWorldPosition(tn.GetCellCentre() + new Vector2(0.3f, -0.3f));

                Debug.DrawLine(a, b, Color.green);
            }
        }

        // Without a final destination (no waypoints, or a zero destination), nothing is searched.
        if( !HasDestination )
            return false;

        // Starts the next segment only after the previous search has emptied the open list.
        if( (mOpenList.Count == 0) && (mWaypointPathed < mWaypoints.Count) )
            BeginWaypoint();

        mFramesSinceLastUpdate += 1;
        mPathLoops = 0;

        // A LoopsPerFrame of zero or less stops all expansion, and the call then only returns the
        // current HasSolution.
        while( (mOpenList.Count > 0) && (mPathLoops < mLoopsPerFrame) )
        {
            mFramesSinceLastUpdate = 0;
            mPathLoops++;
            PathNode node = (PathNode)mOpenList.Pop();
            // A node also counts as the goal when it lies within the entity's squared minimum
            // range of the final destination, not of the current segment's waypoint.
            if( (node.IsGoal()) || ((node.GetCell() - FinalDestination).sqrMagnitude < mEntityState.PathFinderMinRangeSqr) )
            {
                // Inserting each ancestor at the same index reverses the parent chain into
                // start-to-goal order after the earlier segments: with 3 existing nodes, goal G,
                // parent P and start S become [.., S, P, G].
                int indexToInsert = mSolution.Count;
                while( node != null )
                {
                    mSolution.Insert(indexToInsert, node);
                    node = node.Parent;
                }
                mWaypointPathed++;
                mOpenList.Clear();
                mClosedList.Clear();
                break;
            }

            // Expansion: a successor is skipped when an equal node with no greater cost is already
            // open or closed. Otherwise both older copies are removed and the successor is pushed,
            // which lets a cheaper route reopen a closed cell.
            mSuccessors.Clear();
            node.GetSuccessors(mSuccessors);

            foreach( PathNode next in mSuccessors )
            {
                PathNode openMatch = null;
                int indexInOpenList = mOpenList.IndexOfEquals(next);
                if( indexInOpenList != -1 )
                {
                    openMatch = (PathNode)mOpenList[indexInOpenList];
                }
                if (openMatch != null && next.TotalCost >= openMatch.TotalCost)
                    continue;

                PathNode closedMatch = null;
                int indexInClosedList = mClosedList.IndexOfEquals(next);
                if( indexInClosedList != -1 )
                {
                    closedMatch = (PathNode)mClosedList[indexInClosedList];
                }
                if (closedMatch != null && next.TotalCost >= closedMatch.TotalCost)
                    continue;

                mOpenList.Remove(openMatch);
                mClosedList.Remove(closedMatch);

                if( DebugLineManager.sPathfinder.PathfinderProgress )
                {
                    Vector3 a = mWorld.GridToWorldPosition(next.GetCellCentre() + new Vector2(0.3f, 0f));
                    Vector3 b = mWorld.GridToWorldPosition(next.GetCellCentre() + new Vector2(-0.3f, 0f));

                    Debug.DrawLine(a, b, Color.blue);
                }

                mOpenList.Push(next);
            }

            // The expanded node is closed only after its successors are handled, and the goal
            // branch breaks before reaching here.
            mClosedList.Add(node);
        }

        mFramesThisSearch++;
        mPathLoopsThisSearch += mPathLoops;

        if( DebugLog.Instance.EnableVerboseReplayLogging )
            DebugLog.Instance.WriteLineFormat("{0:F4}\tPathFinder.UpdatePath end loop Tick {1} mOpenList.Count={2}", Time.realtimeSinceStartup, Time.frameCount, mOpenList.Count);

        // No solution, an empty open list and no waypoints left means every search for this
        // request has failed.
        if( (HasSolution == false) && (mOpenList.Count == 0) && (mWaypointPathed >= mWaypoints.Count) )
        {
            throw new Exception("Impossible pathfind: " + mEntityState.Parent.name + " at " + mEntityState.CurrentCell.ToString() + " to " + FinalDestination.ToString() + " mTargetEntity " + (mTargetEntity != null ? mTargetEntity.name : "null"));
        }

        if( HasSolution )
        {
            if( DebugLog.Instance.EnableVerboseReplayLogging )
                DebugLog.Instance.WriteLineFormat("{0:F4}\tPathFinder.UpdatePath HasSolution Tick {1}", Time.realtimeSinceStartup, Time.frameCount);

            // Subscribers receive the owning EntityState, not this pathfinder.
            OnSolutionFound();
        }

        return HasSolution;
    }

    // http://en.wikipedia.org/wiki/Bresenham%27s_line_algorithm
    private List<PathNode> GetRouteBetweenCells(Vector2 startcell, Vector2 endcell)
    {
        return GetRouteBetweenCells(startcell, endcell, HaltOnObstacle.Continue);
    }

    /// <summary>
    /// Walks the Bresenham line, creating one PathNode per cell, each linked to the previous node
    /// and to a shared goal node. Float cells are truncated to ints. The route holds longest + 1
    /// cells, unless Halt stops it early at the first destructible or impassible cell, which is
    /// included.
    /// </summary>
    private List<PathNode> GetRouteBetweenCells(Vector2 startcell, Vector2 endcell, HaltOnObstacle haltOnObstacle)
    {
        List<PathNode> route = new List<PathNode>();

        // Optimized no-search direct route...

        PathNode goalNode = new PathNode(mNavigationGrid, endcell, null, null, 0.0f, mPathfindingQuality);

        // Bresenham algorithm for constructing lines...

        int x = (int)startcell.x;
        int y = (int)startcell.y;

        int x2 = (int)endcell.x;
        int y2 = (int)endcell.y;

        // dx1/dy1 is the diagonal step and dx2/dy2 the straight step along the major axis. Example
        // (0,0) to (4,2): longest 4, shortest 2, numerator starts at 2, giving cells (0,0), (1,1),
        // (2,1), (3,2), (4,2).
        int w = x2 - x;
        int h = y2 - y;

        int dx1 = 0;
        int dy1 = 0;
        int dx2 = 0;
        int dy2 = 0;

        if( w < 0 )
            dx1 = -1;
        else if( w > 0 )
            dx1 = 1;

        if( h < 0 )
            dy1 = -1;
        else if( h > 0 )
            dy1 = 1;

        if( w < 0 )
            dx2 = -1;
        else if( w > 0 )
            dx2 = 1;


        int longest = Mathf.Abs(w);
        int shortest = Mathf.Abs(h);

        // When |h| is at least |w|, y becomes the major axis. With equal magnitudes, every step
        // takes the diagonal, since numerator + shortest always reaches longest.
        if( longest <= shortest )
        {
            longest = Mathf.Abs(h);
            shortest = Mathf.Abs(w);
            if( h < 0 )
                dy2 = -1;
            else if( h > 0 )
                dy2 = 1;

            dx2 = 0;
        }
        int numerator = longest >> 1;
        for( int i = 0; i <= longest; ++i )
        {
            // The previous node is captured before this cell's node is added, so each node's
            // parent is the node before it.
            PathNode prevNode = (route.Count > 0 ? route[route.Count - 1] : null);

            PathNode node = new PathNode(mNavigationGrid, new Vector2(x, y), prevNode, goalNode, 0.0f, mPathfindingQuality);
            route.Add(node);

            // Break on any obstacle (for LOS checks...)
            if( (haltOnObstacle == HaltOnObstacle.Halt) && mEntityState.IsTypeDestructableOrImpassible(node.CellType) )
                break;

            numerator += shortest;

            if( numerator >= longest )
            {
                numerator -= longest;
                x += dx1;
                y += dy1;
            }
            else
            {
                x += dx2;
                y += dy2;
            }
        }

        return route;
    }

    // http://en.wikipedia.org/wiki/Bresenham%27s_line_algorithm
    public ObstacleType GetObstaclesInDirectPath(Vector2 startcell, Vector2 endcell, ObstacleType earlyExitFilter = ObstacleType.None)
    {
        // Result accumulates the obstacle flags of every scanned cell; earlyExitFilter returns as
        // soon as a cell sets a flag it names.
        ObstacleType result = ObstacleType.None;

        // -1 marks that no cost has been seen yet, so the first valid cell can never report
        // CostChange.
        float prevCost = -1f;

        int x = (int)startcell.x;
        int y = (int)startcell.y;

        int x2 = (int)endcell.x;
        int y2 = (int)endcell.y;

        if( DebugLineManager.sPathfinder.ObstacleLineCells )
        {
            Debug.DrawLine(mWorld.GridToWorldPosition(GridUtils.GetCellCenter(startcell)), mWorld.GridToWorldPosition(GridUtils.GetCellCenter(endcell)), Color.magenta, 0.2f);
        }

        int w = x2 - x;
        int h = y2 - y;

        int dx1 = 0;
        int dy1 = 0;
        int dx2 = 0;
        int dy2 = 0;

        if( w < 0 )
            dx1 = -1;
        else if( w > 0 )
            dx1 = 1;

        if( h < 0 )
            dy1 = -1;
        else if( h > 0 )
            dy1 = 1;

        if( w < 0 )
            dx2 = -1;
        else if( w > 0 )
            dx2 = 1;


        int longest = Mathf.Abs(w);
        int shortest = Mathf.Abs(h);

        // Uses a strict less-than test, unlike GetRouteBetweenCells, but equal magnitudes step
        // diagonally either way, so both walks visit the same cells.
        if( longest < shortest )
        {
            int swap = longest;
            longest = shortest;
            shortest = swap;

            if( h < 0 )
                dy2 = -1;
            else if( h > 0 )
                dy2 = 1;

            dx2 = 0;
        }

        int numerator = longest >> 1;
        bool earlyExit = false;

        for( int i = 0; i <= longest; ++i )
        {
            // result gathers the flags of every cell scanned so far, up to the cell where the scan
            // stopped, or the last cell on the line.
            result |= FindObstaclesInCell(x, y, ref prevCost, earlyExitFilter, out earlyExit);

            if( earlyExit )
                return result;

            numerator += shortest;

            if( numerator >= longest )
            {
                numerator -= longest;
                x += dx1;
                y += dy1;
            }
            else
            {
                x += dx2;
                y += dy2;
            }
        }

        return result;
    }

    /// <summary>
    /// Within the perimeter wall, the Bresenham scan is replaced: a route whose cells differ by at
    /// most one in x or in y scans its whole bounding rectangle, and any wider route is reported as
    /// All. A route with both ends outside uses the line scan.
    /// </summary>
    public ObstacleType SafeGetObstaclesInDirectPath(Vector2 startcell, Vector2 endcell, ObstacleType earlyExitFilter = ObstacleType.None)
    {
        int startcellX = (int)startcell.x;
        int startcellY = (int)startcell.y;
        int endcellX = (int)endcell.x;
        int endcellY = (int)endcell.y;

        if( World.GetInstance().PerimeterWall.IsPointInsideWall(startcell) || World.GetInstance().PerimeterWall.IsPointInsideWall(endcell) )
        {
            int widthDifference = Mathf.Abs(endcellX - startcellX);
            int heightDifference = Mathf.Abs(endcellY - startcellY);

            // Example: (5,5) to (9,6) has height difference 1, so the 5-by-2 block of 10 cells is
            // scanned; (5,5) to (9,8) differs by more than one on both axes and returns All.
            if( widthDifference <= 1 || heightDifference <= 1 )
                return GetObstaclesInPathRect(startcellX, startcellY, endcellX, endcellY, earlyExitFilter);
            else
                if( DebugLineManager.sPathfinder.ObstacleLineCells )
                {
                    Debug.DrawLine(mWorld.GridToWorldPosition(GridUtils.GetCellCenter(startcell)), mWorld.GridToWorldPosition(GridUtils.GetCellCenter(endcell)), Color.black, 0.2f);
                }
            // Only the debug line belongs to the else branch; this return runs for every wide
            // route inside the wall.
            return ObstacleType.All;
        }

        return GetObstaclesInDirectPath(startcell, endcell, earlyExitFilter);
    }

    /// <summary>
    /// Scans every cell of the inclusive rectangle, column by column. prevCost carries from the
    /// last cell of one column to the first cell of the next, so a rise across that boundary also
    /// counts as CostChange.
    /// </summary>
    public ObstacleType GetObstaclesInPathRect(int x1, int y1, int x2, int y2, ObstacleType earlyExitFilter = ObstacleType.None)
    {
        ObstacleType result = ObstacleType.None;

        float prevCost = -1f;

        int minX = Math.Min(x1, x2);
        int maxX = Math.Max(x1, x2);
        int minY = Math.Min(y1, y2);
        int maxY = Math.Max(y1, y2);

        if( DebugLineManager.sPathfinder.ObstacleLineCells )
        {
            Debug.DrawLine(mWorld.GridToWorldPosition(GridUtils.GetCellCenter(new Vector2(x1, y1))), mWorld.GridToWorldPosition(GridUtils.GetCellCenter(new Vector2(x2, y2))), Color.cyan, 0.2f);
        }

        bool earlyExit = false;
        for( int x = minX; x <= maxX; ++x )
        {
            for( int y = minY; y <= maxY; ++y )
            {
                result |= FindObstaclesInCell(x, y, ref prevCost, earlyExitFilter, out earlyExit);

                if( earlyExit )
                    return result;
            }
        }

        return result;
    }

    /// <summary>
    /// Classifies one cell against this entity's passability and the cost of the previous valid
    /// cell. Invalid cells add no flags and leave previousCost untouched. An early exit returns
    /// before previousCost is updated.
    /// </summary>
    private ObstacleType FindObstaclesInCell(int x, int y, ref float previousCost, ObstacleType earlyExitFilter, out bool earlyExit)
    {
        ObstacleType result = ObstacleType.None;

        if( mNavigationGrid.EntityTypeGrid.IsCellValid(x, y) )
        {
            EntityType entityType = mNavigationGrid.EntityTypeGrid.GridValue(x, y);
            float cost = mNavigationGrid.TraversalCostGrid.GridValue(x, y);

            bool debugShowCell = true;

            // The impassible test runs first, so a filter containing Impassible stops before the
            // destructible and cost checks.
            if( mEntityState.IsTypeImpassible(entityType) )
            {
                if( DebugLineManager.sPathfinder.ObstacleLineCells )
                {
                    DebugLineUtil.DrawDebugCircleInGridSpace(GridUtils.GetCellCenter(new Vector2(x, y)), 0.5f, Color.white, 0.2f);
                }
                debugShowCell = false;
                result |= ObstacleType.Impassible;
                if( (earlyExitFilter & ObstacleType.Impassible) > ObstacleType.None )
                {
                    earlyExit = true;
                    return result;
                }
            }

            if( mEntityState.IsTypeDestructableOrImpassible(entityType) )
            {
                if( DebugLineManager.sPathfinder.ObstacleLineCells )
                {
                    DebugLineUtil.DrawDebugCircleInGridSpace(GridUtils.GetCellCenter(new Vector2(x, y)), 0.5f, Color.red, 0.2f);
                }
                debugShowCell = false;
                result |= ObstacleType.Destructible;
                if( (earlyExitFilter & ObstacleType.Destructible) > ObstacleType.None )
                {
                    earlyExit = true;
                    return result;
                }
            }

            // Only a rise in traversal cost is flagged: a previous cost of 1 and a current cost of
            // 3 sets CostChange, while 3 then 1 does not.
            if( (previousCost != -1f) && (cost > previousCost) )
            {
                if( DebugLineManager.sPathfinder.ObstacleLineCells )
                {
                    DebugLineUtil.DrawDebugCircleInGridSpace(GridUtils.GetCellCenter(new Vector2(x, y)), 0.5f, Color.yellow, 0.2f);
                }
                debugShowCell = false;
                result |= ObstacleType.CostChange;
                if( (earlyExitFilter & ObstacleType.CostChange) > ObstacleType.None )
                {
                    earlyExit = true;
                    return result;
                }
            }

            if( debugShowCell && DebugLineManager.sPathfinder.ObstacleLineCells )
            {
                DebugLineUtil.DrawDebugCircleInGridSpace(GridUtils.GetCellCenter(new Vector2(x, y)), 0.5f, Color.blue, 0.2f);
            }
            previousCost = cost;
        }

        earlyExit = false;
        return result;
    }

    /// <summary>
    /// Changes take effect on the next UpdatePath call, as the per-call budget of node expansions.
    /// </summary>
    public int LoopsPerFrame
    {
        get
        {
            return mLoopsPerFrame;
        }
        set
        {
            mLoopsPerFrame = value;
        }
    }

    /// <summary>
    /// Zero right after any call that expanded a node; it grows by one for each call that expanded
    /// none.
    /// </summary>
    public int FramesSinceLastUpdate
    {
        get
        {
            return mFramesSinceLastUpdate;
        }
    }

    /// <summary>
    /// Requires both a non-empty solution and every waypoint pathed, so a pending added waypoint
    /// makes this false even while earlier nodes remain.
    /// </summary>
    public bool HasSolution
    {
        get
        {
            return ((mSolution.Count > 0) && (mWaypoints.Count == mWaypointPathed));
        }
    }

    /// <summary>
    /// Returns the live waypoint list, so changes made through it alter the pathfinder's state.
    /// </summary>
    public List<Vector2> DebugWaypoints
    {
        get { return mWaypoints; }
    }

    /// <summary>
    /// Returns the live solution list; ShutDown and GetDirectPath clear it through this property.
    /// </summary>
    public List<PathNode> Solution
    {
        get { return mSolution; }
    }
}
