namespace Assets.Scripts.AutomationServer
{
    /// <summary>
    /// A request sent to the game by the test automation client.
    /// </summary>
    public class AutomationRequest
    {
    }
}
