/*
 * On throttled frames, retargets the entity to the nearest live, targetable building that is not a
 * wall, bunker, gate or decoration.
 */
using UnityEngine;

public class TargetNearestBuilding : TargetBase {


    public TargetNearestBuilding() {}
	
	public override void Update(EntityBase entity, float deltatime) {

		if(ShouldUpdateTarget(entity)) {
			EntityState state = entity.EntityState;

            BuildingBase nearestBuilding = GetNearestDefendingBuilding(entity);
            state.TargetEntity = nearestBuilding;
            if(nearestBuilding != null) {
                // A null result clears the target but keeps the old target cell.
                state.CurrentTargetCell = nearestBuilding.GetClosestTargetCell(entity);
            }
		}
	}
}
