/*
 * Carries the script manager, the thread and the positional argument list that each script
 * component's constructor reads.
 */
using System.Collections.Generic;

namespace TorviVia
{
	public class ScriptArguments 
	{
		public ScriptManager ScriptManager;
		public ScriptThread ScriptThread;
		public List<object> Args;
		
		public ScriptArguments(ScriptManager scriptManager, ScriptThread thread, List<object> args)
		{
			this.ScriptManager = scriptManager;
			this.ScriptThread = thread;
			this.Args = args;
		}
	}
}
