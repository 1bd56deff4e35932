/*
 * Launches a mortar-style projectile that can bounce: before the bullet is activated and its
 * reticle shown, a list of bounce destinations is built and, for one attack agent ID, handed to
 * the multi-destination explosion agent.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class AttackBounceProjectile : AttackMortar
{
    protected override void LaunchProjectile(EntityBase entity, EntityBase targetEntity, UnitBase bullet, Vector2 targetCell)
    {
        EntityState myState = entity.EntityState;

        var bounceLocations = InitializeBounces(entity, bullet, targetCell);

        bullet.SetActive(true);

        ShowReticle(myState, bullet, targetCell);
    }

    private List <Vector2> InitializeBounces(EntityBase entity, UnitBase bullet, Vector2 targetCell)
    {
        List<Vector2> bounceLocations = new List<Vector2>(3);

        if ((bullet.EntityState.AgentAttack.NextAgentID == 12)|| (bullet.EntityState.AgentAttack.CurrentAgentID == 12))
        {
            // Three copies of the target cell give three explosions at the same spot, one per
            // entry popped after each landing; otherwise the list stays empty and nothing is
            // stored on the bullet.
            bounceLocations.Add(targetCell);
            bounceLocations.Add(targetCell);
            bounceLocations.Add(targetCell);

            AttackExplodeAtMultDestinations.SetDestinations(bullet, bounceLocations);
        }

        return bounceLocations;
    }
}
