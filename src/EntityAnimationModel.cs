/*
 * Holds one shared registry of animation parameter definitions and animation sets, each keyed by
 * string and built from lists of parsed JSON maps. Parameters are parsed first, because each set's
 * constructor is handed the finished parameter dictionary. Lookups by set id fall back to the set
 * stored under DEFAULT_ANIMATION_SET_ID when the requested id is absent. Both dictionaries are
 * exposed directly through the properties at the end.
 */
using System.Collections.Generic;

internal class EntityAnimationModel {
	const string DEFAULT_ANIMATION_SET_ID = "udef";
	
	Dictionary<string, EntityAnimationParametersDefinition> mAnimationParameters 
	= new Dictionary<string, EntityAnimationParametersDefinition>();
	
	Dictionary<string, EntityAnimationSetDefinition> mAnimationSets 
	= new Dictionary<string, EntityAnimationSetDefinition>();
	
	#region Singleton
	/// <summary>
	/// The instance is created on the first call to Instance() and then kept in a static field.
	/// </summary>
	private EntityAnimationModel() {}
	static EntityAnimationModel mInstance = null;
	public static EntityAnimationModel Instance() {
		if (mInstance==null) {
			mInstance = new EntityAnimationModel();
		}
		return mInstance;
	}
	#endregion
	
	/// <summary>
	/// Creates the animation sets and animation parameters to be loaded in after the main model.
	/// </summary>
	public void ParseAnimationDefinitionsJson(
		List<object> animationParametersDefinitions, 
		List<object> animationSetDefinitions) {
		
		// Each dictionary is cleared on every call, so a parse replaces earlier data rather than
		// merging; a null list leaves its dictionary empty.
		mAnimationParameters.Clear();
		if(animationParametersDefinitions!=null)
		{
			foreach (object definition in animationParametersDefinitions) {
				// Entries that are not string-keyed maps are skipped. Dictionary.Add throws on a
				// repeated Name or a null one, which stops the rest of the parse.
				Dictionary<string,object> animationMap = definition as Dictionary<string,object>;
				if (animationMap != null) {
					EntityAnimationParametersDefinition tilingDefinition = new EntityAnimationParametersDefinition(animationMap);
					mAnimationParameters.Add(tilingDefinition.Name, tilingDefinition);
				}
			}
		}
		
		mAnimationSets.Clear();
		if(animationSetDefinitions!=null)
		{
			foreach (object definition in animationSetDefinitions) {
				Dictionary<string,object> animationSetMap = definition as Dictionary<string,object>;
				if (animationSetMap != null) {
					// Sets are built only after all parameters exist so each one sees the full
					// dictionary; a repeated Id throws the same way.
					EntityAnimationSetDefinition setDefinition = new EntityAnimationSetDefinition(animationSetMap, mAnimationParameters);
					mAnimationSets.Add(setDefinition.Id, setDefinition);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the animation set with the given id, or the default set when there is none.
	/// </summary>
	public EntityAnimationSetDefinition GetDefinitionById(string animationSetId)
	{
		// ContainsKey throws on a null id. Null is returned only when neither the requested set
		// nor the default set is loaded.
		if(mAnimationSets.ContainsKey(animationSetId))
		{
			return mAnimationSets[animationSetId];
		}
		if(mAnimationSets.ContainsKey(DEFAULT_ANIMATION_SET_ID))
		{
			return mAnimationSets[DEFAULT_ANIMATION_SET_ID];
		}
		return null;
	}
	
	public Dictionary<string, EntityAnimationParametersDefinition> EntityAnimationParameters { get{ return mAnimationParameters; } }
		
	public Dictionary<string, EntityAnimationSetDefinition> EntityAnimationSets { get{ return mAnimationSets; } }
}
