namespace TorviVia
{
    /// <summary>
    /// Tells a UI element that follows a building the building's new world position.
    /// </summary>
    public delegate void UiWorldPositionHandler(float x, float y);
}
