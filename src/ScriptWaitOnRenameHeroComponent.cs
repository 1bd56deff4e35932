/*
 * Waits until the local hero's name no longer equals the localized default name, optionally
 * steering the player toward the rename control. Evaluate checks the name first. If the name still
 * matches and the indicator is enabled, the target is the HUD hero button while the hero hub is
 * closed, and the hub's rename button once it is open.
 */
using UnityEngine;

using TorviVia;

public class ScriptWaitOnRenameHeroComponent : ScriptComponent
{
    private bool mEnableIndicator;
    private UiIndicator mObjectiveIndicator;

    public ScriptWaitOnRenameHeroComponent(ScriptArguments args)
        : base(args)
    {
        // The first argument is required and goes through Convert.ToBoolean, so text must read
        // true or false.
        mEnableIndicator = System.Convert.ToBoolean(args.Args[0]);
    }

    public override void Start()
    {
        mObjectiveIndicator = ScriptManager.GetObjectiveIndicator(this);
    }

    public override void Evaluate()
    {
        if (!EvalutionCondition)
        {
            if (ConditionComplete())
            {
                Complete = true;
                EvalutionCondition = true;
                mObjectiveIndicator.TargetObject = null;
            }
            else if (mEnableIndicator)
            {
                if (!ScriptManager.HeroHubScreen.gameObject.activeSelf)
                {
                    mObjectiveIndicator.TargetObject = ScriptManager.HeroHud.HeroButton;
                }
                else
                {
                    mObjectiveIndicator.TargetObject = ScriptManager.HeroHubScreen.RenameButton.gameObject;
                }
            }
        }
    }

    private bool ConditionComplete()
    {
        return World.GetInstance().LocalHero.Stats.Name != Localization.Get("TXT_DEFAULT_HERO_NAME");
    }

    public override void End()
    {
        mObjectiveIndicator.TargetObject = null;
        ScriptManager.ReleaseObjectiveIndicator(this);
    }
}
