/*
 * Spawns one immortal defender unit from a building, and turns it into a retreating non-combatant
 * heading home once it is defeated. The spawn building is looked up once at construction as the
 * first building with the template's required name. Cast uses that building, while CastForBuilding
 * spawns from any given one. Availability depends on that first building still being alive.
 */
using UnityEngine;

namespace TorviVia {
  public class DogSpell : Spell
  {
    private World mWorld;
    private BuildingBase mSpawnFromBuilding;
    
    public DogSpell (World world, SpellTemplate template, int highestBuildingLevel) : base (template, highestBuildingLevel)
    {
      mWorld = world;
      // Null when no building has that name; Cast then still starts the cooldown but spawns
      // nothing and returns false.
      mSpawnFromBuilding = mWorld.BuildingList.FindFirstBuildingWithName (template.RequiredBuildingName);
    }
    
    public override bool Cast ()
    {
      base.Cast ();
      
      if (mSpawnFromBuilding != null) {
        ActivateSpell (mSpawnFromBuilding);
        return true;
      }
      
      return false;
    }
    
    public override bool Cast (Vector3 worldPosition)
    {
      return false;
    }
    
    public void CastForBuilding (BuildingBase building, bool putOnCooldown = false)
    {
      if (putOnCooldown) {
        base.Cast ();
      }
      
      ActivateSpell (building);
    }
    
    private void ActivateSpell (BuildingBase building)
    {
      HumanTroops heroTroops = mWorld.DefenderTroops;
      
      // The unit level comes from the spell definition that matches the building's level. The unit
      // spawns at the building's entrance cell, in its entity group.
      SpellDefinition definition = mSpellTemplate.FindDefinitionByLevel (building.EntityDefinition.Level);
      UnitTemplate template = UnitTemplateModel.Instance ().GetTemplateByName (mSpellTemplate.SpawnedUnitName);
      UnitDefinition unitDef = template.FindDefinitionByLevel (definition.SpawnedUnitLevel);
      UnitBase dog = heroTroops.AddUnit (unitDef, building.EntityState.EntityGroup, building.EntityState.EntranceCell, false, UnitSpawnOptions.PlaySpawnSfx);
      
      // mark: assumes last-check phase has already been executed and base entity/unit components are created
      // patch for immortal-defeated behaviour
      dog.EntityState.ImmortalEntityDefeated += Dog_ImmortalEntityDefeated;
      // With Immortal set, defeat raises ImmortalEntityDefeated, which the handler subscribed
      // above answers by sending the dog home.
      dog.EntityState.Immortal = true;
      
      // override for Raider team
      dog.TeamsAggressiveAgainst = EntityTeam.Raider | EntityTeam.Horde;
    }
    
    // mark: dog retreats when it has no more lives left
    private void Dog_ImmortalEntityDefeated (EntityBase sender, EffectSource effectSource, System.EventArgs e)
    {
      MakeDogRetreat (sender);
      
      // Unsubscribing after the first defeat means the retreat is set up only once per dog.
      sender.EntityState.ImmortalEntityDefeated -= Dog_ImmortalEntityDefeated;
    }
    
    // mark: turn it back into a regular unit and let it go back home
    private void MakeDogRetreat (EntityBase dog)
    {
      // should go back to where it was created from, or the bunker
      if (mSpawnFromBuilding != null && mSpawnFromBuilding.EntityState.IsAlive) {
        dog.EntityState.Home = mSpawnFromBuilding;
      } else {
        dog.EntityState.Home = mWorld.Bunker;
      }
      
      // These agent swaps make it hide and head to Home at sprint speed, collide as a worker, and
      // drop all attacking and targeting.
      dog.EntityState.ChangeAgent (StrategyAgent.STRATEGY_HIDE);
      dog.EntityState.ChangeAgent (DestinationAgent.DESTINATION_HOME);
      dog.EntityState.ChangeAgent (MoveAgent.MOVE_SPRINT);
      dog.EntityState.ChangeAgent (CollisionAgent.COLLISION_WORKER);
      dog.EntityState.ChangeAgent (AttackAgent.ATTACK_NULL);
      dog.EntityState.ChangeAgent (TargetAgent.TARGET_NULL);
    }
    
    public override bool IsAvailable ()
    {
      return base.IsAvailable () && mSpawnFromBuilding != null && mSpawnFromBuilding.EntityState.IsAlive;
    }
    
    public override bool CanRestock ()
    {
      return mSpawnFromBuilding != null && mSpawnFromBuilding.EntityState.IsAlive;
    }
  }
}
