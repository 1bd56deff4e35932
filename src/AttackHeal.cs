/*
 * Heals on each shot, scaled by the damage modifier. Walls and barricades are routed through
 * ApplyDamage, a single damageable target is healed directly, and a nonzero splash size heals
 * allies around the target. A null target does nothing.
 */
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

public class AttackHeal : AttackBase
{
	public override void FireShot(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
    {
        base.FireShot(entity, targetEntity, targetCell);
        
        EntityState entityState = entity.EntityState;
        
        // Healing reuses DamagePerShot: 10 with a modifier of 1.5 heals 15.
        float healingAmount = entity.EntityDefinition.DamagePerShot * entityState.DamageModification;
        
        if(targetEntity != null)
        {
            if(targetEntity.IsOfType(EntityType.Wall) || targetEntity.IsOfType(EntityType.Barricade))
            {
                ApplyDamage(entity, targetEntity, healingAmount, new EffectSource(entity), false);
            }
            else if(entity.EntityDefinition.SplashSize == 0.0f)
            {
                if (targetEntity.IsDamageable)
                {
                    targetEntity.EntityState.ApplyHeal(healingAmount, new EffectSource(entity));
                }
            }
            else
            {
				HealInArea(entity, targetEntity.EntityState.CurrentCell, healingAmount);
                ApplyPerShotFX(entity, 0.0f);
            }

			// Aggro grows once per shot that has a target, whichever branch ran.
			if (entityState.Parent != null)
			{
				entityState.Parent.EntityState.CurrentAggroRadius += entity.EntityDefinition.AggroRadiusIncreasePerShot;
			}
        }
    }
    
	private void HealInArea(EntityBase sourceEntity, Vector2 targetCenter, float healAmount)
	{
        List<UnitBase> unitsInRange = mWorld.FindActiveUnitsInRange(targetCenter, sourceEntity.EntityDefinition.SplashSize);

        foreach(UnitBase unit in unitsInRange)
        {
            EffectSource effectSource = new EffectSource(sourceEntity);
            
            // Enemies and the healer itself are excluded; the chosen target is healed only if it
            // is a non-enemy unit in range.
            if (!sourceEntity.IsAggressiveAgainst(unit.Team) && unit.ID != sourceEntity.ID)
            {
                unit.EntityState.ApplyHeal(healAmount, effectSource);
                ApplyPerTargetFX(sourceEntity, unit);
            }
        }
	}
}
