using System;
using System.Collections.Generic;

/// <summary>
/// This class is the model that holds the building templates while running
/// </summary>
public class BuildingTemplateModel
{
	// Member variables
	private Dictionary<string, BuildingTemplate> mTemplates = new Dictionary<string, BuildingTemplate> ();
	
	private BuildingTemplateModel () {
	}
	
	// Singleton instance
	private static BuildingTemplateModel mInstance = null;
	
	/// <summary>
	/// Created lazily and without any locking, so it assumes single-threaded access.
	/// </summary>
	public static BuildingTemplateModel Instance ()
	{
		if (mInstance == null) {
			mInstance = new BuildingTemplateModel ();
		}
		
		return mInstance;
	}
	
	/// <summary>
	/// Parses the building definitions json - for debug or final build.
	/// </summary>
	public void ParseBuildingDefinitionsJson (List<System.Object> definitions)
	{	
		// Clear the templates if we're reloading
		mTemplates.Clear();
		
		if (definitions != null) {			
			// Iterate over each building definition
			foreach (System.Object buildingDefinitionObj in definitions) {
				// Make sure that this item is a dictionary before doing anything
				Dictionary<string, System.Object> power = buildingDefinitionObj as Dictionary<string, System.Object>;
				
				// Entries that are not string-keyed dictionaries are skipped without any error.
				if (power != null) {
					// Create the building definition with the data we've got
					BuildingDefinition definition = new BuildingDefinition(power);					
					
					// Group the definition to a template
					BuildingTemplate template = GetTemplateByName(definition.Name);
					
					if (template == null) {
						template = new BuildingTemplate(definition.Name);
						
						mTemplates.Add(definition.Name, template);
					}
					
					template.BuildingDefinitions.Add(definition);
				}
			}
		}
	}
	
	/// <summary>
	/// Gets the building definition of the given name
	/// </summary>
	public BuildingTemplate GetTemplateByName(string name) {
		BuildingTemplate template = null;
		
		// The old name is tried only after an exact match fails. The name is mapped one step only,
		// with no chaining. A null name throws at TryGetValue.
		if (!mTemplates.TryGetValue(name, out template)) {
			// Backwards compatibility with older building names
			if (name == "Guard Tower") {
				name = "Machine Gun";
			}
			else if (name == "Barracks") {
				name = "Graveyard";
			}
			else if (name == "Builder Hut") {
				name = "Builder Trailer";
			}
			else if (name == "Weapons Lab") {
				name = "Pharmacy";
			}
			else if (name == "Army Camp") {
				name = "Motel";
			}
			
			mTemplates.TryGetValue(name, out template);
		}
		
		return template;
	}
	
	/// <summary>
	/// A read-only accessor for the templates dictionary
	/// </summary>
	public Dictionary<string, BuildingTemplate> Templates
	{
		get { return mTemplates; }
	}

}
