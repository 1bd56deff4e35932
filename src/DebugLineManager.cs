/*
 * Holds on/off toggles for groups of debug line drawing, which the inspector can edit through the
 * nested serializable classes. The last instance to run Awake becomes Instance. The static
 * accessors return that instance's groups, or a fresh object with the class defaults when there is
 * no instance, so callers can read a flag without a null check.
 */
using UnityEngine;

public class DebugLineManager : MonoBehaviour 
{
	[System.Serializable]
	public class DefendModeLines
	{
		public bool EnragementTheta = false;
		public bool Aggro = false;
        public bool SpawnRegions = false;
	}

	[System.Serializable]
	public class PathfinderLines
	{
		public bool DirectNavigation = false;
		public bool PathfinderSolution = false;
		public bool PathfinderProgress = false;
		public bool ObstacleLineCells = false;		// Draw lines from the starting node to any cells that form obstacle lines to the ending node
		public bool NavigationGrid = false;
		public bool TraversalCost = false;
		/// <summary>
		/// The only flag that defaults to true, so it also reads true through the static accessor
		/// when no manager exists.
		/// </summary>
		public bool PathNodes = true;
	}

	[System.Serializable]
	public class AILines
	{
		public bool AttackBaseTarget = false;
        public bool MoveAggressiveTarget = false;
		public bool AOEAttacks = false;
	}

	[System.Serializable]
	public class WorldLines
	{
		public bool RoadPathfinding = false;
		public bool IsPointInsideWalls = false;
        public bool DrawRoads = false;
        public bool JumpPoints = false;
	}

	public DefendModeLines DefendMode = new DefendModeLines();
	public PathfinderLines Pathfinder = new PathfinderLines();
	public AILines AI = new AILines();
	public WorldLines World = new WorldLines();

	public static DebugLineManager Instance = null;
	public static DefendModeLines sDefendMode	{ get { return (Instance != null) ? Instance.DefendMode : new DefendModeLines(); } }
	public static PathfinderLines sPathfinder	{ get { return (Instance != null) ? Instance.Pathfinder : new PathfinderLines(); } }
	public static AILines sAI					{ get { return (Instance != null) ? Instance.AI : new AILines(); } }
	public static WorldLines sWorld				{ get { return (Instance != null) ? Instance.World : new WorldLines(); } }
	
	void Awake()
	{
		Instance = this;
	}
}
