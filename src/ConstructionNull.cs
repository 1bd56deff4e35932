/// <summary>
/// Entering marks construction complete with zero time left, without running any timer.
/// </summary>
public class ConstructionNull : ConstructionBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        entity.EntityState.ConstructionTimeRemaining = 0;
        entity.EntityState.ConstructionState = ConstructionState.State_Complete;
    }
}
