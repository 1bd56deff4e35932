/// <summary>
/// Marks the entity aggressive when this strategy starts.
/// </summary>
public class StrategyAggressive : StrategyBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        entity.EntityState.Aggressive = true;
    }
}
