using TorviVia;
using UnityEngine;

/// <summary>
/// Picks a human with a clear path from the attraction list. A failed search only drops the current
/// target when it can no longer be targeted.
/// </summary>
public class TargetNearbyHumans : TargetBase {

	public TargetNearbyHumans() {}
	
	public override void Update(EntityBase entity, float deltatime) {

		if(ShouldUpdateTarget(entity)) {
			EntityState state = entity.EntityState;
            EntityBase currentTargetEntity = FindAttractionTarget(entity, state, IsValidHumanTarget);

            // In the old code, certain traps would have their targets immediately accepted if the human was considered near.
            // In the new code, due to humans being spread in different areas of the map, this is overly aggressive, and actually 
            // causes target buildings to be lost, which results in immediate full-speed pathing across the whole map to the closest human.
            // In the future, we may also want to have some notion of Important Humans, like the townsfolk, so we can track
            // whether it is responsible to lose our current target.

			if(currentTargetEntity != null) {
				state.TargetEntity = currentTargetEntity;
                state.CurrentTargetCell = currentTargetEntity.GetTargetCell(entity);

				if (DebugLog.Instance.EnableVerboseReplayLogging)
					DebugLog.Instance.WriteLineFormat("New target: {0}! State: {1}", currentTargetEntity, entity.EntityState);
			}
			else if( state.TargetEntity != null
					&& !CanTargetEntity(entity, state.TargetEntity))
			{
                // The Distraction status effect will increase a traps aggro priority while targeting is falling back to normal methods.
                // Because of this, the target may not always be within range, so we need to validate okay to have this check here.

				if (DebugLog.Instance.EnableVerboseReplayLogging)
					DebugLog.Instance.WriteLineFormat("Dropping old target: {0}! State: {1}", state.TargetEntity, entity.EntityState);

				// CurrentTargetCell falls back to the entity's own cell so that movement code
				// still has a cell to use.
				state.TargetEntity = null;
                state.CurrentTargetCell = state.CurrentCell; // fallback to something to target even if we do not have a current entity 
			}

		}
	}
}
