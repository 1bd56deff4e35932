/// <summary>
/// Parameters for the InsufficientPremiumCurrency popup; both the OK and cancel delegates are
/// optional and stay null when omitted, and priority is fixed at 0.
/// </summary>
public class UiPopupParamsInsufficientPremiumCurrency : UiPopupParamsBase
{
	public EventDelegate OnOk
	{
		get;
		set;
	}

	public EventDelegate OnCancel
	{
		get;
		set;
	}

	public UiPopupParamsInsufficientPremiumCurrency(EventDelegate onOk = null, EventDelegate onCancel = null) : base(UiPopupType.InsufficientPremiumCurrency, 0)
	{
		this.OnOk = onOk;
		this.OnCancel = onCancel;
	}
}
