/// <summary>
/// What UnitBase.Despawn does besides raising DespawnRequested.
/// </summary>
[System.Flags]
public enum UnitDespawnOptions
{
    None = 0,
    PlayDeathSfx = 1 << 0,
}
