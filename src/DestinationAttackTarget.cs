/// <summary>
/// Each Update heads for the target's chosen target cell, or stays at the current cell when there
/// is no target.
/// </summary>
public class DestinationAttackTarget : DestinationBase
{
    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState state = entity.EntityState;
        if (state.TargetEntity != null)
        {
            state.CurrentDestinationCell = state.TargetEntity.GetTargetCell(entity);
        } 
        else
        {
            state.CurrentDestinationCell = state.CurrentCell;
        }
    }
}
