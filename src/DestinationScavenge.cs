/*
 * Picks a random cell on one of the four world edges as the destination. The free coordinate is
 * drawn from RandomRange starting at 1, and the fixed one sits on the edge row or column.
 */
using UnityEngine;

public class DestinationScavenge : DestinationBase
{
	public DestinationScavenge()
	{
	}

	public override void Enter( EntityBase entity, float deltatime )
	{
        float x = 0.0f;
        float y = 0.0f;
        int worldWidth = entity.World.GetWidthInTiles();
        int worldHeight = entity.World.GetHeightInTiles();

        // 0 is the y = 0 row, 1 the y = height - 1 row, 2 the x = 0 column and 3 the x = width - 1
        // column. Example: width 40 makes edge 3 use x = 39.
        int edge = World.Instance.AIEngine.RandomRange( 0, 4 );
        switch ( edge )
        {
            case 0:
                {
                    x = World.Instance.AIEngine.RandomRange( 1, worldWidth );
                    y = 0;
                }
                break;
            case 1:
                {
                    x = World.Instance.AIEngine.RandomRange( 1, worldWidth );
                    y = worldHeight - 1;
                }
                break;
            case 2:
                {
                    x = 0;
                    y = World.Instance.AIEngine.RandomRange( 1, worldHeight );
                }
                break;
            case 3:
                {
                    x = worldWidth - 1;
                    y = World.Instance.AIEngine.RandomRange( 1, worldHeight );
                }
                break;
        }

        entity.EntityState.CurrentDestinationCell = new Vector2( x, y );
	}

} // end DestinationScavenge Class
