/*
 * Spawns a water fountain effect from a water tower when something it should protect is burning
 * within its MaxRange. Enter zeroes a per-entity cooldown in AgentStateStore and caches the
 * Extinguish template. Update checks on one frame in eight, offset by entity ID, and while no
 * fountain is stored and the cooldown has run out, it searches for burning units and buildings on
 * the sides the tower is not aggressive against. A spawn stores the fountain and sets the cooldown
 * from the spell definition for the tower's level; the cooldown is reduced by deltatime on every
 * frame, not only on checked frames.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class StrategyWaterTower : StrategyBase
{
	protected static string KEY_EXTINGUISHER_EFFECT = "we_ext";
	protected static string KEY_EXTINGUISHER_COOLDOWN = "we_cldn";

	private const int FramesPerUpdate = 8;

	/// <summary>
	/// Static, so all water towers share one template reference, which each Enter overwrites.
	/// </summary>
	private static SpellTemplate mExtinguishSpellTemplate;
	
	private World mWorld;

	public override void Enter(EntityBase entity, float deltatime)
	{
		base.Enter(entity, deltatime);

		if(mWorld == null)
		{
			mWorld = World.GetInstance();
		}

		// Enter must run before Update, which unboxes this value with a float cast and would fail
		// if the key were absent.
		entity.EntityState.AgentStateStore[KEY_EXTINGUISHER_COOLDOWN] = 0f;
		
		mExtinguishSpellTemplate = SpellTemplateModel.Instance().GetTemplateByName("Extinguish");
	}

	public override void Update(EntityBase entity, float deltatime)
	{
		base.Update(entity, deltatime);

		float timeTillFountainSpawn = (float)entity.EntityState.AgentStateStore[KEY_EXTINGUISHER_COOLDOWN];

		// ShouldUpdate staggers towers: with FramesPerUpdate at 8, frame 16 fires for IDs 0, 8 and
		// 16.
		if(entity.EntityState.IsAlive && ShouldUpdate(entity))
		{
			WeWaterTowerFountain fountain = null;
			if(entity.EntityState.AgentStateStore.ContainsKey(KEY_EXTINGUISHER_EFFECT))
			{
				fountain = entity.EntityState.AgentStateStore[KEY_EXTINGUISHER_EFFECT] as WeWaterTowerFountain;
			}

			if(fountain == null && timeTillFountainSpawn <= 0f)
			{
				bool fountainSpawnRequirement = false;
				
				Vector2 centerCell = entity.EntityState.CenterCell;
				// Towers not aggressive against the town check defender troops, buildings other
				// than walls, decorations and traps, and townsfolk; || stops at the first list
				// with a burning damageable entry, so later searches are skipped.
				if (!entity.IsAggressiveAgainst(EntityTeam.Town))
				{
					fountainSpawnRequirement = HasOnFireUnits(mWorld.FindActiveUnitsInRange(centerCell, 
					                                                                        entity.EntityDefinition.MaxRange,
					                                                                        UnitCategory.DefenderTroops,
					                                                                        true,
					                                                                        EntityType.All,
					                                                                        EntityType.None))
						|| HasOnFireBuildings(mWorld.FindBuildingsInRange(centerCell, 
						                                                  entity.EntityDefinition.MaxRange,
						                                                  EntityType.All, 
						                                                  EntityType.Wall | EntityType.Decoration | EntityType.Trap))
							|| HasOnFireUnits(mWorld.FindActiveUnitsInRange(centerCell, 
						                                                		entity.EntityDefinition.MaxRange,
						                                                		UnitCategory.Townsfolk,
						                                                		true,
						                                                		EntityType.All,
						                                                		EntityType.None));
				}
				
				// Attacker troops are only searched when nothing above qualified and the tower is
				// not aggressive against raiders.
				if (!fountainSpawnRequirement && !entity.IsAggressiveAgainst(EntityTeam.Raider))
				{
					fountainSpawnRequirement = HasOnFireUnits(mWorld.FindActiveUnitsInRange(centerCell, 
					                                                                        entity.EntityDefinition.MaxRange,
					                                                                        UnitCategory.AttackerTroops,
					                                                                        true,
					                                                                        EntityType.All,
					                                                                        EntityType.None));
				}

				if(fountainSpawnRequirement)
				{
					SpellDefinition extinguishDefinition = mExtinguishSpellTemplate.FindDefinitionByLevel(entity.EntityDefinition.Level);

					if(fountain == null)
					{
						// Duration2 of the level's definition sets how long the fountain lasts;
						// the fountain is stored so that later checks find it and skip spawning.
						fountain = mWorld.WorldEffectManager.CreateWaterTowerFountainEffect(entity as BuildingBase, centerCell, entity.EntityDefinition.MaxRange, extinguishDefinition.Duration2);
						entity.EntityState.AgentStateStore[KEY_EXTINGUISHER_EFFECT] = fountain;
					}
					else 
					{
						fountain.RefreshDuration(extinguishDefinition.Duration2);
					}
					
					// Duration3 becomes the cooldown; for example, 5 with a deltatime of 0.02
					// reaches 0 after about 250 frames.
					timeTillFountainSpawn = extinguishDefinition.Duration3;
				}
			}
		}

		// Written back every frame, so the value keeps falling below 0 while nothing is burning.
		entity.EntityState.AgentStateStore[KEY_EXTINGUISHER_COOLDOWN] = timeTillFountainSpawn - deltatime;
	}

	private bool HasOnFireUnits(List<UnitBase> units)
	{
		// An empty list gives false, and only damageable units count.
		foreach(UnitBase unit in units)
		{
			EntityState unitState = unit.EntityState;
			if(unit.IsDamageable && unitState.IsOnFire)
			{
				return true;
			}
		}
		return false;
	}

	private bool HasOnFireBuildings(List<BuildingBase> buildings)
	{
		foreach(BuildingBase building in buildings)
		{
			EntityState buildingState = building.EntityState;
			if(building.IsDamageable && buildingState.IsOnFire)
			{
				return true;
			}
		}
		return false;
	}

	public override void Exit(EntityBase entity, float deltatime)
	{
		base.Exit(entity, deltatime);

		if(entity.EntityState.AgentStateStore.ContainsKey(KEY_EXTINGUISHER_EFFECT))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_EXTINGUISHER_EFFECT);
		}
	}

	/// <summary>
	/// Virtual so a derived tower can change how often it checks.
	/// </summary>
	public virtual bool ShouldUpdate(EntityBase entity)
	{
		if((World.FrameCount + entity.ID) % FramesPerUpdate == 0)
		{
			return true;
		}
		
		return false;
	}
}
