using UnityEngine;

//------------------------------------------------------------------------------
//	ScriptComponent
//------------------------------------------------------------------------------
public class ScriptComponent
{
    private TorviVia.ScriptArguments mArgs;

    // A basic script component that doesn't do anything
    public ScriptComponent(TorviVia.ScriptArguments args)
    {
        mArgs = args;

        ScriptManager = args.ScriptManager;
        ScriptThread = args.ScriptThread;

        Complete = false;
        EvalutionCondition = false;

        Header = string.Empty;
        StartMsg = string.Empty;
        EndMsg = string.Empty;

        StartMessageDismissed = false;
        EndMessageDismissed = false;
    }

    // These will be overridden by actual components
    public virtual void Start() { }
    public virtual void Evaluate() { }
    public virtual bool IsComplete()
    {
        return Complete;
    }
    public virtual void End() { }
    // Script faults go to the scripting category of the debug log
    protected void Log(string message) { DebugLog.Instance.Log(DebugLog.Category.Scripting, message); }

    // Initiate a callback for when the start message is dismissed
    public void StartMessageClosedCallback()
    {
        // The manager is notified before the flag is set, so subclasses see the dismissal on their
        // next evaluation.
        ScriptManager.PopupClosedCallback();
        StartMessageDismissed = true;
    }

    // Initiate a callback for when the end message is dismissed
    // Set completion condition
    public void EndMessageClosedCallback()
    {
        EndMessageDismissed = true;
        // Dismissing the end message also completes the step.
        Complete = true;
    }

    #region Public properties
    public TorviVia.ScriptArguments Args
    {
        get { return mArgs; }
    }

    public ScriptThread ScriptThread { get; set; }
    protected ScriptManager ScriptManager { get; set; }
    protected string Header { get; set; }
    protected string StartMsg { get; set; }
    protected string EndMsg { get; set; }
    protected bool Complete { get; set; }
    protected bool EvalutionCondition { get; set; }
    protected bool StartMessageDismissed { get; set; }
    protected bool EndMessageDismissed { get; set; }
    #endregion
}
