/*
 * Provides static helpers for a grid whose cells are found by flooring world coordinates. They
 * cover crossings between a line and axis-aligned grid lines, neighbour and same-cell tests, cell
 * centres, rings of cells around a centre, and splitting an angle into equal direction sectors.
 * The helpers keep no state; the two adjacency tests use AreCellsEquivalent to leave out the same
 * cell.
 */
using System.Collections.Generic;
using UnityEngine;


public class GridUtils
{
	public GridUtils()
	{
	}

	/// <summary>
	/// Treats A and B as two points on an infinite line (the crossing is not limited to the segment
	/// between them) and finds x where that line meets height y. It returns the distance from A to
	/// the crossing if x lies within [x1, x2], otherwise NaN. Callers must test the result with
	/// float.IsNaN, because NaN never compares equal. For example, A(0,0), B(2,2), y 1: x = (0 − 0
	/// + 2) / 2 = 1, and with x1 0 and x2 3 the result is √2 ≈ 1.414.
	/// </summary>
	public static float CheckIntersectionWithHorizontalLine(Vector2 A, Vector2 B, float x1, float x2, float y)
	{
		// A horizontal A–B line is parallel to the grid line, so the division below would be by
		// zero.
		if (A.y == B.y)
			return float.NaN;

		float intersectionX = ((A.x * B.y) - (A.y * B.x) - ((A.x - B.x) * y)) / (-(A.y - B.y));

		// Clamp returns intersectionX unchanged only when it is within the bounds, so this is an
		// inclusive range test.
		if (Mathf.Clamp(intersectionX, Mathf.Min(x1, x2), Mathf.Max(x1, x2)) == intersectionX)
			return (A - new Vector2(intersectionX, y)).magnitude;

		return float.NaN;
	}

	/// <summary>
	/// Mirrors the horizontal case for a vertical grid line at x, with the crossing checked against
	/// [y1, y2]. For example, A(0,0), B(2,2), x 1: y = (0 − 0 − 2) / (−2) = 1.
	/// </summary>
	public static float CheckIntersectionWithVerticalLine(Vector2 A, Vector2 B, float y1, float y2, float x)
	{
		if (A.x == B.x)
			return float.NaN;

		float intersectionY = ((A.x * B.y) - (A.y * B.x) + (A.y - B.y) * x) / (A.x - B.x);

		if (Mathf.Clamp(intersectionY, Mathf.Min(y1, y2), Mathf.Max(y1, y2)) == intersectionY)
			return (A - new Vector2(x, intersectionY)).magnitude;

		return float.NaN;
	}

	/// <summary>
	/// Compares the floored cells and counts all eight neighbours, diagonals included. The 1.1
	/// limit only allows for float error, since floored differences are whole numbers. For example,
	/// (0.2, 0.9) and (1.7, 1.1) floor to (0,0) and (1,1), which are adjacent.
	/// </summary>
	public static bool AreCellsAdjacent(Vector2 A, Vector2 B)
	{
		Vector2 cellA = new Vector2(Mathf.Floor(A.x), Mathf.Floor(A.y));
		Vector2 cellB = new Vector2(Mathf.Floor(B.x), Mathf.Floor(B.y));
		return !AreCellsEquivalent(A, B) && Mathf.Abs(cellA.x - cellB.x) < 1.1f &&
			Mathf.Abs(cellA.y - cellB.y) < 1.1f;
	}

	/// <summary>
	/// Counts only the four neighbours that share a row or a column; (0,0) and (1,1) are not
	/// cardinally adjacent.
	/// </summary>
	public static bool AreCellsCardinallyAdjacent(Vector2 A, Vector2 B)
	{
		Vector2 cellA = new Vector2(Mathf.Floor(A.x), Mathf.Floor(A.y));
		Vector2 cellB = new Vector2(Mathf.Floor(B.x), Mathf.Floor(B.y));
		return !AreCellsEquivalent(A, B) && ((cellA.y == cellB.y && Mathf.Abs(cellA.x - cellB.x) < 1.1f) ||
			(cellA.x == cellB.x && Mathf.Abs(cellA.y - cellB.y) < 1.1f));
	}

	/// <summary>
	/// True when both points floor to the same cell; for example, (2.9, 3.0) and (2.1, 3.99) both
	/// give (2,3).
	/// </summary>
	public static bool AreCellsEquivalent(Vector2 A, Vector2 B)
	{
		Vector2 cellA = new Vector2(Mathf.Floor(A.x), Mathf.Floor(A.y));
		Vector2 cellB = new Vector2(Mathf.Floor(B.x), Mathf.Floor(B.y));
		return Mathf.Abs(cellA.x - cellB.x) < 0.1f &&
			Mathf.Abs(cellA.y - cellB.y) < 0.1f;
	}

	/// <summary>
	/// Floor rounds toward negative infinity, so (3.7, -0.2) gives cell (3,-1) and centre (3.5,
	/// -0.5).
	/// </summary>
	public static Vector2 GetCellCenter(Vector2 cell)
	{
        Vector2 newCell = new Vector2(Mathf.Floor(cell.x), Mathf.Floor(cell.y));
        newCell.x += 0.5f;
        newCell.y += 0.5f;

        return newCell;
	}

    public static Vector2 FloorCell(Vector2 cell)
    {
        Vector2 newCell = new Vector2(Mathf.Floor(cell.x), Mathf.Floor(cell.y));
        return newCell;
    }

	
	/// <summary>
	/// Returns only the ring of 8 × distance cells at Chebyshev distance `distance` from the
	/// centre, not the filled square; centerCell is used as given, without flooring. Step 0 adds
	/// two opposite corners, the last step adds the other two, and each middle step adds one cell
	/// to each of the four sides. For example, (5,5) with distance 1 gives (4,4), (6,6), (4,5),
	/// (5,4), (6,5), (5,6), (4,6), (6,4). A distance of 0 returns just the centre; a negative
	/// distance makes size below 1 and returns an empty list.
	/// </summary>
	public static List<Vector2> GetEncompassingCells(Vector2 centerCell, int distance)
	{
		List<Vector2> retList = new List<Vector2>();

		if(distance == 0)
		{
			retList.Add(centerCell);
		}
		else
		{
			int size = distance * 2 + 1;
			
			float minX = centerCell.x - distance;
			float maxX = centerCell.x + distance;
			
			float maxY = centerCell.y + distance;
			float minY = centerCell.y - distance;
			
			for(int i = 0; i < size; ++i)
			{
				if(i == 0)
				{
					retList.Add(new Vector2(minX, minY));
					retList.Add(new Vector2(maxX, maxY));
				}
				else if(i == size - 1)
				{
					retList.Add(new Vector2(minX, minY + i));
					retList.Add(new Vector2(minX + i, minY));
				}
				else
				{
					retList.Add(new Vector2(minX, minY + i));
					retList.Add(new Vector2(minX + i, minY));
					retList.Add(new Vector2(maxX, maxY - i));
					retList.Add(new Vector2(maxX - i, maxY));
				}
			}
		}
		
		return retList;
	}
	
	// Get the four cells at the given distance from the center cell in the cardinal directions.
	public static List<Vector2> GetEncompassingCardinalCells(Vector2 centerCell, int distance)
	{
		List<Vector2> retList = new List<Vector2>();

		if(distance == 0)
		{
			retList.Add(centerCell);
		}
		else
		{
			// Cells come out in the order left, right, +y, −y.
			float minX = centerCell.x - distance;
			float maxX = centerCell.x + distance;
			
			float maxY = centerCell.y + distance;
			float minY = centerCell.y - distance;
			
			retList.Add(new Vector2(minX, centerCell.y));
			retList.Add(new Vector2(maxX, centerCell.y));
			retList.Add(new Vector2(centerCell.x, maxY));
			retList.Add(new Vector2(centerCell.x, minY));
		}
		
		return retList;
	}


    /// <summary>
    /// Subtracts one sector width at a time until the angle is no more than half a sector, leaving
    /// its offset from the nearest sector centre. For example, 100° with 8 divisions: the width is
    /// 45, so 100 → 55 → 10 gives 10. Angles at or below half a sector, negative ones included, are
    /// returned unchanged.
    /// </summary>
    public static float GetRotationOffsetFromAngle(float degrees, int divisions)
    {
        float angleDivision = 360.0f / (float)divisions;

        float adjustedAngle = degrees;
        while(adjustedAngle > angleDivision / 2.0f)
        {
            adjustedAngle -= angleDivision;
        }

        return adjustedAngle;
    }

    /// <summary>
    /// Counts the same subtractions to get the sector index, so 100° with 8 divisions gives 2.
    /// Angles above 360 minus half a sector wrap to sector 0; for example, 350° with 8 divisions is
    /// past 337.5 and returns 0.
    /// </summary>
    public static int GetDirectionFromAngle(float degrees, int divisions)
    {
        float angleDivision = 360.0f / (float)divisions;

        if (degrees > 360.0f - angleDivision / 2.0f)
            return 0;

        float adjustedAngle = degrees;
        int nearestDivision = 0;
        while (adjustedAngle > angleDivision / 2.0f)
        {
            adjustedAngle -= angleDivision;
            nearestDivision++;
        }

        return nearestDivision;
    }
}
