/*
 * Picks a random open cell as the destination. The world's direction for the entity's current cell
 * chooses where a random position is drawn. That position is then moved to the nearest open
 * position.
 */
using UnityEngine;

public class DestinationRandomEmpty : DestinationBase
{
	public DestinationRandomEmpty()
	{
	}

	public override void Enter( EntityBase entity, float deltatime )
	{
		World theWorld = World.GetInstance();
        TorviVia.Direction quadrant = theWorld.GetQuadrant( entity.EntityState.CurrentCell );
        Vector2 cell = theWorld.GetRandomPositionInDirection( quadrant );
		cell = theWorld.GetNearestOpenPosition( cell );

        entity.EntityState.CurrentDestinationCell = cell;
	}

} // end DestinationRandomEmpty Class
