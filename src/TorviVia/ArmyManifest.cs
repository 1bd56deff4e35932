/*
 * Tracks an army as a map from unit type name to a mutable UnitCount that holds a level and a
 * count. It can add, remove, set, diff and serialize those entries. AddUnits, a successful
 * RemoveUnits and a count-changing SetUnits raise OnUnitCountUpdated with the affected UnitCount,
 * so a UI can follow the counts. SetLevel, RemoveUnitType, RemoveFromArmy, ClearEmptyUnitTypes and
 * Clear change state without raising it. GetCountForUnit, UnitCounts and the sorted lists hand out
 * the stored UnitCount objects, so changing them changes this manifest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
    public class ArmyManifest
    {
        public delegate void UnitCountUpdate(UnitCount newUnitCount);
        public event UnitCountUpdate OnUnitCountUpdated;

        private Dictionary<string, UnitCount> mUnitCounts;

        /// <summary>
        /// Retrieve a Dictionary of unit names and their levels and counts.
        /// Only includes unit types that have more than zero available.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serializedData = new Dictionary<string, object>();

            foreach ( KeyValuePair<string,UnitCount> unit in mUnitCounts)
            {
                string unitName = unit.Key;
                int unitLevel = unit.Value.Level;
                int unitCount = unit.Value.Count;

                // Entries with a count of zero or less are left out, so a serialize and reload
                // round trip drops depleted types.
                if (unitCount > 0 && !serializedData.ContainsKey(unitName))
                {
                    Dictionary<string, object> serializedUnit = new Dictionary<string, object>();
                    // The level becomes the key string and the count its value, so 3 Archers at
                    // level 2 become "Archer": { "2": 3 }.
                    serializedUnit[unitLevel.ToString()] = unitCount;
                    serializedData.Add(unitName, serializedUnit);
                }
            }

            return serializedData;
        }

        public ArmyManifest(Dictionary<string, UnitCount> unitCounts)
        {
            // The dictionary is stored as given, not copied, so the caller and this manifest share
            // one map.
            mUnitCounts = unitCounts;
        }

        public ArmyManifest()
        {
            mUnitCounts = new Dictionary<string,UnitCount>();
        }

        /// <summary>
        /// Reverses Serialize, and a null input gives an empty manifest. Each unit value must be a
        /// Dictionary&lt;string, object&gt;, or the cast throws. Level keys go through
        /// Convert.ToInt32, so a non-numeric key throws FormatException.
        /// </summary>
        public static ArmyManifest CreateFromSerializedData(Dictionary<string, object> jsonData)
        {
            Dictionary<string, UnitCount> unitCounts = new Dictionary<string,UnitCount>();

            if (jsonData != null)
            {
                foreach (KeyValuePair<string, object> unit in jsonData)
                {
                    UnitCount count = new UnitCount(unit.Key);


                    Dictionary<string, object> unitData = (Dictionary<string, object>)unit.Value;

                    foreach ( KeyValuePair<string, object> kvp in unitData)
                    {
                        // If a unit holds several level entries, each one overwrites the last and
                        // only the last enumerated survives. An empty entry leaves Level and Count
                        // as the UnitCount constructor set them.
                        count.Level = System.Convert.ToInt32(kvp.Key);
                        count.Count = System.Convert.ToInt32(kvp.Value);
                    }

                    unitCounts.Add(unit.Key, count);
                    
                }
            }

            return new ArmyManifest(unitCounts);
        }

        /// <summary>
        /// Each UnitCount is rebuilt, so counts in the copy change independently of this manifest.
        /// The copy starts with no OnUnitCountUpdated subscribers.
        /// </summary>
        public ArmyManifest Clone()
        {
            Dictionary<string, UnitCount> newUnitCounts = new Dictionary<string,UnitCount>(mUnitCounts.Count);

            foreach (KeyValuePair<string, UnitCount> kvp in mUnitCounts)
            {
                UnitCount count = kvp.Value;
                newUnitCounts[kvp.Key] = new UnitCount(count.UnitType, count.Level, count.Count);
            }

            return new ArmyManifest(newUnitCounts);
        }

        public UnitCount GetCountForUnit ( string unitType )
        {
            if (mUnitCounts.ContainsKey(unitType))
            {
                // Returns the stored object itself, or null for an unknown type.
                return mUnitCounts[unitType];
            }

            return null;
        }

        public int GetTotalUnitsByName(string unitType)
        {
            int count = 0;
            if (mUnitCounts.ContainsKey(unitType))
            {
                // Unknown types count as 0.
                count = mUnitCounts[unitType].Count;
            }

            return count;
        }

        public int TotalUnitCount
        {
            get
            {
                int count = 0;
                foreach(UnitCount unitCount in mUnitCounts.Values)
                {
                    // Every count is summed, including zero and any below zero.
                    count += unitCount.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// The level argument only applies when the type is new; an existing entry keeps its level.
        /// For an existing Archer entry at level 2 with 5 units, AddUnits("Archer", 3, 4) leaves
        /// level 2 with 8 units. The event fires even when number is 0.
        /// </summary>
        public void AddUnits(string unitType, int number, int level = 1)
        {
            UnitCount currentCount;
            if (mUnitCounts.ContainsKey(unitType))
            {
                currentCount = mUnitCounts[unitType];
            }
            else
            {
                currentCount = new UnitCount(unitType);
                currentCount.Level = level;
                mUnitCounts[unitType] = currentCount;
            }

            currentCount.Count += number;

            if (null != OnUnitCountUpdated)
            {
                OnUnitCountUpdated(currentCount);
            }
        }

        public void AddUnits(UnitCount unitCount)
        {
            AddUnits(unitCount.UnitType, unitCount.Count, unitCount.Level);
        }

        /// <summary>
        /// Merges every entry of otherArmy through the single-entry overload, so the event fires
        /// once per type.
        /// </summary>
        public void AddUnits(ArmyManifest otherArmy)
        {
            foreach (KeyValuePair<string, UnitCount> kvp in otherArmy.UnitCounts)
            {
                AddUnits(kvp.Value);
            }
        }

        /// <summary>
        /// Succeeds whenever the current count is above zero, even when number is larger, so 2
        /// minus 5 leaves -3. Returns false for an unknown type or for a count at or below zero.
        /// </summary>
        public bool RemoveUnits ( string unitType, int number )
        {
            if (mUnitCounts.ContainsKey(unitType))
            {
                UnitCount currentCount = mUnitCounts[unitType];
                if (currentCount.Count > 0)
                {
                    currentCount.Count -= number;

                    if (null != OnUnitCountUpdated)
                    {
                        OnUnitCountUpdated(currentCount);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The level is always overwritten, but the event fires only when the count changes, so a
        /// change of level alone raises nothing.
        /// </summary>
        public void SetUnits(string unitType, int level, int number)
        {
            UnitCount currentCount;
            if (mUnitCounts.ContainsKey(unitType))
            {
                currentCount = mUnitCounts[unitType];
            }
            else
            {
                currentCount = new UnitCount(unitType);
                mUnitCounts[unitType] = currentCount;
            }

            currentCount.Level = level;
            if (currentCount.Count != number)
            {
                currentCount.Count = number;

                if (null != OnUnitCountUpdated)
                {
                    OnUnitCountUpdated(currentCount);
                }
            }
        }

        public void RemoveUnitType(string unitType)
        {
            if (mUnitCounts.ContainsKey(unitType))
            {
                // No event is raised for the removed type.
                mUnitCounts.Remove(unitType);
            }
        }

        public void SetLevel(string unitType, int level)
        {
            if (mUnitCounts.ContainsKey(unitType))
            {
                mUnitCounts[unitType].Level = level;
            }
        }

        /// <summary>
        /// Returns what original has beyond this manifest. For each type in original, the result
        /// holds the shortfall of this count below the original count, or the whole original entry
        /// when this manifest lacks the type. Types only in this manifest, or where this count is
        /// equal or higher, are left out. Original 10 Archers against 4 here gives 6.
        /// </summary>
        public ArmyManifest GetDifferenceFrom(ArmyManifest original)
        {
            Dictionary<string, UnitCount> differenceCounts = new Dictionary<string, UnitCount>();

            // Compare the original values with those present in this manifest and calculate the difference
            foreach (KeyValuePair<string, UnitCount> kvp in original.mUnitCounts)
            {
                if (mUnitCounts.ContainsKey(kvp.Key))
                {
                    UnitCount thisEntry = mUnitCounts[kvp.Key];
                    int diff = kvp.Value.Count - thisEntry.Count;
                    if (diff > 0)
                    {
                        // A shortfall entry takes this manifest's level, not original's.
                        differenceCounts[kvp.Key] = new UnitCount(kvp.Key, thisEntry.Level, diff);
                    }
                }
                else
                {
                    differenceCounts[kvp.Key] = new UnitCount(kvp.Key, kvp.Value.Level, kvp.Value.Count);
                }
            }

            // Create a new Manifest from the difference data
            return new ArmyManifest(differenceCounts);
        }

        /// <summary>
        /// Subtracts each count in difference, clamped at zero, so 4 minus 6 leaves 0. Types
        /// missing here are skipped, and no event is raised.
        /// </summary>
        public void RemoveFromArmy(ArmyManifest difference)
        {
            foreach (KeyValuePair<string, UnitCount> kvp in difference.mUnitCounts)
            {
                if (mUnitCounts.ContainsKey(kvp.Key))
                {
                    int difference_number = mUnitCounts[kvp.Key].Count - kvp.Value.Count;
                    mUnitCounts[kvp.Key].Count = Mathf.Max(difference_number, 0);
                }
            }
        }

        public void ClearEmptyUnitTypes()
        {
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException. Only counts of exactly zero are removed, so
            // negative counts stay.
            List<string> unitsToRemove = new List<string>();

            // First find all unit types with a count of zero
            foreach (KeyValuePair<string, UnitCount> kvp in mUnitCounts)
            {
                if (kvp.Value.Count == 0)
                {
                    unitsToRemove.Add(kvp.Key);
                }
            }

            // Now loop through those unit types and remove them from the manifest
            foreach (string unitName in unitsToRemove)
            {
                RemoveUnitType(unitName);
            }

        }

        public Dictionary<string, UnitCount> UnitCounts
        {
            get
            {
                // This is the live dictionary, so callers that add or remove entries through it
                // bypass the event.
                return mUnitCounts;
            }
        }

        public void Clear()
        {
            // Clears the shared dictionary in place without raising the event, so any holder of
            // the same map sees it emptied.
            mUnitCounts.Clear();
        }

        /// <summary>
        /// Returns the unit counts, sorted by type.
        /// </summary>
        /// <param name="shouldIncludeDepletedTypes">if set to <c>true</c> should include depleted types.</param>
        /// <returns></returns>
        public List<UnitCount> GetUnitCountListSortedByType( bool shouldIncludeDepletedTypes = true )
        {
            List<UnitCount> sortedList = new List<UnitCount>(mUnitCounts.Count);

            if (mUnitCounts.Count > 0)
            {
                // The order comes from the template model's full sorted list. A type here with no
                // template of the same name never appears in the result.
                List<UnitTemplate> fullTemplateList = UnitTemplateModel.Instance().GetFullSortedTemplateList();

                foreach (UnitTemplate unitTemplate in fullTemplateList)
                {
                    if (mUnitCounts.ContainsKey(unitTemplate.Name))
                    {
                        // Depleted means a count of zero or less.
                        if (!shouldIncludeDepletedTypes && mUnitCounts[unitTemplate.Name].Count <= 0)
                        {
                            continue; 
                        }

                        sortedList.Add(mUnitCounts[unitTemplate.Name]);
                    }
                }
            }

            return sortedList;
        }

        /// <summary>
        /// Returns the unit counts, sorted by count (highest to lowest)
        /// </summary>
        /// <param name="shouldIncludeDepletedTypes">if set to <c>true</c> should include depleted types.</param>
        /// <returns></returns>
        public List<UnitCount> GetUnitCountListSortedByCount(bool shouldIncludeDepletedTypes = true)
        {
            List<UnitCount> sortedList = new List<UnitCount>(mUnitCounts.Count);

            if (mUnitCounts.Count > 0)
            {
                List<UnitTemplate> fullTemplateList = UnitTemplateModel.Instance().GetFullSortedTemplateList();
                foreach (KeyValuePair<string,UnitCount> kvp in mUnitCounts)
                {
                    if (shouldIncludeDepletedTypes || kvp.Value.Count > 0)
                    {
                        sortedList.Add(kvp.Value);
                    }
                }
            }

            // The order is whatever UnitCount's own comparison gives, and List.Sort throws
            // InvalidOperationException if UnitCount has none.
            sortedList.Sort();

            return sortedList;
        }
    }
}
