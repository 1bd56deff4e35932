/*
 * A self-detonating attack: each fired shot explodes at the entity's center cell, damaging every
 * unit and building in splash range that it may target. Exploding-type entities then kill
 * themselves. Enter subscribes to the entity's EntityKilled event and Exit unsubscribes, so an
 * entity killed while in this state also explodes, unless VFX are suppressed. The spawn sound
 * plays at the start of a burst, and the death sound plays at the end of a burst when the entity
 * was firing.
 */
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

public class AttackProximityDetonate : AttackBase
{        
    #region Methods
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        
        // This subscription pairs with the removal in Exit. Without that removal the handler would
        // stay attached after the state ends.
        entity.EntityState.EntityKilled += OnEntityKilled;
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
        
        entity.EntityState.EntityKilled -= OnEntityKilled;
    }

    private void OnEntityKilled(EntityBase sender, EffectSource effectSource, bool suppressVFX, System.EventArgs e)
    {
        // The handler detaches itself first, so a second kill event on the same entity does not
        // explode again.
        sender.EntityState.EntityKilled -= OnEntityKilled;
        
        if (suppressVFX == false)
        {
            Explode(sender);
        }
    }
    
    //--------------------------------------------------------------------------------------------
    //  Override Methods
    //--------------------------------------------------------------------------------------------
    
    public override void BeginBurst(EntityBase entity)
    {
        base.BeginBurst(entity);
        
        SundownAudioManager.Instance.PlayUnitSpawnSfx(entity);
    }

    public override void EndBurst(EntityBase entity)
    {
        // AttackingState is read before base.EndBurst runs.
        if (entity.EntityState.AttackingState == EntityState.AttackState.Firing)
        {
            SundownAudioManager.Instance.PlayUnitDeathSfx(entity);
        }
        base.EndBurst(entity);
    }
    
    public override void FireShot(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
    {
        base.FireShot(entity, targetEntity, targetCell);
        
        Explode (entity);

        // Only Exploding-type entities die after detonating. Others stay alive and can fire again.
        if (entity.IsOfType(EntityType.Exploding))
        {
            entity.EntityState.Kill(new EffectSource (entity), true);
        }
    }

    private void Explode(EntityBase entity)
    {
        Vector2 center = entity.EntityState.CenterCell;
        
        // The unit query is already filtered to teams the entity is aggressive against. The
        // building query is not, so buildings are team-checked in the loop below.
        List<UnitBase> targets = mWorld.FindActiveUnitsInRange(center, entity.EntityDefinition.SplashSize, 
                                                           UnitList.GetFilterByEntityTeams(entity.TeamsAggressiveAgainst),
                                                           false, EntityType.All, EntityType.None);
        List<BuildingBase> buildingTargets = mWorld.FindBuildingsInRange(center, entity.EntityDefinition.SplashSize, EntityType.All, EntityType.None);

        foreach (UnitBase target in targets)
        {
            if (TargetBase.CanTargetEntity(entity, target))
            {
                ApplyDamageToTarget(entity, target);
                ApplyPerTargetFX(entity, target);
            }
        }
        
        foreach (BuildingBase target in buildingTargets)
        {
            // Skips buildings that have a StackBase, buildings that can't be targeted, and
            // buildings of teams the entity is not aggressive against.
            if ((null != target.StackBase) || 
                (false == TargetBase.CanTargetEntity(entity, target)) || 
                (false == entity.IsAggressiveAgainst(target.Team)))
            {
                continue;
            }
            
            ApplyDamageToTarget(entity, target);
        }
        
        // Per-shot effects run once per explosion, after all damage is applied.
        ApplyPerShotFX(entity, entity.EntityDefinition.DamagePerShot, null);
    }
    
    #endregion

    #region Helpers

    private void ApplyDamageToTarget(EntityBase source, EntityBase target)
    {
        // Uses raw DamagePerShot with no DamageModification. The source's cell is recorded as the
        // target's last damage source.
        ApplyDamage(source, target, source.EntityDefinition.DamagePerShot, new EffectSource (source), false);
        target.EntityState.LastDamageSourceCell = source.EntityState.CurrentCell;
    }
    
    #endregion
}
