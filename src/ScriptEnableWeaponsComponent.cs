/// <summary>
/// On Start, sets the fire defense's script-disable flag to the inverse of the first boolean
/// argument, only while build mode is active, then completes immediately.
/// </summary>
public class ScriptEnableWeaponsComponent : ScriptComponent
{
	public ScriptEnableWeaponsComponent (TorviVia.ScriptArguments args) : base (args)
	{
		mEnabled = System.Convert.ToBoolean(args.Args[0]);
	}
	public override void Start()
	{
		if(ScriptManager.BuildMode.gameObject.activeSelf)
		{
			ScriptManager.BuildMode.FireDefense.DisabledByScript = !mEnabled;
		}
		Complete = true;
	}
	// storage
	private bool mEnabled;	
}
