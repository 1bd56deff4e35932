/*
 * Manages a group of zombie units on top of UnitList, spawning new ones at a world edge position
 * that the world picks freely or picks for a given direction. Pause and Resume switch every unit's
 * Active flag together. FindClosestZombie scans all units for the nearest one inside a radius, and
 * EnragedZombies collects the living units flagged as enraged.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZombieHorde : UnitList
{
	public bool EnableHorde = false;

	private World mWorld;
	private List<UnitBase> mEnragedZombies;
	
	protected override void Start() 
	{
		base.Start ();
		// Set after base.Start, so this value wins over anything assigned there.
		UseVolatileIds = true;
		mWorld = World.GetInstance ();
		mEnragedZombies = new List<UnitBase>();
	}
	
	public UnitBase AddUnit(UnitDefinition definition, EntityGroup group, UnitSpawnOptions spawnOptions = new UnitSpawnOptions())
	{
		Vector2 spawnPosition = mWorld.GetEdgePosition();		
		
		return AddUnit (definition, group, spawnPosition, false, spawnOptions);
	}
	
	public UnitBase AddUnit(UnitDefinition definition, EntityGroup group, TorviVia.Direction direction, UnitSpawnOptions spawnOptions = new UnitSpawnOptions())
	{
		Vector2 spawnPosition = mWorld.GetEdgePosition (direction);
		return AddUnit (definition, group, spawnPosition, false, spawnOptions);
	}

	public void Pause()
	{
		foreach (UnitBase unit in Units)
		{
			unit.EntityState.Active = false;
		}
	}

	public void Resume()
	{
		foreach (UnitBase unit in Units)
		{
			unit.EntityState.Active = true;
		}
	}

	public UnitBase FindClosestZombie(Vector2 cell, float maxDistance)
	{
		float maxDistanceSqr = maxDistance * maxDistance;
		// Squared distances avoid square roots; both tests are strict, so a zombie exactly
		// maxDistance away is not chosen, and null comes back when none is in range. Example:
		// maxDistance 3 admits squared distances below 9.
		float minDistanceSqr = float.MaxValue;
		UnitBase closestZombie = null;

		foreach (UnitBase zombie in Units)
		{
			float distanceSqr = (cell - zombie.EntityState.CenterCell).sqrMagnitude;
			if (distanceSqr < minDistanceSqr && distanceSqr < maxDistanceSqr)
			{
				closestZombie = zombie;
				minDistanceSqr = distanceSqr;
			}
		}

		return closestZombie;
	}

	public List<UnitBase> EnragedZombies
	{ 
		get 
		{ 
			// The same list instance is cleared and refilled on every read, so a list kept from an
			// earlier read changes with the next one.
			mEnragedZombies.Clear();
			foreach (UnitBase zombie in Units)
			{
				if (zombie.EntityState.IsAlive && zombie.EntityState.Enraged)
				{
					mEnragedZombies.Add(zombie);
				}
			}

			return mEnragedZombies; 
		} 
	}
}
