using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using TorviVia;

/// <summary>
/// Graph of navigation points along the main crossroad and the side roads of each quadrant. Points
/// are linked by at most one neighbour in each direction.
/// </summary>
public class RoadNavigationMap
{
	// ---
	// Constants
	// ---
	
	private static int DEADEND_POSITION_OFFSET = 5; 
	
	// ---
	// Member Variables
	// ---
	
	private Terrain mTerrain = null;
	private World mWorld = null;
	
	private int mMainRoadCenterX = 0;
	private int mMainRoadCenterY = 0;

	private int mDeadEndOffset = 0;
	
	private int mHalfRoadWidth = 0;
	
	private bool mIsDirty = true;
	private bool mIsRebuildBlocked = false;
	
	private List<RoadNavigationPoint> mRoadNavigationPoints = null;
	private RoadNavigationPoint mMainCrossroadIntersection = null;
	
	// ---
	// Constructor
	// ---
	
	public RoadNavigationMap(Terrain terrain, World world)
	{
		mTerrain = terrain;
		mWorld = world;
		
		// Integer division, so a main road width of 5 gives a half width of 2, and the centre cell
		// is MainRoadX + 2.
		mHalfRoadWidth = terrain.MainRoadWidth / 2;
		
		mMainRoadCenterX = mTerrain.MainRoadX + mHalfRoadWidth;
		mMainRoadCenterY = mTerrain.MainRoadY + mHalfRoadWidth;

		mDeadEndOffset = Terrain.WORLD_CELLS_OUTSIDE_WALL + DEADEND_POSITION_OFFSET;
		mIsDirty = true;
	}
	
	// ---
	// Public Methods
	// ---

	public bool RequestRebuildRoadNavigationPoints()
	{
		if (!mIsRebuildBlocked && mIsDirty)
		{
			ForceRebuildRoadNavigationPoints();
		}
		
		return !mIsRebuildBlocked;
	}

	/// <summary>
	/// Discards the old graph and rebuilds it. The main crossroad has to exist before the quadrants
	/// are added, because their intersection points are inserted along its arms.
	/// </summary>
	public void ForceRebuildRoadNavigationPoints()
	{
		// Create or clear the Road Navigation Point list.
		if (mRoadNavigationPoints == null)
		{
			mRoadNavigationPoints = new List<RoadNavigationPoint>();
		}
		else
		{
			// Clears the neighbour links of every old point, so stale references held elsewhere no
			// longer lead anywhere.
			ClearPoints();
		}

		// Create the major road navigation points.
		int worldWidth = mWorld.GetWidthInTiles();
		int worldHeight = mWorld.GetHeightInTiles();
		
		mMainCrossroadIntersection = new RoadNavigationPoint(new Vector2(mMainRoadCenterX, mMainRoadCenterY));
		// Dead ends sit mDeadEndOffset cells in from each world edge. For example, a height of 100
		// with an offset of 15 puts the north dead end at y = 85.
		RoadNavigationPoint northMainRoadDeadEndWayPoint = new RoadNavigationPoint(new Vector2(mMainRoadCenterX, worldHeight - mDeadEndOffset));
		RoadNavigationPoint southMainRoadDeadEndWayPoint = new RoadNavigationPoint(new Vector2(mMainRoadCenterX, mDeadEndOffset));
		RoadNavigationPoint eastMainRoadDeadEndWayPoint = new RoadNavigationPoint(new Vector2(worldWidth - mDeadEndOffset, mMainRoadCenterY));
		RoadNavigationPoint westMainRoadDeadEndWayPoint = new RoadNavigationPoint(new Vector2(mDeadEndOffset, mMainRoadCenterY));
		
		// Connect the major intersection to the peripheral road dead-end waypoints.
		RoadNavigationPoint.SetAsNearestNeighbours(mMainCrossroadIntersection, northMainRoadDeadEndWayPoint, Direction.North);
		RoadNavigationPoint.SetAsNearestNeighbours(mMainCrossroadIntersection, southMainRoadDeadEndWayPoint, Direction.South);
		RoadNavigationPoint.SetAsNearestNeighbours(mMainCrossroadIntersection, eastMainRoadDeadEndWayPoint, Direction.East);
		RoadNavigationPoint.SetAsNearestNeighbours(mMainCrossroadIntersection, westMainRoadDeadEndWayPoint, Direction.West);

		// Add the Major road Navigation Points to the Roadmap.
		mRoadNavigationPoints.Add(mMainCrossroadIntersection);
		mRoadNavigationPoints.Add(northMainRoadDeadEndWayPoint);
		mRoadNavigationPoints.Add(southMainRoadDeadEndWayPoint);
		mRoadNavigationPoints.Add(eastMainRoadDeadEndWayPoint);
		mRoadNavigationPoints.Add(westMainRoadDeadEndWayPoint);
			
		// Add the Quadrant waypoints.
		AddRoadNavigationPointsForQuadrant(Quadrant.Location.NorthEast);
		AddRoadNavigationPointsForQuadrant(Quadrant.Location.SouthEast);
		AddRoadNavigationPointsForQuadrant(Quadrant.Location.SouthWest);
		AddRoadNavigationPointsForQuadrant(Quadrant.Location.NorthWest);

		mIsDirty = false;
	}
	
	/// <summary>
	/// Returns the pair of points that the road cell lies between, or a single point when the cell
	/// is past the last point. Returns an empty list when the side road has no matching
	/// intersection.
	/// </summary>
	public List<RoadNavigationPoint> GetAdjacentPoints(Vector2 roadLocation)
	{
		List<RoadNavigationPoint> result = new List<RoadNavigationPoint>();

		// We need to move NS first.
		if (roadLocation.x >= mTerrain.MainRoadX && roadLocation.x <= mTerrain.MainRoadX + mTerrain.MainRoadWidth)
		{
			FindAdjacentNSPoints(roadLocation.y, mMainCrossroadIntersection, ref result);	
		}
		// We need to move EW first.
		else if (roadLocation.y >= mTerrain.MainRoadY && roadLocation.y <= mTerrain.MainRoadY + mTerrain.MainRoadWidth)
		{
			FindAdjacentEWPoints(roadLocation.x, mMainCrossroadIntersection, ref result);
		}
		// We're not on a main axis road, so pick the one that is appropriate.
		else
		{
			// A side road is matched by its own position range. Its intersection with the main
			// road is found at the side road's centre coordinate.
			Quadrant quadrant = mTerrain.GetQuadrant(roadLocation, false);
			
			// Is it on the quadrant NS road.
			if (quadrant.HasNSRoad && roadLocation.x >= quadrant.CurrentNSRoadPos && roadLocation.x <= quadrant.CurrentNSRoadPos + mTerrain.MainRoadWidth)
			{
				// Find the EW intersection road on the main road where this road is either Max+1 or Min-1.
				RoadNavigationPoint searchStartPoint = GetMainRoadEWIntersectionAt(quadrant.CurrentNSRoadPos + mHalfRoadWidth);
				if (searchStartPoint == null)
				{
					return result;
				}
				FindAdjacentNSPoints(roadLocation.y, searchStartPoint, ref result);
			}
			else if (quadrant.HasEWRoad && roadLocation.y >= quadrant.CurrentEWRoadPos && roadLocation.y <= quadrant.CurrentEWRoadPos + mTerrain.MainRoadHeight)
			{
				// Find the NS intersection road on the main road where this road is either Max+1 or Min-1.
				RoadNavigationPoint searchStartPoint = GetMainRoadNSIntersectionAt(quadrant.CurrentEWRoadPos + mHalfRoadWidth);
				if (searchStartPoint == null)
				{
					return result;
				}
				FindAdjacentEWPoints(roadLocation.x, searchStartPoint, ref result);
			}
		}
		
		return result;
	}

	/// <summary>
	/// Linear scan using squared distance. Returns null when the list is empty or every point is
	/// excluded.
	/// </summary>
	public RoadNavigationPoint GetNearestRoadNavigationPoint(Vector2 cell, bool excludeDeadEnds = false)
	{
		RoadNavigationPoint closestPoint = null;
		float closestDistanceSq = float.MaxValue;
		
		foreach(RoadNavigationPoint point in mRoadNavigationPoints)
		{
			// A point with at most one neighbour counts as a dead end.
			if (!excludeDeadEnds || !point.IsDeadEnd())
			{
				float squaredDist = (point.GridPosition - cell).sqrMagnitude;
				if (squaredDist < closestDistanceSq)
				{
					closestPoint = point;
					closestDistanceSq = squaredDist;
				}
			}
		}
		return closestPoint;
	}
	
	/// <summary>
	/// Walks from the start point toward y, one neighbour at a time, until y lies between two
	/// consecutive points. Two points are added at most; one is added when the walk runs off the
	/// end of the chain.
	/// </summary>
	private void FindAdjacentNSPoints(float y, RoadNavigationPoint searchStartPoint, ref List<RoadNavigationPoint> results)
	{
		// Check North.
		if (y > searchStartPoint.GridPosition.y)
		{
			RoadNavigationPoint nearestNeighbour = searchStartPoint.GetNearestNeighbour(Direction.North);
			
			// We are at a peripheral dead end.
			if (nearestNeighbour == null)
			{
				results.Add(searchStartPoint);
				return;
			}
				
			// Select points above/below the intersection first
			if (y <= nearestNeighbour.GridPosition.y)
			{	
				results.Add(searchStartPoint);
				results.Add(nearestNeighbour);
			}
			else
			{
				FindAdjacentNSPoints(y, nearestNeighbour, ref results);
			}
		}
		// Check South
		else
		{
			RoadNavigationPoint nearestNeighbour = searchStartPoint.GetNearestNeighbour(Direction.South);
			
			// We are at a peripheral dead end.
			if (nearestNeighbour == null)
			{
				results.Add(searchStartPoint);
				return;
			}
				
			// Select points above/below
			if (y >= nearestNeighbour.GridPosition.y)
			{
				results.Add(searchStartPoint);
				results.Add(nearestNeighbour);
			}
			else
			{
				FindAdjacentNSPoints(y, nearestNeighbour, ref results);
			}
		}
	}
	
	/// <summary>
	/// EW counterpart of FindAdjacentNSPoints, walking along x using East and West links.
	/// </summary>
	private void FindAdjacentEWPoints(float x, RoadNavigationPoint searchStartPoint, ref List<RoadNavigationPoint> results)
	{
		// Check East
		if (x > searchStartPoint.GridPosition.x)
		{
			RoadNavigationPoint nearestNeighbour = searchStartPoint.GetNearestNeighbour(Direction.East);
			
			// We are at a peripheral dead end.
			if (nearestNeighbour == null)
			{
				results.Add(searchStartPoint);
				return;
			}
				
			// Select points above/below the intersection first
			if (x <= nearestNeighbour.GridPosition.x)
			{
				results.Add(searchStartPoint);
				results.Add(nearestNeighbour);
			}
			else
			{
				FindAdjacentEWPoints(x, nearestNeighbour, ref results);
			}
		}
		// Check West
		else
		{
			RoadNavigationPoint nearestNeighbour = searchStartPoint.GetNearestNeighbour(Direction.West);
				
			// We are at a peripheral dead end.
			if (nearestNeighbour == null)
			{
				results.Add(searchStartPoint);
				return;
			}
				
			// Select points above/below
			if (x >= nearestNeighbour.GridPosition.x)
			{
				results.Add(searchStartPoint);
				results.Add(nearestNeighbour);
			}
			else
			{
				FindAdjacentEWPoints(x, nearestNeighbour, ref results);
			}
		}
	}
		                                 
	/// <summary>
	/// Adds the side roads of one quadrant. The NS road runs to the north or south edge and the EW
	/// road runs to the east or west edge, depending on which side of the main crossroad the
	/// quadrant lies.
	/// </summary>
	private void AddRoadNavigationPointsForQuadrant(Quadrant.Location quadrantLocation)
	{
		Quadrant quadrant = mTerrain.GetQuadrant(quadrantLocation);
		
		RoadNavigationPoint nsRoadDeadEndWayPoint = null;
		RoadNavigationPoint nsRoadEWIntersectionPoint = null;
		RoadNavigationPoint ewRoadDeadEndWayPoint = null;
		RoadNavigationPoint ewRoadNSIntersectionPoint = null;
		
		// SOUTH->NORTH road
		if (quadrant.HasNSRoad)
		{
			// Add the NS REGULAR intersection.
			nsRoadEWIntersectionPoint = GetOrCreateMainRoadEWIntersectionAt(quadrant.CurrentNSRoadPos + mHalfRoadWidth);
			
			if (quadrantLocation == Quadrant.Location.NorthEast || quadrantLocation == Quadrant.Location.NorthWest)
			{
				// Create as a North Dead End.
				nsRoadDeadEndWayPoint = new RoadNavigationPoint(new Vector2(quadrant.CurrentNSRoadPos + mHalfRoadWidth, mWorld.GetHeightInTiles() - mDeadEndOffset));
				RoadNavigationPoint.SetAsNearestNeighbours(nsRoadEWIntersectionPoint, nsRoadDeadEndWayPoint, Direction.North);
			}
			else
			{
				// Create as a South Dead End.
				nsRoadDeadEndWayPoint = new RoadNavigationPoint(new Vector2(quadrant.CurrentNSRoadPos + mHalfRoadWidth, mDeadEndOffset));
				RoadNavigationPoint.SetAsNearestNeighbours(nsRoadEWIntersectionPoint, nsRoadDeadEndWayPoint, Direction.South);
			}
			
			// Add Road Navigation Points to roadmap.
			mRoadNavigationPoints.Add(nsRoadEWIntersectionPoint);
			mRoadNavigationPoints.Add(nsRoadDeadEndWayPoint);
		}
			
		// EAST->WEST road
		if (quadrant.HasEWRoad)
		{
			// Add the EW REGULAR intersection.
			ewRoadNSIntersectionPoint = GetOrCreateMainRoadNSIntersectionAt(quadrant.CurrentEWRoadPos + mHalfRoadWidth);
				
			if (quadrantLocation == Quadrant.Location.NorthEast || quadrantLocation == Quadrant.Location.SouthEast)
			{
				// Create as an East Dead End.
				ewRoadDeadEndWayPoint = new RoadNavigationPoint(new Vector2(mWorld.GetWidthInTiles() - mDeadEndOffset, quadrant.CurrentEWRoadPos + mHalfRoadWidth));
				RoadNavigationPoint.SetAsNearestNeighbours(ewRoadNSIntersectionPoint, ewRoadDeadEndWayPoint, Direction.East);
			}
			else
			{
				// Create as a West Dead End.
				ewRoadDeadEndWayPoint = new RoadNavigationPoint(new Vector2(mDeadEndOffset, quadrant.CurrentEWRoadPos + mHalfRoadWidth));
				RoadNavigationPoint.SetAsNearestNeighbours(ewRoadNSIntersectionPoint, ewRoadDeadEndWayPoint, Direction.West);
			}
			
			// Add Road Navigation Points to roadmap.
			mRoadNavigationPoints.Add(ewRoadNSIntersectionPoint);
			mRoadNavigationPoints.Add(ewRoadDeadEndWayPoint);
		}
		
		// If there are both NS and EW roads for the quadrant, we need to insert
		// a single point, and link it to the NS EW Navigation Points.
		if (quadrant.HasNSRoad && quadrant.HasEWRoad)
		{
			Vector2 quadrantIntersectionLocation = new Vector2(quadrant.CurrentNSRoadPos + mHalfRoadWidth, quadrant.CurrentEWRoadPos + mHalfRoadWidth);
			RoadNavigationPoint quadrantIntersectionWaypoint = new RoadNavigationPoint(quadrantIntersectionLocation);
			
			// Determine the directions to connect to the quadrant intersection from the NS and EW ends.
			Direction ewConnectionNSDirection = (quadrantLocation == Quadrant.Location.NorthEast || quadrantLocation == Quadrant.Location.NorthWest) ? Direction.North : Direction.South;
			Direction nsConnectionEWDirection = (quadrantLocation == Quadrant.Location.NorthEast || quadrantLocation == Quadrant.Location.SouthEast) ? Direction.East : Direction.West;
			
			RoadNavigationPoint.SetAsNearestNeighbours(ewRoadNSIntersectionPoint, quadrantIntersectionWaypoint, nsConnectionEWDirection);
			RoadNavigationPoint.SetAsNearestNeighbours(quadrantIntersectionWaypoint, ewRoadDeadEndWayPoint, nsConnectionEWDirection);
			RoadNavigationPoint.SetAsNearestNeighbours(nsRoadEWIntersectionPoint, quadrantIntersectionWaypoint, ewConnectionNSDirection);
			RoadNavigationPoint.SetAsNearestNeighbours(quadrantIntersectionWaypoint, nsRoadDeadEndWayPoint, ewConnectionNSDirection);
			
			mRoadNavigationPoints.Add(quadrantIntersectionWaypoint);
		}
	}
	
	/// <summary>
	/// Returns null if the insert fails, which can happen when x equals the main crossroad's x.
	/// </summary>
	private RoadNavigationPoint GetOrCreateMainRoadEWIntersectionAt(int x)
	{
		RoadNavigationPoint point = GetMainRoadEWIntersectionAt(x);
		
		if (point == null)
		{
			point = InsertMainRoadIntersectionPoint(new Vector2(x, mMainCrossroadIntersection.GridPosition.y));
		}
		
		return point;
	}
	
	private RoadNavigationPoint GetOrCreateMainRoadNSIntersectionAt(int y)
	{
		RoadNavigationPoint point = GetMainRoadNSIntersectionAt(y);
		
		if (point == null)
		{
			point = InsertMainRoadIntersectionPoint(new Vector2(mMainCrossroadIntersection.GridPosition.x, y));
		}
		
		return point;
	}
	
	/// <summary>
	/// Walks the main EW chain from the crossroad toward x, comparing floored positions. Returns
	/// null if no point matches before the end of the chain.
	/// </summary>
	public RoadNavigationPoint GetMainRoadEWIntersectionAt(int x)
	{
		int mainCrossRoadPosition = Mathf.FloorToInt(mMainCrossroadIntersection.GridPosition.x);

		// if we're actually looking for the main crossed road, return that.
		if (x == mainCrossRoadPosition)
		{
			return mMainCrossroadIntersection;
		}

		// Find the closets one to us. We only expect about 8 of these right now.
		// Set the direction to head off in.
		Direction searchDirection = (x < mainCrossRoadPosition) ? Direction.West : Direction.East;
		RoadNavigationPoint point = mMainCrossroadIntersection;
		while (point != null)
		{
			// Start heading in the right direction, looking for the point that exists on this floored value.
			if (Mathf.FloorToInt(point.GridPosition.x) == x)
			{
				return point;
			}
			
			point = point.GetNearestNeighbour(searchDirection);
		}

		return null;
	}
	
	/// <summary>
	/// NS counterpart: walks the main NS chain toward y.
	/// </summary>
	public RoadNavigationPoint GetMainRoadNSIntersectionAt(int y)
	{
		int mainCrossRoadPosition = Mathf.FloorToInt(mMainCrossroadIntersection.GridPosition.y);

		// if we're actually looking for the main crossed road, return that.
		if (y == mainCrossRoadPosition)
		{
			return mMainCrossroadIntersection;
		}

		// Find the closets one to us. We only expect about 8 of these right now.
		// Set the direction to head off in.
		Direction searchDirection = (y < mainCrossRoadPosition) ? Direction.South : Direction.North;
		RoadNavigationPoint point = mMainCrossroadIntersection;
		while (point != null)
		{
			// Start heading in the right direction, looking for the point that exists on this floored value.
			if (Mathf.FloorToInt(point.GridPosition.y) == y)
			{
				return point;
			}
			
			point = point.GetNearestNeighbour(searchDirection);
		}

		return null;
	}
	
	/// <summary>
	/// Inserts a point on one arm of the main crossroad. A cell that shares neither floored axis
	/// with the crossroad, or that coincides with it, is not linked and returns null.
	/// </summary>
	private RoadNavigationPoint InsertMainRoadIntersectionPoint(Vector2 cell)
	{
		RoadNavigationPoint insertionPoint = new RoadNavigationPoint(cell);
		bool wasPointInserted = false;
		
		// Determine if the x axis is the same as the main road. If so, we are
		// inserting an NS entry, and the other way around.
		if (Mathf.FloorToInt(cell.x) == Mathf.FloorToInt(mMainCrossroadIntersection.GridPosition.x))
		{
			if (cell.y > mMainCrossroadIntersection.GridPosition.y)
			{
				InsertWithinNeighbours(insertionPoint, mMainCrossroadIntersection, Direction.North);
				wasPointInserted = true;
			}
			else if (cell.y < mMainCrossroadIntersection.GridPosition.y)
			{
				InsertWithinNeighbours(insertionPoint, mMainCrossroadIntersection, Direction.South);
				wasPointInserted = true;
			}
		}
		else if (Mathf.FloorToInt(cell.y) == Mathf.FloorToInt(mMainCrossroadIntersection.GridPosition.y))
		{
			if (cell.x > mMainCrossroadIntersection.GridPosition.x)
			{
				InsertWithinNeighbours(insertionPoint, mMainCrossroadIntersection, Direction.East);
				wasPointInserted = true;
			}
			else if (cell.x < mMainCrossroadIntersection.GridPosition.x)
			{
				InsertWithinNeighbours(insertionPoint, mMainCrossroadIntersection, Direction.West);
				wasPointInserted = true;
			}
		}
		
		// Add to the point list only if we inserted it.
		if (wasPointInserted)
		{
			mRoadNavigationPoints.Add(insertionPoint);
			return insertionPoint;
		}
		
		return null;
	}
	
	/// <summary>
	/// Walks along the chain in direction until pointToInsert lies between startPoint and its
	/// neighbour, then relinks the three points. With no neighbour, the point simply becomes the
	/// new end of the chain.
	/// </summary>
	private void InsertWithinNeighbours(RoadNavigationPoint pointToInsert, RoadNavigationPoint startPoint, Direction direction)
	{
		if (!startPoint.HasNeighbour(direction))
		{
			RoadNavigationPoint.SetAsNearestNeighbours(startPoint, pointToInsert, direction);
		}
		else
		{
			RoadNavigationPoint currentNeighbour = startPoint.GetNearestNeighbour(direction);
			bool isSearchingInNegDirection = true;
			bool isMatchingNegDirection = true;
			
			switch(direction)
			{
				case Direction.North:
				{
					isSearchingInNegDirection = (pointToInsert.GridPosition.y < currentNeighbour.GridPosition.y);
					// Tells whether the neighbour lies behind startPoint. In that case the chain
					// is not ordered, and nothing is inserted.
					isMatchingNegDirection = (startPoint.GridPosition.y >= currentNeighbour.GridPosition.y);
					break;
				}
				
				case Direction.East:
				{
					isSearchingInNegDirection = (pointToInsert.GridPosition.x < currentNeighbour.GridPosition.x);
					isMatchingNegDirection = (startPoint.GridPosition.x >= currentNeighbour.GridPosition.x);
					break;
				}
					
				case Direction.South:
				{
					isSearchingInNegDirection = (pointToInsert.GridPosition.y > currentNeighbour.GridPosition.y);
					isMatchingNegDirection = (startPoint.GridPosition.y <= currentNeighbour.GridPosition.y);
					break;
				}
					
				case Direction.West:
				{
					isSearchingInNegDirection = (pointToInsert.GridPosition.x > currentNeighbour.GridPosition.x);
					isMatchingNegDirection = (startPoint.GridPosition.x <= currentNeighbour.GridPosition.x);
					break;
				}
			}
			
			// Did we fail the negative direction test? If so, then our new broken
			// point is in the opposite direction.
			if (!isMatchingNegDirection)
			{
				// The new point lies before the next neighbour, so it is linked between the two.
				// Otherwise the search recurses one step further along the chain.
				if (isSearchingInNegDirection)
				{
					RoadNavigationPoint.SetAsNearestNeighbours(startPoint, pointToInsert, direction);
					RoadNavigationPoint.SetAsNearestNeighbours(pointToInsert, currentNeighbour, direction); 
				}
				else
				{
					InsertWithinNeighbours(pointToInsert, currentNeighbour, direction);
				}
			}
		}
	}
	
	private void ClearPoints()
	{
		foreach (RoadNavigationPoint point in mRoadNavigationPoints)
		{
			point.Dispose();
		}
		
		mRoadNavigationPoints.Clear();
	}
	
	// ---
	// Debugging
	// ---
	
	public void DebugDrawRoadMap()
	{
		if (mRoadNavigationPoints != null)
		{
			foreach (RoadNavigationPoint point in mRoadNavigationPoints)
			{
				Vector2 gridPos = point.GridPosition;

				// Start point
				Vector2 lineStart = gridPos - Vector2.one;
				Vector2 lineEnd = gridPos + Vector2.one;
				Debug.DrawLine(World.GetInstance().GridToWorldPosition(lineStart), World.GetInstance().GridToWorldPosition(lineEnd), Color.magenta);
				
				// End point.
				lineStart = new Vector2(gridPos.x - 1, gridPos.y + 1);
				lineEnd = new Vector2(gridPos.x + 1, gridPos.y - 1);
				Debug.DrawLine(World.GetInstance().GridToWorldPosition(lineStart), World.GetInstance().GridToWorldPosition(lineEnd), Color.magenta);
				
				// Draw lines to the nearest node neighbour.
				List<RoadNavigationPoint> neighbours = new List<RoadNavigationPoint>();
				
				if (point.HasNeighbour(Direction.North))
				{
					neighbours.Add(point.GetNearestNeighbour(Direction.North));
				}
				
				if (point.HasNeighbour(Direction.South))
				{
					neighbours.Add(point.GetNearestNeighbour(Direction.South));
				}
				
				if (point.HasNeighbour(Direction.East))
				{
					neighbours.Add(point.GetNearestNeighbour(Direction.East));
				}
				
				if (point.HasNeighbour(Direction.West))
				{
					neighbours.Add(point.GetNearestNeighbour(Direction.West));
				}
				
				foreach (RoadNavigationPoint neighbourPoint in neighbours)
				{
					Debug.DrawLine(World.GetInstance().GridToWorldPosition(point.GridPosition), World.GetInstance().GridToWorldPosition(neighbourPoint.GridPosition), Color.magenta);
				}
			}
		}
	}
	
	// ---
	// Properties
	// ---
	
	public bool IsRebuildBlocked
	{
		get
		{
			return mIsRebuildBlocked;
		}
		set
		{
			mIsRebuildBlocked = value;
		}
	}
	
	public void SetDirty()
	{
		mIsDirty = true;
	}
	
	public bool IsDirty
	{
		get
		{
			return mIsDirty;
		}
	}
}
