/// <summary>
/// Parameters for the Generic popup: title, message, whether to show the advisor, whether closing
/// is allowed, and the option list. Because the options are a params array, it is empty when none
/// are passed. Priority is 0.
/// </summary>
public class UiPopupParamsGeneric : UiPopupParamsBase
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

	public bool ShowAdvisor
	{
		get;
		set;
	}

	public bool AllowClose
	{
		get;
		set;
	}

	public GenericPopup.GenericPopupOption[] Options
	{
		get;
		set;
	}

	public UiPopupParamsGeneric(string title, string message, bool showAdvisor, bool allowClose, params GenericPopup.GenericPopupOption[] options) : base(UiPopupType.Generic, 0)
	{
		this.Title = title;
		this.Message = message;
		this.ShowAdvisor = showAdvisor;
		this.AllowClose = allowClose;
		this.Options = options;
	}
}
