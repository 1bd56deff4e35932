/*
 * Runs a raiding unit. Enter turns off diagonal path search and makes the unit aggressive. Each
 * Update with no current target checks whether any building of the unit's preferred target types
 * is active, and switches to the leave-town strategy when none is.
 */
using UnityEngine;
using TorviVia;
using System.Collections.Generic;

public class StrategyRaid : StrategyBase {
	public StrategyRaid() {}
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		entity.EntityState.PathFinder.EnableDiagonalSearch = false;
		entity.EntityState.Aggressive = true;
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);
		
		EntityState attackerState = entity.EntityState;
        
        if (attackerState.TargetEntity == null) {
            bool canAttackBuildings = false;
            
            // Types are checked in list order, and the scan stops at the first type with an active
            // building. An empty preferred list makes the raider leave as soon as it has no
            // target.
            for (int preferredIndex=0; preferredIndex < entity.EntityDefinition.PreferredBuildingTargets.Count; ++preferredIndex) {
                List<BuildingBase> preferredBuildings = World.Instance.BuildingList.FilterBuildings(entity.EntityDefinition.PreferredBuildingTargets[preferredIndex], EntityType.None);
                
                foreach (BuildingBase building in preferredBuildings) {
                    if (building.BuildingState == BuildingState.State_Active) {
                        canAttackBuildings = true;
                    }
                }
                
                if (canAttackBuildings) {
                    break;
                }
            }
            
            if (!canAttackBuildings) {
                entity.EntityState.ChangeAgent(StrategyAgent.STRATEGY_LEAVETOWN);
            }
        }
	}
}
