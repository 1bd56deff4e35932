/*
 * Holds one mission's configuration and fills it from a parsed key-value dictionary in
 * Deserialize. Each key is optional, and an absent key leaves its property at its previous value.
 * The exceptions are the prerequisite list, the indicator list and the resource cost, which are
 * rebuilt on every call. Survivor entries are turned into normalized reward shares for ammo, steel
 * and population.
 */
using System;
using System.Collections.Generic;

public class MissionInfo
{
    /// <summary>
    /// These prefixes are joined with the "StringSuffx" value to form localization keys: a suffix
    /// "X" gives "TXT_MISSION_TITLE_X" and "TXT_MISSION_DESCR_X".
    /// </summary>
    private static readonly string TITLE_PREFIX = "TXT_MISSION_TITLE_";
    private static readonly string DESC_PREFIX = "TXT_MISSION_DESCR_";

    public ResourceCount CostResourceCount { get; set; }
    public int Id { get; set; }
    public List<int> Prerequisites { get; set; }

    public string LocName { get; set; }
    public string LocDesc { get; set; }

    public int StaminaCost { get; set; }
    public int CooldownPeriod { get; set; }
    public string UiAssetId { get; set; }

    public int RiskValue { get; set; }
    public int OverallPotentialRewardValue { get; set; }

    public float AmmoPotential { get; set; }
    public float SteelPotential { get; set; }
    public float PopulationPotential { get; set; }

    public int BunkerLevel { get; set; }

    public List<string> IndicatorUnitNames { get; set; }

    public void Deserialize(Dictionary<string, object> missionDictionary)
    {
        // Mission Id
        object val = null;
        if (missionDictionary.TryGetValue("Id", out val))
        {
            // Convert.ToInt32 accepts boxed numbers or numeric strings, and rounds a floating
            // value to the nearest integer, with ties going to the even one.
            Id = Convert.ToInt32(val);
        }

        // Level of Bunker that can fight this defense.
        if (missionDictionary.TryGetValue("Bunker", out val))
        {
            BunkerLevel = Convert.ToInt32(val);
        }

        // Mission Prerequisites List.
        Prerequisites = new List<int>();
        if (missionDictionary.TryGetValue("Prerequisites", out val))
        {
            // Prerequisites are read only when the value is a List<object>; anything else leaves
            // the list empty.
            List<object> prereqList = val as List<object>;
            if (prereqList != null)
            {
                foreach (object prereq in prereqList)
                {
                    Prerequisites.Add(Convert.ToInt32(prereq));
                }
            }
        }

        // List of Unit types that will be indicating in mission 
        IndicatorUnitNames = new List<string>();
        if (missionDictionary.TryGetValue("Zombies", out val))
        {
            List<object> zombieList = val as List<object>;
            if (zombieList != null)
            {
                foreach (object zombie in zombieList)
                {
                    object ind = null;
                    Dictionary<string, object> zombieInfo = zombie as Dictionary<string, object>;
                    // Only entries with a true "Ind" that also carry a "Name" become indicator
                    // names; all others are skipped.
                    if (zombieInfo.TryGetValue("Ind", out ind) && Convert.ToBoolean(ind))
                    {
                        object nameString = null;
                        if (zombieInfo.TryGetValue("Name", out nameString))
                        {
                            IndicatorUnitNames.Add(Convert.ToString(nameString));
                        }
                    }
                }
            }
        }

        // Asset Id
        if (missionDictionary.TryGetValue("Asset", out val))
        {
            UiAssetId = Convert.ToString(val);
        }

        // Title/Description
        if (missionDictionary.TryGetValue("StringSuffx", out val))
        {
            string locSuffix = Convert.ToString(val);
            LocName = TITLE_PREFIX + locSuffix;
            LocDesc = DESC_PREFIX + locSuffix;
        }


        // Stam Cost
        if (missionDictionary.TryGetValue("StaminaCost", out val))
        {
            this.StaminaCost = Convert.ToInt32(val);
        }

        // CooldownPeriod (convert to seconds on device)
        if (missionDictionary.TryGetValue("CooldownPeriod", out val))
        {
            // The stored value is multiplied by 60, so 5 becomes 300.
            this.CooldownPeriod = Convert.ToInt32(val) * 60;
        }

        // Costs of mission as a ResourceCount
        int ammoCost = 0, steelCost = 0;
        if (missionDictionary.TryGetValue("CostA", out val))
        {
            ammoCost = Convert.ToInt32(val);
        }
        if (missionDictionary.TryGetValue("CostS", out val))
        {
            steelCost = Convert.ToInt32(val);
        }
        // A missing cost key counts as zero, so a mission without costs gets ResourceCount(0, 0).
        this.CostResourceCount = new ResourceCount(ammoCost, steelCost);

        // Potential Rewards
        float totalPossibleRewardWeight = 0;
        // Two passes are made: the first sums the Probability weights, and the second divides each
        // entry's weight by that total, so the shares of weighted entries add up to 1.
        if (missionDictionary.TryGetValue("Survivors", out val))
        {
            List<object> survivorsList = val as List<object>;
            object probabilityVal = null;
            // PopulationPotential is reset here because the default branch below adds to it;
            // AmmoPotential and SteelPotential are not reset.
            PopulationPotential = 0;
            foreach (object surv in survivorsList)
            {
                Dictionary<string, object> survObject = surv as Dictionary<string, object>;
                if (survObject.TryGetValue("Probability", out probabilityVal))
               {
                    totalPossibleRewardWeight += Convert.ToSingle(probabilityVal);
                }
            }
            // When the total weight is zero, no share is set, which avoids dividing by zero.
            if (totalPossibleRewardWeight > 0)
            {
                foreach (object surv in survivorsList)
                {
                    Dictionary<string, object> survObject = surv as Dictionary<string, object>;
                    if (survObject.TryGetValue("Name", out val))
                    {
                        float thisRewardProbability = 0;
                        // An entry without a Probability gets a share of 0 but still goes through
                        // the switch.
                        if (survObject.TryGetValue("Probability", out probabilityVal))
                        {
                            thisRewardProbability = Convert.ToSingle(probabilityVal) / totalPossibleRewardWeight;
                        }
                        
                        string rewardName = val.ToString();
                        // With AmmoGuy at 2, SteelGuy at 1 and one other name at 1, the total is
                        // 4, giving AmmoPotential 0.5, SteelPotential 0.25 and PopulationPotential
                        // 0.25. The ammo and steel names assign their share rather than adding it,
                        // so when both AmmoGuy and SuperAmmoGuy appear, the later entry's share is
                        // the one kept. Every other name adds to PopulationPotential.
                        switch (rewardName)
                        {
                            case "AmmoGuy":
                                AmmoPotential = thisRewardProbability;
                                break;
                            case "SuperAmmoGuy":
                                AmmoPotential = thisRewardProbability;
                                break;
                            case "SteelGuy":
                                SteelPotential = thisRewardProbability;
                                break;
                            case "SuperSteelGuy":
                                SteelPotential = thisRewardProbability;
                                break;
                            default:
                                PopulationPotential = PopulationPotential + thisRewardProbability;
                                break;
                        }
                    }
                }
            }

        }
    }
}
