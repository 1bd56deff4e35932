/*
 * Spawns one defender unit in the defend group at the empty cell nearest a chosen world position.
 * The parameterless Cast does nothing and returns false, so this spell works only when cast at a
 * position. The unit's template comes from the spell's spawned unit name, and its level comes from
 * the highest available spell level's definition.
 */
using System;
using UnityEngine;
using Random = System.Random;

namespace TorviVia
{
	public class ZombieAttractorStationary : Spell
	{
		private World mWorld;
	
		public ZombieAttractorStationary(World world, SpellTemplate template, int highestBuildingLevel)  : base(template, highestBuildingLevel)
		{
			mWorld = world;
		}


        public override bool Cast()
		{
			return false;
		}
		
		public override bool Cast(Vector3 worldPosition) {
            base.Cast(worldPosition);

            Vector2 cellBase = mWorld.BuildingList.FindNearestEmptyCell(worldPosition);
            HumanTroops defenders = mWorld.DefenderTroops;
            UnitTemplate unitTemplate = UnitTemplateModel.Instance().GetTemplateByName(mSpellTemplate.SpawnedUnitName);
            UnitDefinition unitStats = unitTemplate.FindDefinitionByLevel(HighestAvailableSpellLevelDefinition.SpawnedUnitLevel);

            defenders.AddUnit(unitStats, EntityGroup.Defend, cellBase);

            return true;
		}
	}
}
