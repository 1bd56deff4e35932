/// <summary>
/// Parameters for the InsufficientResourceGeneric popup, which carry nothing beyond their type and
/// priority 0.
/// </summary>
public class UiPopupParamsInsufficientResourceGeneric : UiPopupParamsBase
{
	public UiPopupParamsInsufficientResourceGeneric() : base(UiPopupType.InsufficientResourceGeneric, 0)
	{
	}
}
