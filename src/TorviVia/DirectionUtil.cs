/*
 * Converts between the four Direction values, their English names and 2D unit vectors, with north
 * as +y and east as +x.
 */
using UnityEngine;

namespace TorviVia
{
	public class DirectionUtil : EnumUtils<Direction>
    {
		public static Direction StringToDirection (string directionString) {
			// The comparison is case-sensitive, so any unmatched string, such as "east", falls
			// back to North.
			if (directionString.CompareTo ("North") == 0) {
				return Direction.North;
			} else if (directionString.CompareTo ("East") == 0) {
				return Direction.East;
			} else if (directionString.CompareTo ("South") == 0) {
				return Direction.South;
			} else if (directionString.CompareTo ("West") == 0) {
				return Direction.West;
			}

			return Direction.North;
		}

		public static string DirectionToString (Direction direction) {
			switch (direction) {
				case Direction.North:
					return "North";
				case Direction.East:
					return "East";
				case Direction.South:
					return "South";
				case Direction.West:
					return "West";
			}

			// Values outside the four cases map to "North", matching the fallback for strings.
			return "North";
		}

        public static Vector2 GetUnitVector(Direction direction)
        {
            switch (direction)
            {
                case Direction.North:
                    return new Vector2(0f, 1f);
                case Direction.East:
                    return new Vector2(1f, 0f);
                case Direction.South:
                    return new Vector2(0f, -1f);
                case Direction.West:
                    return new Vector2(-1f, 0f);
            }

            // An unlisted value gets the north vector.
            return new Vector2(0f, 1);
        }
	}
}
