/*
 * Makes the destination the waypoint on every update, with no path or obstacle check.
 */
using UnityEngine;
using TorviVia;

public class NavigationNull : NavigationBase
{
    public NavigationNull()
	{
	}

    public override void Update(EntityBase entity, float deltatime)
    {
		// Keeping the previous destination in step matches what NavigationDirect uses to detect a
		// new destination.
		entity.EntityState.PreviousDestinationCell = entity.EntityState.CurrentDestinationCell;
		entity.EntityState.CurrentWaypointCell = entity.EntityState.CurrentDestinationCell;
    }
}
