namespace TorviVia
{
    /// <summary>
    /// Whether a line names a unit of interest, and so needs one picked for the mission.
    /// </summary>
    public enum SimTextCriteriaRequired
    {
        No,
        Yes
    }
}
