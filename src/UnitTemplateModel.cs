/*
 * Holds the shared table of unit templates keyed by unit name, filled from a parsed JSON list of
 * definitions, and builds filtered, ordered template lists. Parsing clears the table, builds a
 * UnitDefinition from each dictionary entry and appends it to the template of the same name,
 * creating that template on first sight. GetSortedTemplateList filters on each template's level-1
 * definition and orders the result with UnitTemplateComparer. The unfiltered list is cached on
 * first request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitTemplateModel
{
	private static UnitTemplateModel mInstance = null;
	
	private Dictionary<string, UnitTemplate> mTemplates = new Dictionary<string, UnitTemplate>();
	private List<UnitTemplate> mFullSortedTemplateList = null;

	private UnitTemplateModel()
	{
	}
	
	/// <summary>
	/// Created lazily on the first call; every caller then shares the one instance.
	/// </summary>
	public static UnitTemplateModel Instance()
	{
		if(mInstance == null){
			mInstance = new UnitTemplateModel();
		}
		return mInstance;
	}
	
	public void ParseUnitDefinitionsJson(List<object> definitions)
	{
		// Re-parsing replaces all templates. Entries that are not string-keyed dictionaries are
		// skipped, and a null list leaves the table empty.
		mTemplates.Clear();
		
        if (definitions != null) {
            foreach(object definition in definitions) {
                Dictionary<string, object> definitionDictionary;
                if ((definitionDictionary = definition as Dictionary<string, object>) != null) {
                    UnitDefinition slimDefinition = new UnitDefinition(definitionDictionary);
                    
                    UnitTemplate template = GetTemplateByName(slimDefinition.Name);
                    if(template == null){
                        template = new UnitTemplate(slimDefinition.Name);
                        mTemplates.Add(slimDefinition.Name, template);
                    }
                    template.UnitDefinitions.Add(slimDefinition);
                }
			}
		}
	}
    
    public UnitTemplate GetTemplateByName(string name)
    {
        UnitTemplate result = null;
        // TryGetValue leaves result null for an unknown name.
        mTemplates.TryGetValue(name, out result);
        return result;	
    }
	
    public List<UnitTemplate> GetSortedTemplateList(EntityType includeTypes = EntityType.All, EntityType excludeTypes = EntityType.None, 
    												bool userTrainableOnly = false, EntityType trainingLocation = EntityType.All)
    {
		List<UnitTemplate> sortedTemplates = new List<UnitTemplate>(Templates.Values.Count);
        foreach (UnitTemplate template in Templates.Values) {
			UnitDefinition definition = template.FindDefinitionByLevel(1);
			// The filters read only the level-1 definition. A TrainingLocation of 0 means no
			// location restriction; otherwise it must share at least one flag bit with
			// trainingLocation.
			if((definition.IsOfType(includeTypes)) && 
               (!definition.IsOfType(excludeTypes))) {
				if(!userTrainableOnly || definition.UserBuildable) {
					if((ulong)definition.TrainingLocation == 0 || ((definition.TrainingLocation & trainingLocation) != 0)) {
						sortedTemplates.Add(template);
					}
				}
			}
        }
        sortedTemplates.Sort(new UnitTemplateComparer());
        return sortedTemplates;
    }
    
	public List<UnitTemplate> GetFullSortedTemplateList() {
		if(mFullSortedTemplateList == null) {
			// Built on the first call with default filters and returned as-is afterwards.
			mFullSortedTemplateList = GetSortedTemplateList();
		}
		return mFullSortedTemplateList;
	}
	
	public Dictionary<string, UnitTemplate> Templates
	{
		get {
			return mTemplates;
		}
	}
}

/// <summary>
/// Orders templates by their level-1 definitions. Heroes come first, then lower LaboratoryLevel,
/// then Human before non-Human, then smaller HousingSpace, then lower primary build cost, and
/// finally name via String.Compare. For example, at the same laboratory level a Human with housing
/// 5 sorts before a non-Human with housing 1, because the Human test comes first. A null argument
/// on either side compares as equal.
/// </summary>
public class UnitTemplateComparer : IComparer<UnitTemplate>
{
    public UnitTemplateComparer() { }   

    public int Compare(UnitTemplate first, UnitTemplate second)
    {
        if (first != null && second != null) {
			UnitDefinition firstDef = first.FindDefinitionByLevel(1);
			UnitDefinition secondDef = second.FindDefinitionByLevel(1);
			
			//hero shouldn't be sorted
			if(!firstDef.IsOfType(EntityType.Hero) && secondDef.IsOfType(EntityType.Hero)) {
				return 1;
			}
			else if(firstDef.IsOfType(EntityType.Hero) && !secondDef.IsOfType(EntityType.Hero)) {
				return -1;
			}
			else if(firstDef.LaboratoryLevel > secondDef.LaboratoryLevel) {
				return 1;
			}
			else if(firstDef.LaboratoryLevel < secondDef.LaboratoryLevel) {
				return -1;
			}
			else if(firstDef.IsOfType(EntityType.Human) && !secondDef.IsOfType(EntityType.Human)) {
				return -1;
			}
			else if(!firstDef.IsOfType(EntityType.Human) && secondDef.IsOfType(EntityType.Human)) {
				return 1;
			}
			else if(firstDef.HousingSpace > secondDef.HousingSpace) {
				return 1;
			}
			else if(firstDef.HousingSpace < secondDef.HousingSpace) {
				return -1;
			}
			else if(firstDef.BuildCosts.PrimaryResourceCount > secondDef.BuildCosts.PrimaryResourceCount) {
				return 1;
			}
			else if(firstDef.BuildCosts.PrimaryResourceCount < secondDef.BuildCosts.PrimaryResourceCount) {
				return -1;
			}
			return String.Compare(firstDef.Name, secondDef.Name);
        }
        return 0;
    }
}
