/// <summary>
/// Parameters for the InsufficientResource popup, naming which resource type ran short, at priority
/// 0.
/// </summary>
public class UiPopupParamsInsufficientResource : UiPopupParamsBase
{
	public ResourceType ResourceType
	{
		get;
		set;
	}

	public UiPopupParamsInsufficientResource(ResourceType resourceType) : base(UiPopupType.InsufficientResource, 0)
	{
		this.ResourceType = resourceType;
	}
}
