/*
 * Shared explosion behaviour for agents whose subclasses decide when to detonate. Each Update asks
 * ShouldExplode. On a detonation it damages either the single target entity (zero splash size) or
 * everything in range with flat or tapered damage, plays effects, calls the OnExploded hook, and
 * then asks ShouldSelfDestruct. Subclasses override these hooks to change when explosions happen
 * and whether the entity survives them.
 */
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

public abstract class AttackExplode : AttackBase
{
	public abstract bool ShouldExplode(EntityBase entity, float deltatime);

    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState entityState = entity.EntityState;

        if (ShouldExplode(entity, deltatime))
        {
            float explosionDamage = entity.EntityDefinition.DamagePerShot;

            // A splash size of exactly zero means a single-target hit on TargetEntity; with no
            // damageable target, only the effects play.
            if(entity.EntityDefinition.SplashSize == 0.0f)
            {
                if(entityState.TargetEntity != null && entityState.TargetEntity.IsDamageable)
                {
                    ApplyDamage(entity, entityState.TargetEntity, explosionDamage, new EffectSource(entity), false);

                    if (entityState.Parent != null)
                    {
                        entityState.Parent.EntityState.CurrentAggroRadius += entity.EntityDefinition.AggroRadiusIncreasePerShot;
                    }
                }

                // This call passes no explosion params, unlike the splash branch below.
                ApplyPerShotFX(entity, explosionDamage);
            }
            else
            {
                // Tapered params, when present, replace the flat DamagePerShot with distance-based
                // damage from the tapered definition.
                if(entityState.CurrentExplosionParams.TaperedExplosionParams == null)
                {
                    ApplyRegularDamage(entity, entityState, explosionDamage);
                } 
                else
                {
                    ApplyTaperingDamage(entity, entityState, entityState.CurrentExplosionParams.TaperedExplosionParams);
                }
				
				ApplyPerShotFX(entity, explosionDamage, entityState.CurrentExplosionParams);
            }
            
            // OnExploded runs before ShouldSelfDestruct, so a subclass can update state that the
            // self-destruct check then reads, such as a remaining-destination list.
            OnExploded(entity, deltatime);
            
            if (ShouldSelfDestruct(entity, deltatime))
            {
                // Projectiles are deactivated, stripped of their spawned objects and despawned
                // rather than killed; any other entity is killed with an empty effect source.
                if (entity.IsOfType(EntityType.Projectile))
                {
                    entityState.Active = false;
                    CleanUpGameObjectList(entityState);

                    UnitBase unitEntity = entity as UnitBase;
                    
                    unitEntity.Despawn(UnitDespawnOptions.PlayDeathSfx);
                    entity.SetActive(false);
                }
                else
                {
                    entity.EntityState.Kill(new EffectSource(), true);
                }
            }
        }
    }

    /// <summary>
    /// Deactivates each spawned object, returns it to the reticle manager, then empties the list.
    /// </summary>
    protected virtual void CleanUpGameObjectList(EntityState state)
    {
        foreach (GameObject currSpawnedGameObject in state.GameObjectList)
        {
            currSpawnedGameObject.SetActive(false);
            mWorld.ReticleManager.ReleaseReticle(currSpawnedGameObject);
        }

        state.GameObjectList.Clear();
    }

    /// <summary>
    /// Hook called after every detonation; it does nothing by default.
    /// </summary>
    protected virtual void OnExploded(EntityBase entity, float deltatime)
    {
        
    }

    /// <summary>
    /// Defaults to true, so one explosion ends the entity; overrides can keep it alive for later
    /// explosions.
    /// </summary>
    protected virtual bool ShouldSelfDestruct(EntityBase entity, float deltatime)
    {
        return true;
    }

    private void ApplyTaperingDamage
    (
        EntityBase sourceEntity,
        EntityState sourceState,
        ChargedExplosionDefinition.TaperedExplosionParams taperingDamageDefinition
    )
    {
        // Both differences are computed once and passed down, so every target reuses them.
        float outerMinusInnerRadiusDamageSquared = taperingDamageDefinition.OuterRadiusSquared - taperingDamageDefinition.InnerRadiusSquared;
        float outerMinusInnerDamage = taperingDamageDefinition.OuterDamage - taperingDamageDefinition.InnerDamage;
        
        // Units are gathered within the outer radius using the friendly-fire filter, and each is
        // checked again for targetability before it is damaged.
        List<UnitBase> unitsInLargerRadius =
            mWorld
                .FindActiveUnitsInRange(sourceState.CurrentCell, taperingDamageDefinition.OuterRadius, GetFilterForDamageableUnits(sourceEntity));
        
        foreach (UnitBase unit in unitsInLargerRadius)
        {
            if (TargetBase.CanTargetEntity(sourceEntity, unit))
            {
                Vector2 unitCell = unit.EntityState.CurrentCell;
                Vector2 distance = unitCell - sourceState.CurrentCell;
                float distanceMagnitudeSquared = distance.sqrMagnitude;

                ApplyTaperingDamageToEntity(
                    unit,
                    sourceEntity,
                    sourceState,
                    distanceMagnitudeSquared,
                    taperingDamageDefinition.InnerRadiusSquared,
                    taperingDamageDefinition.OuterRadiusSquared,
                    outerMinusInnerRadiusDamageSquared,
                    taperingDamageDefinition.InnerDamage,
                    outerMinusInnerDamage
                );
            }
        }

		// Buildings are considered only when the source's parent is a unit; each must pass the
		// friendly-fire or team-aggression test and then the targetability check.
		if (sourceEntity.EntityState.Parent.IsOfType(EntityType.Unit))
		{
			List<BuildingBase> buildingList =
                mWorld
                    .FindBuildingsInRange(sourceState.CurrentCell, taperingDamageDefinition.OuterRadius);

			foreach (BuildingBase building in buildingList)
			{
				if (sourceEntity.EntityDefinition.FriendlyFire || sourceEntity.IsAggressiveAgainst(building.Team))
				{
                    if(TargetBase.CanTargetEntity(sourceEntity, building))
                    {
                        Vector2 distance = building.EntityState.CurrentCell - sourceState.CurrentCell;
                        float distanceMagnitude = distance.sqrMagnitude;
                        ApplyTaperingDamageToEntity(
                            building,
                            sourceEntity,
                            sourceState,
                            distanceMagnitude,
                            taperingDamageDefinition.InnerRadiusSquared,
                            taperingDamageDefinition.OuterRadiusSquared,
                            outerMinusInnerRadiusDamageSquared,
                            taperingDamageDefinition.InnerDamage,
                            outerMinusInnerDamage
                        );
                    }
				}
			}
		}

		// The parent's aggro radius grows once per explosion, not once per target.
		if (sourceState.Parent != null)
        {
            sourceState.Parent.EntityState.CurrentAggroRadius += sourceEntity.EntityDefinition.AggroRadiusIncreasePerShot;
        }
    }

    private void ApplyTaperingDamageToEntity
    (
        EntityBase target,
        EntityBase sourceEntity,
        EntityState sourceState,
        float distanceSquared,
        float innerRadiusSquared,
        float outerRadiusSquared,
        float taperRange,
        float innerDamage,
        float taperDamageRange
    )
    {
        // Targets beyond the outer radius take nothing, even if the search returned them.
        if (distanceSquared <= outerRadiusSquared)
        {
            float explosionDamage;
            if (distanceSquared <= innerRadiusSquared)
            {
                explosionDamage = innerDamage;
            }
            else
            {
                // Damage is linear in squared distance, not distance: with inner radius 1, outer
                // radius 3, inner damage 100 and outer damage 20, a target at distance 2 takes 100
                // + (-80) × (4 - 1) / (9 - 1) = 70.
                explosionDamage = innerDamage + taperDamageRange * (distanceSquared - innerRadiusSquared) / taperRange;
            }

            ApplyDamage(sourceEntity, target, explosionDamage, new EffectSource(sourceEntity), false);
            
            // The explosion's cell is recorded on the target as its last damage source.
            target.EntityState.LastDamageSourceCell = sourceState.CurrentCell;
            ApplyPerTargetFX(sourceEntity, target);
        }
    }

    /// <summary>
    /// Deals flat damage to every targetable unit within SplashSize, then, for explosions whose
    /// parent or spawning entity is a unit, to buildings as well.
    /// </summary>
    private void ApplyRegularDamage(EntityBase sourceEntity, EntityState sourceState, float damage)
    {
        EffectSource effectSource = new EffectSource(sourceEntity);
        
        List<UnitBase> unitsInRadius = mWorld
            .FindActiveUnitsInRange(sourceState.CurrentCell, sourceEntity.EntityDefinition.SplashSize, GetFilterForDamageableUnits(sourceEntity));

        foreach (UnitBase unit in unitsInRadius)
        {
            if (TargetBase.CanTargetEntity(sourceEntity, unit))
            {
                ApplyDamage(sourceEntity, unit, damage, effectSource, false);
                
                unit.EntityState.LastDamageSourceCell = sourceState.CurrentCell;
                ApplyPerTargetFX(sourceEntity, unit);
            }
        }
        
        if (sourceState.Parent != null)
        {
            sourceState.Parent.EntityState.CurrentAggroRadius += sourceEntity.EntityDefinition.AggroRadiusIncreasePerShot;
        }
        
        // Can't cast projectiles to buildings. See FindUnitsInRange(..)
        if (sourceEntity.EntityState.Parent.IsOfType(EntityType.Unit)
            || (sourceEntity.EntityState.SpawningEntity != null && sourceEntity.EntityState.SpawningEntity.IsOfType(EntityType.Unit)))
        {
            List<BuildingBase> buildingList =
                mWorld
                    .FindBuildingsInRange(sourceState.CurrentCell, sourceEntity.EntityDefinition.SplashSize);

            foreach (BuildingBase building in buildingList)
            {
                // Stacked buildings (non-null StackBase) and untargetable ones are skipped before
                // the team check.
                if (building.EntityState.IsTargetable && null == building.StackBase && TargetBase.CanTargetEntity(sourceEntity, building))
                {
                    if (sourceEntity.EntityDefinition.FriendlyFire || sourceEntity.IsAggressiveAgainst(building.Team))
                    {
                        ApplyDamage(sourceEntity, building, damage, effectSource, false);
                        building.EntityState.LastDamageSourceCell = sourceState.CurrentCell;
                        ApplyPerTargetFX(sourceEntity, building);
                    }
                }
            }
        }
    }

    /// <summary>
    /// With friendly fire, every unit category is searched; otherwise only the teams this entity is
    /// aggressive against.
    /// </summary>
    private UnitCategory GetFilterForDamageableUnits(EntityBase sourceEntity)
    {
        UnitCategory unitFilter = UnitCategory.All;
        if (!sourceEntity.EntityDefinition.FriendlyFire)
        {
            unitFilter = UnitList.GetFilterByEntityTeams(sourceEntity.TeamsAggressiveAgainst);
        }

        return unitFilter;
    }
}
