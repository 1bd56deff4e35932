/*
 * Sends each steamroller building on its defend-mode truck route, configured by the spell
 * definition for that building's level. The constructor keeps the buildings matching the
 * template's required name and subscribes to their kill events; a killed building is unsubscribed
 * and removed, and the spell is available and restockable only while any remain. Cast starts the
 * cooldown and calls CastForBuilding for each tracked building, and scripts can call
 * CastForBuilding directly, optionally starting the cooldown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
	public class SteamrollerSpell : Spell
	{
		private World mWorld;
		private List<BuildingBase> mSpawnFromBuildings;
		
		public SteamrollerSpell(World world, SpellTemplate template, int highestBuildingLevel) : base(template, highestBuildingLevel)
		{
			mWorld = world;

			// The list returned by the lookup is kept as is, and OnBuildingDestroyed and Dispose
			// change it directly.
			mSpawnFromBuildings = mWorld.BuildingList.FindBuildingsWithName(template.RequiredBuildingName);
			foreach (BuildingBase building in mSpawnFromBuildings)
			{
				building.EntityState.EntityKilled += OnBuildingDestroyed;
			}
		}

		public override bool Cast()
		{
			base.Cast();
			if (mSpawnFromBuildings != null && mSpawnFromBuildings.Count > 0)
			{
				foreach (BuildingBase building in mSpawnFromBuildings)
				{
					// Each building is cast to SteamrollerBuilding; CastForBuilding dereferences
					// it, so a matching building of another type gives a null reference.
					CastForBuilding( building as SteamrollerBuilding );
				}
				return true;
			}
			return false;
		}
		
		public override bool Cast (UnityEngine.Vector3 worldPosition) {
			return false;
		}


		// Can be called by scripts to allow conditional initiation of the spell
		public void CastForBuilding(SteamrollerBuilding building, bool putOnCooldown=false)
		{
			if(putOnCooldown)
				base.Cast ();
			
			SpellDefinition definition = mSpellTemplate.FindDefinitionByLevel( building.EntityDefinition.Level );
			building.StartDefendModeTruckRoute (definition);
		}
		
		private void OnBuildingDestroyed(EntityBase sender, EffectSource effectSource, bool suppressVFX, EventArgs e)
		{
			sender.EntityState.EntityKilled -= OnBuildingDestroyed;
			BuildingBase building = sender as BuildingBase;
			if(mSpawnFromBuildings.Contains( building ))
			{
				mSpawnFromBuildings.Remove( building );
			}
		}
		
		public override bool IsAvailable()
		{
			return base.IsAvailable () && mSpawnFromBuildings.Count > 0;
		}
		
		public override bool CanRestock()
		{
			return mSpawnFromBuildings.Count > 0;
		}
		
		public override void Dispose () {
			foreach(var icf in mSpawnFromBuildings)
			{
				icf.EntityState.EntityKilled -= OnBuildingDestroyed;
			}
			mSpawnFromBuildings.Clear();
		}
	}
}
