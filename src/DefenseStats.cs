/*
 * Collects the outcome of a finished defense: plain counters the caller sets, plus four lists of
 * unit definitions the caller fills. The derived properties recount those lists on every read.
 * Survivor tallies sort rescued and killed units by resource capacity or by the name "Sniper", and
 * the earned totals sum capacities over rescued units only. Nothing is cached, so every result
 * matches the lists' current contents.
 */
using System.Collections.Generic;

// Stats for a defense the player succeeds in, or is defeated by, after that defense is finished.
public class DefenseStats
{
    public DefenseStats()
    {
        // A new instance reports a won defense with zero counts until the caller sets otherwise.
        DefenseWon = true;
        NumTotalSurvivors = 0;
        NewTotalPopulation = 0;
        NumZombiesKilled = 0;
        NumZombiesSucceeded = 0;
        // The lists start empty and their setters are private, so they are never swapped out.
        // Callers add to these same instances, and every derived property sees those additions.
        RescuedUnits = new List<EntityDefinition>();
        KilledUnits = new List<EntityDefinition>();
        SpawnedZombies = new List<EntityDefinition>();
        KilledZombies = new List<EntityDefinition>();
    }

    public bool DefenseWon { get; set; }
    public int NumTotalSurvivors { get; set; }
    public int NewTotalPopulation { get; set; }
    public int NumZombiesKilled { get; set; }
    public int NumZombiesSucceeded { get; set; }

    public List<EntityDefinition> RescuedUnits { get; private set; }
    public List<EntityDefinition> KilledUnits { get; private set; }
    public List<EntityDefinition> SpawnedZombies { get; private set; }
    public List<EntityDefinition> KilledZombies { get; private set; }


    public int NumRescuedSurvivors
    {
        get { return RescuedUnits.Count; }
    }
    public int NumKilledSurvivors
    {
        get { return KilledUnits.Count; }
    }

    /// <summary>
    /// A unit counts as an ammo trader when its ammo capacity is above zero, whatever else it
    /// carries. A unit with both ammo and steel capacity is counted here and also in
    /// SteelTradersSurvived.
    /// </summary>
    public int AmmoTradersSurvived
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in RescuedUnits)
            {
                if (def.ResourceCapacity[ResourceType.Ammo] > 0)
                {
                    count++;
                }
            }
            return count;
        }
    }
    public int AmmoTradersKilled
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in KilledUnits)
            {
                if (def.ResourceCapacity[ResourceType.Ammo] > 0)
                {
                    count++;
                }
            }
            return count;
        }
    }
    /// <summary>
    /// Sums ammo capacity over rescued units only; killed units add nothing. For rescued units with
    /// ammo capacities 50, 0 and 20, this returns 70, while AmmoTradersSurvived returns 2.
    /// </summary>
    public int AmmoEarned
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in RescuedUnits)
            {
                count += def.ResourceCapacity[ResourceType.Ammo];
            }
            return count;
        }
    }

    public int SteelTradersSurvived
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in RescuedUnits)
            {
                if (def.ResourceCapacity[ResourceType.Steel] > 0)
                {
                    count++;
                }
            }
            return count;
        }
    }
    public int SteelTradersKilled
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in KilledUnits)
            {
                if (def.ResourceCapacity[ResourceType.Steel] > 0)
                {
                    count++;
                }
            }
            return count;
        }
    }
    public int SteelEarned
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in RescuedUnits)
            {
                count += def.ResourceCapacity[ResourceType.Steel];
            }
            return count;
        }
    }

    /// <summary>
    /// Oil barons are picked by a premium currency capacity above zero, not by name.
    /// </summary>
    public int OilBaronsSurvived
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in RescuedUnits)
            {
                if (def.PremiumCurrencyCapacity > 0)
                {
                    count++;
                }
            }
            return count;
        }
    }
    public int OilBaronsKilled
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in KilledUnits)
            {
                if (def.PremiumCurrencyCapacity > 0)
                {
                    count++;
                }
            }
            return count;
        }
    }
    public int PremiumCurrencyEarned
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in RescuedUnits)
            {
                count += def.PremiumCurrencyCapacity;
            }
            return count;
        }
    }
    /// <summary>
    /// Matches by name alone, so a unit named "Sniper" that also has resource capacity is counted
    /// both here and in the matching trader tally.
    /// </summary>
    public int SnipersSurvived
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in RescuedUnits)
            {
                if (def.Name.CompareTo("Sniper") == 0)
                {
                    count++;
                }
            }
            return count;
        }
    }
    public int SnipersKilled
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in KilledUnits)
            {
                if (def.Name.CompareTo("Sniper") == 0)
                {
                    count++;
                }
            }
            return count;
        }
    }
    /// <summary>
    /// Civilians are the remainder: rescued units with no ammo, steel or premium capacity and a
    /// name other than "Sniper". A unit that counts as a civilian therefore never counts as any
    /// other kind.
    /// </summary>
    public int CiviliansSurvived
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in RescuedUnits)
            {
                if ((def.ResourceCapacity[ResourceType.Ammo] <= 0)
                        && (def.ResourceCapacity[ResourceType.Steel] <= 0)
                        && (def.PremiumCurrencyCapacity <= 0)
                        && (def.Name.CompareTo("Sniper") != 0))
                {
                    count++;
                }
            }
            return count;
        }
    }
    /// <summary>
    /// Uses the same four tests as CiviliansSurvived, applied to killed units.
    /// </summary>
    public int CiviliansKilled
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in KilledUnits)
            {
                if ((def.ResourceCapacity[ResourceType.Ammo] <= 0)
                        && (def.ResourceCapacity[ResourceType.Steel] <= 0)
                        && (def.PremiumCurrencyCapacity <= 0)
                        && (def.Name.CompareTo("Sniper") != 0))
                {
                    count++;
                }
            }
            return count;
        }
    }
    /// <summary>
    /// Adds each rescued unit's PopulationSupport; killed units do not lower it.
    /// </summary>
    public int PopulationGain
    {
        get
        {
            int count = 0;
            foreach (EntityDefinition def in RescuedUnits)
            {
                count += def.PopulationSupport;
            }
            return count;
        }
    }
}
