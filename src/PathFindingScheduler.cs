/*
 * Splits a fixed per-frame pathfinding budget among the registered units. Each LateUpdate sorts
 * the units by urgency, zeroes every unit's LoopsPerFrame and counts those still without a
 * solution, then hands out cycles in sorted order until the budget runs out. Units join and leave
 * the schedule through Add and Remove. The public counters record the last split for inspection.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathFindingScheduler : MonoBehaviour 
{
	public bool Pause = false;
	public World World;

	private List<EntityBase> mUnitList;
	private PathFindingPriorityComparer mComparer;
	private int mPathfindingBudgetPerFrame = 100;
	private int mMinCyclesPerUnit = 5;
	private int mMaxCyclesPerUnit = 30;
	public int ActiveUnits = 0;
	public int SlicesPerUnit = 0;
	public int UnitsNotPathfinding = 0;

	private void Awake()
	{
		// Tuning values replace the field defaults when the component wakes.
		mPathfindingBudgetPerFrame = TuningVariables.Instance().GetVariableAsInt("Pathfinding Cycles Per Frame");
		mMinCyclesPerUnit = TuningVariables.Instance().GetVariableAsInt("Pathfinding Min Cycles Per Unit");
		mMaxCyclesPerUnit = TuningVariables.Instance().GetVariableAsInt("Pathfinding Max Cycles Per Unit");

		mComparer = new PathFindingPriorityComparer();
		mUnitList = new List<EntityBase>();
	}

	private void LateUpdate ()
	{
		int activeUnits = 0;

		mUnitList.Sort(mComparer);

		foreach (UnitBase unit in mUnitList)
		{
			// Zeroing happens before the Pause check, so while paused no unit gets any cycles.
			unit.EntityState.PathFinder.LoopsPerFrame = 0;
			if (!unit.EntityState.PathFinder.HasSolution) 
			{
				activeUnits++;
			}
		}
		
		if (Pause)
		{
			return;
		}		

		UnitsNotPathfinding = 0;
		ActiveUnits = activeUnits;
		if (activeUnits > 0)
		{
			// Example: budget 100 and 8 active units give 100 / 8 = 12 cycles each. With 50 units,
			// 100 / 50 = 2 is raised to the minimum of 5, so only the first 20 sorted units get
			// cycles.
			int cyclesPerUnit = Mathf.Clamp (mPathfindingBudgetPerFrame / activeUnits, mMinCyclesPerUnit, mMaxCyclesPerUnit);
			SlicesPerUnit = cyclesPerUnit;
			int totalUnitsProcessed = 0;
			int budgetRemaining = mPathfindingBudgetPerFrame;

			// Cycles go down the whole sorted list, so solved units can receive some too; they
			// come last because the comparer gives them priority 0.
			foreach (UnitBase unit in mUnitList)
			{
				// The last unit served can get fewer than cyclesPerUnit when less budget remains.
				int cycles = Mathf.Min (budgetRemaining, cyclesPerUnit);
				unit.EntityState.PathFinder.LoopsPerFrame = cycles;				
				budgetRemaining -= cycles;
				totalUnitsProcessed++;

				// We've run out of time to complete any more pathfinding this frame.
				if (budgetRemaining <= 0)
				{
					UnitsNotPathfinding = ActiveUnits - totalUnitsProcessed;
					break;
				}
				else if (DebugLog.Instance.EnableVerboseReplayLogging)
				{
				}
			}
		}
	}

	public void Add(EntityBase unit)
	{
		mUnitList.Add(unit);
	}

	public void Remove(EntityBase unit)
	{
		mUnitList.Remove(unit);
	}

	public class PathFindingPriorityComparer : IComparer<EntityBase>
	{
		public int Compare(EntityBase x, EntityBase y)
		{
			// Priority is 50 for humans or 2 for others, plus the frames since the last path
			// update, raised to at least 1 and forced to 0 once a solution exists. Higher priority
			// sorts first, and ties fall back to ascending ID so the order is repeatable. Example:
			// a human at 0 frames (50) sorts ahead of a non-human that has waited 40 frames (42).
			int xPriority = (x.IsOfType (EntityType.Human))? 50 : 2;
			xPriority += x.EntityState.PathFinder.FramesSinceLastUpdate; 
			xPriority = Mathf.Max(1, xPriority) * ((x.EntityState.PathFinder.HasSolution) ? 0:1);

			int yPriority = (y.IsOfType (EntityType.Human))? 50 : 2;
			yPriority += y.EntityState.PathFinder.FramesSinceLastUpdate;
			yPriority = Mathf.Max(1, yPriority) * ((y.EntityState.PathFinder.HasSolution) ? 0:1);

			if (xPriority == yPriority)
				return x.ID.CompareTo (y.ID);
			else
				return -xPriority.CompareTo (yPriority);
		}
	}
}
