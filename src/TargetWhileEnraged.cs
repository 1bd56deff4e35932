/*
 * Targeting for enraged entities. It re-searches only when there is no target, the target becomes
 * untargetable, or the entity has no Distracted effect. While the distraction lasts, the current
 * target is kept. A found attractor applies the Distracted effect, and the preferred-target search
 * handles the rest.
 */
using UnityEngine;
using TorviVia;

public class TargetWhileEnraged : TargetBase
{
    public TargetWhileEnraged() : base()
    {
        mDistractionDuration = TuningVariables.Instance().GetVariableAsFloat("Distracted Duration", 1f);
        // Static fields are rewritten by each construction. The multiplier is a ratio of two
        // tuning values; for example, 1.5 / 1.2 gives 1.25.
        mDistractionSpeedBoost = TuningVariables.Instance().GetVariableAsFloat("Enraged Zombie Speedup LOS", 1f) / TuningVariables.Instance().GetVariableAsFloat("Enraged Zombie Speedup", 1f);
    }



    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState entityState = entity.EntityState;

        if (ShouldUpdateTarget(entity))
        {
            if (entityState.TargetEntity == null 
                || !CanTargetEntity(entity, entityState.TargetEntity)
                || !entityState.EntityEffectManager.HasEffectOfType(EntityEffectType.Distracted))
            {
                EntityBase nearestTarget = null;

                // Check if unit has aggro immunity
                if (entity.EntityDefinition.AggroImmunity != AggroImmunityType.Both)
                {
                    nearestTarget = FindAttractionTarget(entity, entityState, null, -1f, TargetArea.Everywhere, 0f);

                    if (nearestTarget != null && nearestTarget.IsOfType(EntityType.Attractor))
                    {
                        // The effect is applied only when the attractor differs from the current
                        // target.
                        if(entityState.TargetEntity == null || entityState.TargetEntity.ID != nearestTarget.ID)
                        {
                            entityState.EntityEffectManager.ApplyOrRefreshDistractedEffect(SOURCE_ID_DISTRACTION, nearestTarget, mDistractionSpeedBoost, mDistractionDuration);
                        }
                    }
                }

                // The attraction result is replaced by FindNearestPreferredTarget when nothing was
                // found, or when PrefersTarget returns true for it.
                if (nearestTarget == null || entity.PrefersTarget(nearestTarget))
                {
                    nearestTarget = FindNearestPreferredTarget(entity);
                }
                entityState.TargetEntity = nearestTarget;


                if (nearestTarget != null)
                {
                    entityState.CurrentTargetCell = nearestTarget.GetTargetCell(entity);
                }
            }
        }
    }

    /// <summary>
    /// How long units are distracted for after switching attraction targets.
    /// </summary>
    private static float mDistractionDuration;

    /// <summary>
    /// Multiplier for speed while distracted.
    /// </summary>
    private static float mDistractionSpeedBoost;
}
