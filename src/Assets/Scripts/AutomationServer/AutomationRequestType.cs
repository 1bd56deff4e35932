namespace Assets.Scripts.AutomationServer
{
    /// <summary>
    /// The kinds of automation request, one for each request class.
    /// </summary>
    public enum AutomationRequestType
    {
        GetGameHierarchy,
        KeepAlive,
        Quit,
        Error,
        Screenshot,
        Swipe,
        Tap,
    }
}
