/*
 * Accumulates loot into an entity over real time while it is not under construction. ActionTime
 * marks the start of the current accrual. Update turns the minutes since then, plus any building
 * boost discount, into whole units per resource type and stores them up to the spare capacity. It
 * restarts ActionTime whenever anything is stored.
 */
using UnityEngine;
using TorviVia;
using System;

public class StrategyScavenge : AgentBase {
	public StrategyScavenge() {}
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		EntityState state = entity.EntityState;
		
		if (entity.EntityState.ConstructionState != ConstructionState.State_InProgress) {
			state.ActionTime = ServerClock.Now;
		}
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);
		
		if (entity.EntityState.ConstructionState == ConstructionState.State_InProgress) {
			return;
		}
		
		EntityState state = entity.EntityState;
		TimeSpan timeDiffSinceEntered = ServerClock.Now - state.ActionTime;
		
		TimeSpan discount = TimeSpan.Zero;
		BuildingBase building = entity as BuildingBase;
		if (building != null) {
			discount = building.CalculateBoostDiscount(state.ActionTime);
		}
		TimeSpan actualTime = timeDiffSinceEntered + discount;
		
		foreach (ResourceType type in ResourceTypeUtil.Values) {
			// Flooring drops partial units until more time passes; for example, a rate of 2.5 per
			// minute over 3.5 minutes gives floor(8.75) = 8.
			int scavenge = (int)Mathf.Floor(entity.EntityDefinition.LootRate[type] * (float)actualTime.TotalMinutes);
			if (scavenge > 0) {
				scavenge = Mathf.Min(entity.GetSpareResourceCapacity(type), scavenge);
				entity.EntityState.StoreResources(type, scavenge);
				entity.EntityState.ActionTime = ServerClock.Now;
			}
		}
	}
}
