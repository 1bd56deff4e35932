/*
 * A Unity component that turns a building name and level, or a ready definition, into a live game
 * object. It resolves the definition through BuildingTemplateModel, chooses a prefab by matching
 * the name, instantiates that prefab, and sets up the BuildingBase state, brain agents and sprite.
 * It then places the object under the World object. The public Create methods share the private
 * CreateBuilding pipeline and differ mainly in the construction state they stamp on the result; on
 * failure they log and return null. mWorld is only assigned in Start, so buildings should not be
 * created before this component's Start has run.
 */
using UnityEngine;
using System;
using TorviVia;

public class BuildingFactory : MonoBehaviour
{
    /////////////////////////////
    // Prefab inspector fields
    /////////////////////////////
    public GameObject BuildingTemplateObject;
    /// <summary>
    /// Prefabs assigned in the inspector; GetTemplateObject maps building names onto them, and
    /// BuildingTemplateObject is used for any name that matches no case.
    /// </summary>
    public GameObject BarracksTemplateObject;
    public GameObject WeaponsLabTemplateObject;
    public GameObject ArmyCampTemplateObject;
    public GameObject WallTemplateObject;
    public GameObject MachineGunTemplateObject;
    public GameObject DoubleMachineGunTemplateObject;
    public GameObject HowitzerTemplateObject;
    public GameObject SniperChairTemplateObject;
    public GameObject GateTemplateObject;
    public GameObject PumpjackTemplateObject;
    public GameObject RefineryTemplateObject;
    public GameObject OilDerrickTemplateObject;
    public GameObject PCGeneratorTemplateObject;
    public GameObject SteelFactoryTemplateObject;
    public GameObject AmmoFactoryTemplateObject;
    public GameObject RangeIndicatedBuildingTemplateObject;
    public GameObject DiscoBuildingTemplate;
    public GameObject IceCreamBuildingTemplate;
    public GameObject SteamrollerBuildingTemplate;
    public GameObject StorageTemplateObject;
    public GameObject IntersectionTemplate;
    public GameObject ConstructionFenceTemplate;
    public GameObject PitTrapTemplate;
    public GameObject RoadPlaceableBuildingTemplate;
    public GameObject BuilderTrailerTemplate;

    //References
    private World mWorld;

    /// <summary>
    /// Checks only nine of the template fields and only logs, so a missing prefab does not stop the
    /// component from loading.
    /// </summary>
    public void Awake()
    {
        if (BuildingTemplateObject == null)
        {
            Debug.LogError("BuildingTemplateObject is not set in the BuildingFactory prefab");
        }
        if (BarracksTemplateObject == null)
        {
            Debug.LogError("BarracksTemplateObject is not set in the BuildingFactory prefab");
        }
        if (ArmyCampTemplateObject == null)
        {
            Debug.LogError("ArmyCampTemplateObject is not set in the BuildingFactory prefab");
        }
        if (WeaponsLabTemplateObject == null)
        {
            Debug.LogError("WeaponsLabTemplateObject is not set in the BuildingFactory prefab");
        }
        if (GateTemplateObject == null)
        {
            Debug.LogError("GateTemplateObject is not set in the BuildingFactory prefab");
        }
        if (RangeIndicatedBuildingTemplateObject == null)
        {
            Debug.LogError("RangeIndicatedBuildingTemplateObject is not set in the BuildingFactory prefab");
        }
        if (DiscoBuildingTemplate == null)
        {
            Debug.LogError("DiscoBuildingTemplate is not set in the BuildingFactory prefab");
        }
        if (IceCreamBuildingTemplate == null)
        {
            Debug.LogError("IceCreamBuildingTemplate is not set in the BuildingFactory prefab");
        }
        if (SteamrollerBuildingTemplate == null)
        {
            Debug.LogError("SteamrollerBuildingTemplate is not set in the BuildingFactory prefab");
        }
    }

	/// <summary>
	/// Caches the world, which CreateSpellBuilding uses for ids and the private CreateBuilding uses
	/// as the parent for every new building.
	/// </summary>
	private void Start()
	{
        mWorld = World.GetInstance();
	}

    /// <summary>
    /// Cases are tested top to bottom with case-sensitive string matching, and the first match
    /// wins; for example "Gold Storage" falls through to the Contains("Storage") case, while "Town
    /// Hall" matches nothing and gets BuildingTemplateObject.
    /// </summary>
    private GameObject GetTemplateObject(string buildingname, int level)
    {
        switch (buildingname)
        {
            //Item Factories
            case "Ammo Factory":   return AmmoFactoryTemplateObject;

            //Character Factories:
            case "Graveyard":
            case "Barracks":       return BarracksTemplateObject;

            case "Pharmacy":
            case "Weapons Lab":     return WeaponsLabTemplateObject;

            case "Motel":
            case "Army Camp":       return ArmyCampTemplateObject;

            //Defensive Buildings
            case "Machine Gun":  
            // The level decides the prefab here: a Guard Tower at level 4 uses
            // MachineGunTemplateObject, and at level 5 or above it uses
            // DoubleMachineGunTemplateObject.
            case "Guard Tower":     if (level < 5)
                                    {
                                        return MachineGunTemplateObject;
                                    }
                                    else
                                    {
                                        return DoubleMachineGunTemplateObject;
                                    }

            // Prefix matching lets one prefab serve any name that begins with the given word, such
            // as any name starting with "Wall".
            case string a when a.StartsWith("Howitzer"):  return HowitzerTemplateObject;
            case "SniperChair":     return SniperChairTemplateObject;
            case string a when a.StartsWith("Wall"): return WallTemplateObject;
            case string a when a.StartsWith("Gate"):  return GateTemplateObject;

            //Resource Producing Buildings
            case "PumpJack":      return PumpjackTemplateObject;
            case "Oil Derrick":   return OilDerrickTemplateObject;
            case "Refinery":      return RefineryTemplateObject;
            case "Gas Station":   return PCGeneratorTemplateObject;
            case "Steel Factory": return SteelFactoryTemplateObject;

            //Resource Boosting Buildings
            case "FireHall":        //fire hall uses range indicator
            // These names share one prefab that shows a range indicator.
            case "Donut":
            case "Grill":
            case "Butcher":
            case "Diner":
            case "CowTrap":         //the building to reveal cow traps
            case "CowTemp":     return RangeIndicatedBuildingTemplateObject;
            case "Disco":       return DiscoBuildingTemplate;
            case "Ice Cream":   return IceCreamBuildingTemplate;
            case "Garage":      return SteamrollerBuildingTemplate;

            //Util Buildings
            case string a when a.Contains("Storage"):               return StorageTemplateObject;
            case string a when a.Contains("Intersection"):          return IntersectionTemplate;
            case string a when a.Contains("ConstructionFence"):     return ConstructionFenceTemplate;

            //traps
            case string a when a.Contains("PitTrap"):               return PitTrapTemplate;
            // The three trap kinds on this line and the next two share one prefab that can be
            // placed on roads.
            case string a when a.Contains("Barricade"):             return RoadPlaceableBuildingTemplate;
            case string a when a.Contains("BombTrap"):              return RoadPlaceableBuildingTemplate;
            case string a when a.Contains("SpinTrap"):              return RoadPlaceableBuildingTemplate;

            case "Builder Trailer":                                 return BuilderTrailerTemplate;
        }

        // Fallback for any name no case matched.
        return BuildingTemplateObject;
    }

    /// <summary>
    /// Gives the new building the placement state; the id, 0 unless given, is passed unchanged to
    /// BuildingBase.Setup.
    /// </summary>
    public BuildingBase CreateNewBuilding(string name, int level, Vector2 position, EntityGroup group, long id = 0)
    {
        BuildingBase building = CreateBuilding(name, level, position, group, ServerClock.Now, id);
        if (building == null)
        {
            Debug.LogError("Invalid building creation requested");
        }
        else
        {
            building.EntityState.ConstructionState = ConstructionState.State_Placement;
        }
        return building;
    }

    public BuildingBase CreateConstructingBuilding(string        name, 
                                                   int           level, 
                                                   Vector2       position, 
                                                   EntityGroup   group, 
                                                   ConstructionType constructionType,
                                                   DateTime      constructionStartTime,
                                                   long          id = 0)
    {
        // Treats an unused construction type as an upgrade.
        if(constructionType == ConstructionType.Type_NotUsed) constructionType = ConstructionType.Type_Upgrade;
        // Build time comes from the level being built toward: a new building at level 3 uses level
        // 3, while an upgrade of a level 3 building uses level 4.
        int capLevel = constructionType == ConstructionType.Type_New ? level : level + 1;
        // The object itself is created at the given level; for an upgrade, the sprite below stays
        // that level's sprite while work is in progress.
        BuildingBase building = CreateBuilding(name, level, position, group, ServerClock.Now, id);
        if (building == null)
        {
            Debug.LogError("Invalid building creation requested");
        }
        else
        {
            building.EntityState.ActionTime             = constructionStartTime;
            // ConstructionLength is the target level's BuildTime, which BuildingDefinition stores
            // in seconds.
            building.EntityState.ConstructionLength     = BuildingTemplateModel.Instance().GetTemplateByName(name).FindDefinitionByLevel(capLevel).BuildTime;
            building.EntityState.ConstructionType       = constructionType;
            building.EntityState.ConstructionState      = ConstructionState.State_InProgress;
            if (constructionType == ConstructionType.Type_New)
            {
                // The construction sprite index encodes the footprint as Width × 10 + Height, so a
                // 3 × 2 building uses index 32; this stays unambiguous only while Height is below
                // 10.
                building.SpriteState.SetAsset("construction", building.EntityDefinition.Width * 10 + building.EntityDefinition.Height);
            }
            else // we're upgrading
            {
                building.SpriteState.SetAsset(building.EntityDefinition.SpritePrefix, building.EntityDefinition.SpriteLevel);
            }
            // Overrides the Show(SpriteLayer.All) done during creation, so the turret and
            // animation layers stay hidden while construction is in progress.
            building.SpriteState.Hide(SpriteLayer.Turret | SpriteLayer.Anim);
        }
        return building;
    }

    /// <summary>
    /// Skips placement and construction entirely and clears the construction discount flag.
    /// </summary>
    public BuildingBase CreateCompletedBuilding(string name, int level, Vector2 position, EntityGroup group, long id = 0)
    {
        BuildingBase building = CreateBuilding(name, level, position, group, ServerClock.Now, id);
        if (building == null)
        {
            Debug.LogError("Invalid building creation requested");
        }
        else
        {
            building.EntityState.ConstructionState          = ConstructionState.State_Complete;
            building.EntityState.ConstructionDiscountApplied = false;
        }
        return building;
    }

    //spell buildings are just complete buildings on spawn, level doesn't matter, all other fields
    //reflect the passed in definition.
    public BuildingBase CreateSpellBuilding(BuildingDefinition definition, Vector2 position, EntityGroup group)
    {
        // Uses the given definition as it is instead of a template lookup by name and level, and
        // takes a fresh volatile id from the world's IdManager, so it needs Start to have run.
        BuildingBase building = CreateBuilding(definition, position, group, ServerClock.Now, mWorld.IdManager.AssignVolatileId());
        if (building == null)
        {
            Debug.LogError("Invalid building creation requested");
        }
        else
        {
            building.EntityState.ConstructionState = ConstructionState.State_Complete;
        }
        return building;
    }


    //Protected/private interface

    private BuildingBase CreateBuilding(string name, int level, Vector2 position, EntityGroup group, DateTime creationTime, long id = 0)
    {
        // Stays null when neither the template nor a usable definition is found, and the public
        // callers then log and return it.
        BuildingBase building = null;

        BuildingTemplate bt = BuildingTemplateModel.Instance().GetTemplateByName(name);
        if (bt != null)
        {
            //Create the building at the specified level, or the one before it if this one is a mid construction building
            BuildingDefinition bd = bt.FindDefinitionByLevel(level);

            // Falls back exactly one level: if level 5 has no definition, level 4 is used, and if
            // that is also missing the call logs and returns null.
            if (bd == null)
            {
                BuildingDefinition baseBd = bt.FindDefinitionByLevel(level - 1);

                if (baseBd != null)
                {
                    building = CreateBuilding(baseBd, position, group, creationTime, id);
                }
                else
                {
                    Debug.LogError("Creating building " + name + " at level " + level.ToString() + " FAILED!");    
                }
            }
            else
            {
                building = CreateBuilding(bd, position, group, creationTime, id);
            }
        }
        else
        {
            Debug.LogError("BuildingTemplate not found for " + name + " during CreateBuilding()");
        }
        return building;
    }

    /// <summary>
    /// Shared creation pipeline; the order of steps matters, because later steps read state set by
    /// earlier ones.
    /// </summary>
    private BuildingBase CreateBuilding(BuildingDefinition definition, Vector2 position, EntityGroup group, DateTime creationTime, long id = 0)
    {
        // The brain is looked up per group; a missing brain is only logged, and the null value
        // still reaches SetupAgents below.
        BrainDefinition bd = BrainDefinitionsModel.Instance().GetDefinition(group, definition.BrainId);
        if (bd == null)
        {
            Debug.LogError("Invalid brain when creating building " + definition.Name);
        }

        // Instantiated at the origin with z = -5; the real position comes later, from CurrentCell
        // and UpdatePosition.
        GameObject newBuildingGameObject = (GameObject)Instantiate(GetTemplateObject(definition.Name, definition.Level), new Vector3(0, 0, -5f), Quaternion.identity);
        // Activated explicitly, so the prefab can be stored inactive and still produce an active
        // instance.
        newBuildingGameObject.SetActive(true);

        BuildingBase building = newBuildingGameObject.GetComponent<BuildingBase>();
        // Setup runs first because the game object's name built just after it includes building.ID
        // as Setup leaves it.
        building.Setup(definition, id);
        building.EntityState.SetupEntityState(group, definition, creationTime);
        newBuildingGameObject.name = definition.Name + " Lvl " + definition.Level.ToString() + " " + building.ID.ToString();
        // A building's home is the building itself.
        building.EntityState.Home           = building;
        building.EntityState.CurrentCell    = position;
        // Runs once the group, definition, creation time, home and cell are all in place, and
        // before agents and sprites are set up.
        building.OnEntityStateSetup();

        building.SetupAgents(bd);
        // Sets the finished-building sprite with every layer shown; CreateConstructingBuilding
        // later replaces the asset and hides some layers.
        building.SpriteState.SetAsset(definition.SpritePrefix, definition.SpriteLevel);
        building.SpriteState.Show(SpriteLayer.All);

        // Parenting under the world comes before UpdatePosition, which turns CurrentCell into a
        // transform position.
        building.transform.parent = mWorld.gameObject.transform;
        building.UpdatePosition();
        return building;
    }
}
