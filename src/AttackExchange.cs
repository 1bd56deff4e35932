/*
 * Trades blows: the attacker damages its target, and the target deals its own modified per-shot
 * damage back unless it is dancing or panicked.
 */
using UnityEngine;
using TorviVia;

public class AttackExchange : AttackBase
{
    public override void FireShot(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
    {
        base.FireShot(entity, targetEntity, targetCell);
        //we only do the scalar as the target will do its scaling when dealing its own damage back

        float attackDamage = entity.EntityDefinition.DamagePerShot * entity.EntityState.DamageModification;
        // Aggro grows by the per-shot increase plus the unmodified definition damage, before any
        // damage is applied.
        entity.EntityState.CurrentAggroRadius += entity.EntityDefinition.AggroRadiusIncreasePerShot + entity.EntityDefinition.DamagePerShot;

        ApplyDamage(entity, targetEntity, attackDamage, new EffectSource(entity), false);

        // The return hit uses the target as its effect source, so it is credited to the target.
        if (!targetEntity.EntityState.AnimationState.IsDancing && !targetEntity.EntityState.AnimationState.IsPanicked)
        {
            float targetDamage = targetEntity.EntityDefinition.DamagePerShot * targetEntity.EntityState.DamageModification;
            ApplyDamage(targetEntity, entity, targetDamage, new EffectSource(targetEntity), false);
        }

        ApplyPerShotFX(entity, attackDamage, entity.EntityState.CurrentExplosionParams);
        ApplyPerTargetFX(entity, targetEntity);
    }
}
