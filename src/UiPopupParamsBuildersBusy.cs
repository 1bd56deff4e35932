/// <summary>
/// Popup parameters for the BuildersBusy popup, holding the OK and cancel event delegates passed to
/// its constructor, at priority 0.
/// </summary>
public class UiPopupParamsBuildersBusy : UiPopupParamsBase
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

	public UiPopupParamsBuildersBusy(EventDelegate onOk, EventDelegate onCancel) : base(UiPopupType.BuildersBusy, 0)
	{
		this.OnOk = onOk;
		this.OnCancel = onCancel;
	}
}
