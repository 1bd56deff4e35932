/*
 * Explodes only once the entity has arrived and its altitude has reached zero or below.
 */
using UnityEngine;

public class AttackExplodeAtDestinationGround : AttackExplode
{
    public override bool ShouldExplode(EntityBase entity, float deltatime)
    {
        return entity.EntityState.AtDestination() && entity.EntityState.Altitude <= 0;
    }
}
