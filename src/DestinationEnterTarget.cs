/// <summary>
/// Heads to the target's entrance cell, or to CurrentTargetCell when no target entity is set.
/// </summary>
public class DestinationEnterTarget : DestinationBase
{
    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState state = entity.EntityState;
        if (state.TargetEntity != null)
        {
            state.CurrentDestinationCell = state.TargetEntity.GetEntranceCell(entity);
        } 
        else
        {
            state.CurrentDestinationCell = state.CurrentTargetCell;
        }
    }
}
