/*
 * A melee squash attack. Damage is DamagePerShot times DamageModification, and a hit that meets or
 * exceeds the target's current health flags the target as squashed before the damage is applied.
 * FireShot needs a non-null target entity. The aggro radius grows by the per-shot increase plus
 * the base damage.
 */
using UnityEngine;
using TorviVia;

public class AttackSquash : AttackBase
{
    #region Methods
    
    // ------------ Overridden From AttackBaseType ------------
    public override void FireShot(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
    {
        base.FireShot(entity, targetEntity, targetCell);

        EntityState targetState = targetEntity.EntityState;
        float damage = entity.EntityDefinition.DamagePerShot * entity.EntityState.DamageModification;
        
        if (damage >= targetState.CurrentHealth)
        {
            // Set before ApplyDamage, so the flag is already in place when the lethal damage
            // lands.
            targetState.AnimationState.IsSquashed = true;
        }
        
        ApplyDamage(entity, targetEntity, damage, new EffectSource(entity), true);

        entity.EntityState.CurrentAggroRadius += entity.EntityDefinition.AggroRadiusIncreasePerShot + entity.EntityDefinition.DamagePerShot;
    }

    #endregion
}
