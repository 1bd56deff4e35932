/*
 * Gives defensive town buildings an automatic spell. Each building strategy's Enter builds a spell
 * from a named template at the building's level and keeps it in the entity's AgentStateStore under
 * KEY_SPELL. Update reads the spell back on staggered activation frames, advances it with
 * UpdateSpell, and casts it through CastForBuilding once it is available and the building's own
 * target test passes. The shared base supplies the World reference, the one-frame-in-seven gate
 * and the Exit cleanup of the store keys. Subclasses call base.Enter first so mWorld is set before
 * the spell constructor uses it, and Enter has to run before Update, which reads the spell by key.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class StrategyAutoDecoyBase : StrategyBase
{	
	/// <summary>
	/// Key in the per-entity AgentStateStore that every subclass uses for its spell object;
	/// IsSpellAvailable is public and static, so it reads this key without a strategy instance.
	/// </summary>
	protected static string KEY_SPELL = "ai_spell";
	protected static string KEY_NEXT_ACTIVATION_FRAME = "ai_spell_frm";
		
	/// <summary>
	/// Period of the activation gate; since the entity ID is added to the frame count, buildings
	/// with different IDs check on different frames, for example IDs 0 to 6 each get their own
	/// frame out of every seven.
	/// </summary>
	protected static int ACTIVATION_CHECK_PERIOD_FRAMES = 7;

	/// <summary>
	/// Flag union of the horde and attacker troop categories; the gas station passes it so its
	/// explosion also reacts to attacker troops, while the other buildings pass UnitCategory.Horde
	/// alone.
	/// </summary>
	protected static UnitCategory FILTER_ENEMY = UnitCategory.Horde | UnitCategory.AttackerTroops;

	/// <summary>
	/// Set in Enter; subclasses pass it to their spell constructors and use it for range queries.
	/// </summary>
	protected World mWorld;

	public override void Enter(EntityBase entity, float deltatime)
	{		
		base.Enter(entity, deltatime);
		
		mWorld = World.GetInstance();
	}

	/// <summary>
	/// True on one frame in seven per entity: with FrameCount 100 and ID 5, (100 + 5) % 7 is 0 and
	/// it returns true; on frame 101 it gives 1, and it stays false until frame 112.
	/// </summary>
	protected bool IsActivationFrame(EntityState state)
	{
		if ((World.FrameCount + state.Parent.ID) % ACTIVATION_CHECK_PERIOD_FRAMES == 0 )
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Returns false when no spell is stored or the stored value is not a Spell, so callers need no
	/// null checks of their own.
	/// </summary>
	public static bool IsSpellAvailable(EntityBase entity)
	{
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			Spell spell = entity.EntityState.AgentStateStore[KEY_SPELL] as Spell;

			if (spell != null)
			{
				return spell.IsAvailable();
			}
		}

		return false;
	}

	/// <summary>
	/// Clears both keys so a later Enter starts without this strategy's spell in the store.
	/// </summary>
	public override void Exit (EntityBase entity, float deltatime)
	{
		base.Exit (entity, deltatime);

		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_SPELL);
		}
		
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_NEXT_ACTIVATION_FRAME))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_NEXT_ACTIVATION_FRAME);
		}
	}
}

/// <summary>
/// Disco strategy; a spell is only created when the entity is a RangeIndicatedBuilding.
/// </summary>
public class StrategyAutoDisco : StrategyAutoDecoyBase
{	
	public override void Enter(EntityBase entity, float deltatime)
	{
		base.Enter(entity, deltatime);
		
		// Drops any spell left from an earlier Enter so the Add below does not meet an existing
		// key.
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_SPELL);
		}
		
		RangeIndicatedBuilding building = entity as RangeIndicatedBuilding;
		
		if (building != null)
		{
			// create the spell
			DanceSpell spell = new DanceSpell(mWorld, SpellTemplateModel.Instance().GetTemplateByName("Dance"), building.EntityDefinition.Level, false, building);
			
			// make sure the building knows its spell
			entity.EntityState.AgentStateStore.Add(KEY_SPELL, spell);
		}
	}
	
	public override void Update(EntityBase entity, float deltatime)
	{
		if (IsActivationFrame(entity.EntityState))
		{			
			// Reads the spell by key, so Enter must already have stored a DanceSpell here before
			// the first activation frame.
			DanceSpell anticipatedSpell = entity.EntityState.AgentStateStore[KEY_SPELL] as DanceSpell;
			
			// Called only on activation frames and before the availability check, so the spell is
			// advanced once per seven frames rather than every frame.
			anticipatedSpell.UpdateSpell();

			// if spell is ready
			if (anticipatedSpell.IsAvailable())
			{				
				// Measures from the building's center cell with Radius2 of the highest available
				// level, and passes EntityEffectType.Endanced where most siblings pass None.
				bool target = mWorld.HasActiveUnitsInRange(entity.EntityState.CenterCell, anticipatedSpell.HighestAvailableSpellLevelDefinition.Radius2, UnitCategory.Horde, true, EntityType.Zombie, EntityType.Air, EntityEffectType.Endanced, true);
				
				if (target)
				{
					anticipatedSpell.CastForBuilding(entity as BuildingBase, true);
				}
			}
		}
	}
}

/// <summary>
/// Fire hall strategy; unlike its siblings it reacts to burning entities, not to nearby enemy
/// units.
/// </summary>
public class StrategyAutoFireHall : StrategyAutoDecoyBase
{	
	public override void Enter(EntityBase entity, float deltatime)
	{		
		base.Enter(entity, deltatime);
		
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_SPELL);
		}
		
		RangeIndicatedBuilding building = entity as RangeIndicatedBuilding;
		
		if (building != null)
		{
			// create the spell
			ExtinguishSpell spell = new ExtinguishSpell(mWorld, SpellTemplateModel.Instance().GetTemplateByName("Extinguish"), building.EntityDefinition.Level, false, EntityTeam.Town, building);
			
			// make sure the building knows its spell
			entity.EntityState.AgentStateStore.Add(KEY_SPELL, spell);
		}
	}
	
	public override void Update(EntityBase entity, float deltatime)
	{
		if (IsActivationFrame(entity.EntityState))
		{			
			World world = World.Instance;

			ExtinguishSpell anticipatedSpell = entity.EntityState.AgentStateStore[KEY_SPELL] as ExtinguishSpell;
			
			anticipatedSpell.UpdateSpell();
			
			// if spell is ready
			if (anticipatedSpell.IsAvailable())
			{			
				// Set by either the hero test or the building scan; the scan is skipped once the
				// hero alone justifies a cast.
				bool anticipate = false;
				
				// hero takes precedence
				if(mWorld.LocalHero && mWorld.LocalHero.EntityState.IsOnFire)
				{
					// Squared distance in cells is compared against the squared radius, which
					// avoids a square root: a hero 3 cells across and 0 up with Radius 4 gives 9
					// <= 16, so the spell is cast.
					float d = (mWorld.LocalHero.EntityState.CurrentCell - entity.EntityState.CurrentCell).sqrMagnitude;
					
					if(d <= anticipatedSpell.HighestAvailableSpellLevelDefinition.Radius * anticipatedSpell.HighestAvailableSpellLevelDefinition.Radius)
					{
						anticipate = true;
					}
				}
				
				if (!anticipate)
				{
					float spellRange = anticipatedSpell.HighestAvailableSpellLevelDefinition.Radius;
					// Filters with EntityType.All and EntityType.Wall; the loop breaks at the
					// first burning building that IsBuildingInRange accepts for the spell's Radius
					// around this building's current cell.
					List<BuildingBase> buildings = mWorld.BuildingList.FilterBuildings(EntityType.All, EntityType.Wall);
					
					foreach(BuildingBase building in buildings)
					{
						if(building.EntityState.IsOnFire && world.IsBuildingInRange(building, entity.EntityState.CurrentCell, spellRange))
						{
							anticipate = true;
							break;
						}
					}
				}
				
				if (anticipate)
				{
					anticipatedSpell.CastForBuilding(entity as BuildingBase, true);
				}
			}
		}
	}
}

/// <summary>
/// Steamroller strategy; it accepts any BuildingBase and hands the entity to CastForBuilding as a
/// SteamrollerBuilding.
/// </summary>
public class StrategyAutoGarage : StrategyAutoDecoyBase
{	
	public override void Enter(EntityBase entity, float deltatime)
	{		
		base.Enter(entity, deltatime);
		
		mWorld = World.GetInstance();
		
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_SPELL);
		}
		
		BuildingBase building = entity as BuildingBase;
		
		if (building != null)
		{
			// create the spell
			SteamrollerSpell spell = new SteamrollerSpell (mWorld, SpellTemplateModel.Instance ().GetTemplateByName ("Steamroller"), building.EntityDefinition.Level);
			
			// make sure the building knows its spell
			entity.EntityState.AgentStateStore.Add(KEY_SPELL, spell);
		}
	}
	
	public override void Update(EntityBase entity, float deltatime)
	{
		if (IsActivationFrame(entity.EntityState))
		{			
			SteamrollerSpell anticipatedSpell = entity.EntityState.AgentStateStore[KEY_SPELL] as SteamrollerSpell;
			
			anticipatedSpell.UpdateSpell();
			
			// if spell is ready
			if (anticipatedSpell.IsAvailable())
			{
				// Plain Radius is used here, not Radius2, and only horde units are counted.
				bool target = mWorld.HasActiveUnitsInRange(entity.EntityState.CenterCell, anticipatedSpell.HighestAvailableSpellLevelDefinition.Radius, UnitCategory.Horde, true, EntityType.Zombie, EntityType.Air, EntityEffectType.None, true);
				
				if (target)
				{
					anticipatedSpell.CastForBuilding(entity as SteamrollerBuilding, true);
				}
			}
		}
	}
}

/// <summary>
/// Gas station strategy; it is the one sibling that targets FILTER_ENEMY instead of the horde
/// alone.
/// </summary>
public class StrategyAutoGasStation : StrategyAutoDecoyBase
{	
	public override void Enter(EntityBase entity, float deltatime)
	{		
		base.Enter(entity, deltatime);
		
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_SPELL);
		}
		
		RangeIndicatedBuilding building = entity as RangeIndicatedBuilding;		
		
		if (building != null)
		{
			// create the spell
			ExplosionSpell spell = new ExplosionSpell(mWorld, SpellTemplateModel.Instance().GetTemplateByName("Explode"), building.EntityDefinition.Level, false, building);
			
			// make sure the building knows its spell
			entity.EntityState.AgentStateStore.Add(KEY_SPELL, spell);
		}
	}
	
	public override void Update(EntityBase entity, float deltatime)
	{
		if (IsActivationFrame(entity.EntityState))
		{
			ExplosionSpell anticipatedSpell = entity.EntityState.AgentStateStore[KEY_SPELL] as ExplosionSpell;
			
			anticipatedSpell.UpdateSpell();
			
			// if spell is ready
			if (anticipatedSpell.IsAvailable())
			{	
				EntityType landType = EntityType.Zombie;
				EntityType airType = EntityType.Air;
				
				// Radius2 from the center cell, with both the horde and attacker troop categories
				// counted.
				bool target = mWorld.HasActiveUnitsInRange(entity.EntityState.CenterCell, anticipatedSpell.HighestAvailableSpellLevelDefinition.Radius2, FILTER_ENEMY, true, landType, airType, EntityEffectType.None, true);
				
				if (target)
				{
					anticipatedSpell.CastForBuilding(entity as BuildingBase, true);
				}
			}
		}
	}
}

/// <summary>
/// Ice cream parlor strategy; its spell is a ZombieAttractorMobile and is only created for an
/// IceCreamBuilding.
/// </summary>
public class StrategyAutoIceCreamParlor : StrategyAutoDecoyBase
{	
	Terrain mTerrain;
	
	public override void Enter(EntityBase entity, float deltatime)
	{		
		base.Enter(entity, deltatime);
		
		mTerrain = mWorld.Terrain;
		
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_SPELL);
		}
		
		IceCreamBuilding building = entity as IceCreamBuilding;
		
		if (building != null)
		{
			// create the spell
			ZombieAttractorMobile spell = new ZombieAttractorMobile(mWorld, SpellTemplateModel.Instance().GetTemplateByName("IceCreamTruck"), building.EntityDefinition.Level);

			// make sure the building knows its spell
			entity.EntityState.AgentStateStore.Add(KEY_SPELL, spell);
		}
	}
	
	public override void Update(EntityBase entity, float deltatime)
	{
		if (IsActivationFrame(entity.EntityState))
		{
			ZombieAttractorMobile anticipatedSpell = entity.EntityState.AgentStateStore[KEY_SPELL] as ZombieAttractorMobile;
			
			anticipatedSpell.UpdateSpell();
			
			// if spell is ready
			if (anticipatedSpell.IsAvailable())
			{		
				// Range is measured from the entrance cell, not from the center cell as in the
				// sibling strategies.
				bool target = mWorld.HasActiveUnitsInRange(entity.EntityState.EntranceCell, anticipatedSpell.HighestAvailableSpellLevelDefinition.Radius, UnitCategory.Horde, true, EntityType.Zombie, EntityType.Air, EntityEffectType.None, true);
				
				if (target)
				{
					anticipatedSpell.CastForBuilding(entity as IceCreamBuilding, true);
				}
			}
		}
	}
}

/// <summary>
/// Oil pump strategy; the spell is only created for a RangeIndicatedBuilding.
/// </summary>
public class StrategyAutoOilPump : StrategyAutoDecoyBase
{	
	public override void Enter(EntityBase entity, float deltatime)
	{		
		base.Enter(entity, deltatime);
		
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_SPELL);
		}
		
		RangeIndicatedBuilding building = entity as RangeIndicatedBuilding;
		
		if (building != null)
		{
			// create the spell
			OilSlick spell = new OilSlick(mWorld, SpellTemplateModel.Instance().GetTemplateByName("OilSlick"), building.EntityDefinition.Level, false, building);
			
			// make sure the building knows its spell
			entity.EntityState.AgentStateStore.Add(KEY_SPELL, spell);
		}
	}
	
	public override void Update(EntityBase entity, float deltatime)
	{
		// Also requires the spell key, so Update does nothing for an entity that got no spell in
		// Enter.
		if (IsActivationFrame(entity.EntityState) && entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			OilSlick anticipatedSpell = entity.EntityState.AgentStateStore[KEY_SPELL] as OilSlick;
			
			anticipatedSpell.UpdateSpell();
			
			// if spell is ready
			if (anticipatedSpell.IsAvailable())
			{
				// the buildings target range
				bool target = mWorld.HasActiveUnitsInRange(entity.EntityState.CenterCell, anticipatedSpell.HighestAvailableSpellLevelDefinition.Radius, UnitCategory.Horde, true, EntityType.Zombie, EntityType.Air, EntityEffectType.None, true);
				
				if (target)
				{
					anticipatedSpell.CastForBuilding(entity as BuildingBase, true);
				}
			}
		}
	}
}

/// <summary>
/// Police station strategy; the dog spell is created for any BuildingBase.
/// </summary>
public class StrategyAutoPoliceStation : StrategyAutoDecoyBase
{	
	public override void Enter(EntityBase entity, float deltatime)
	{		
		base.Enter(entity, deltatime);
		
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_SPELL))
		{
			entity.EntityState.AgentStateStore.Remove(KEY_SPELL);
		}
		
		BuildingBase building = entity as BuildingBase;
		
		if (building != null)
		{
			// create the spell
			DogSpell spell = new DogSpell (mWorld, SpellTemplateModel.Instance ().GetTemplateByName ("Dog"), building.EntityDefinition.Level);
			
			// make sure the building knows its spell
			entity.EntityState.AgentStateStore.Add(KEY_SPELL, spell);
		}
	}
	
	public override void Update(EntityBase entity, float deltatime)
	{
		if (IsActivationFrame(entity.EntityState))
		{
			DogSpell anticipatedSpell = entity.EntityState.AgentStateStore[KEY_SPELL] as DogSpell;
			
			anticipatedSpell.UpdateSpell();
			
			// if spell is ready
			if (anticipatedSpell.IsAvailable() && mWorld.HasActiveUnits(UnitCategory.Horde, true, EntityType.Zombie, EntityType.Air))
			{
				// No range test applies: the dog spell is cast as soon as it is available and any
				// active horde unit exists anywhere in the world.
				anticipatedSpell.CastForBuilding(entity as BuildingBase, true);
			}
		}
	}
}
