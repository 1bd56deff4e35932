/*
 * Common base for popup parameters, holding the popup type and a priority that defaults to 0.
 */
using System;

public class UiPopupParamsBase
{
	public UiPopupType Type
	{
		get;
		set;
	}

	public int Priority
	{
		get;
		set;
	}

	public UiPopupParamsBase(UiPopupType type, int priority = 0)
	{
		this.Type = type;
		this.Priority = priority;
	}
}
