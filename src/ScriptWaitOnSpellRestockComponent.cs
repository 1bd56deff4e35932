/*
 * Pauses the world, clears all world effects and points the indicator at the spell HUD's restock
 * button, then completes when the HUD raises SpellsRestocked. The HUD is resolved in the
 * constructor, so it must exist when the component is built. End hides the indicator, unpauses and
 * unsubscribes.
 */
using TorviVia;
using UnityEngine;

//  ScriptWaitOnSpellRestockComponent
/// <summary>
///     Script component waits on the first restock of spells and then ends 
/// </summary>
public class ScriptWaitOnSpellRestockComponent : ScriptComponent
{
    private SpellHud mSpellHud;

    public ScriptWaitOnSpellRestockComponent(ScriptArguments args) : base(args)
    {
        UiContentManager uiContentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        mSpellHud = uiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_SPELLS).GetComponent<SpellHud>();
    }

    public override void Start()
    {
        mSpellHud.SpellsRestocked += new SpellHud.SpellsRestockedEventHandler(SpellManager_SpellsRestocked);

        ScriptManager.World.WorldEffectManager.ClearAllEffects();

        ScriptManager.World.Pause();
        ScriptManager.ShowIndicator(mSpellHud.RestockButton.gameObject, false);
    }

    public override void End()
    {
        ScriptManager.HideIndicator();
        ScriptManager.World.Unpause();

        mSpellHud.SpellsRestocked -= new SpellHud.SpellsRestockedEventHandler(SpellManager_SpellsRestocked);
    }

    /// <summary>
    /// Completion comes only from this event, since this class does not override Evaluate.
    /// </summary>
    private void SpellManager_SpellsRestocked()
    {
        Complete = true;
    }
}
