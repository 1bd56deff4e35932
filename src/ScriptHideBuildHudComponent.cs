/*
 * Hides the build HUD and the settings popup, then marks the step complete at once.
 */
using UnityEngine;
using TorviVia;

public class ScriptHideBuildHudComponent : ScriptComponent
{
    public ScriptHideBuildHudComponent(ScriptArguments args) : base(args)
    {
    }
    
    public override void Start()
    {
        ScriptManager.BuildHud.gameObject.SetActive(false);
        
        // Must also hide the pop-up settings screen.
        UiContentManager contentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        // Depends on a scene object named exactly "UIContentManager".
        GameObject settingsPopup = contentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SETTINGS);
        settingsPopup.SetActive(false);

        Complete = true;
    }
}
