/*
 * Explodes as soon as the entity's state reports that it has reached its destination.
 */
using UnityEngine;


public class AttackExplodeAtDestination : AttackExplode
{
	public override bool ShouldExplode(EntityBase entity, float deltatime)
	{
		return entity.EntityState.AtDestination();
	}
}
