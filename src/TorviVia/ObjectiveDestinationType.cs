namespace TorviVia
{
    /// <summary>
    /// What an objective points the player at: nothing, a building by name, or a UI content by id.
    /// </summary>
    public enum ObjectiveDestinationType
    {
        None,
        Building,
        UiContent
    }
}
