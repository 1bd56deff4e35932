/// <summary>
/// Parameters for the SpendPCConfirmation popup: title, message, currency type and amount, and the
/// OK and cancel delegates, all stored as passed at priority 0. Unlike the insufficient-currency
/// parameters, every argument here is required, though null delegates are still accepted.
/// </summary>
public class UiPopupParamsSpendPCConfirmation : UiPopupParamsBase
{
	public string Title
	{
		get;
		set;
	}

	public string Message
	{
		get;
		set;
	}

	public SpendPCConfirmationPopup.CurrencyType CurrencyType
	{
		get;
		set;
	}

	public int Amount
	{
		get;
		set;
	}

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

	public UiPopupParamsSpendPCConfirmation(string title, string message, SpendPCConfirmationPopup.CurrencyType currencyType, int amount, EventDelegate onOk, EventDelegate onCancel) : base(UiPopupType.SpendPCConfirmation, 0)
	{
		this.Title = title;
		this.Message = message;
		this.CurrencyType = currencyType;
		this.Amount = amount;
		this.OnOk = onOk;
		this.OnCancel = onCancel;
	}
}
