using UnityEngine;

/// <summary>
/// Calm zombie: wanders with direct navigation and switches to an enraged strategy chosen by
/// definition name.
/// </summary>
public class StrategyDocile : StrategyBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        entity.EntityState.ChangeAgent(TargetAgent.TARGET_NEARBYHUMANS);
        entity.EntityState.ChangeAgent(DestinationAgent.DESTINATION_WANDER);
        entity.EntityState.ChangeAgent(NavigationAgent.NAVIGATION_DIRECT);
        entity.EntityState.ChangeAgent(CollisionAgent.COLLISION_DOCILEZOMBIE);
        entity.EntityState.ChangeAgent(MoveAgent.MOVE_WALK);
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
    }

    public override bool Enrage(EntityBase entity)
    {
        base.Enrage(entity);
        // Fire and hippie zombies get their own enraged strategies; every other name uses the
        // generic one.
        if (entity.EntityDefinition.Name == "FireZombie" || entity.EntityDefinition.Name == "MegaFireZombie")
        {
            entity.EntityState.ChangeAgent(StrategyAgent.STRATEGY_ENRAGED_FIREMAN);
        }
        else if (entity.EntityDefinition.Name == "HippieZombie" || entity.EntityDefinition.Name == "MegaHippieZombie")
        {
            entity.EntityState.ChangeAgent(StrategyAgent.STRATEGY_ENRAGED_HEALER); 
        }
        else
        {
            entity.EntityState.ChangeAgent(StrategyAgent.STRATEGY_ENRAGED);
        }
        
        return true;
    }
}
