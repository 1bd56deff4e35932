using System.Collections.Generic;

using UnityEngine;

using TorviVia;

// This represents node in a road navigation network. Dead ends are pushed far outside of the
// world so that we don't accidentally navigate towards it when constructing a road network.
// You can only have one neighbor per cardinal direction.
public class RoadNavigationPoint
{
	// ---
	// Member Variables
	// ---
	
	private Vector2 mGridPosition;
	
	private Dictionary<Direction, RoadNavigationPoint> mNearestNeighbours;
	
	// ---
	// Constructor
	// ---
	
	public RoadNavigationPoint(Vector2 position)
	{
		mGridPosition = position;
		mNearestNeighbours = new Dictionary<Direction, RoadNavigationPoint>();
	}
	
	// ---
	// Properties
	// ---
	
	public Vector2 GridPosition { get { return mGridPosition; } }
	
	// ---
	// Public Methods
	// ---
	
	public RoadNavigationPoint GetNearestNeighbour(Direction direction)
	{
		if(mNearestNeighbours.ContainsKey(direction)) {
			return mNearestNeighbours[direction];
		} else {
			return null;
		}
	}
	
	public bool HasNeighbour(Direction direction)
	{
		return mNearestNeighbours.ContainsKey(direction);
	}
	
	public List<RoadNavigationPoint> GetAllNearestNeighbours(bool excludeDeadEnds = false)
	{
		List<RoadNavigationPoint>  points = new List<RoadNavigationPoint>();
		
		foreach(KeyValuePair<Direction, RoadNavigationPoint> KVP in mNearestNeighbours)
		{
			if (!excludeDeadEnds || !KVP.Value.IsDeadEnd())
			{
				points.Add(KVP.Value);
			}
		}
		
		return points;
	}
	
	/// <summary>
	/// Clears only this point's own links. Neighbours that still link to it keep their references.
	/// </summary>
	public void Dispose()
	{
		mNearestNeighbours.Clear();
	}
	
	// Dead ends have only one neighbor.
	public bool IsDeadEnd()
	{
		// A point with no links at all also counts as a dead end.
		return mNearestNeighbours.Count <= 1;
	}
	
	// Informs the points that they are both each other's nearest in their respective directions.
	public static void SetAsNearestNeighbours(RoadNavigationPoint point1, RoadNavigationPoint point2, Direction directionFromP1ToP2)
	{
		// Any Direction outside the four cases leaves the reverse direction as North.
		Direction directionFromP2ToP1 = Direction.North;
		
		switch(directionFromP1ToP2)
		{
			case Direction.North:
				directionFromP2ToP1 = Direction.South;
				break;
			case Direction.South:
				directionFromP2ToP1 = Direction.North;
				break;
			case Direction.East:
				directionFromP2ToP1 = Direction.West;
				break;
			case Direction.West:
				directionFromP2ToP1 = Direction.East;
				break;
		}
		
		point1.SetNearestNeighbour(directionFromP1ToP2, point2);
		point2.SetNearestNeighbour(directionFromP2ToP1, point1);
	}
	
	// ---
	// Private Methods
	// ---
	
	private void SetNearestNeighbour(Direction direction, RoadNavigationPoint point)
	{
		mNearestNeighbours[direction] = point;
	}
}
