/*
 * Holds per-level XP requirements as a lazily created singleton, filled by
 * ParseAccountProgressionJson from a list of dictionary entries. Lookups treat any level not
 * stored by the last parse as invalid. For such a level, GetXpForLevel returns Int32.MaxValue and
 * GetDefinitionForLevel returns null.
 */
using System;
using System.Collections.Generic;

public class AccountProgressionModel
{
    public class AccountLevelDefinition
    {
        public int XpForLevel { get; set; }
    }

    /// <summary>
    /// Stays 0 until a parse stores at least one level.
    /// </summary>
    private int mMaxLevel = 0;
    private Dictionary<int, AccountLevelDefinition> mAccountLevels = new Dictionary<int, AccountLevelDefinition>();
    
	private AccountProgressionModel() {}

	static private AccountProgressionModel mInstance = null;
	/// <summary>
	/// Creates the single instance on first call, with no locking.
	/// </summary>
	static public AccountProgressionModel Instance()
	{
		if (mInstance == null)
			mInstance = new AccountProgressionModel();

		return mInstance;
	}

	public bool IsInvalidLevel(int level)
	{
        return !mAccountLevels.ContainsKey(level);
	}

	public int GetXpForLevel(int level)
	{
	    if (!IsInvalidLevel(level))
		    return mAccountLevels[level].XpForLevel;
		else
	        return Int32.MaxValue;
	}

	public AccountLevelDefinition GetDefinitionForLevel(int level)
	{
		if (!IsInvalidLevel(level))
		    return mAccountLevels[level];
		else
			return null;
	}

	/// <summary>
	/// Rebuilds from scratch, so levels and MaxLevel from an earlier parse are dropped first. An
	/// entry is skipped if it is not a dictionary, if its lvl or xp is missing or not positive, or
	/// if its level repeats. So the first entry for a level wins: {lvl:3,xp:500} then
	/// {lvl:3,xp:900} keeps 500.
	/// </summary>
	public void ParseAccountProgressionJson(List<object> accountProgressionJson)
	{
		object value = null;

        mAccountLevels.Clear();
        mMaxLevel = 0;

		foreach (object entry in accountProgressionJson) 
		{
			var entryDict = entry as Dictionary<string, object>;
			if (entryDict != null) 
			{
                int level = 0;
                int xp = 0;

                if (entryDict.TryGetValue("lvl", out value))
                {
                    level = Convert.ToInt32(value);
                }
                if (entryDict.TryGetValue("xp", out value))
                {
                    xp = Convert.ToInt32(value);
                }

                if (level > 0 && xp > 0 && !mAccountLevels.ContainsKey(level))
                {
                    AccountLevelDefinition definition = new AccountLevelDefinition();
                    definition.XpForLevel = xp;
                    mAccountLevels.Add(level, definition);

                    if (level > mMaxLevel)
                        mMaxLevel = level;
                }
			}
		}
	}

    public int MaxLevel
    {
        get { return mMaxLevel; }
    }
}
