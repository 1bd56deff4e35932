/// <summary>
/// Target agent ids. BrainDefinition.ParseTargetAgent casts the position of a name in its table to
/// this enum, and AIEngine stores each target agent at its value, so the values follow that table.
/// </summary>
public enum TargetAgent
{
    /// <summary>
    /// No target agent entered yet; AgentManager reports -1 until the first switch.
    /// </summary>
    None = -1,
    TARGET_NULL,
    TARGET_WHILEENRAGED,
    TARGET_NEARESTENEMY,
    TARGET_NEARESTZOMBIE,
    TARGET_NEARESTZOMBIEINSIDEWALL,
    TARGET_NEARESTZOMBIESTICKY,
    TARGET_NEARESTFIRE,
    TARGET_RAID,
    TARGET_NEARBYHUMANS,
    TARGET_NEARESTBUILDING,
    TARGET_NEARESTENTITYINRANGE,
    TARGET_NEARESTDAMAGEDALLY,
    TARGET_HIGHESTHEALTHZOMBIEINRANGE,
    TARGET_HIGHESTHEALTHENEMYINRANGE,
}
