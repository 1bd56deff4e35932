using UnityEngine;

/**
 * TargetNearestEntity: Sub-class of TargetBase, which updates the target to be the closest entity
 */
public class TargetNearestEntityInRange : TargetBase
{
    /// <summary>
    /// How long units are distracted for after switching attraction targets.
    /// </summary>
    private float mDistractionDuration;

    ///<summary>
    /// TargetNearestEntity Constructor
    ///</summary>
    public TargetNearestEntityInRange() : base()
    {
        // Read once per instance; the default is 1 when the tuning value is absent.
        mDistractionDuration = TuningVariables.Instance().GetVariableAsFloat("Distracted Duration", 1f);
    }

    ///<summary>
    /// Update the passed in entity
    ///</summary>
    ///<param name="entity">Entity to update</param> 
    ///<param name="deltatime">The amount of time that has passed since this knows it was called last</param> 
    public override void Update(EntityBase entity, float deltatime)
    {
        if (ShouldUpdateTarget(entity))
        {
            EntityState entityState = entity.EntityState;
            EntityBase nearestTarget = null;

            // Check if unit has aggro immunity
            if (entity.EntityDefinition.AggroImmunity != AggroImmunityType.Both)
            {
                // A search range of -1 means no range limit for entities that are not buildings.
                float searchRange = -1f;
                TargetArea targetArea = TargetArea.Everywhere;
                // Set for a building whose StackBase is a bunker.
                bool isBunkerZombie = false;

                // If this is a bunker, limit search to things that are inside the wall
                if (entity.IsOfType(EntityType.Building))
                {
                    searchRange = entity.EntityState.MaxRange;
                    targetArea = TargetArea.InsideWall;

                    BuildingBase building = entity as BuildingBase;
                    if (building.StackBase != null && building.StackBase.IsOfType(EntityType.Bunker))
                    {
                        isBunkerZombie = true;
                    }
                }

                nearestTarget = FindAttractionTarget(entity, entityState, null, searchRange, targetArea, entity.EntityState.MinRangeSquared);

                // A bunker first searches inside the wall, then widens to everywhere if nothing
                // turned up there.
                if (nearestTarget == null && isBunkerZombie)
                {
                    // Don't limit search for bunker zombies
                    nearestTarget = FindAttractionTarget(entity, entityState, null, searchRange, TargetArea.Everywhere, entity.EntityState.MinRangeSquared);
                }

                // Check for distraction
                if(nearestTarget != null && nearestTarget.IsOfType(EntityType.Attractor) && entity.IsOfType(EntityType.Unit))
                {
                    // The distracted effect is applied or refreshed only when the unit switches to
                    // a new attractor, so keeping the same lure never re-triggers it.
                    if(entityState.TargetEntity == null || entityState.TargetEntity.ID != nearestTarget.ID)
                    {
                        // Ratio of the two enraged speedup tunings, so a distracted unit moves at
                        // the line-of-sight speedup rate. Example: 1.5 / 1.2 gives 1.25.
                        float speedMultiplier = TuningVariables.Instance().GetVariableAsFloat("Enraged Zombie Speedup LOS", 1f) / TuningVariables.Instance().GetVariableAsFloat("Enraged Zombie Speedup", 1f);
                        entityState.EntityEffectManager.ApplyOrRefreshDistractedEffect(SOURCE_ID_DISTRACTION, nearestTarget, speedMultiplier, mDistractionDuration);
                    }
                }

            }

            // Decorations can still get targeted
            if (nearestTarget == null && !entity.IsOfType(EntityType.Building))
            {
                // Units with full aggro immunity, or that found nothing, fall back to the nearest
                // defending building within maximum range.
                nearestTarget = GetNearestDefendingBuilding(entity, entity.EntityDefinition.MaxRangeSquared);
            }

            // If the target entity has changed update the target cell
            if (nearestTarget != null)
            {
                // The target cell is recomputed only on a change of target, so movement toward the
                // current target is not reset every update.
                if (entityState.TargetEntity == null || nearestTarget.ID != entityState.TargetEntity.ID)
                {
                    entityState.CurrentTargetCell = nearestTarget.GetTargetCell(entity);
                }
            }

            entityState.TargetEntity = nearestTarget;
        }
    }
}
