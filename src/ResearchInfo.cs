/*
 * Holds one research in progress: the unit name, start time, duration in milliseconds, and the
 * definitions for the current and next level. Initialize clears the slot and then fills it from
 * the unit template, using the level the building has recorded for that unit. IsValid reports
 * whether a research is set.
 */
using UnityEngine;
using System;

public class ResearchInfo
{
    private int mResearchTime;
    private DateTime mResearchStartTime;
    private string mCurrentResearchUnit;
    private UnitDefinition mCurrentDefinition;
    private UnitDefinition mNewDefinition;

    public ResearchInfo() { Clear(); }

    public bool Initialize(ResearchBuilding building, string unitName)
    {
        return Initialize(building, unitName, ServerClock.Now);
    }

    public bool Initialize(ResearchBuilding building, string unitName, DateTime startTime)
    {
        Clear();
        UnitTemplate unitTemplate = UnitTemplateModel.Instance().GetTemplateByName(unitName);
        if (unitTemplate != null)
        {
            UnitDefinition unitDefinition = unitTemplate.FindDefinitionByLevel(building.GetUnitLevel(unitName));
            // Null when the unit is already at its top level, which leaves the fields cleared.
            UnitDefinition newUnitDefinition = unitTemplate.FindDefinitionByLevel(building.GetUnitLevel(unitName) + 1);
            if (newUnitDefinition != null)
            {
                mCurrentResearchUnit = unitName;
                mResearchStartTime = startTime;
                // Converts the definition's hours to milliseconds: 1.5 hours gives 5,400,000.
                mResearchTime = (int)(newUnitDefinition.ResearchTime * 60 * 60 * 1000); // convert hours to milliseconds
                mCurrentDefinition = unitDefinition;
                mNewDefinition = newUnitDefinition;
            }
        }

        // Returns whether the requested research was set up; a failed lookup leaves the slot cleared.
        return IsValid();
    }

    public void Clear()
    {
        mResearchTime = 0;
        // DateTime.MinValue marks an unset start time, which IsValid checks.
        mResearchStartTime = DateTime.MinValue;
        mCurrentResearchUnit = string.Empty;
        mCurrentDefinition = null;
        mNewDefinition = null;
    }

    /// <summary>
    /// Needs a next-level definition, a set start time and a positive duration. A next level with 0
    /// research hours is therefore invalid, and StartResearch clears it.
    /// </summary>
    public bool IsValid()
    {
        return (mNewDefinition != null &&
                mResearchStartTime != DateTime.MinValue &&
                mResearchTime > 0);
    }

// Public accessors
    public int ResearchTime { get { return mResearchTime; } }

    public DateTime ResearchStartTime { get { return mResearchStartTime; } }

    public string CurrentResearchUnit { get { return mCurrentResearchUnit; } }

    public UnitDefinition CurrentDefinition { get { return mCurrentDefinition; } }

    public UnitDefinition NewDefinition { get { return mNewDefinition; } }
}
