/*
 * Completes once a named integer script variable passes a comparison against a fixed value. The
 * constructor reads the key, the value and a comparison name. Evaluate reads the variable on each
 * call and applies the chosen test; on a match it sets both EvalutionCondition and Complete.
 */
using UnityEngine;

using TorviVia;

public class ScriptWaitOnValueComponent : ScriptComponent
{
    /// <summary>
    /// Argument 2 must name one of these members exactly, for example GreaterThanOrEqualTo.
    /// </summary>
    private enum Comparison
    {
        EqualTo = 0,
        GreaterThan,
        LessThan,
        GreaterThanOrEqualTo,
        LessThanOrEqualTo,
    }

    private string mKey;
    private int mValue;

    private string mComparisonString;
    private Comparison mComparison;
   
    
    public ScriptWaitOnValueComponent(ScriptArguments args)
        : base(args)
    {
        mKey = System.Convert.ToString(args.Args[0]);
        mValue = System.Convert.ToInt32(args.Args[1]);

        mComparisonString = System.Convert.ToString(args.Args[2]);
        // Enum.Parse throws on unknown names but also accepts numeric text, so a number outside 0
        // to 4 yields an undefined value that the default case handles.
        mComparison = (Comparison)System.Enum.Parse(typeof(Comparison), mComparisonString);
    }

    public override void Evaluate()
    {
        if (!EvalutionCondition)
        {
            switch (mComparison)
            {
                case Comparison.EqualTo:
                    {
                        // Each case uses the variable as the left operand: with a variable of 4
                        // and mValue 3, GreaterThan succeeds and LessThan does not.
                        if (ScriptManager.GetScriptVariable(mKey) == mValue)
                        {
                            EvalutionCondition = true;
                        }
                    }
                    break;

                case Comparison.GreaterThan:
                    {
                        if (ScriptManager.GetScriptVariable(mKey) > mValue)
                        {
                            EvalutionCondition = true;
                        }
                    }
                    break;

                case Comparison.LessThan:
                    {
                        if (ScriptManager.GetScriptVariable(mKey) < mValue)
                        {
                            EvalutionCondition = true;
                        }
                    }
                    break;

                case Comparison.GreaterThanOrEqualTo:
                    {
                        if (ScriptManager.GetScriptVariable(mKey) >= mValue)
                        {
                            EvalutionCondition = true;
                        }
                    }
                    break;

                case Comparison.LessThanOrEqualTo:
                    {
                        if (ScriptManager.GetScriptVariable(mKey) <= mValue)
                        {
                            EvalutionCondition = true;
                        }
                    }
                    break;

                default:
                    // An undefined comparison completes on the first Evaluate.
                    EvalutionCondition = true;
                    break;
            }

            if (EvalutionCondition)
            {
                Complete = true;
            }
        }
    }
}
