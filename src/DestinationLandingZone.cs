/*
 * Places an entity for a landing run and picks where it lands. It averages the attacker troops'
 * current cells, weighting each by its housing space. It projects that centre onto each of the
 * four sides of the perimeter wall rectangle, held MIN_DISTANCE_FROM_WALL outside it, and makes
 * the nearest projection the target. It then moves the entity to a world corner chosen by which
 * side won. The target is also copied into the destination cell, so movement heads there at once.
 */
using UnityEngine;

public class DestinationLandingZone : DestinationBase
{
	private const float MIN_DISTANCE_FROM_WALL = 1.0f;

	public DestinationLandingZone()
	{
	}

	public override void Enter( EntityBase entity, float deltatime )
	{
		base.Enter( entity, deltatime );

		World theWorld = World.GetInstance();
        HumanTroops troops = theWorld.AttackerTroops;
        PerimeterWall perimeterWall = theWorld.PerimeterWall;

        // Calculate center point of all the parachuters in this faction.
        Vector2 centerPoint = new Vector2();
        float weightSum = 0;
        foreach ( UnitBase unit in troops.Units )
        {
            centerPoint += unit.EntityState.CurrentCell * unit.EntityDefinition.HousingSpace;
            weightSum += unit.EntityDefinition.HousingSpace;
        }

        // Skipping the divide when no units (or only zero housing space) contributed leaves the
        // centre at the origin, which the next check replaces.
        if ( weightSum > 0.0f )
        {
            centerPoint /= weightSum;
        }

        // catch case where there are no units.
        if ( centerPoint.sqrMagnitude == 0.0f )
        {
            centerPoint.Set( 1.0f, 0.0f );
        }

        // Find the nearest wall edge point.
        Vector2[] points = new Vector2[4];
        // Each side keeps the centre's other coordinate and only pushes the clamped one out past
        // the wall. Example: StartX 10, Width 20, centre (15, 12) gives (9, 12) here and (31, 12)
        // for the right side, at distances 6 and 16. A centre already left of x = 9 keeps its own
        // x, so its distance is 0.
        points[0] = new Vector2( Mathf.Min( centerPoint.x, perimeterWall.StartX - MIN_DISTANCE_FROM_WALL ), centerPoint.y );
        points[1] = new Vector2( centerPoint.x, Mathf.Min( centerPoint.y, perimeterWall.StartY - MIN_DISTANCE_FROM_WALL ) );
        points[2] = new Vector2( Mathf.Max( centerPoint.x, perimeterWall.StartX + perimeterWall.Width + MIN_DISTANCE_FROM_WALL ), centerPoint.y );
        points[3] = new Vector2( centerPoint.x, Mathf.Max( centerPoint.y, perimeterWall.StartY + perimeterWall.Height + MIN_DISTANCE_FROM_WALL ) );

        // Each destination has its polar opposite for a plane start (so planes don't waste time turning all the way around).
        float minDistanceSqr = float.MaxValue;
        int destinationIndex = 0;
        // The comparison is strict, so on a tie the lower index wins: left, bottom, right, top, in
        // that order.
        for ( int i = 0; i < 4; ++i )
        {
            float distanceSqr = ( centerPoint - points[i] ).sqrMagnitude;
            if ( distanceSqr < minDistanceSqr )
            {
                minDistanceSqr = distanceSqr;
                destinationIndex = i;
            }
        }

        entity.EntityState.CurrentTargetCell = points[destinationIndex];

        // Index 0 starts at (WidthInTiles, 0), index 1 at (WidthInTiles, HeightInTiles) and index
        // 2 at (0, HeightInTiles). Index 3 keeps (0, 0).
        Vector2 startPosition = new Vector2( 0, 0 );
        if ( destinationIndex == 0 )
        {
            startPosition.Set( theWorld.WidthInTiles, 0 );
        }
        else if ( destinationIndex == 1 )
        {
            startPosition.Set( theWorld.WidthInTiles, theWorld.HeightInTiles );
        }
        else if ( destinationIndex == 2 )
        {
            startPosition.Set( 0, theWorld.HeightInTiles );
        }

        entity.EntityState.CurrentCell = startPosition;

        entity.EntityState.CurrentDestinationCell = entity.EntityState.CurrentTargetCell;
	}

} // end DestinationLandingZone Class
