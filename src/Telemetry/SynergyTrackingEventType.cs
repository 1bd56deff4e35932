namespace Telemetry
{
    /// <summary>
    /// The standard Nimble (Synergy) tracking events the game sends. The member name is the event
    /// Title and the numeric value its Id.
    /// </summary>
    public enum SynergyTrackingEventType
    {
        EVT_USER_GAME_LOAD_FUNNEL,
        EVT_USER_TRACKING_OPTOUT,
        EVT_GAME_ERROR_CONNECTIVITY,
        EVT_GAME_ERROR_GAMEPLAY,
        EVT_IGE_STORE_VISIT,
        EVT_IGE_PAID_CREDITS_EARNED,
        EVT_IGE_PAID_CREDITS_PURCHASE_REVENUE,
    }
}
