/*
 * Counts casts of one named spell and completes when the count reaches a target, optionally
 * pausing the world and pointing at the spell's HUD button meanwhile. Start applies the pause and
 * the indicator and subscribes to the world's SpellCastEvent. The handler increments the counter,
 * and Evaluate compares it with the target. End unsubscribes and undoes the pause and indicator by
 * checking the same flags, so those flags must not change between Start and End.
 */
using UnityEngine;

using TorviVia;

public class ScriptWaitOnSpellCastComponent : ScriptComponent
{
    private string mSpellName;
    private int mNumSpellsCast;
    private int mSpellsCastForCompletion;

    private bool mPauseGameplay;
    private bool mShowIndicator;
    
    public ScriptWaitOnSpellCastComponent(ScriptArguments args)
        : base(args)
    {
        mSpellName = System.Convert.ToString(args.Args[0]);
        mSpellsCastForCompletion = System.Convert.ToInt32(args.Args[1]);
        mNumSpellsCast = 0;

        mPauseGameplay = false;
        mShowIndicator = false;

        // Arguments 0 and 1 are required; arguments 2 and 3 are optional and default to false.
        if (args.Args.Count > 2)
        {
            mPauseGameplay = System.Convert.ToBoolean(args.Args[2]);
        }

        if (args.Args.Count > 3)
        {
            mShowIndicator = System.Convert.ToBoolean(args.Args[3]);
        }
    }

    public override void Start()
    {
        if (mPauseGameplay == true)
        {
            ScriptManager.World.Pause();
        }

        if (mShowIndicator == true)
        {
            UiContentManager uiContentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
            SpellHud spellHud = uiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_SPELLS).GetComponent<SpellHud>();
            // When no button matches the spell name, no indicator is shown, though End still calls
            // HideIndicator if the flag is set.
            SpellHudButton spellButton = spellHud.GetButtonForSpell(mSpellName);
            if (null != spellButton)
            {
                ScriptManager.ShowIndicator(spellButton.gameObject, false);
            }
        }

        ScriptManager.World.SpellCastEvent += new World.SpellCastEventHandler(World_SpellCastEvent);
    }

    public override void Evaluate()
    {
        if (!EvalutionCondition)
        {
            if (ConditionComplete() == true)
            {
                Complete = true;
                EvalutionCondition = true;
            }
        }
    }

    private void World_SpellCastEvent(World world, Spell spell)
    {
        // Only casts whose template name matches exactly are counted; all other spells are
        // ignored.
        if (spell.SpellTemplate.Name == mSpellName)
        {

            mNumSpellsCast += 1;
        }    
    }

    private bool ConditionComplete()
    {
        // With a target of 2, the first cast leaves 1 >= 2 false and the second makes it true; a
        // target of 0 or less completes on the first Evaluate.
        return (mNumSpellsCast >= mSpellsCastForCompletion);
    }

    public override void End()
    {
        ScriptManager.World.SpellCastEvent -= new World.SpellCastEventHandler(World_SpellCastEvent);

        if (mShowIndicator == true)
        {
            ScriptManager.HideIndicator();
        }
                
        if (mPauseGameplay == true)
        {
            ScriptManager.World.Unpause();
        }
    }
}
