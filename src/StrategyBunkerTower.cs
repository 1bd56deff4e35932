public class StrategyBunkerTower : StrategyBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        // Sets the tower's target agent to TARGET_NULL when this strategy starts.
        entity.EntityState.ChangeAgent(TargetAgent.TARGET_NULL);
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
    }
}
