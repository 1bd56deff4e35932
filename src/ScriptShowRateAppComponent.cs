/*
 * Opens the rate-app popup through the UI navigator in Start and completes at once.
 */
using UnityEngine;

public class ScriptShowRateAppComponent : ScriptComponent
{
    public ScriptShowRateAppComponent(TorviVia.ScriptArguments args) : base(args)
    {
    }

    public override void Start()
    {
        ScriptManager.UiNavigator.ShowPopupRateApp();

        Complete = true;
    }
}
