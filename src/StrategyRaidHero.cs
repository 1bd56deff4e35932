/*
 * Turns off diagonal path search and makes the entity aggressive, as for a raider. It also adds a
 * zombie repellant effect with duration -1, which Exit removes by the same ID.
 */
using UnityEngine;
using TorviVia;

public class StrategyRaidHero : StrategyBase {
	public StrategyRaidHero() {}
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		entity.EntityState.PathFinder.EnableDiagonalSearch = false;
		entity.EntityState.Aggressive = true;
		entity.EntityState.EntityEffectManager.ApplyOrRefreshZombieRepellantEffect("zmb_frnd", -1f);
	}
	
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
		
		entity.EntityState.EntityEffectManager.RemoveEffect("zmb_frnd");
	}
}
