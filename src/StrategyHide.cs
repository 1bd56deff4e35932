/*
 * Sends the entity to its home's entrance cell on entering and hides it once it stands at that
 * entrance. Exit shows it again; Update never calls base.Update.
 */
using TorviVia;
using UnityEngine;

public class StrategyHide : StrategyBase {
	public StrategyHide() {}
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		entity.EntityState.CurrentTargetCell = entity.EntityState.Home.GetEntranceCell(entity);
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		if (entity.EntityState.Home.EntityState.IsAtEntrance(entity.EntityState)) {
			entity.Hide();
		}
	}
	
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
		
		entity.Show();
	}
}
