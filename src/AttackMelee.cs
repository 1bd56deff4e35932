/*
 * Applies modified per-shot damage straight to the target with no projectile, then plays effects
 * and widens aggro.
 */
using UnityEngine;

public class AttackMelee : AttackBase
{
    public override void FireShot(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
    {
        base.FireShot(entity, targetEntity, targetCell);
        
        float attackDamage = entity.EntityDefinition.DamagePerShot * entity.EntityState.DamageModification;
        
        ApplyDamage(entity, targetEntity, attackDamage, new TorviVia.EffectSource(entity), false);
        ApplyPerShotFX(entity, attackDamage, entity.EntityState.CurrentExplosionParams);
        
        if(targetEntity != null)
        {
            ApplyPerTargetFX(entity, targetEntity);
        }

        // Aggro grows by the increase plus the unmodified damage: an increase of 2 and damage of
        // 10 add 12 per hit.
        entity.EntityState.CurrentAggroRadius += entity.EntityDefinition.AggroRadiusIncreasePerShot + entity.EntityDefinition.DamagePerShot;
    }
}
