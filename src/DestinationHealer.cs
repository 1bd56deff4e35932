/// <summary>
/// Picks a destination by priority: the target's target cell, then the home's entrance, then the
/// current cell so the healer stops. Every branch zeroes PathFinderMinRangeSqr.
/// </summary>
public class DestinationHealer : DestinationBase
{
    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState state = entity.EntityState;
        if (state.TargetEntity != null)
        {
            entity.EntityState.PathFinderMinRangeSqr = 0;
            state.CurrentDestinationCell = state.TargetEntity.GetTargetCell(entity);
        }
        else if (state.Home != null)
        {
            entity.EntityState.PathFinderMinRangeSqr = 0;
            state.CurrentDestinationCell = state.Home.GetEntranceCell(entity);
        }
        else
        {
            entity.EntityState.PathFinderMinRangeSqr = 0;
            state.CurrentDestinationCell = state.CurrentCell;
        }
    }
}
