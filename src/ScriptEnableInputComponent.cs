/// <summary>
/// Reads a boolean from the first script argument, then on Start finds the UIEventProxy object,
/// dispatches the input enabled or disabled event, and completes at once.
/// </summary>
public class ScriptEnableInputComponent : ScriptComponent
{
	public ScriptEnableInputComponent (TorviVia.ScriptArguments args) : base (args)
	{
		mEnable = System.Convert.ToBoolean(args.Args[0]);
	}
	public override void Start()
	{
		UnityEngine.GameObject proxyObj = UnityEngine.GameObject.Find ("UIEventProxy");
		TorviVia.UiEventProxy proxyScript = proxyObj.GetComponent<TorviVia.UiEventProxy>();
		if(mEnable)
		{
			proxyScript.Dispatch_InputEnabledEvent();
		}
		else
		{
			proxyScript.Dispatch_InputDisabledEvent();
		}
		Complete = true;
	}
	//storage
	private bool mEnable;	
}
