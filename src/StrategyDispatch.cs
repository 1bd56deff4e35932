using UnityEngine;

public class StrategyDispatch : AgentBase
{
    private static string EFFECT_SOURCE_ID = "dspch";

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        // Applies a move-speed effect under this strategy's ID with 3.0 and -1.0; Exit removes it
        // by the same ID.
        entity.EntityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(EFFECT_SOURCE_ID, 3.0f, -1.0f);
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
        entity.EntityState.EntityEffectManager.RemoveEffect(EFFECT_SOURCE_ID);
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        EntityState entityState = entity.EntityState;
        if (World.GetInstance().PerimeterWall.IsPointOutsideWall(entityState.CurrentCell))
        {
            // The unit is hidden and made inactive only when it is outside the wall and has
            // arrived.
            if (entityState.AtDestination())
            {
                entity.Hide();
                entity.SetActive(false);
            }
        }
    }
}
