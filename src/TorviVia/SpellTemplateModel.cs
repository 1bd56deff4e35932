/*
 * Keeps one shared catalogue of spell templates keyed by name, rebuilt from parsed JSON.
 * ParseSpellDefinitionsJson builds each template, stamps its minimum town hall level from the
 * build-mode variables and adds its level definitions before storing it. Lookups go by template
 * name or by required building.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia {
  internal class SpellTemplateModel {
    private static SpellTemplateModel mInstance;
    private Dictionary<string, SpellTemplate> mTemplates = new Dictionary<string, SpellTemplate> ();
    
    private static string KEY_LEVELS = "lvls";
    
    private SpellTemplateModel ()
    {
    }
    
    public static SpellTemplateModel Instance ()
    {
      // The instance is created lazily on first access.
      if (mInstance == null) {
        mInstance = new SpellTemplateModel ();
      }
      
      return mInstance;
    }
    
    public void ParseSpellDefinitionsJson (List<object> definitions, BuildModeVariables buildModeVariables)
    {
      // Clearing first makes each parse replace the whole catalogue; a null list leaves it empty.
      mTemplates.Clear ();
        
      if (definitions != null) {
        foreach (object obj in definitions) {
          Dictionary<string, object> defJson = null;
          // Entries that are not dictionaries are skipped, and level entries below are treated the
          // same way.
          if ((defJson = obj as Dictionary<string, object>) != null) {
            SpellTemplate template = new SpellTemplate (defJson);
            template.ReqBuildingMinTownHallLevel = buildModeVariables.GetMinBunkerLevel (template.RequiredBuildingName);
            
            if (defJson.ContainsKey (KEY_LEVELS)) {
              List<object> levels = defJson [KEY_LEVELS] as List<object>;
              foreach (object levelObj in levels) {
                Dictionary<string, object> levelJson = levelObj as Dictionary<string, object>;
                if (levelJson != null) {
                  SpellDefinition def = new SpellDefinition (levelJson);
                  
                  template.AddLevelDefinition (def);
                }
              }
            }
            
            // mark: populate definition into collection
            mTemplates.Add (template.Name, template);
          }
        }
      }
    }
    
    public SpellTemplate GetTemplateByName (string name)
    {
      SpellTemplate result = null;
      mTemplates.TryGetValue (name, out result);
      
      return result;
    }
    
    public SpellTemplate GetTemplateForBuilding (string buildingName)
    {
      // Returns the first match in dictionary enumeration order, so when several templates require
      // the same building only one is ever returned.
      foreach (SpellTemplate template in Templates.Values) {
        if (template.RequiredBuildingName == buildingName) {
          return template;
        }
      }
      
      return null;
    }
    
    public Dictionary<string, SpellTemplate> Templates {
      get {
        return mTemplates;
      }
    }
  }
}
