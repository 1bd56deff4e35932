/*
 * Places barricade buildings on grid cells in a diamond around a point. This happens either when
 * the spell is cast at a world position, or through the static StandaloneCast with an explicit
 * level and radius. Both paths floor the centre cell and walk the same diamond loop. Each cell
 * goes to TryToAddBarricade, which adds a building only where placement is allowed.
 */
using UnityEngine;

namespace TorviVia {
  public class BarricadeSpell : Spell
  {
    private World mWorld;
    private BuildingFactory mFactory;
    
    public BarricadeSpell (World world, SpellTemplate template, int highestBuildingLevel) : base (template, highestBuildingLevel)
    {
      mWorld = world;
      mFactory = GameObject.Find ("BuildingFactory").GetComponent<BuildingFactory> ();
    }
    
    /// <summary>
    /// Untargeted casting returns false without calling base.Cast.
    /// </summary>
    public override bool Cast ()
    {
      // stop here if not on a valid cell
      return false;
    }
    
    public override bool Cast (Vector3 worldPosition)
    {
      base.Cast (worldPosition);
      
      BuildingTemplate template = BuildingTemplateModel.Instance().GetTemplateByName (mSpellTemplate.SpawnedBuildingName);
      BuildingDefinition barricadeDefinition = template.FindDefinitionByLevel (HighestAvailableSpellLevelDefinition.SpawnedBuildingLevel);
      
      Vector2 epicenter = mWorld.WorldToGridPosition (worldPosition);
      // Flooring snaps a fractional grid position to the cell that contains it, e.g. (4.7, -0.2)
      // becomes (4, -1), so the integer offsets below land on whole cells.
      epicenter.x = Mathf.Floor (epicenter.x);
      epicenter.y = Mathf.Floor (epicenter.y);
      
      // The radius is floored to whole cells, and column i holds 2(r-|i|)+1 cells, which gives
      // every cell within Manhattan distance r: a radius of 2.7 becomes 2 and yields 1+3+5+3+1 =
      // 13 cells.
      int cellReach = Mathf.FloorToInt (HighestAvailableSpellLevelDefinition.Radius);
      for (int i = -cellReach; i <= cellReach; ++i) {
        int cellReachForColumn = cellReach - Mathf.Abs (i);
        
        for (int j = -cellReachForColumn; j <= cellReachForColumn; ++j) {
          TryToAddBarricade (mWorld, new Vector2 (epicenter.x + i, epicenter.y + j), barricadeDefinition);
        }
      }

      return true;
    }
    
    public static void StandaloneCast (World world, Vector2 cell, int level, int radius = 1)
    {
	  cell.x = Mathf.Floor (cell.x);
	  cell.y = Mathf.Floor (cell.y);
      
      BuildingTemplate template = BuildingTemplateModel.Instance ().GetTemplateByName ("SpellBarricade");
      BuildingDefinition barricadeDefinition = template.FindDefinitionByLevel (level);

      // fall back to the highest defined level
      if (barricadeDefinition == null) {
        barricadeDefinition = template.FindDefinitionForMaxLevel ();
      }
	  
      // The default radius of 1 covers 5 cells: the centre and its four orthogonal neighbours.
      for (int i = -radius; i <= radius; ++i) {
		int cellReachForColumn = radius - Mathf.Abs (i);
		
		for (int j = -cellReachForColumn; j <= cellReachForColumn; ++j) {
          TryToAddBarricade (world, new Vector2 (cell.x + i, cell.y + j), barricadeDefinition);
		}
	  }
	}
    
    private static void TryToAddBarricade (World world, Vector2 location, BuildingDefinition definition)
    {
      // validate constraints
      if (world.BuildingList.CanPlaceBuilding (location, definition, null)) {
        // Only cells that pass the placement check get a building; the rest, such as occupied
        // cells, are skipped silently, so a cast can place fewer barricades than the diamond
        // holds.
        BuildingBase building = world.BuildingFactory.CreateSpellBuilding (definition, location, EntityGroup.Build);
        world.BuildingList.AddBuilding (building);
      }
    }
  }
}
