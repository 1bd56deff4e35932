/*
 * Each evaluation checks whether any thread holds the manager's script mutex. When it is free,
 * this thread claims it and the step completes, so while another thread holds it, this thread
 * stays on this step.
 */
using UnityEngine;

//------------------------------------------------------------------------------
//	ScriptBeginScriptMutexComponent
//------------------------------------------------------------------------------
public class ScriptBeginScriptMutexComponent : ScriptComponent
{
    public ScriptBeginScriptMutexComponent(TorviVia.ScriptArguments args) : base(args) { }

    public override void Evaluate()
    {
        if (!Complete)
        {
            if (this.ScriptManager.CurrentScriptMutex == null)
            {
                this.ScriptManager.CurrentScriptMutex = this.ScriptThread;
                Complete = true;
            }
        }
    }
}
