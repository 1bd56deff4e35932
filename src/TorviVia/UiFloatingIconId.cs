namespace TorviVia
{
    /// <summary>
    /// Icons a building can show floating above it: collection icons and speech bubbles.
    /// </summary>
    public enum UiFloatingIconId
    {
        COLLECT_AMMO,
        COLLECT_AMMO_FULL,
        COLLECT_STEEL,
        COLLECT_STEEL_FULL,
        COLLECT_PC,
        COLLECT_HAPPINESS,
        FULL_CAPACITY,
        STOPPED_CONSTRUCTION,
        RAISE,
        EVOLVE,
        VACANT
    }
}
