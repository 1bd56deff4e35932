using UnityEngine;

public class StrategyBuild : AgentBase
{
    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        EntityState entityState = entity.EntityState;
        // Requires Home to be set; entityState.Home is dereferenced without a null check.
        EntityState homeState = entityState.Home.EntityState;
        EntityBase targetEntity = homeState.TargetEntity;
        
        if (null != targetEntity)
        {
            // Once the target building is complete, the home's target is cleared so it can choose
            // a new one.
            if (ConstructionState.State_Complete == targetEntity.EntityState.ConstructionState)
            {
                homeState.TargetEntity = null;
            }
        }
    }
}
