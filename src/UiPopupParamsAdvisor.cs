/*
 * Parameter object for the advisor popup, with its type fixed to Advisor and its priority to 0.
 */
using System;

public class UiPopupParamsAdvisor : UiPopupParamsBase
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

	public int PoseId
	{
		get;
		set;
	}

	public Action CompleteCallback
	{
		get;
		set;
	}

	public bool LeaveOpen
	{
		get;
		set;
	}

	public int TimeOut
	{
		get;
		set;
	}

	public bool ScrimEnabled
	{
		get;
		set;
	}

	/// <summary>
	/// All seven values are stored as given; nothing is validated or defaulted here, so null
	/// strings or a null callback reach the popup unchanged.
	/// </summary>
	public UiPopupParamsAdvisor(string title, string message, int poseId, Action completeCallback, bool leaveOpen, int timeOut, bool scrimEnabled) : base(UiPopupType.Advisor, 0)
	{
		this.Title = title;
		this.Message = message;
		this.PoseId = poseId;
		this.CompleteCallback = completeCallback;
		this.LeaveOpen = leaveOpen;
		this.TimeOut = timeOut;
		this.ScrimEnabled = scrimEnabled;
	}
}
