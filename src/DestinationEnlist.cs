/*
 * Keeps an enlisted entity milling around its home. Each time it reaches its destination it picks
 * a random cell offset from the home's current cell, by up to half the home's width in x and up to
 * its full height in y. Without a home, the destination is never changed.
 */
using UnityEngine;

public class DestinationEnlist : DestinationBase
{
    public override void Update(EntityBase entity, float deltatime)
    {
        var state = entity.EntityState;
        var homeBase = state.CurrentCell;
        if (state.Home != null)
        {
            homeBase = state.Home.EntityState.CurrentCell;

            if (state.AtDestination())
            {
                state.CurrentDestinationCell = new Vector2(homeBase.x + World.Instance.AIEngine.RandomRange(0, state.Home.EntityDefinition.Width * 0.5f), 
                                                           homeBase.y + World.Instance.AIEngine.RandomRange(0, state.Home.EntityDefinition.Height));
            }
        }
    }
}
