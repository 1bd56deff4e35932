/*
 * Puts out fire when a projectile arrives. On arrival it deactivates and clears ignited effects,
 * using a water removal source, from its single target or from allies and buildings within its
 * splash size. It then widens its parent's aggro radius, hides its spawned objects and deactivates
 * itself. No damage is dealt, and effects are played with zero damage.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackExtinguish : AttackBase
{
	private bool ShouldExtinguish(EntityBase entity, float deltatime)
	{
		return entity.EntityState.AtDestination();
	}

    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState entityState = entity.EntityState;

        if (ShouldExtinguish(entity, deltatime))
		{
            entityState.Active = false;

            //for single target, just apply to the target
            if (entity.EntityDefinition.SplashSize == 0.0f)
            {
                //if our target still exists and can be damaged
                if (entityState.TargetEntity != null && entityState.TargetEntity.IsDamageable)
                {
                    ApplyPerShotFX(entity, 0.0f);
                    ApplyPerTargetFX(entity, entityState.TargetEntity);

                    if(entityState.TargetEntity.EntityState.IsOnFire)
                    {
                        entityState.TargetEntity.EntityState.EntityEffectManager.ClearAllIgnitedEffects(EffectRemovalSourceType.Water);
                    }

                    if (entityState.Parent != null)
                    {
                        entityState.Parent.EntityState.CurrentAggroRadius += entity.EntityDefinition.AggroRadiusIncreasePerShot;
                    }
                }
            }
            else
            {
                // With tapered params set, nothing is extinguished, but the projectile still
                // deactivates below.
                if(entityState.CurrentExplosionParams.TaperedExplosionParams == null)
                {
                    ApplyPerShotFX(entity, 0.0f);
                    ExtinguishInArea(entity, entityState);
                }
            }

            // Spawned objects are only deactivated here, and the list is then emptied.
            foreach (GameObject currSpawnedGameObject in entityState.GameObjectList)
            {
                currSpawnedGameObject.SetActive(false);
            }

            entityState.GameObjectList.Clear();

            entity.SetActive(false);
        }
    }

    private void ExtinguishInArea(EntityBase sourceEntity, EntityState sourceState)
    {
        // The area is centred on CenterCell; only units the source is not aggressive against are
        // affected, while the buildings below are affected regardless of team.
        List<UnitBase> unitsInRange = mWorld.FindActiveUnitsInRange(sourceState.CenterCell, sourceEntity.EntityDefinition.SplashSize);

        foreach(UnitBase unit in unitsInRange)
        {
            if(!sourceEntity.IsAggressiveAgainst(unit.Team))
            {
                ApplyPerTargetFX(sourceEntity, unit);
                
                if (unit.EntityState.IsOnFire)
                {
                    unit.EntityState.EntityEffectManager.ClearAllIgnitedEffects(EffectRemovalSourceType.Water);
                }

                // The parent's aggro radius grows once per affected unit and building, so a larger
                // group raises it more.
                if (sourceState.Parent != null)
                {
                    sourceState.Parent.EntityState.CurrentAggroRadius += sourceEntity.EntityDefinition.AggroRadiusIncreasePerShot;
                }
            }
        }

        List<BuildingBase> buildingsInRange = mWorld.FindBuildingsInRange(sourceState.CenterCell, sourceEntity.EntityDefinition.SplashSize);
        foreach(BuildingBase building in buildingsInRange)
        {
            ApplyPerTargetFX(sourceEntity, building);
                
            if (building.EntityState.IsOnFire)
            {
                building.EntityState.EntityEffectManager.ClearAllIgnitedEffects(EffectRemovalSourceType.Water);
            }

            if (sourceState.Parent != null)
            {
                sourceState.Parent.EntityState.CurrentAggroRadius += sourceEntity.EntityDefinition.AggroRadiusIncreasePerShot;
            }
        }
    } // ExtinguishInArea()
}
