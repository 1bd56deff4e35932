/*
 * Holds per-level hero data in a process-wide singleton that ParseHeroLevelDefinitionsJson fills:
 * the XP needed to leave each level and the maximum stamina at that level. Until a parse runs, the
 * table is empty, so every level is invalid, MaxLevel is 0 and every lookup returns its fallback.
 * HeroStats reads it for level-up thresholds and stamina caps.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// This class will store all level info for warriors.
/// </summary>
public class HeroDefinitionsModel
{
    public class HeroLevelDefinition
    {
        public int XpForLevel { get; set; }
        public int MaxStamina { get; set; }
    }

    private static HeroDefinitionsModel mInstance = null;
    /// <summary>
    /// The instance is created on the first call and reused after that; a later parse replaces the
    /// contents of this same instance.
    /// </summary>
    public static HeroDefinitionsModel Instance()
    {
        if (mInstance == null)
        {
            mInstance = new HeroDefinitionsModel();
        }

        return mInstance;
    }

    private HeroDefinitionsModel()
    {
    }

    public int MaxLevel
    {
        get
        {
            return mMaxLevel;
        }
    }

    public bool IsInvalidLevel(int level)
    {
        return !mHeroLevels.ContainsKey(level);
    }

    public int GetXpForLevel(int level)
    {
        if (!IsInvalidLevel(level))
        {
            return mHeroLevels[level].XpForLevel;
        }

        // An unknown level costs Int32.MaxValue, so an XP total can only meet it at Int32.MaxValue
        // itself.
        return Int32.MaxValue;
    }
    
    public int GetMaxStaminaForLevel(int level)
    {
        if (!IsInvalidLevel(level))
        {
            return mHeroLevels[level].MaxStamina;
        }

        return 0;
    }

    public HeroLevelDefinition GetDefinitionForLevel(int level)
    {
        if (!IsInvalidLevel(level))
        {
            return mHeroLevels[level];
        }

        return null;
    }

    public void ParseHeroLevelDefinitionsJson(List<object> heroLevelDefinitions)
    {
        // tmp is used as the return from TryGetValue
        object tmp = null;

        // Clearing first makes each parse replace the table rather than merge into it, and
        // MaxLevel is rebuilt from the entries accepted this time.
        mHeroLevels.Clear();
        mMaxLevel = 0;
        foreach (object obj in heroLevelDefinitions)
        {
            Dictionary<string, object> defDict = obj as Dictionary<string, object>;
            if (defDict != null)
            {
                // A missing key leaves 0. The check below rejects 0 for level and xp, but a
                // missing maxstam is kept as 0 stamina.
                int level = 0, xp = 0, stam = 0;
                
                // level
                if (defDict.TryGetValue("lvl", out tmp))
                {
                    level = Convert.ToInt32(tmp);
                }

                // xp
                if (defDict.TryGetValue("xp", out tmp))
                {
                    xp = Convert.ToInt32(tmp);
                }

                // max stamina
                if (defDict.TryGetValue("maxstam", out tmp))
                {
                    stam = Convert.ToInt32(tmp);
                }

                // must have valid values including
                if (level > 0 && xp > 0 && mHeroLevels.ContainsKey(level) == false)
                {
                    // Only the first entry for a level is kept, so two entries with lvl 3 keep the
                    // earlier one. Levels need not be contiguous: with levels 1, 2 and 5, MaxLevel
                    // is 5 and levels 3 and 4 stay invalid.
                    HeroLevelDefinition heroDef = new HeroLevelDefinition();
                    heroDef.XpForLevel = xp;
                    heroDef.MaxStamina = stam;
                    mHeroLevels.Add(level, heroDef);

                    if (level > mMaxLevel)
                    {
                        mMaxLevel = level;
                    }
                }
            }
        }
    }

    //
    // member variables
    //
    private Dictionary<int, HeroLevelDefinition> mHeroLevels = new Dictionary<int, HeroLevelDefinition> ();
    /// <summary>
    /// Highest level accepted by the last parse, or 0 before any parse.
    /// </summary>
    private int mMaxLevel;
}
