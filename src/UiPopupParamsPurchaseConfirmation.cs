/// <summary>
/// Parameters for the PurchaseConfirmation popup, with an optional message that stays null when
/// omitted.
/// </summary>
public class UiPopupParamsPurchaseConfirmation : UiPopupParamsBase
{
	public string Message
	{
		get;
		set;
	}

	public UiPopupParamsPurchaseConfirmation(string message = null) : base(UiPopupType.PurchaseConfirmation, 0)
	{
		this.Message = message;
	}
}
