/*
 * Draws debug shapes given in grid coordinates by mapping each endpoint through the world's
 * grid-to-world conversion before calling Debug.DrawLine, so the shapes follow the grid's layout
 * in world space.
 */
using UnityEngine;

public class DebugLineUtil 
{
	public static void DrawDebugCircleInGridSpace(Vector2 centerCell, float radius, Color color, float duration = 0.2f)
	{		
		World world = World.GetInstance();

		float startTheta = 0;
		float radiusMemX = radius;
		float radiusMemY = 0;
		// Thirty-two equal steps. Each pass draws a chord from the previous point to the next,
		// starting from (radius, 0) at angle 0, until the angle reaches 2π.
		float angleIncrement = 2 * Mathf.PI / 32;

		while(startTheta < 2*Mathf.PI)
		{
			startTheta += angleIncrement;

			float radiusX = radius * Mathf.Cos(startTheta);
			float radiusY = radius * Mathf.Sin(startTheta);		

			Vector3 fromPos = world.GridToWorldPosition(centerCell + new Vector2(radiusMemX, radiusMemY));
			Vector3 toPos = world.GridToWorldPosition(centerCell + new Vector2(radiusX, radiusY));

			Debug.DrawLine(fromPos, toPos, color, duration);

			radiusMemX = radiusX;
			radiusMemY = radiusY;
		}
	}

	public static void DrawDebugMarkerInGridSpace(Vector2 centerCell, float size, Color color, float duration = 0.2f)
	{		
		World world = World.GetInstance();

		// The two diagonals of a square whose side is size, which form an X centred on the cell.
		float halfSize = size * 0.5f;

		// Top right to bottom left
		Vector3 fromPos = world.GridToWorldPosition(centerCell + new Vector2(halfSize, halfSize));
		Vector3 toPos = world.GridToWorldPosition(centerCell + new Vector2(-halfSize, -halfSize));
		Debug.DrawLine(fromPos, toPos, color, duration);

		// Top left to bottom right
		fromPos = world.GridToWorldPosition(centerCell + new Vector2(-halfSize, halfSize));
		toPos = world.GridToWorldPosition(centerCell + new Vector2(halfSize, -halfSize));
		Debug.DrawLine(fromPos, toPos, color, duration);
	}
}
