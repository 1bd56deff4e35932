/// <summary>
/// Effect bits of an attack; EntityDefinition.ParseAttackFX ORs them together from short codes.
/// </summary>
[System.Flags]
public enum AttackFX
{
    /// <summary>
    /// Zero is the value with no effect bits set; Enum.HasFlag(None) is true for every value.
    /// </summary>
    None = 0,
    /// <summary>
    /// Each member takes its own bit, so members combine with |; ExplosionVFX | Knockback is 1 | 4
    /// = 5, and (fx &amp; Knockback) != 0 tests for one.
    /// </summary>
    ExplosionVFX = 1 << 0,
    ExplosionSelfVFX = 1 << 1,
    Knockback = 1 << 2,
    FireworkExplosionVFX = 1 << 3,
    SpinFireworkVFX = 1 << 4,
    Ignite = 1 << 5,
    Fall = 1 << 6,
    Wet = 1 << 7,
    WeRally = 1 << 8,
    WeDance = 1 << 9,
    HealArea = 1 << 10,
    Cure = 1 << 11,
    BubbleSpray = 1 << 12,
    Crate = 1 << 13,
    WeOilSlick = 1 << 14,
    FireArea = 1 << 15,
    Squash = 1 << 16,
    CamShake = 1 << 17,
    Shock = 1 << 18,
    Cow = 1 << 19,
    ImpactCrate = 1 << 20,
    ImpactBball = 1 << 21,
    ImpactCure = 1 << 22,
    ImpactShock = 1 << 23,
    ImpactHeal = 1 << 24,
    ImpactCow = 1 << 25,
    ImpactWaterBalloon = 1 << 26,
    FlowerSpray = 1 << 27,
    ScorchMark = 1 << 28,
    /// <summary>
    /// Bit 29 is the highest used, so every combination stays a positive int.
    /// </summary>
    InstaZombie = 1 << 29,
}
