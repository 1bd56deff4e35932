/*
 * Sends a unit out of town. Enter clears its destination and target agents, projects a point from
 * the world centre through the unit's cell out toward the world's edge, and applies a leave speed
 * boost. Update raises the boost once the unit is outside the perimeter wall, and hides and
 * despawns it on arrival. Exit removes the boost.
 */
using TorviVia;
using UnityEngine;

public class StrategyLeaveTown : StrategyBase {
	public StrategyLeaveTown() {}
	
	private static string LEAVE_EFFECT_SOURCE_ID = "leave";
	private static float LEAVE_INITIAL_MULTIPLIER = 1.5f;
	private static float LEAVE_OUTSIDE_MULTIPLIER = 2.5f;
	private static float LEAVE_MOVESPEED_DURATION = 9999f;
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		entity.EntityState.ChangeAgent(DestinationAgent.DESTINATION_NULL);
		entity.EntityState.ChangeAgent(TargetAgent.TARGET_NULL);
		World world = World.GetInstance();
		
		// Calc vector of WorldCenter to current cell, run to worldBound 

		Vector2 target = Vector2.zero;
		// A unit exactly at the centre has no direction to project along, so it takes the edge
		// position directly.
		if (entity.EntityState.CurrentCell == world.GetCenterCell()) {
			target = world.GetEdgePosition();
		}
		else {
			// These are the distances from the centre to cell 1 on each axis, used as the reach of
			// the projection.
			float xDist = world.GetCenterCell().x - 1; 
			float yDist = world.GetCenterCell().y - 1;
			
			Vector2 dir = entity.EntityState.CurrentCell - world.GetCenterCell();
			// Scaling by the larger axis puts that axis exactly xDist or yDist from the centre.
			// For example, centre (50,50) and cell (60,55) give dir (10,5), ratio 49/10 = 4.9, and
			// target (99, 74.5).
			if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y)) {
				float ratio = xDist / Mathf.Abs(dir.x);
				target = world.GetCenterCell() + (dir * ratio);
			}
			else {
				float ratio = yDist / Mathf.Abs(dir.y);
				target = world.GetCenterCell() + (dir * ratio);
			}
		}

		if (!world.IsPointInsideWorld(target)) {
			target = world.GetEdgePosition();
		}
		
		entity.EntityState.CurrentDestinationCell = target;
		entity.EntityState.CurrentTargetCell = entity.EntityState.CurrentDestinationCell;
		
		entity.EntityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(LEAVE_EFFECT_SOURCE_ID, LEAVE_INITIAL_MULTIPLIER, LEAVE_MOVESPEED_DURATION);
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		if (World.GetInstance().PerimeterWall.IsPointOutsideWall(entity.EntityState.CurrentCell)) {
			entity.EntityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(LEAVE_EFFECT_SOURCE_ID, LEAVE_OUTSIDE_MULTIPLIER, LEAVE_MOVESPEED_DURATION);
		}
		
		// Despawning needs the entity to be a UnitBase, so this strategy relies on being run only
		// for units.
		if (entity.EntityState.AtDestination()) {
			entity.Hide();
			(entity as UnitBase).Despawn(UnitDespawnOptions.None);
		}
	}
	
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
		
		entity.EntityState.EntityEffectManager.RemoveEffect(LEAVE_EFFECT_SOURCE_ID);
	}
}
