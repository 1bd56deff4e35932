using UnityEngine;
using TorviVia;

/// <summary>
/// Defender targeting that keeps its current target until it becomes invalid or out of range, then
/// takes the best zombie inside the wall, or failing that any enemy inside the wall.
/// </summary>
public class TargetHighestHealthEnemyInRange : TargetBase {

	public TargetHighestHealthEnemyInRange() { }
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		entity.EntityState.TargetEntity = null;
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		EntityState state = entity.EntityState;

		if(ShouldUpdateTarget(entity)) {
			// If the unit can't target the target anymore, forget about it.
			// If we can't shoot the target, forget about it -- for instance, to prevent being tethered by teleport traps.
			if(   state.TargetEntity == null 
			   || !CanTargetEntity(entity, state.TargetEntity) 
				 || !state.InRangeOfTarget) {
                // Update Target.
                var zombie = GetHighestHealthZombie(entity, entity.EntityState.MaxRange, TargetArea.InsideWall);
                // The enemy search runs only when no zombie qualifies, so zombies always take
                // priority.
                if(null == zombie) {
                    zombie = GetHighestHealthEnemy(entity, entity.EntityState.MaxRange, TargetArea.InsideWall);
                }
                // This may store null, which clears the target; CurrentTargetCell is then left
                // unchanged.
                state.TargetEntity = zombie;
                    
				if(zombie != null) {
					state.CurrentTargetCell = zombie.GetTargetCell(entity);
				}
			}
		}
	}
}
