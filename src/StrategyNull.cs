using UnityEngine;
using TorviVia;

public class StrategyNull : StrategyBase {
	public StrategyNull() {}
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		// Make sure that this is what the compound/tower wants too
		entity.EntityState.Aggressive = false;
	}
}
