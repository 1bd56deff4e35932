/*
 * Builds unit GameObjects from prefab templates and wires them into the world. A name and level
 * are resolved through UnitTemplateModel to a UnitDefinition, and the definition's entity type or
 * name then picks which prefab to instantiate. Each new object has its UnitBase (or Hero) set up,
 * its entity state initialised with the group and creation time, and its brain agents attached
 * from BrainDefinitionsModel. It is then placed at its grid cell and parented under the World
 * object. The World reference is fetched in Start, so creation calls must come after this
 * component has started.
 */
using System;
using UnityEngine;

// Factory for creating units for the world
public class UnitFactory : MonoBehaviour
{
    /// <summary>
    /// World singleton cached in Start; used to convert grid cells to world positions and as the
    /// parent of every created unit.
    /// </summary>
    private World mWorld = null;

    /// <summary>
    /// Prefabs assigned in the Inspector. CreateUnit picks one per definition, while CreateHero
    /// always uses HeroTemplate.
    /// </summary>
    public GameObject UnitTemplate = null;
	public GameObject ZombieTemplate = null;
	public GameObject IceCreamTruckTemplate = null;
	public GameObject RangeIndicatedUnitTemplate = null;
	public GameObject SteamrollerTemplate = null;
	public GameObject HeroTemplate = null;
	public GameObject DogTemplate = null;
    public GameObject ProjectileTemplate = null;
	public GameObject StandardBulletTemplate = null;
	public GameObject FireMortarTemplate = null;
	public GameObject CrateMortarTemplate = null;
	public GameObject OilMortarTemplate = null;
	public GameObject ShockMortarTemplate = null;
	public GameObject RainbowMortarTemplate = null;
	public GameObject CureMortarTemplate = null;
	public GameObject BounceMortarTemplate = null;
	public GameObject HealMortarTemplate = null;
	public GameObject CowMortarTemplate = null;
	public GameObject BigMortarTemplate = null;
	public GameObject WaterBalloonMortarTemplate = null;
	public GameObject RallyProjectileTemplate = null;
	public GameObject BasketballProjectileTemplate = null;

    public void Awake()
    {
    }

    private void Start()
    {
        mWorld = World.GetInstance();
    }
    
    // Instantiate a default GameObject and setup the UnitBase with the definition
    public UnitBase CreateUnit(string name, int level, Vector2 position, EntityGroup group, long id = 0)
    {
        // Convenience overload that stamps the unit with the current server time.
        return CreateUnit(name, level, position, group, ServerClock.Now, id);
    }
    
    /// <summary>
    /// Looks up the template by name and then the definition for that exact level. An unknown name
    /// returns null. A missing level passes a null definition on, and the inner overload then also
    /// returns null.
    /// </summary>
    public UnitBase CreateUnit(string name, int level, Vector2 position, EntityGroup group, DateTime creationTime, long id = 0)
    {
		UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(name);
		if(template != null) {
			UnitDefinition definition = template.FindDefinitionByLevel(level);
            return CreateUnit(definition, position, group, creationTime, id);
		}
        return null;
    }

    public UnitBase CreateUnit(UnitDefinition definition, Vector2 position, EntityGroup group, long id = 0)
    {
        return CreateUnit(definition, position, group, ServerClock.Now, id);
    }

    /// <summary>
    /// Core overload that the others funnel into. A null definition returns null and instantiates
    /// nothing. The position is first rounded to two decimals, so (3.456, 7.001) becomes (3.46,
    /// 7.0). The prefab is instantiated off to the side and only moved to its cell in the last
    /// step.
    /// </summary>
    public UnitBase CreateUnit(UnitDefinition definition, Vector2 position, EntityGroup group, DateTime creationTime, long id = 0)
    {
        GameObject newUnitObject = null;
        UnitBase unit = null;

		// round the position to two decimal places
		position = new Vector2((float)Math.Round(position.x, 2), (float)Math.Round(position.y, 2));

        // The brain is looked up per EntityGroup, so one unit definition can get a different brain
        // in each group. It is null when the definition is null.
        BrainDefinition brainDefinition = definition != null ? BrainDefinitionsModel.Instance().GetDefinition(group, definition.BrainId) : null;

        if (definition != null)
        {
			// The Zombie flag is tested before any name, so a zombie-flagged definition always
			// gets ZombieTemplate whatever its name. Projectiles are then matched by exact,
			// case-sensitive name, with ProjectileTemplate as the fallback.
			if ((definition.EntityType & EntityType.Zombie) != 0) {
				newUnitObject = (GameObject)Instantiate(ZombieTemplate, new Vector3(0, 0, -5), Quaternion.identity);
			}
			else if (definition.IsOfType(EntityType.Projectile)) {

				if (definition.Name == "Basketball") {
					newUnitObject = (GameObject)Instantiate(BasketballProjectileTemplate, new Vector3(0, 0, -5), Quaternion.identity);
                }
                else if (definition.Name == "FireMortar") {
					newUnitObject = (GameObject)Instantiate(FireMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "RallyProjectile") {
					newUnitObject = (GameObject)Instantiate(RallyProjectileTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "BigMortar") {
					newUnitObject = (GameObject)Instantiate(BigMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "CrateMortar") {
					newUnitObject = (GameObject)Instantiate(CrateMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "OilMortar") {
					newUnitObject = (GameObject)Instantiate(OilMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "ShockMortar") {
					newUnitObject = (GameObject)Instantiate(ShockMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "DiscoMortar") {
					// The name DiscoMortar is served by the RainbowMortarTemplate prefab.
					newUnitObject = (GameObject)Instantiate(RainbowMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "CureMortar") {
					newUnitObject = (GameObject)Instantiate(CureMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "BounceMortar") {
					newUnitObject = (GameObject)Instantiate(BounceMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "HealMortar") {
					newUnitObject = (GameObject)Instantiate(HealMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "CowMortar") {
					newUnitObject = (GameObject)Instantiate(CowMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);

				}
				else if (definition.Name == "StandardBullet") {
					newUnitObject = (GameObject)Instantiate(StandardBulletTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
				else if (definition.Name == "ExtinguishProjectile") {
					// The name ExtinguishProjectile is served by the WaterBalloonMortarTemplate
					// prefab.
					newUnitObject = (GameObject)Instantiate(WaterBalloonMortarTemplate, new Vector3(0, 0, -5), Quaternion.identity);
				}
                else {
					newUnitObject = (GameObject)Instantiate(ProjectileTemplate, new Vector3(0, 0, -5), Quaternion.identity);
                }
			}
			else if (definition.Name == "ZombieAttractorMobile") {
				// Non-projectile names are matched only after the zombie and projectile tests. Any
				// name not listed falls through to the generic UnitTemplate.
				newUnitObject = (GameObject)Instantiate(IceCreamTruckTemplate, new Vector3(0, 0, -5), Quaternion.identity);
			}
			else if (definition.Name == "ZombieAttractorStationary") {
				newUnitObject = (GameObject)Instantiate(RangeIndicatedUnitTemplate, new Vector3(0, 0, -5), Quaternion.identity);
			}
            else if (definition.Name == "Steamroller") {
                newUnitObject = (GameObject)Instantiate(SteamrollerTemplate, new Vector3(0, 0, -5), Quaternion.identity);
            }
			else if (definition.Name == "Hero") {
				// Hero definitions are refused here because hero setup needs HeroStats and a
				// HeroType, which only CreateHero takes.
				throw new Exception("Cannot create hero units with CreateUnit, use CreateHero instead");
			}
			else if (definition.Name == "AttackDog") {
				newUnitObject = (GameObject)Instantiate(DogTemplate, new Vector3(0, 0, -5), Quaternion.identity);
			}
            else {
				newUnitObject = (GameObject)Instantiate(UnitTemplate, new Vector3(0, 0, -5), Quaternion.identity);
            }

            // The object is activated before its UnitBase component is fetched and set up. The
            // prefab must carry a UnitBase, or the calls below fail on null.
            newUnitObject.SetActive(true);
            unit = newUnitObject.GetComponent<UnitBase>();
            unit.Setup(definition, id);
            // The name is built after Setup, which receives the id. It joins the definition name,
            // " Lvl ", the level and the unit's ID.
            newUnitObject.name = definition.Name + " Lvl " + definition.Level + " " + unit.ID;
            
            // BrainDefinitions must be set before they can be added
            unit.EntityState.SetupEntityState(group, definition, creationTime);

            // Both calls run only after SetupEntityState has given the state its group, definition
            // and creation time.
            unit.OnEntityStateSetup();
            unit.SetInitialAgents(brainDefinition);
            
            // Attach the unit to the World GameObject
            unit.EntityState.CurrentCell = position;
            // CurrentCell keeps the grid coordinates, while the transform gets the converted world
            // position.
            unit.transform.position = mWorld.GridToWorldPosition(position);
            unit.transform.parent = mWorld.gameObject.transform;
        }

        return unit;
    }

    /// <summary>
    /// Builds a hero from HeroStats instead of a name lookup, always with the HeroTemplate prefab.
    /// It returns null when no definition matches stats.Level. Unlike CreateUnit, the position is
    /// not rounded and the creation time is always ServerClock.Now.
    /// </summary>
    public Hero CreateHero(Hero.HeroType type, HeroStats stats, Vector2 position, EntityGroup group)
    {
        GameObject newUnitObject = null;
        Hero hero = null;
        
		// A type value of 0 selects the "Hero" template; any other value selects "Hero Female".
		string templateName = ((int)type) == 0 ? "Hero" : "Hero Female";
		UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(templateName);
		UnitDefinition definition = template.FindDefinitionByLevel(stats.Level);
		BrainDefinition brainDefinition = definition != null ? BrainDefinitionsModel.Instance().GetDefinition(group, definition.BrainId) : null;

        if (definition != null)
        {
			newUnitObject = (GameObject)Instantiate(HeroTemplate, new Vector3(0, 0, -5), Quaternion.identity);

            newUnitObject.SetActive(true);
            hero = newUnitObject.GetComponent<Hero>();
			newUnitObject.name = definition.Name + " Lvl " + definition.Level + " " + hero.ID;
			hero.Setup(definition, stats, type);
			hero.EntityState.SetupEntityState(group, definition, ServerClock.Now);
            hero.OnEntityStateSetup();
            hero.SetInitialAgents(brainDefinition);
            
            // The grid cell is set and the transform position is converted from the grid as
            // it is for other units.
            hero.EntityState.CurrentCell = position;
            hero.transform.position = mWorld.GridToWorldPosition(position);
            hero.transform.parent = mWorld.gameObject.transform;
        }
        
        return hero;
    }

    /// <summary>
    /// True once ParseUnitDefinitionsJson has produced at least one template; an empty parse keeps
    /// it false.
    /// </summary>
    public bool Loaded() {
        return UnitTemplateModel.Instance().Templates.Count > 0;
    }
}
