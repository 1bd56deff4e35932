namespace TorviVia
{
    /// <summary>
    /// The phase BuildingBase.UpdateEntity runs a building in.
    /// </summary>
    public enum BuildingState
    {
        State_Construction,
        State_Active,
        State_Destroyed
    }
}
