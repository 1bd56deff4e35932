/*
 * Treats one grid cell as a state in a path search that ranks nodes by accumulated cost plus an
 * estimate of the distance to a goal. Each node keeps its parent, the cost paid to reach it and a
 * goal estimate that is recomputed whenever GoalNode is set. GetSuccessors makes the four
 * orthogonal neighbours, plus four diagonals when EnableDiagonalSearch is on, and drops the parent
 * and any cell the referenced entity cannot pass. Cell costs come from the grid's traversal cost
 * layer, with living destructible barriers priced by how long the entity would take to break them.
 * Equality rests only on the cell index.
 */
using UnityEngine;
using System.Collections.Generic;
public class PathNode
{
	private NavigationGrid mNavigationGrid;
	private PathNode mParent;
	private float mAccumulatedCost = 0f;
	private float mGoalEstimate = 0f;
	private PathNode mGoalNode = null;
	/// <summary>
	/// Row-major cell index, y times the world width plus x; goal and equality tests compare only
	/// this value.
	/// </summary>
	public int NodeID = 0;
	private int mX;
	private int mY;
	/// <summary>
	/// The entity the path is for, which supplies movement speed, damage and the three type masks.
	/// </summary>
	private EntityBase mEntityReference = null;
	private bool mKnownUnskippable = false;
	public bool EnableDiagonalSearch = false;
	/// <summary>
	/// Scales only the known-cost part of TotalCost, so values below 1 give the goal estimate more
	/// weight and values above 1 favour cheaper paths.
	/// </summary>
	private float mPathfindingQuality = 1f;

	/// <summary>
	/// Cost factor applied to a diagonal step.
	/// </summary>
	private readonly static float kRoot2 = 1.414f;
	public static float FREE_TRAVERSAL_COST = 1f;
	/// <summary>
	/// Starts at 0 until it is assigned; at 0 the destruction time adds nothing to CellCost.
	/// </summary>
	public static float BARRIER_DESTRUCTION_CONSIDERATION;

	public PathNode(NavigationGrid grid, Vector2 cell, PathNode parent, PathNode goalnode, float accumulatedCost, float pathfindingQuality, EntityBase entityReference)
	{
		Init (grid, cell, parent, goalnode, accumulatedCost, pathfindingQuality, entityReference);
	}

	public PathNode(NavigationGrid grid, Vector2 cell, PathNode parent, PathNode goalnode, float accumulatedCost, float pathfindingQuality)
	{
		// Children take the parent's entity, and Init copies the parent's diagonal flag, so
		// settings made on the start node carry through the whole search.
		Init (grid, cell, parent, goalnode, accumulatedCost, pathfindingQuality, (parent == null)? null : parent.mEntityReference);
	}

	private void Init(NavigationGrid grid, Vector2 cell, PathNode parent, PathNode goalnode, float accumulatedCost, float pathfindingQuality, EntityBase entityReference)
	{
		if (parent != null)
		{
			EnableDiagonalSearch = parent.EnableDiagonalSearch;
		}

		mNavigationGrid = grid;
		// Flooring maps any point inside a cell to that cell: (3.7, 2.2) becomes (3, 2), which
		// with a width of 50 is NodeID 2 * 50 + 3 = 103.
		mX = Mathf.FloorToInt (cell.x);
		mY = Mathf.FloorToInt (cell.y);
		NodeID = (mY * World.Instance.WidthInTiles) + mX;
		mEntityReference = entityReference;
		mPathfindingQuality = pathfindingQuality;
		mParent = parent;
		mAccumulatedCost = accumulatedCost;
		// Setting the goal runs Calculate now, which reads mX, mY and EnableDiagonalSearch, so
		// those must already be set above.
		GoalNode = goalnode;

		// Comes after the entity reference is stored, because IsDestructible reads that entity's
		// type masks.
		mKnownUnskippable = IsDestructible;
	}

	public bool IsGoal()
	{
		return IsSameState (mGoalNode);
	}

	public EntityBase EntityAtNode		{ get { return mNavigationGrid.EntityReferenceGrid.GridValue(mX, mY); } }
	public EntityType CellType			{ get { return mNavigationGrid.EntityTypeGrid.GridValue(mX, mY); } }
	/// <summary>
	/// True when any bit of type is present in the cell; a mask of None always gives false.
	/// </summary>
	public bool IsOfType(EntityType type) { return ((type & CellType) != 0); }

	public virtual bool IsSameState(PathNode node)
	{
		if (node == null) 
			return false;

		return (node.NodeID == NodeID);
	}

	public int X									{ get { return mX; } }
	public int Y									{ get { return mY; } }
	public Vector2 GetCell()						{ return new Vector2(X, Y); }
	public Vector2 GetCellCentre()					{ return new Vector2(X + 0.5f, Y + 0.5f); }

	public virtual void Calculate()
	{
		mGoalEstimate = 0f;
		if (mGoalNode != null)
		{
			if (IsGoal())
			{
				mGoalEstimate = 0;
			}
			else
			{
				Vector2 nodeDifference = GetCell() - mGoalNode.GetCell();
				float absX = Mathf.Abs (nodeDifference.x);
				float absY = Mathf.Abs (nodeDifference.y);
				float minXY = Mathf.Min (absX, absY);

				if (EnableDiagonalSearch)
				{
					// Octile distance: dx 5 and dy 2 give 2 * 1.414 + 5 - 2 = 5.828. Without
					// diagonals the estimate is Manhattan distance, here 7.
					mGoalEstimate = minXY * kRoot2 + Mathf.Max (absX, absY) - minXY;
				}
				else
				{
					mGoalEstimate = absX + absY;
				}
			}
		}
	}

	public bool IsFreeTraversal { get { return IsOfType(IgnoredEntityTypes); } }
	public bool IsDestructible 
	{ 
		get 
		{ 
			return IsOfType(DestructibleEntityTypes); 
		} 
	}
	public bool IsCriticalPath { get { return mNavigationGrid.IsCriticalPathCell(mX, mY); } }

	public float CellCost
	{ 
		get 
		{
			// The goal cell costs FREE_TRAVERSAL_COST whatever occupies it.
			if (IsGoal())
			{ 
				return FREE_TRAVERSAL_COST;
			}

			EntityBase cellEntity = mNavigationGrid.EntityReferenceGrid.GridValue(mX, mY);

			if (IsFreeTraversal)
			{
				return FREE_TRAVERSAL_COST;
			}
			
			// A living destructible entity that is not a wall is priced by the time needed to
			// destroy it, unless the cell is on a critical path, where the grid cost is used as it
			// is.
			if (IsDestructible && 
			    !IsOfType(EntityType.Wall) &&
			    cellEntity != null &&
			    cellEntity.EntityState.IsAlive ) 
			{
				if (IsCriticalPath) 
				{							
					return mNavigationGrid.TraversalCostGrid.GridValue(mX, mY);
				}
				else
				{
					// mEntityReference is non-null here, since IsDestructible is false without it.
					// Example: speed 2 gives 0.5 time per cell; 100 health against 25 damage per
					// second gives 4 seconds; with a consideration of 0.5 the added cost is 4 *
					// 0.5 / 0.5 = 4 on top of the grid cost.
					float unitTimePerCell = 1.0f / mEntityReference.EntityDefinition.MovementSpeed;
					float barrierTimeToDestroy = (cellEntity.EntityState.CurrentHealth / mEntityReference.DamagePerSecond);
					
					float cost = barrierTimeToDestroy * BARRIER_DESTRUCTION_CONSIDERATION / unitTimePerCell + mNavigationGrid.TraversalCostGrid.GridValue(mX, mY);
				
					return cost;
				}
			}
			
			return mNavigationGrid.TraversalCostGrid.GridValue(mX, mY);
		} 
	}

	public virtual void GetSuccessors(List<PathNode> successors)
	{
		successors.Clear ();

		Vector2 cell = GetCell ();
		Vector2 nextCell = Vector2.zero;
		PathNode node = null;

		int gridWidth = World.Instance.WidthInTiles;
		int gridHeight = World.Instance.HeightInTiles;
		// Each neighbour's accumulated cost adds this cell's cost, the cell being left, not the
		// neighbour's own; diagonal steps multiply it by kRoot2.
		float cellCost = CellCost;

		// West
		if (cell.x > 0)
		{
			nextCell = new Vector2(cell.x -1, cell.y);
			node = new PathNode(mNavigationGrid, nextCell, this, mGoalNode, AccumulatedCost + cellCost, mPathfindingQuality);
			
			// Only the immediate parent is excluded; other cells already visited are not checked
			// here.
			if (!node.IsSameState(mParent) &&
			    IsPassible(node)) 
			{			
				successors.Add(node);
			}
		}

		// North
		if (cell.y > 0)
		{
			nextCell = new Vector2(cell.x, cell.y - 1);
			node = new PathNode(mNavigationGrid, nextCell, this, mGoalNode, AccumulatedCost + cellCost, mPathfindingQuality);

			if (!node.IsSameState(mParent) &&
			    IsPassible(node)) 
			{			
				successors.Add(node);
			}
		}

		// South
		if (cell.y < gridHeight - 1)
		{
			nextCell = new Vector2(cell.x, cell.y + 1);
			node = new PathNode(mNavigationGrid, nextCell, this, mGoalNode, AccumulatedCost + cellCost, mPathfindingQuality);
			
			if (!node.IsSameState(mParent) &&
			    IsPassible(node)) 
			{			
				successors.Add(node);
			}
		}
		
		// East
		if (cell.x < gridWidth - 1)
		{
			nextCell = new Vector2(cell.x + 1, cell.y);
			node = new PathNode(mNavigationGrid, nextCell, this, mGoalNode, AccumulatedCost + cellCost, mPathfindingQuality);
			
			if (!node.IsSameState(mParent) &&
			    IsPassible(node)) 
			{			
				successors.Add(node);
			}
		}

		// North East
		if (EnableDiagonalSearch && cell.x < gridWidth - 1 && cell.y < gridHeight - 1)
		{
			nextCell = new Vector2(cell.x + 1, cell.y + 1);
			node = new PathNode(mNavigationGrid, nextCell, this, mGoalNode, AccumulatedCost + cellCost * kRoot2, mPathfindingQuality);
			
			if (!node.IsSameState(mParent) &&
			    IsPassible(node)) 
			{			
				successors.Add(node);
			}
		}
		
		// South East
		if (EnableDiagonalSearch && cell.x < gridWidth - 1 && cell.y > 0)
		{
			nextCell = new Vector2(cell.x + 1, cell.y - 1);
			node = new PathNode(mNavigationGrid, nextCell, this, mGoalNode, AccumulatedCost + cellCost * kRoot2, mPathfindingQuality);
			
			if (!node.IsSameState(mParent) &&
			    IsPassible(node)) 
			{			
				successors.Add(node);
			}
		}
		
		// North West
		if (EnableDiagonalSearch && cell.x > 0 && cell.y < gridHeight - 1)
		{
			nextCell = new Vector2(cell.x - 1, cell.y + 1);
			node = new PathNode(mNavigationGrid, nextCell, this, mGoalNode, AccumulatedCost + cellCost * kRoot2, mPathfindingQuality);
			
			if (!node.IsSameState(mParent) &&
			    IsPassible(node)) 
			{			
				successors.Add(node);
			}
		}
		
		// South West
		if (EnableDiagonalSearch && cell.x > 0 && cell.y > 0)
		{
			nextCell = new Vector2(cell.x - 1, cell.y - 1);
			node = new PathNode(mNavigationGrid, nextCell, this, mGoalNode, AccumulatedCost + cellCost * kRoot2, mPathfindingQuality);
			
			if (!node.IsSameState(mParent) &&
			    IsPassible(node)) 
			{			
				successors.Add(node);
			}
		}
	}

	private bool IsPassible(PathNode node)
	{
		// A cell of an impassable type blocks, but the ignored types override it, so a cell
		// matching both masks is passable. Without an entity reference both masks are None and
		// every cell passes.
		return (!node.IsOfType(ImpassibleEntityTypes) || node.IsOfType (IgnoredEntityTypes ));
	}

	public virtual void PrintNodeInfo()
	{
	}

	/// <summary>
	/// A null argument gives false, and a non-PathNode argument makes the cast throw
	/// InvalidCastException.
	/// </summary>
	public override bool Equals(object obj)
	{
		return IsSameState((PathNode)obj);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public NavigationGrid NavigationGrid					{ get { return mNavigationGrid; } }
	public PathNode Parent									{ get { return mParent; } set { mParent = value; }}	
	public float AccumulatedCost							{ get { return mAccumulatedCost; } set { mAccumulatedCost = value; } }
	public float GoalEstimate								{ get { return mGoalEstimate; } set { mGoalEstimate = value; } }
	/// <summary>
	/// Requires a goal node; with GoalNode null this throws NullReferenceException.
	/// </summary>
	public float GoalDistanceSqr							{ get { return (GetCell() - GoalNode.GetCell()).sqrMagnitude; } }
	/// <summary>
	/// Example: accumulated 4, cell cost 1, quality 1 and estimate 6 give 11; quality 0.5 gives
	/// 8.5.
	/// </summary>
	public float TotalCost									{ get { return (AccumulatedCost + CellCost) * mPathfindingQuality + GoalEstimate; } }
	public PathNode GoalNode								{ get { return mGoalNode; } set { mGoalNode = value; Calculate(); } }
	public bool KnownUnskippable							{ get { return mKnownUnskippable; } set { mKnownUnskippable = value; } }
	/// <summary>
	/// Without an entity reference all three masks are None, so nothing counts as impassable,
	/// destructible or ignored.
	/// </summary>
	public EntityType ImpassibleEntityTypes					{ get { return (mEntityReference != null) ? mEntityReference.EntityState.ImpassibleEntityTypes : EntityType.None; } }
	public EntityType DestructibleEntityTypes				{ get { return (mEntityReference != null) ? mEntityReference.EntityState.DestructableEntityTypes : EntityType.None; } }
	public EntityType IgnoredEntityTypes					{ get { return (mEntityReference != null) ? mEntityReference.EntityState.IgnoredEntityTypes : EntityType.None; } }
}
