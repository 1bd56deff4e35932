/// <summary>
/// Each Update targets the home's entrance cell; without a home the destination is left unchanged.
/// </summary>
public class DestinationHome : DestinationBase
{
    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState state = entity.EntityState;
        if (state.Home != null)
        {
            state.CurrentDestinationCell = state.Home.GetEntranceCell(entity);
        }
    }
}
