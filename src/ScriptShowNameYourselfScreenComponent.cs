using UnityEngine;

using TorviVia;

/// <summary>
/// Component to show the name yourself screen.
/// </summary>
public class ScriptShowNameYourselfScreenComponent : ScriptComponent
{
    public ScriptShowNameYourselfScreenComponent(ScriptArguments args)
        : base(args)
    {
    }

    public override void Evaluate()
    {
        ScriptManager.UiNavigator.ShowNameYourselfScreen();

        Complete = true;        // done (we don't need to wait)
    }
}
