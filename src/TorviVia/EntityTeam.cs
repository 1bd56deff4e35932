namespace TorviVia
{
    /// <summary>
    /// Team bits. An entity has a team and a mask of teams it is aggressive against; any shared bit
    /// counts. Human, Defender and Attacker are masks over the three sides.
    /// </summary>
    [System.Flags]
    public enum EntityTeam
    {
        Town = 1,
        Raider = 2,
        Horde = 4,
        Human = Town | Raider,
        Defender = Town,
        Attacker = Raider | Horde
    }
}
