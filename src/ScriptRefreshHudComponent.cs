/*
 * Rebuilds the build HUD's building state in Start and completes at once, so the step takes no
 * waiting frames.
 */
using UnityEngine;

public class ScriptRefreshHudComponent : ScriptComponent
{
    public ScriptRefreshHudComponent(TorviVia.ScriptArguments args) : base(args)
    {
    }

    public override void Start()
    {
        ScriptManager.BuildHud.SetupBuildingState();

        Complete = true;
    }
}
