/*
 * Holds one spell's settings, read from a dictionary of short keys, together with its per-level
 * definitions. The constructor creates the empty level list and then deserializes.
 * SpellTemplateModel later adds levels through AddLevelDefinition, which links each one back to
 * this template. The Find methods pick a level definition by exact level, lowest level, or highest
 * level within a cap.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorviVia {
  public class SpellTemplate
  {
    private bool mBoostable;
    private bool mAmmunitionUnlimited;
    private string mUiAssetId = string.Empty;
    private string mName;
    private string mRequiredBuildingName = string.Empty;
    private List<string> mAssociatedBuildingNames;
    /// <summary>
    /// Stays -1 unless it is set from outside after construction.
    /// </summary>
    private int mReqBuildingMinTownHallLevel = -1;
    private SpellDefinition.ModeAvailability mAvailableMode = SpellDefinition.ModeAvailability.All;
    private List<SpellDefinition> mSpellDefinitions;
    private SpellDefinition.Targeting mTargeting;
    private SpellDefinition.ReloadType mReloadType;
    private string mSpawnedBuildingName = string.Empty;
    private string mSpawnedUnitName = string.Empty;
    
    public SpellTemplate (Dictionary<string, object> definition)
    {
      SpellDefinitions = new List<SpellDefinition> ();
      Deserialize (definition);
    }
    
    private void Deserialize (Dictionary<string, object> definition)
    {
      object outputObj = null;
      // Every key is optional; a missing key leaves its field at the initializer or default value.
      if (definition.TryGetValue ("name", out outputObj)) {
        Name = System.Convert.ToString (outputObj);
      }
      
      if (definition.TryGetValue ("mode", out outputObj)) {
        string mode = System.Convert.ToString (outputObj);
        // Codes other than d, r, a and s leave the mode at All.
        switch (mode) {
        case "d":
          AvailableMode = SpellDefinition.ModeAvailability.Defense;
          break;
        case "r":
          AvailableMode = SpellDefinition.ModeAvailability.Raid;
          break;
        case "a":
          AvailableMode = SpellDefinition.ModeAvailability.All;
          break;
        case "s":
          AvailableMode = SpellDefinition.ModeAvailability.Special;
          break;
        }
      }
      
      if (definition.TryGetValue ("trg", out outputObj)) {
        string targeting = System.Convert.ToString (outputObj);
        // Any code other than g or u leaves targeting at its default.
        switch (targeting) {
        case "g":
          TargetingType = SpellDefinition.Targeting.GroundTargeted;
          break;
        case "u":
          TargetingType = SpellDefinition.Targeting.Untargeted;
          break;
        }
      }
      
      if (definition.TryGetValue ("assetId", out outputObj)) {
        UiAssetId = System.Convert.ToString (outputObj);
      }
      
      if (definition.TryGetValue ("reqb", out outputObj)) {
        RequiredBuildingName = System.Convert.ToString (outputObj);
      }
      
      if (definition.TryGetValue ("assb", out outputObj)) {
        // Split does not trim, so "a, b" gives "a" and " b", and an empty string gives one empty
        // entry. Without the key the list is empty rather than null.
        string[] associatedBuildings = System.Convert.ToString (outputObj).Split (',');
        mAssociatedBuildingNames = new List<string> (associatedBuildings);
      } else {
        mAssociatedBuildingNames = new List<string> ();
      }
      
      if (definition.TryGetValue ("bstabl", out outputObj)) {
        // Any non-zero integer counts as true, e.g. 2 gives true and 0 gives false; the amounl key
        // below is read as a boolean instead.
        IsBoostable = !(System.Convert.ToInt32 (outputObj) == 0);
      }
      
      if (definition.TryGetValue ("amounl", out outputObj)) {
        IsAmmunitionUnlimited = System.Convert.ToBoolean (outputObj);
      }
      
      if (definition.TryGetValue ("rldtp", out outputObj)) {
        string reloading = System.Convert.ToString (outputObj);
        // Unrecognized reload codes leave the type unchanged.
        switch (reloading) {
        case "n":
          ReloadingType = SpellDefinition.ReloadType.None;
          break;
        case "c":
          ReloadingType = SpellDefinition.ReloadType.Constant;
          break;
        case "s":
          ReloadingType = SpellDefinition.ReloadType.EmptySingle;
          break;
        case "f":
          ReloadingType = SpellDefinition.ReloadType.EmptyFill;
          break;
        }
      }
      
      if (definition.TryGetValue ("bldn", out outputObj)) {
        SpawnedBuildingName = System.Convert.ToString (outputObj);
      }
      
      if (definition.TryGetValue ("unitn", out outputObj)) {
        SpawnedUnitName = System.Convert.ToString (outputObj);
      }
    }
    
    public void AddLevelDefinition (SpellDefinition definition)
    {
      // The back link lets a definition reach its template; levels are not checked for duplicates
      // here.
      definition.Template = this;
      mSpellDefinitions.Add (definition);
    }
    
    public SpellDefinition FindDefinitionByLevel (int level)
    {
      SpellDefinition definition = null;
      // The loop does not stop at a match, so with duplicate levels the last one added wins; the
      // result is null if no level matches.
      foreach (SpellDefinition d in mSpellDefinitions) {
        if (d.Level == level) {
          definition = d;
        }
      }
      
      return definition;
    }
    
    public SpellDefinition FindLowestLevelDefinition ()
    {
      int lowest = int.MaxValue;
      SpellDefinition lowestDefinition = null;
      foreach (SpellDefinition d in mSpellDefinitions) {
        // Strict less-than keeps the first of equal lowest levels, and an empty list returns null.
        if (d.Level < lowest) {
          lowestDefinition = d;
          lowest = d.Level;
        }
      }
      
      return lowestDefinition;
    }
    
    public SpellDefinition FindHighestLevelDefinitionUpTo (int maxLevel)
    {
      int highest = -1;
      SpellDefinition highestDefinition = null;
      foreach (SpellDefinition d in mSpellDefinitions) {
        // Starting at -1 means negative levels are never chosen. With levels 1, 3 and 5 and a
        // maxLevel of 4 the result is level 3; with a maxLevel of 0 it is null.
        if (d.Level > highest && d.Level <= maxLevel) {
          highestDefinition = d;
          highest = d.Level;
        }
      }
      
      return highestDefinition;
    }
    
    public List<SpellDefinition> SpellDefinitions {
      get { return mSpellDefinitions; }
      // Replacing the list swaps the storage that AddLevelDefinition appends to.
      set { mSpellDefinitions = value; }
    }
    
    public string Name {
      get { return mName; }
      set { mName = value; }
    }
    
    public string UiAssetId {
      get { return mUiAssetId; }
      set { mUiAssetId = value; }
    }
    
    public string RequiredBuildingName {
      get { return mRequiredBuildingName; }
      set { mRequiredBuildingName = value; }
    }
    
    public List<string> AssociatedBuildingNames {
      get{ return mAssociatedBuildingNames;}
      set{ mAssociatedBuildingNames = value;}
    }
    
    public SpellDefinition.ModeAvailability AvailableMode {
      get { return mAvailableMode; }
      set { mAvailableMode = value; }
    }
    
    public bool IsBoostable {
      get { return mBoostable; }
      set { mBoostable = value; }
    }
    
    public bool IsAmmunitionUnlimited {
      get { return mAmmunitionUnlimited; }
      set { mAmmunitionUnlimited = value; }
    }
    
    public int ReqBuildingMinTownHallLevel {
      get { return mReqBuildingMinTownHallLevel; }
      set { mReqBuildingMinTownHallLevel = value; }
    }
    
    public SpellDefinition.Targeting TargetingType {
      get { return mTargeting; }
      set { mTargeting = value; }
    }
    
    public SpellDefinition.ReloadType ReloadingType {
      get { return mReloadType; }
      set { mReloadType = value; }
    }
    
    public string SpawnedBuildingName {
      get { return mSpawnedBuildingName; }
      set { mSpawnedBuildingName = value; }
    }
    
    public string SpawnedUnitName {
      get { return mSpawnedUnitName; }
      set { mSpawnedUnitName = value; }
    }
  }
}
