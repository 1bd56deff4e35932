/*
 * Places an oil slick world effect on the center cell of each oil slick building, with radius,
 * slowdown and durations taken from the spell definition for that building's level. The
 * constructor keeps only range-indicated buildings that match the template's required or
 * associated names, or takes one given building, and subscribes to their kill events. Cast clears
 * the previous effect list and calls CastForBuilding per target. While the dynamic indicator is
 * enabled and the spell is available, UpdateSpell passes each building's radius indicator the
 * squared distance to the nearest active unit of the targeted teams.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace TorviVia
{
	public class OilSlick : Spell
	{
		private World mWorld;
		private WorldEffectManager mWorldEffectManager;
		private List<RangeIndicatedBuilding> mOilSlickBuildings;
		private List<WeOilSlick> mOilSlickWorldEffects;

		private EntityTeam mTeamsAggressiveAgainst = EntityTeam.Horde;
        private bool mDynamicRangeIndicatorEnabled;
	
		public OilSlick(World world, SpellTemplate template, int highestBuildingLevel, bool enableDynamicRangeIndicator = false, RangeIndicatedBuilding singleBuildingOnly = null) : base(template, highestBuildingLevel)
		{
			mWorld = world;
			mWorldEffectManager = world.WorldEffectManager;
			mOilSlickBuildings = new List<RangeIndicatedBuilding>();
			if (singleBuildingOnly == null)
			{
				// Build the target list
				List<BuildingBase> buildings = mWorld.BuildingList.FindBuildingsWithName(template.RequiredBuildingName);

				foreach (string associatedName in template.AssociatedBuildingNames) {
					buildings.AddRange( mWorld.BuildingList.FindBuildingsWithName(associatedName)  );
				}

				foreach(BuildingBase building in buildings )
				{
					if (building is RangeIndicatedBuilding) {
						mOilSlickBuildings.Add(building as RangeIndicatedBuilding );
						building.EntityState.EntityKilled += OnBuildingDestroyed;
					}
				}
			} 
			else
			{
				mOilSlickBuildings.Add(singleBuildingOnly);
				singleBuildingOnly.EntityState.EntityKilled += OnBuildingDestroyed;
			}

			if (mOilSlickBuildings.Count > 0) {
				// Only the first target's teams are stored, and UpdateSpell measures every target
				// against these teams.
				mTeamsAggressiveAgainst = mOilSlickBuildings [0].TeamsAggressiveAgainst;
			}

			mOilSlickWorldEffects = new List<WeOilSlick>();
			mDynamicRangeIndicatorEnabled = enableDynamicRangeIndicator;
		}

		public override bool Cast()
		{
			base.Cast();
		
			// Cleared on each cast, so the list holds only the effects created by the latest cast.
			mOilSlickWorldEffects.Clear();
		
			int buildingCount = mOilSlickBuildings.Count;
			if (mOilSlickBuildings != null && buildingCount > 0)
			{
				foreach (RangeIndicatedBuilding oilSlickBuilding in mOilSlickBuildings)
				{
					CastForBuilding(oilSlickBuilding);
				}
				return true;
			}
			return false;
		}
		
		// Can be called by scripts to allow conditional initiation of the spell
		public void CastForBuilding(BuildingBase building, bool putOnCooldown=false)
		{
			// There is no building name check here. The building is cast to RangeIndicatedBuilding
			// to hide its indicator, so a building of any other type gives a null reference at
			// that step.
			if(putOnCooldown)
				base.Cast ();
			
			SpellDefinition definition = mSpellTemplate.FindDefinitionByLevel( building.EntityDefinition.Level );
			
			WeOilSlick oilSlickEffect = mWorldEffectManager.CreateOilSlickEffect( 
				building.EntityState.CenterCell,
				definition.Radius,
				definition.MoveSpeedMultiplier,
				definition.Duration1,
				definition.Duration2,
				definition.Duration3,
				building.TeamsAggressiveAgainst,
				building 
				);
			oilSlickEffect.gameObject.SetActive( true );
			mOilSlickWorldEffects.Add( oilSlickEffect );
			
			// Hide the building's radius indicator immediately
			(building as RangeIndicatedBuilding).RadiusIndicator.Hide();

            SundownAudioManager.Instance.PlayDecoyActivateSfx(building);
        }

		public override bool Cast (UnityEngine.Vector3 worldPosition) {
			return false;
		}

		public override void UpdateSpell()
		{
			base.UpdateSpell();
			
			if (mDynamicRangeIndicatorEnabled && IsAvailable())
			{
				
                List<UnitBase> enemiesVulnerableToAgent = mWorld.FindActiveUnitsOfTeams( mTeamsAggressiveAgainst );
							
				foreach (RangeIndicatedBuilding building in mOilSlickBuildings)
				{
					// Starts at float.MaxValue, so a building with no active units of the targeted
					// teams passes the largest possible distance.
					float dist = float.MaxValue;
				
					// get nearest unit
					foreach( UnitBase unit in enemiesVulnerableToAgent ) {
						// Squared cell distance avoids a square root: a unit 3 cells across and 4
						// up gives 25.
						float d = (unit.EntityState.CurrentCell - building.EntityState.CenterCell).sqrMagnitude;
						dist = Mathf.Min(d, dist);
						// The scan stops at the first unit within the indicator's smallest
						// relevant squared distance, so the value passed on can be larger than the
						// true minimum.
						if(dist <= building.RadiusIndicator.SmallestRelevantDistanceSqr)
							break;
					}
										
					building.RadiusIndicator.DynamicUpdateForGameplayAttraction(dist);
				}
			}
		}
		
		/// <summary>
		/// No world effect is removed here; the building is only unsubscribed and dropped from the
		/// targets.
		/// </summary>
		private void OnBuildingDestroyed(EntityBase sender, EffectSource effectSource, bool suppressVFX, EventArgs e)
		{
            sender.EntityState.EntityKilled -= OnBuildingDestroyed;

			RangeIndicatedBuilding building = sender as RangeIndicatedBuilding;
			if(mOilSlickBuildings.Contains( building ))
			{
				mOilSlickBuildings.Remove( building );
			}
		}
		
		public override bool IsAvailable()
		{
			return base.IsAvailable () && mOilSlickBuildings.Count > 0;
		}
		
		public override bool CanRestock()
		{
			return mOilSlickBuildings.Count > 0;
		}
		
		/// <summary>
		/// Hides and unhooks each remaining building; the slick effect list is cleared without
		/// acting on the effects themselves.
		/// </summary>
		public override void Dispose () {
			foreach(var oilSlick in mOilSlickBuildings)
			{
				oilSlick.RadiusIndicator.Hide();
				oilSlick.EntityState.EntityKilled -= OnBuildingDestroyed;
			}
			mOilSlickBuildings.Clear();
			mOilSlickWorldEffects.Clear();
		}
	}
	
}
