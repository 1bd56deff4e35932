/*
 * Keeps an entity aimed at the healthiest zombie inside the perimeter wall and within its max
 * range. It picks again only on throttled frames, and only when it has no target, can no longer
 * target it, or is out of its range.
 */
using UnityEngine;
using TorviVia;

public class TargetHighestHealthZombieInRange : TargetBase {

	public TargetHighestHealthZombieInRange() { }
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		entity.EntityState.TargetEntity = null;
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		EntityState state = entity.EntityState;

		if(ShouldUpdateTarget(entity)) {
			// If the unit can't target the target anymore, forget about it.
			if(state.TargetEntity == null || !CanTargetEntity(entity, state.TargetEntity) || !state.InRangeOfTarget) {
				// Update Target.
				var zombie = GetHighestHealthZombie(entity, entity.EntityState.MaxRange, TargetArea.InsideWall);
				// A failed search clears the target but leaves CurrentTargetCell at its previous
				// value.
				state.TargetEntity = zombie;
				if(zombie != null) {
					state.CurrentTargetCell = zombie.GetTargetCell(entity);
				}
			}
		}
	}
}
