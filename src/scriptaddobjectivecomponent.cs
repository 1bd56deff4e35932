/*
 * Reads an objective's key, description, priority, base currency and experience rewards and icon
 * from positional arguments, then adds the objective once when started. Argument 6 can name
 * another script thread to attach it to. From argument 7 on, an optional variable key is followed
 * by triples of target value, currency modifier and experience modifier, giving one reward per
 * triple. Start falls back to the component's own thread when the named thread is not found, and
 * Evaluate completes at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------------------
//	ScriptAddObjectiveComponent
//		"Task" is a legacy naming convention for objectives
//------------------------------------------------------------------------------
public class ScriptAddObjectiveComponent : ScriptComponent
{
    private string mObjectiveKey; // Unique key for the objective. For tutorial steps, use Objective.TUTORIAL_KEY_PREFIX+"_someName"
    private string mObjectiveDescription; // String which will be displayed in the UI
    private TorviVia.Objective.ObjectiveIconType mObjectiveIcon;
    private int mObjectivePriority;

    private string mTargetScriptThread; // Specify the target thread to associate the objective to. Allows the objective to modify variables outside if its own thread.
    private string mVariableKey;
    private List<int> mValueTargets;
    private List<TorviVia.Objective.ObjectiveReward> mValueRewards;

    public ScriptAddObjectiveComponent(TorviVia.ScriptArguments args)
        : base(args)
    {
        mObjectiveKey = Convert.ToString(args.Args[0]);
        mObjectiveDescription = Convert.ToString(args.Args[1]);
        mObjectivePriority = Convert.ToInt32(args.Args[2]);
        var reward1Currency = Convert.ToInt32(args.Args[3]);
        var reward1Experience = Convert.ToInt32(args.Args[4]);

        string icon = Convert.ToString(args.Args[5]);
        // Icon names are compared case-sensitively; any name other than Build, Rescue or Upgrade
        // gives no icon.
        switch (icon)
        {
            case "Build": mObjectiveIcon = TorviVia.Objective.ObjectiveIconType.Build; break;
            case "Rescue": mObjectiveIcon = TorviVia.Objective.ObjectiveIconType.Rescue; break;
            case "Upgrade": mObjectiveIcon = TorviVia.Objective.ObjectiveIconType.Upgrade; break;
            default: mObjectiveIcon = TorviVia.Objective.ObjectiveIconType.None; break;
        }

        if (args.Args.Count > 6)
        {
            mTargetScriptThread = Convert.ToString(args.Args[6]);
        }

        // There's more to set up if the optional arguments are specified
        mValueRewards = new List<TorviVia.Objective.ObjectiveReward>();

        int optionalArgIndex = 7;
        // The leveled form needs more than 10 arguments: the key at index 7 and at least one full
        // triple from index 8. Eleven arguments give one level, and 13 still give one, because
        // integer division drops an incomplete trailing triple.
        bool moreArgsAvailable = args.Args.Count > optionalArgIndex + 3;
        if (moreArgsAvailable)
        {
            mVariableKey = Convert.ToString(args.Args[optionalArgIndex++]);
            mValueTargets = new List<int>();
            int numLevels = (args.Args.Count - optionalArgIndex) / 3;
            for (int argBase = 0; argBase < numLevels; argBase++)
            {
                int argIndex = optionalArgIndex + argBase * 3;

                int targetPoint = Convert.ToInt32(args.Args[argIndex]);
                mValueTargets.Add(targetPoint);

                float reward1CurrencyModifer = Convert.ToSingle(args.Args[argIndex + 1]);
                float reward1ExperienceModifier = Convert.ToSingle(args.Args[argIndex + 2]);

                TorviVia.Objective.ObjectiveReward reward = new TorviVia.Objective.ObjectiveReward();

                // The claimed flag for each level is read from a script variable named by the
                // objective key, the level index and the claimed suffix; any nonzero value counts
                // as claimed.
                reward.IsClaimed = (ScriptManager.GetScriptVariable(mObjectiveKey + argBase + TorviVia.Objective.SCRIPT_KEY_SUFFIX_CLAIMED) != 0);
                // Scaled rewards are truncated toward zero: base currency 10 with modifier 1.5
                // gives 15, and with modifier 0.25 gives 2.
                reward.PremiumCurrency = (int)(reward1Currency * reward1CurrencyModifer);
                reward.Xp = (int)(reward1Experience * reward1ExperienceModifier);

                mValueRewards.Add(reward);
            }
        }
        else
        {
            // Without leveled arguments there is no tracked variable, and one reward equals the
            // base amounts, with its claimed flag read from the key plus the claimed suffix.
            mVariableKey = string.Empty;
            mValueTargets = null;

            TorviVia.Objective.ObjectiveReward reward = new TorviVia.Objective.ObjectiveReward();
            reward.IsClaimed = (ScriptManager.GetScriptVariable(mObjectiveKey + TorviVia.Objective.SCRIPT_KEY_SUFFIX_CLAIMED) != 0);
            reward.PremiumCurrency = reward1Currency;
            reward.Xp = reward1Experience;
            mValueRewards.Add(reward);
        }
    }

    public override void Start()
    {
        ScriptThread target = this.ScriptThread;
        // A missing or empty thread name, or a name the manager cannot find, leaves the objective
        // on this component's own thread.
        if (!string.IsNullOrEmpty(mTargetScriptThread))
        {
            target = this.ScriptManager.GetScriptThread(mTargetScriptThread);
            if (target == null)
            {
                target = this.ScriptThread;
            }
        }
        TorviVia.Objective objective = ScriptManager.ObjectiveManager.AddObjective(target,
                                                                                         mObjectiveKey,
                                                                                         mObjectiveDescription,
                                                                                         mObjectivePriority,
                                                                                         mVariableKey,
                                                                                         mValueTargets,
                                                                                         mValueRewards,
                                                                                         mObjectiveIcon);
        // If the manager returns no objective, this step is skipped; otherwise the objective gets
        // a UI content destination.
        if (objective != null)
        {
            objective.ObjectiveDestination = new TorviVia.ObjectiveDestination(TorviVia.ObjectiveDestinationType.UiContent, "CONTENT_PLAY_NOW", -1);
        }
    }

    public override void Evaluate()
    {
        // We don't evaluate any state, we just add the objective

        Complete = true;
    }

    public override void End()
    {
    }
}
