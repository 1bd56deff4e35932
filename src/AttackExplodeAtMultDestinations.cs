/*
 * Lets one projectile explode several times by keeping a list of follow-up destinations in its
 * agent state store. SetDestinations stores the list, and Enter makes sure an empty one exists.
 * Each explosion pops the first entry and retargets to it, and the projectile self-destructs only
 * once the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackExplodeAtMultDestinations : AttackExplode
{
    private static string KEY_DESTLIST = "expldestlist";

    public static void SetDestinations(EntityBase entity, List<Vector2> explosionDestinations)
    {
        // The list object itself is stored, so later pops also change the caller's list.
        entity.EntityState.AgentStateStore[KEY_DESTLIST] = explosionDestinations;
    }

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        if (!entity.EntityState.AgentStateStore.ContainsKey(KEY_DESTLIST))
        {
            entity.EntityState.AgentStateStore.Add(KEY_DESTLIST, new List<Vector2>());
        }
    }

    public override bool ShouldExplode(EntityBase entity, float deltatime)
    {
        return entity.EntityState.AtDestination() && entity.EntityState.Altitude <= 0;
    }

    protected override void OnExploded(EntityBase entity, float deltatime)
    {
        List<Vector2> destinationList = entity.EntityState.AgentStateStore[KEY_DESTLIST] as List<Vector2>;

        // With three entries, each of three explosions pops one; after the third the list is empty
        // and ShouldSelfDestruct returns true.
        if (destinationList.Count > 0)
        {
            Vector2 newTarget = destinationList[0];
            destinationList.Remove(newTarget);

            // When the move agent ID is 5, the next leg starts from the cell just reached.
            if (entity.EntityState.AgentMove.CurrentAgentID == 5)
            {
                entity.EntityState.StartCell = entity.EntityState.CurrentTargetCell;
            }

            // With the target entity cleared, a zero-splash explosion at the next cell has no
            // entity to damage.
            entity.EntityState.TargetEntity = null;
            entity.EntityState.CurrentTargetCell = newTarget;
            entity.EntityState.AgentStateStore[KEY_DESTLIST] = destinationList;

            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.GameplayBounceExplode);
        }

    }
    protected override bool ShouldSelfDestruct(EntityBase entity, float deltatime)
    {
        List<Vector2> destinationList = entity.EntityState.AgentStateStore[KEY_DESTLIST] as List<Vector2>;

        if (destinationList.Count == 0)
        {
            return true;
        }
        return false;
    }
}
