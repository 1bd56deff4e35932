using UnityEngine;
using TorviVia;

/// <summary>
/// Enraged fire zombie: same movement as the generic enraged zombie, but it targets the nearest
/// entity in range.
/// </summary>
public class StrategyEnragedFireman : StrategyEnragedBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        EntityState entityState = entity.EntityState;

        // These agents replace the ones set before, keeping the shared enraged navigation and
        // movement.
        entityState.ChangeAgent(TargetAgent.TARGET_NEARESTENTITYINRANGE);
        entityState.ChangeAgent(DestinationAgent.DESTINATION_ENRAGED);
        entityState.ChangeAgent(NavigationAgent.NAVIGATION_PATHFINDING_WALK);
        entityState.ChangeAgent(CollisionAgent.COLLISION_ENRAGEDZOMBIE);
        entityState.ChangeAgent(MoveAgent.MOVE_AGGRESSIVE);

        EnableEnragementParticles(entity);
    }

    public override void OnKilled(EntityBase entity, EffectSource killer)
    {
        base.OnKilled(entity, killer);
        DisableEnragementParticles(entity);
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        // Checks each frame for a gate crossing and for blocking the way back out.
        HandleRunOverByGate(entity.EntityState);
        BlockExitIfEntered(entity.EntityState);
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
        // The particles are turned off both on death and on exit, because either can end the
        // enraged state.
        DisableEnragementParticles(entity);
    }
}
