/*
 * Static helpers that map an integer happiness value to a HappinessLevel, a text colour, a sprite
 * name, a signed display string and a damage modifier. The level and damage functions read the
 * same "Anarchy Happiness Level" tuning variable.
 */
using System.Collections.Generic;
using UnityEngine;

public class HappinessLevelUtil
{
	public static readonly IEnumerable<HappinessLevel> Values = EnumUtil.GetValues<HappinessLevel>();
	public static readonly int Count = EnumUtil.GetCount<HappinessLevel>();

    public static readonly Color HappyTextColor = new Color(0.031f, 0.87f, 0f);
    public static readonly Color UnhappyTextColor = new Color(0.87f, 0f, 0f);

    public static Color GetTextColorFromLevel(HappinessLevel level)
    {
        switch (level)
        {
            case HappinessLevel.Happy:      return HappyTextColor;
            case HappinessLevel.Unhappy:    return UnhappyTextColor;
            case HappinessLevel.Anarchy:    return UnhappyTextColor;
            default:                        return HappyTextColor;
        }
    }

    public static string GetSpriteNameFromLevel(HappinessLevel level)
    {
        switch (level)
        {
            case HappinessLevel.Happy:      return "happiness-0";
            case HappinessLevel.Unhappy:    return "happiness-1";
            case HappinessLevel.Anarchy:    return "happiness-2";
            default:                        return "happiness-0";
        }
    }

    public static HappinessLevel GetLevelFromHappiness( int happiness )
    {
        // Zero and above is Happy; below zero it is Unhappy while above the anarchy threshold and
        // Anarchy at or below it, so with a threshold of -50, -10 is Unhappy and -50 is Anarchy.
        if (happiness >= 0)
        {
            return HappinessLevel.Happy;
        }
        else if (happiness > TuningVariables.Instance().GetVariableAsInt("Anarchy Happiness Level", 0) )
        {
            return HappinessLevel.Unhappy;
        }
        else
        {
            return HappinessLevel.Anarchy;
        }
    }

    public static string GetHappinessStringFromHappiness(int happiness)
    {
        string costString = string.Empty;

        // Only positive values get a plus sign; negatives already carry a minus from ToString, and
        // zero stays "0".
        if (happiness > 0)
            costString += "+";

        costString += happiness.ToString();

        return costString;
    }

    public static float GetDamageModifierFromHappiness( int happiness )
    {
        float maxDamage = 0;
        float minDamage = -TuningVariables.Instance().GetVariableAsFloat("Max Damage Penalty", 0);

        // The line passes through 0 at happiness 0 and reaches minus the max penalty at the
        // anarchy level: with a penalty of 0.5 and a level of -50 the slope is 0.01, so -20 maps
        // to -0.2, -80 clamps to -0.5, and positive happiness clamps to 0.
        float slope = (maxDamage - minDamage) / (0 - TuningVariables.Instance().GetVariableAsInt("Anarchy Happiness Level", 0));
        float mod = slope * happiness;

        mod = Mathf.Clamp(mod, minDamage, maxDamage);

        return mod;
    }
}
