/// <summary>
/// What UnitBase.Spawn does besides adding the unit. None is 0, the default value.
/// </summary>
[System.Flags]
public enum UnitSpawnOptions
{
    None = 0,
    PlaySpawnSfx = 1 << 0,
    /// <summary>
    /// Same as PlaySpawnSfx.
    /// </summary>
    PlaySpawnSound = PlaySpawnSfx,
}
