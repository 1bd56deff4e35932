namespace TorviVia
{
    /// <summary>
    /// Effect bits: definitions list resisted effects by name, and the effect manager keeps the
    /// combination of the effects present, so every value is its own bit.
    /// </summary>
    [System.Flags]
    public enum EntityEffectType
    {
        None = 0,
        MoveSpeed = 1 << 0,
        Slow = 1 << 1,
        MoveBlock = 1 << 2,
        Ignited = 1 << 3,
        Shocked = 1 << 4,
        AfterShocked = 1 << 5,
        Bubbled = 1 << 6,
        Wet = 1 << 7,
        DamageDebuff = 1 << 8,
        DamageMitigation = 1 << 9,
        DamageModifier = 1 << 10,
        Endanced = 1 << 11,
        Zombify = 1 << 12,
        Grooving = 1 << 13,
        Distracted = 1 << 14,
        Panicked = 1 << 15,
        Scale = 1 << 16,
        AgentChange = 1 << 17,
        ZombieRepellant = 1 << 18
    }
}
