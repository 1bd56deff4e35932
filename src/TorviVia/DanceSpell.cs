/*
 * Runs a timed dance-field world effect centred on a building that carries this spell, and tracks
 * those buildings, their destruction and the music state. The constructor collects the buildings
 * and subscribes to their kill events. Cast or CastForBuilding creates the field and pushes disco
 * music. EndSpellEffect, reached when the field ends, a building dies or the spell is disposed,
 * tears the field down and pops the music. mIsSpellActive pairs each push with one pop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia {
  public class DanceSpell : Spell
  {
    private World mWorld;
    private WorldEffectManager mWorldEffectManager;
    private List<RangeIndicatedBuilding> mDanceBuildings;
    private WeDanceField mDanceFieldWorldEffect;
    private bool mDynamicRangeIndicatorEnabled;     // whether auto-computes the proximity check
    private bool mIsSpellActive;
    
    // mark: target all who are NOT the same as the caster team
    private EntityTeam mTeamsAggressiveAgainst = EntityTeam.Horde;

    public DanceSpell (World world, SpellTemplate template, int highestBuildingLevel, bool enableDynamicRangeIndicator = false,
                       RangeIndicatedBuilding singleBuildingOnly = null)
      : base (template, highestBuildingLevel)
    {
      mWorld = world;
      mWorldEffectManager = world.WorldEffectManager;
      mDanceBuildings = new List<RangeIndicatedBuilding> ();
      
      if (singleBuildingOnly == null) {
        // find all buildings with matching name
        List<BuildingBase> buildings = mWorld.BuildingList.FindBuildingsWithName (template.RequiredBuildingName);
        foreach (BuildingBase building in buildings) {
          if (building is RangeIndicatedBuilding) {
            mDanceBuildings.Add (building as RangeIndicatedBuilding);
            building.EntityState.EntityKilled += OnBuildingDestroyed;
          }
        }
      } else {
        // only this one building is used
        mDanceBuildings.Add (singleBuildingOnly);
        singleBuildingOnly.EntityState.EntityKilled += OnBuildingDestroyed;
      }
      
      // mark: set targeting team same as first building
      if (mDanceBuildings.Count > 0) {
        // Only the first building's team mask is used, and only for the enemy query in
        // UpdateSpell; with no buildings the Horde default stays.
        mTeamsAggressiveAgainst = mDanceBuildings [0].TeamsAggressiveAgainst;
      }
      
      mDynamicRangeIndicatorEnabled = enableDynamicRangeIndicator;
    }
    
    public override bool Cast ()
    {
      base.Cast ();

      foreach (BuildingBase building in mDanceBuildings) {
        CastForBuilding (building);
      }

      // base.Cast starts the cooldown even with no buildings, and the return value only reports
      // whether a field was created. Each CastForBuilding ends the previous field, so after the
      // loop only the last building's field remains.
      return mDanceBuildings.Count > 0;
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
      
      // Ending first disposes the old field and pops its music, so the push below keeps a single
      // disco entry on the music stack.
      if (mIsSpellActive) {
        EndSpellEffect ();
      }
      
      SpellDefinition definition = mSpellTemplate.FindDefinitionByLevel (building.EntityDefinition.Level);
      // The field uses the definition for this building's own level, its centre cell and its team
      // mask; the last argument is null when the building is not a DiscoBuilding.
      mDanceFieldWorldEffect = mWorldEffectManager.CreateDanceFieldEffect (building.EntityState.CenterCell, definition.Radius, 
                                                                           definition.Duration1, building.TeamsAggressiveAgainst, building as DiscoBuilding);
      mDanceFieldWorldEffect.gameObject.SetActive (true);
      mDanceFieldWorldEffect.EffectEnded += OnSpellEffectEnded;
      
      SundownAudioManager.Instance.PushMusicState(SundownAudioManager.MusicState.Disco);
      mIsSpellActive = true;
    }
    
    private void OnSpellEffectEnded (WorldEffectBase effect)
    {
      EndSpellEffect();
    }
    
    private void OnBuildingDestroyed (EntityBase sender, EffectSource effectSource, bool suppressVFX, EventArgs e) {
      sender.EntityState.EntityKilled -= OnBuildingDestroyed;
      
      // Any destroyed building ends the current field, even one that belongs to another building.
      EndSpellEffect ();
      
      // remove building from available list
      RangeIndicatedBuilding building = sender as RangeIndicatedBuilding;
      if (mDanceBuildings.Contains (building)) {
        mDanceBuildings.Remove (building);
      }
    }
    
    private void EndSpellEffect ()
    {
      // if spell is ended early, clean up
      if (null != mDanceFieldWorldEffect) {
        mDanceFieldWorldEffect.EffectEnded -= OnSpellEffectEnded;
        mDanceFieldWorldEffect.Dispose();
        mDanceFieldWorldEffect = null;
      }
      
      // Indicators are hidden and the music popped only while active, so repeated calls do nothing
      // more.
      if (mIsSpellActive) {
        foreach (BuildingBase building in mDanceBuildings) {
          RangeIndicatedBuilding indicatedBuilding = building as RangeIndicatedBuilding;
          indicatedBuilding.RadiusIndicator.Hide ();
        }
        
        SundownAudioManager.Instance.PopMusicState();
        mIsSpellActive = false;
      }
    }
    
    public override bool IsAvailable ()
    {
      // Once every building is destroyed the spell stays unavailable, whatever the base state.
      return base.IsAvailable () && CanRestock ();
    }
    
    public override bool CanRestock ()
    {
      return mDanceBuildings.Count > 0;
    }

    public override void UpdateSpell ()
    {
      base.UpdateSpell ();

      if (mDynamicRangeIndicatorEnabled) {
        // find distance from this building to nearest enemy
        if (mIsSpellActive || IsAvailable ()) {
          // This runs every update while a field is active or the spell is ready, and the enemy
          // list is fetched once and shared by all buildings.
          List<UnitBase> unitList = mWorld.FindActiveUnitsOfTeams (mTeamsAggressiveAgainst, false);
           
          // dynamic update visuals if spell is available
          foreach (RangeIndicatedBuilding building in mDanceBuildings) {
            
            // if in dance or ability ready, do proximity check for nearest enemy
            float distSqr = float.MaxValue;
            foreach (UnitBase u in unitList) {
              float newDistSqr = (u.EntityState.CurrentCell - building.EntityState.CenterCell).sqrMagnitude;
              distSqr = Mathf.Min (newDistSqr, distSqr);
              
              // Scanning stops once a unit is within SmallestRelevantDistanceSqr, so the value
              // passed is the true minimum only when no unit is that close; with no enemies
              // float.MaxValue is passed. A unit offset by (3, 4) cells gives 25.
              if (distSqr <= building.RadiusIndicator.SmallestRelevantDistanceSqr) {
                break;
              }
            }
          
            building.RadiusIndicator.DynamicUpdateForGameplayAttraction (distSqr);
          }
        }                
      }
    }
    
    public override void Dispose ()
    {
      // Ending first disposes the field and pops any pushed music before the kill subscriptions
      // are dropped.
      EndSpellEffect ();
      
      foreach (RangeIndicatedBuilding building in mDanceBuildings) {
        building.EntityState.EntityKilled -= OnBuildingDestroyed;
      }
      
      mDanceBuildings.Clear ();
    }
  }
}
