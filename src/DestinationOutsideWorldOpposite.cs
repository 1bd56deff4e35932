/*
 * Sends the entity to a cell outside the world, on the side away from its current position. The
 * current cell is sorted by the two diagonals x = y and x + y = WidthInTiles. The destination
 * keeps one coordinate and sets the other to minus the world size or to twice the world size.
 */
using UnityEngine;

public class DestinationOutsideWorldOpposite : DestinationBase
{
	public DestinationOutsideWorldOpposite()
	{
	}

	public override void Enter( EntityBase entity, float deltatime )
	{
        World theWorld = World.GetInstance();
        float maxX = theWorld.WidthInTiles;
        float maxY = theWorld.HeightInTiles;

        if ( entity.EntityState.CurrentCell.x > entity.EntityState.CurrentCell.y ) // 1st-4th quadrant
        {
            // Example: a 100 by 100 world and cell (80, 10). Here x > y and x + y = 90 < 100, so
            // the destination is (80, 200), past the far edge from the nearby y = 0 edge.
            if ( entity.EntityState.CurrentCell.x + entity.EntityState.CurrentCell.y < maxX ) // 4th quadrant
            {
                entity.EntityState.CurrentDestinationCell = new Vector2( entity.EntityState.CurrentCell.x, maxY * 2.0f );
            } else // 1st quadrant
            {
                entity.EntityState.CurrentDestinationCell = new Vector2( -maxX, entity.EntityState.CurrentCell.y );
            }
        } else // 2nd-3rd quadrant
        {
            if ( entity.EntityState.CurrentCell.x + entity.EntityState.CurrentCell.y < maxX ) // 3rd quadrant
            {
                entity.EntityState.CurrentDestinationCell = new Vector2( maxX * 2.0f, entity.EntityState.CurrentCell.y );
            } else // 2nd quadrant
            {
                entity.EntityState.CurrentDestinationCell = new Vector2( entity.EntityState.CurrentCell.x, -maxY );
            }
        }
	}

} // end DestinationOutsideWorldOpposite Class
