/*
 * Kills its entity immediately on entry, passing a new EffectSource and false.
 */
using UnityEngine;
using TorviVia;

public class StrategySuicide : StrategyBase
{
	public override void Enter(EntityBase entity, float deltatime)
	{
		base.Enter (entity, deltatime);

		entity.EntityState.Kill(new EffectSource(), false);
	}
}
