using UnityEngine;

using TorviVia;

//  Wait for all open screens to be closed
public class ScriptWaitOnScreensClosedComponent : ScriptComponent
{
    /// <summary>
    /// Takes no arguments and completes on the first frame with no screens open.
    /// </summary>
    public ScriptWaitOnScreensClosedComponent(ScriptArguments args) : base(args) { }

    public override void Evaluate()
    {
        if (!ScriptManager.UiNavigator.AreScreensOpen())
        {
            Complete = true;
        }
    }
}
