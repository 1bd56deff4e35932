/*
 * Records one mission's outcome for the gameplay log and orders such records by start time. An
 * entry is built from mission info plus defense stats, from explicit values, or from a dictionary.
 * Serialize writes the fields under fixed keys that Deserialize reads back, and the comparer sorts
 * entries by StartTime in either direction.
 */
using System;
using System.Collections.Generic;

namespace TorviVia
{


/// <summary>
/// Anything that is not a MissionLogEntry, null included, compares equal to everything, and so do
/// entries with the same StartTime, since there is no tie-break.
/// </summary>
public class MissionLogEntryComparer : IComparer<IGameplayLogEntry>
{
    private bool mDescending;

    public MissionLogEntryComparer(bool descending = false)
    {
        mDescending = descending;
    }

    public int Compare(IGameplayLogEntry firstInterface, IGameplayLogEntry secondInterface)
    {
        MissionLogEntry first = firstInterface as MissionLogEntry;
        // The as casts give null instead of throwing, which is how other entry types reach the
        // final return.
        MissionLogEntry second = secondInterface as MissionLogEntry;
        
        if(first != null && second != null)
        {
            if (first.StartTime == second.StartTime)
            {
                return 0;
            }
            else if (first.StartTime > second.StartTime)
            {
                // Example: StartTime 200 against 100 returns 1 when ascending, sorting the first
                // entry later, and -1 when descending, sorting it earlier.
                return mDescending ? -1 : 1;
            }
            else // firstEntry.Timestamp < secondEntry.Timestamp
            {
                return mDescending ? 1 : -1;
            }
        }
        
        return 0;
    }
}

public class MissionLogEntry : IGameplayLogEntry
{
    /// <summary>
    /// A server-clock value; it also serves as the entry's unique identifier and timestamp.
    /// </summary>
    public long StartTime = 0;
    public string LocName = string.Empty;
    public string PosterAssetId = "";
    /// <summary>
    /// Recomputed from StartTime on each access through ServerClock.ToDateTime, so it follows later
    /// changes to that field.
    /// </summary>
    public System.DateTime StartDateTime
    {
        get { return ServerClock.ToDateTime(StartTime); }
    }

    public int AmmoTradersSurvived = 0;
    public int AmmoTradersKilled = 0;
    public int SteelTradersSurvived = 0;
    public int SteelTradersKilled = 0;
    public int OilBaronsSurvived = 0;
    public int OilBaronsKilled = 0;
    public int SnipersSurvived = 0;
    public int SnipersKilled = 0;
    public int CiviliansSurvived = 0;
    public int CiviliansKilled = 0;

    public int AmmoEarned = 0;
    public int SteelEarned = 0;
    public int PremiumCurrencyEarned = 0;

    public int PopulationGain = 0;

    /// <summary>
    /// Stays null when the entry is built from a dictionary that lacks a List&lt;object&gt; under
    /// UnitNames.
    /// </summary>
    public List<string> UnitNames;

    public MissionLogEntry(Dictionary<string, object> dict)
    {
        Deserialize(dict);
    }

    /// <summary>
    /// The stats fields map position by position onto the explicit constructor, and all the counts
    /// are ints, so reordering parameters there would swap counts here without a compile error;
    /// SpawnedZombies becomes UnitNames.
    /// </summary>
    public MissionLogEntry(MissionInfo info, long startTime, DefenseStats stats) : this(info.LocName, info.UiAssetId, startTime,
            stats.AmmoTradersSurvived, stats.AmmoTradersKilled,
            stats.SteelTradersSurvived, stats.SteelTradersKilled,
            stats.OilBaronsSurvived, stats.OilBaronsKilled,
            stats.SnipersSurvived, stats.SnipersKilled,
            stats.CiviliansSurvived, stats.CiviliansKilled,
            stats.AmmoEarned, stats.SteelEarned, stats.PremiumCurrencyEarned,
            stats.PopulationGain, stats.SpawnedZombies)
    {
    }

    public MissionLogEntry(string locName, string posterAssetId, long startTime, int ammoTradersSurvived, int ammoTradersKilled,
		int steelTradersSurvived, int steelTradersKilled, int oilBaronsSurvived, int oilBaronsKilled,
		int snipersSurvived, int snipersKilled, int civiliansSurvived, int civiliansKilled, 
		int ammoEarned, int steelEarned, int premiumCurrencyEarned,
		int populationGain,
        List<EntityDefinition> spawnedZombies)
    {
        // A null locName is stored as empty; posterAssetId is kept as given, null included.
        LocName = locName == null ? string.Empty : locName;
        PosterAssetId = posterAssetId;
        StartTime = startTime;

        AmmoTradersSurvived = ammoTradersSurvived;
        AmmoTradersKilled = ammoTradersKilled;

        SteelTradersSurvived = steelTradersSurvived;
        SteelTradersKilled = steelTradersKilled;

        OilBaronsSurvived = oilBaronsSurvived;
        OilBaronsKilled = oilBaronsKilled;

        SnipersSurvived = snipersSurvived;
        SnipersKilled = snipersKilled;

        CiviliansSurvived = civiliansSurvived;
        CiviliansKilled = civiliansKilled;

        AmmoEarned = ammoEarned;
        SteelEarned = steelEarned;
        PremiumCurrencyEarned = premiumCurrencyEarned;

        PopulationGain = populationGain;

        // Skip duplicate names; if a unit evolves or xps it might have multiple definitions in the spawned collection
        List<string> result = new List<string>();
        // spawnedZombies must not be null, as foreach would throw. Names keep their first-seen
        // order: definitions named A, B, A give [A, B].
        foreach (EntityDefinition def in spawnedZombies)
        {
            if (!result.Contains(def.Name))
            {
                result.Add(def.Name);
            }
        }
        UnitNames = result;
    }

    /// <summary>
    /// Two entries started at the same StartTime share this identifier.
    /// </summary>
    public string GetUniqueIdentifier() {
        return StartTime.ToString();
    }

    public long GetTimestamp()
    {
        return StartTime;
    }

    /// <summary>
    /// Key names must match Deserialize. UnitNames is added as the same List&lt;string&gt;
    /// instance, not a copy; Deserialize only accepts a List&lt;object&gt;, so the names come back
    /// only after a round trip that rebuilds the list in that form.
    /// </summary>
    public Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> result = new Dictionary<string,object>();

        result.Add("MissionLocName", LocName);
        result.Add("MissionPosterId", PosterAssetId);
        result.Add("MissionStartTime", StartTime);

        result.Add("AmmoTradersSurvived", AmmoTradersSurvived);
        result.Add("AmmoTradersKilled", AmmoTradersKilled);

        result.Add("SteelTradersSurvived", SteelTradersSurvived);
        result.Add("SteelTradersKilled", SteelTradersKilled);

        result.Add("OilBaronsSurvived", OilBaronsSurvived);
        result.Add("OilBaronsKilled", OilBaronsKilled);

        result.Add("SnipersSurvived", SnipersSurvived);
        result.Add("SnipersKilled", SnipersKilled);

        result.Add("CiviliansSurvived", CiviliansSurvived);
        result.Add("CiviliansKilled", CiviliansKilled);

        result.Add("AmmoEarned", AmmoEarned);
        result.Add("SteelEarned", SteelEarned);
        result.Add("PremiumCurrencyEarned", PremiumCurrencyEarned);

        result.Add("PopulationGain", PopulationGain);

        result.Add("UnitNames", UnitNames);

        return result;
    }
    
    /// <summary>
    /// Each key is read on its own: a missing key leaves that field at its current value, so a
    /// dictionary-built entry keeps the declared defaults. Convert maps a null value to 0 for
    /// numbers; a value it cannot convert throws, leaving the fields read before it already set.
    /// </summary>
    public void Deserialize(Dictionary<string, object> dict)
    {
        object dictValue;
        if (dict.TryGetValue("MissionLocName", out dictValue))
        {
            // Convert.ToString keeps a string as it is and formats any other value, so a number
            // here becomes its text.
            LocName = Convert.ToString(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("MissionPosterId", out dictValue))
        {
            PosterAssetId = Convert.ToString(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("MissionStartTime", out dictValue))
        {
            // Convert.ToInt64 also accepts other numeric types and rounds a double to the nearest
            // integer.
            StartTime = Convert.ToInt64(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("AmmoTradersSurvived", out dictValue))
        {
            // The counts use Convert.ToInt32, which throws OverflowException for values outside
            // the int range.
            AmmoTradersSurvived = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("AmmoTradersKilled", out dictValue))
        {
            AmmoTradersKilled = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("SteelTradersSurvived", out dictValue)) 
        {
            SteelTradersSurvived = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("SteelTradersKilled", out dictValue))
        {
            SteelTradersKilled = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("OilBaronsSurvived", out dictValue)) 
        {
            OilBaronsSurvived = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("OilBaronsKilled", out dictValue))
        {
            OilBaronsKilled = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("SnipersSurvived", out dictValue)) 
        {
            SnipersSurvived = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("SnipersKilled", out dictValue))
        {
            SnipersKilled = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("CiviliansSurvived", out dictValue)) 
        {
            CiviliansSurvived = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("CiviliansKilled", out dictValue))
        {
            CiviliansKilled = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("AmmoEarned", out dictValue))
        {
            AmmoEarned = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("SteelEarned", out dictValue))
        {
            SteelEarned = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("PremiumCurrencyEarned", out dictValue))
        {
            PremiumCurrencyEarned = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        if (dict.TryGetValue("PopulationGain", out dictValue)) 
        {
            PopulationGain = Convert.ToInt32(dictValue);
        }
        else
        {
            // Log error, but safe
        }

        // Only a List<object> is accepted; any other type leaves UnitNames unchanged.
        if (dict.TryGetValue("UnitNames", out dictValue) && dictValue is List<object>)
        {
            // Each element is cast to string, so a non-string element throws InvalidCastException;
            // null elements pass through as null.
            UnitNames = (dictValue as List<object>).ConvertAll<string>(delegate(object obj) { return (string)obj; } );
        }
        else
        {
            // Log error, but safe
        }
    }
}

}
