/// <summary>
/// The unit lists of the world, as bits so range queries can take any set of them.
/// </summary>
[System.Flags]
public enum UnitCategory
{
    Horde = 1 << 0,
    DefenderTroops = 1 << 1,
    AttackerTroops = 1 << 2,
    Townsfolk = 1 << 3,
    All = Horde | DefenderTroops | AttackerTroops | Townsfolk,
}
