/// <summary>
/// Parameters for the RateApp popup, carrying only their type and priority 0.
/// </summary>
public class UiPopupParamsRateApp : UiPopupParamsBase
{
	public UiPopupParamsRateApp() : base(UiPopupType.RateApp, 0)
	{
	}
}
