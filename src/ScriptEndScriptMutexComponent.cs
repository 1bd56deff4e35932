/// <summary>Tell the script manager the caller no longer needs script mutex.</summary>
public class ScriptEndScriptMutexComponent : ScriptComponent
{
    public ScriptEndScriptMutexComponent(TorviVia.ScriptArguments args) : base(args)
    {
    }
    /// <summary>
    /// Checked on every evaluation until it succeeds, so the step blocks while another thread holds
    /// the mutex.
    /// </summary>
    public override void Evaluate()
    {
        if (!Complete)
        {
            // The casts to object force a reference comparison, so release happens only when this
            // exact thread is the current holder.
            if (((object)ScriptManager.CurrentScriptMutex == (object)this.ScriptThread))
            {
                ScriptManager.CurrentScriptMutex = null;
                Complete = true;
            }
        }
    }
}
