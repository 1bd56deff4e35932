using UnityEngine;
using TorviVia;

/// <summary>
/// Generic enraged zombie: walks by pathfinding to its destination, dies if a moving gate crosses
/// it, and cannot leave once inside the wall.
/// </summary>
public class StrategyEnraged : StrategyEnragedBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        EntityState entityState = entity.EntityState;

        // The agents are switched after base.Enter, which has already set Home, the destination
        // and the flags.
        entityState.ChangeAgent(TargetAgent.TARGET_WHILEENRAGED);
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

        // The gate check runs each frame after the base speed update.
        HandleRunOverByGate(entity.EntityState);
        BlockExitIfEntered(entity.EntityState);
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
        DisableEnragementParticles(entity);
    }
}
