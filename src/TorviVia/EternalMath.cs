/*
 * Holds a 2π float constant and a modulo whose result, for a positive divisor, falls in [0, b).
 */
namespace TorviVia
{
    public class EternalMath
    {
        public static float TWO_PI = 6.2831855f;

        public static float MathMod(float a, float b)
        {
            // MathMod(-1, 360) takes -1 % 360 = -1, adds 360 to get 359, and 359 % 360 stays 359.
            return ((a % b) + b) % b;
        }
    }
}
