/// <summary>
/// Kinds of queued popup; UiNavigator picks the popup screen from it.
/// </summary>
public enum UiPopupType
{
    Generic,
    Advisor,
    SpendPCConfirmation,
    BuildersBusy,
    InsufficientPremiumCurrency,
    InsufficientResource,
    InsufficientResourceGeneric,
    PurchaseConfirmation,
    StoreRewards,
    RateApp
}
