/*
 * Detonates the buildings that carry this spell, ignites eligible units in range and broadcasts an
 * explosion through the world. The constructor gathers the buildings and subscribes to their kill
 * events, so destroyed ones leave the list. Cast starts the cooldown and fires every remaining
 * building, while CastForBuilding fires one. When enabled and the spell is ready, UpdateSpell
 * drives each building's radius indicator from the squared distance to the nearest enemy. Dispose
 * hides the indicators and drops the subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia {
  public class ExplosionSpell : Spell
  {
    private World mWorld;
    private List<RangeIndicatedBuilding> mExplosionBuildings;
    private bool mDynamicRangeIndicatorEnabled;     // whether auto-computes the proximity check
    
    // mark: target all who are NOT the same as the caster team
    private EntityTeam mTeamsAggressiveAgainst = EntityTeam.Horde;
    
    public ExplosionSpell (World world, SpellTemplate template, int highestBuildingLevel, bool enableDynamicRangeIndicator = false,
                           RangeIndicatedBuilding singleBuildingOnly = null)
      : base (template, highestBuildingLevel)
    {
      mWorld = world;
      mExplosionBuildings = new List<RangeIndicatedBuilding> ();
      
      if (singleBuildingOnly == null) {
        // find all buildings with matching name
        List<BuildingBase> buildings = mWorld.BuildingList.FindBuildingsWithName (template.RequiredBuildingName);
        foreach (BuildingBase building in buildings) {
          if (building is RangeIndicatedBuilding) {
            mExplosionBuildings.Add (building as RangeIndicatedBuilding);
            building.EntityState.EntityKilled += OnBuildingDestroyed;
          }
        }
      } else {
        // only this one building is used
        mExplosionBuildings.Add (singleBuildingOnly);
        singleBuildingOnly.EntityState.EntityKilled += OnBuildingDestroyed;
      }
      
      // mark: set targeting team same as first building
      if (mExplosionBuildings.Count > 0) {
        // This mask is used only for the enemy query in UpdateSpell; each explosion checks its own
        // building's aggression.
        mTeamsAggressiveAgainst = mExplosionBuildings [0].TeamsAggressiveAgainst;
      }
      
      mDynamicRangeIndicatorEnabled = enableDynamicRangeIndicator;
    }
    
    // mark: remove destroyed buildings from loadout, also detach event listeners
    private void OnBuildingDestroyed (EntityBase sender, EffectSource effectSource, bool suppressVFX, EventArgs e) {
      sender.EntityState.EntityKilled -= OnBuildingDestroyed;
      
      // remove building from available list
      RangeIndicatedBuilding building = sender as RangeIndicatedBuilding;
      if (mExplosionBuildings.Contains (building)) {
        mExplosionBuildings.Remove (building);
      }
    }
    
    public override bool Cast ()
    {
      base.Cast ();
      
      // Fire DPS for heroes is read from tuning once per cast and shared by all buildings; a
      // missing variable yields 0.
      float humanFireDps = TuningVariables.Instance().GetVariableAsFloat ("Fire DPS Human", 0f);

      foreach (BuildingBase building in mExplosionBuildings) {
        ActivateSpell (building, humanFireDps);
      }
      
      // base.Cast has already started the cooldown, so an empty list still uses it up while
      // returning false.
      return mExplosionBuildings.Count > 0;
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
      
      float humanFireDps = TuningVariables.Instance().GetVariableAsFloat ("Fire DPS Human", 0f);
      
      ActivateSpell (building, humanFireDps);
    }
    
    private void ActivateSpell (BuildingBase building, float humanFireDps)
    {
      // Damage and radius come from the definition for the building's own level.
      SpellDefinition mainDefinition = mSpellTemplate.FindDefinitionByLevel (building.EntityDefinition.Level);

      float damage = mainDefinition.Damage1;
      float explosionRadius = mainDefinition.Radius;
      
      EntityState buildingState = building.EntityState;
      List<UnitBase> unitsList = mWorld.FindActiveUnitsInRange (buildingState.CenterCell, explosionRadius);
      
      foreach (UnitBase unit in unitsList) {
        // A unit is ignited only if it can be targeted, belongs to a team the building is
        // aggressive against and is not wet. Zombies get the zombie ignite group, heroes a
        // refreshed ignite at the tuned DPS, and every other unit the human ignite group.
        if (TargetBase.CanTargetEntity (building, unit)) {
          if (building.IsAggressiveAgainst (unit.Team) && !unit.EntityState.IsWet) {
            if (unit.IsOfType (EntityType.Zombie)) {
              EntityEffectGroup.CreateIgnitedZombieEffectGroup (EntityEffectBase.SOURCE_ID_FIRE, unit.EntityState.EntityEffectManager,
                                                                new EffectSource (building));
            } else if (unit.IsHero) {
              unit.EntityState.EntityEffectManager.ApplyOrRefreshIgnitedEffect (EntityEffectBase.SOURCE_ID_FIRE, new EffectSource (building),
                                                                                humanFireDps);
            } else {
              EntityEffectGroup.CreateIgnitedHumanEffectGroup (EntityEffectBase.SOURCE_ID_FIRE, unit.EntityState.EntityEffectManager,
                                                               new EffectSource (building));
            }
          }
        }
      }
      
      // Camera, visual and sound feedback run however many units were hit.
      mWorld.Camera.GetComponent<AnimateBase>().StartAnimation ();
        
      Explosion explosionFx = mWorld.VFX.GetExplosion ();
      explosionFx.transform.position = mWorld.GridToWorldPosition (buildingState.CenterCell);
      explosionFx.Explode (2f);
        
      // The world event carries the damage from the building's current cell, while the ignition
      // above used units found around the centre cell.
      mWorld.DispatchExplosionEvent (buildingState.CurrentCell, explosionRadius, damage, buildingState.CurrentExplosionParams);
      
      (building as RangeIndicatedBuilding).RadiusIndicator.Hide();
      
      SundownAudioManager.Instance.PlayDecoyActivateSfx(building);
    }

    public override void UpdateSpell ()
    {
      base.UpdateSpell ();

      if (mDynamicRangeIndicatorEnabled) {
        // find distance from this building to nearest enemy
        if (IsAvailable ()) {
          
          // mark: get latest list of enemy units
          List<UnitBase> unitList = mWorld.FindActiveUnitsOfTeams (mTeamsAggressiveAgainst, false);
          
          // dynamic update visuals if spell is available
          foreach (RangeIndicatedBuilding building in mExplosionBuildings) {
            
            float distSqr = float.MaxValue;
            foreach (UnitBase u in unitList) {
              float newDistSqr = (u.EntityState.CurrentCell - building.EntityState.CenterCell).sqrMagnitude;
              distSqr = Mathf.Min (newDistSqr, distSqr);
              
              // Breaking here leaves later units unchecked, so the value is exact only when no
              // unit is that close; with no enemies float.MaxValue is passed.
              if (distSqr <= building.RadiusIndicator.SmallestRelevantDistanceSqr) {
                break;
              }
            }
          
            // sqr dist, relevant to building's ReachRadiusCell
            building.RadiusIndicator.DynamicUpdateForGameplayAttraction (distSqr);
          }
        }                
      }
    }
    
    public override bool IsAvailable ()
    {
      return base.IsAvailable () && mExplosionBuildings.Count > 0;
    }
    
    public override bool CanRestock ()
    {
      return mExplosionBuildings.Count > 0;
    }
    
    public override void Dispose ()
    {
      // Every remaining building is handled before the list is emptied, which leaves CanRestock
      // false afterwards.
      foreach (RangeIndicatedBuilding building in mExplosionBuildings) {
        building.RadiusIndicator.Hide ();
        building.EntityState.EntityKilled -= OnBuildingDestroyed;
      }
      
      mExplosionBuildings.Clear ();
    }
  }
}
