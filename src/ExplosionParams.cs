/// <summary>
/// Charge state of an entity's explosions: set by FireDefense while the bunker gun is charged,
/// copied to the shells it fires and passed with every world explosion event.
/// </summary>
public class ExplosionParams
{
    /// <summary>
    /// Damage profile of the current charge step; null for an uncharged shot.
    /// </summary>
    public TorviVia.ChargedExplosionDefinition.TaperedExplosionParams TaperedExplosionParams { get; set; }

    public int ChargeLevel { get; set; }

    public int MaxChargeLevel { get; set; }

    /// <summary>
    /// The building whose charge this is.
    /// </summary>
    public BuildingBase Source { get; set; }
}
