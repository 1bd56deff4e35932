/*
 * Damages every aggressive-team unit in a cone that reaches out from the shooter toward the target
 * cell, then plays per-shot effects and widens the shooter's aggro radius.
 */
using UnityEngine;
using TorviVia;

public class AttackCone : AttackBase
{
    public override void FireShot(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
    {
        base.FireShot(entity, targetEntity, targetCell);

        float attackDamage = entity.EntityDefinition.DamagePerShot * entity.EntityState.DamageModification;

        Vector2 normDir = (targetCell - entity.EntityState.CurrentCell).normalized;
        Vector2 offset = normDir * entity.EntityState.MaxRange;
        // The cone's far center lies MaxRange along the aim direction and its apex one cell behind
        // the shooter: from (0,0) toward (3,4) with range 5, the center is (3,4) and the apex is
        // (-0.6,-0.8).
        Vector2 center = entity.EntityState.CurrentCell + offset;

        var unitsInRange = mWorld.FindActiveUnitsInCone(entity.EntityState.CurrentCell - normDir, center, entity.EntityDefinition.SplashSize,
            UnitList.GetFilterByEntityTeams(entity.TeamsAggressiveAgainst));

        foreach (var unit in unitsInRange)
        {
            ApplyDamage(entity, unit, attackDamage, new EffectSource(entity), false);
            ApplyPerTargetFX(entity, unit);
        }

        ApplyPerShotFX(entity, attackDamage, entity.EntityState.CurrentExplosionParams);
        entity.EntityState.CurrentAggroRadius += entity.EntityDefinition.AggroRadiusIncreasePerShot + entity.EntityDefinition.DamagePerShot;
    }
}
