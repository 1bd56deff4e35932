namespace TorviVia
{
    /// <summary>
    /// The four sides of the town: North is +y and East is +x on the grid (see DirectionUtil).
    /// </summary>
    public enum Direction
    {
        North,
        East,
        South,
        West
    }
}
