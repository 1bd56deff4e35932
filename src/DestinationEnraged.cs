/// <summary>
/// Chases the target's target cell, or heads to the home's entrance when there is no target. Both
/// branches zero PathFinderMinRangeSqr. With neither target nor home, the destination is left as it
/// was.
/// </summary>
public class DestinationEnraged : DestinationBase
{
    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState state = entity.EntityState;
        if (state.TargetEntity != null)
        {
            entity.EntityState.PathFinderMinRangeSqr = 0;
            state.CurrentDestinationCell = state.TargetEntity.GetTargetCell(entity);
        }
        else
        {
            entity.EntityState.PathFinderMinRangeSqr = 0;
            if (state.Home != null)
            {
                state.CurrentDestinationCell = state.Home.GetEntranceCell(entity);
            }
        }
    }
}
