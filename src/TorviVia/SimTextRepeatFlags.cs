namespace TorviVia
{
    /// <summary>
    /// What a shown line blocks from showing again in the same mission; flags combine.
    /// </summary>
    [System.Flags]
    public enum SimTextRepeatFlags
    {
        None = 0,
        Id = 1,
        Type = 2,
        TimeOfDay = 4,
        SoiName = 8,
        ZoiName = 16,
        Jackpot = 32
    }
}
