/*
 * Enter only defers to the base strategy and adds nothing.
 */
using UnityEngine;
using TorviVia;

public class StrategyHelipad : StrategyBase
{
	public StrategyHelipad() {}
	
	public override void Enter(EntityBase entity, float deltatime)
	{
		base.Enter(entity, deltatime);
	}
}
