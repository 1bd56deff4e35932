namespace Assets.Scripts.AutomationServer
{
    /// <summary>
    /// The kinds of automation request.
    /// </summary>
    public enum AutomationRequestType
    {
        Quit,
        Error,
        Screenshot,
        Swipe,
        Tap,
    }
}
