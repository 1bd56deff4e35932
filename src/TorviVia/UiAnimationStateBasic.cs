namespace TorviVia
{
    /// <summary>
    /// Show/hide animation state of a UI element. HIDDEN comes first, so an element not yet shown
    /// reads as hidden.
    /// </summary>
    public enum UiAnimationStateBasic
    {
        HIDDEN,
        ANIMATING_IN,
        SHOWN,
        ANIMATING_OUT
    }
}
