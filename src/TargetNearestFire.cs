/*
 * Directs an entity toward the nearest burning unit or building on teams it is not aggressive
 * against. A target is kept across updates while it stays on fire, targetable and in range. A new
 * search is run only when one of those fails. Units and buildings are scored by separate
 * UpdateClosestFire overloads. Both share one running best distance and target by ref, so the
 * nearest of either kind wins.
 */
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

public class TargetNearestFire : TargetBase
{
    public TargetNearestFire() : base()
    {
    }



    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity,deltatime);
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        if (ShouldUpdateTarget(entity))
        {
            // Any failed check replaces the target with the search result, which may be null and
            // then clears it.
            EntityState entityState = entity.EntityState;

            // Check on current target
            if (entityState.TargetEntity == null 
                || !entityState.TargetEntity.EntityState.IsOnFire 
                || !CanTargetEntity(entity, entityState.TargetEntity)
                || !entity.TargetInRange(entityState.TargetEntity))
            {
                // Find a new target
                EntityBase target = GetNearestFire(entity, entity.EntityDefinition.MaxRange);
                entityState.TargetEntity = target;
            }

            if(entityState.TargetEntity != null)
            {
                // The closest target cell is recomputed on every update, including for a kept
                // target, so it follows a moving unit.
                entityState.CurrentTargetCell = entityState.TargetEntity.GetClosestTargetCell(entity);
            }
        }
    }



    /// <summary>
    /// Friendly units are measured from their current cell, and buildings from their cell closest
    /// to the searching entity.
    /// </summary>
    private EntityBase GetNearestFire(EntityBase fromEntity, float maxrange)
    {
        EntityState entityState = fromEntity.EntityState;

        EntityBase targetEntity = null;
        Vector2 centerCell = entityState.CenterCell;
        float shortestDistanceSquared = float.MaxValue;
        float minRangeSquared = fromEntity.EntityState.MinRangeSquared;

        // The negated check means only teams the entity is not aggressive against are scanned for
        // fires.
        if(!fromEntity.IsAggressiveAgainst(AttackerTroops.Team))
        {
            foreach (UnitBase other in AttackerTroops.Units)
            {
                UpdateClosestFire(other, centerCell, minRangeSquared, ref shortestDistanceSquared, ref targetEntity);
            }
        }

        if (!fromEntity.IsAggressiveAgainst(DefenderTroops.Team))
        {
            foreach (UnitBase other in DefenderTroops.Units)
            {
                UpdateClosestFire(other, centerCell, minRangeSquared, ref shortestDistanceSquared, ref targetEntity);
            }
        }

        if (!fromEntity.IsAggressiveAgainst(Townsfolk.Team))
        {
            foreach (UnitBase other in Townsfolk.Units)
            {
                UpdateClosestFire(other, centerCell, minRangeSquared, ref shortestDistanceSquared, ref targetEntity);
            }
        }

        //Buildings
        if (!fromEntity.IsAggressiveAgainst(EntityTeam.Town))
        {
            // Buildings are fetched through FilterBuildings with these type masks, and only when
            // the entity is not aggressive against the town.
            List<BuildingBase> buildingsToCheck = mWorld.BuildingList.FilterBuildings(EntityType.All, EntityType.Wall | EntityType.Decoration | EntityType.Trap);
            foreach (BuildingBase buildingToCheck in buildingsToCheck)
            {
                UpdateClosestFire(buildingToCheck, fromEntity, centerCell, minRangeSquared, ref shortestDistanceSquared, ref targetEntity);
            }
        }

        return targetEntity;
    }


    private void UpdateClosestFire (UnitBase unit, Vector2 centerCell, float minRangeSquared, ref float shortestDistanceSquared, ref EntityBase target)
    {
        EntityState entityState = unit.EntityState;
        // A burning unit counts only if it is damageable, not hidden, and its current cell is
        // inside the perimeter wall.
        if (unit.IsDamageable && !unit.Hidden && mWorld.PerimeterWall.IsPointInsideWall(entityState.CurrentCell) && entityState.IsOnFire)
        {
            Vector2 result = entityState.CurrentCell;
            Vector2 distanceToResult = result - centerCell;
            float currentDistanceSquared = distanceToResult.sqrMagnitude;

            // The unit check uses a strict lower bound, while the building check below accepts a
            // distance of exactly MinRangeSquared.
            if (currentDistanceSquared < shortestDistanceSquared && currentDistanceSquared > minRangeSquared)
            {
                shortestDistanceSquared = currentDistanceSquared;
                target = unit;       
            }     
        }
    }


    private void UpdateClosestFire(BuildingBase buildingToCheck, EntityBase entity, Vector2 centerCell, float minRangeSquared, ref float shortestDistanceSquared, ref EntityBase target)
    {
        EntityState entityState = buildingToCheck.EntityState;
        if (buildingToCheck.IsDamageable && entityState.IsOnFire)
        {
            // Distance is taken from the building's cell closest to the entity, so a large
            // building counts as near when any edge is close.
            Vector2 closestCandidate = buildingToCheck.GetClosestCell(entity);
            Vector2 distanceToResult = closestCandidate - centerCell;
            float currentDistanceSquared = distanceToResult.sqrMagnitude;

            if (currentDistanceSquared < shortestDistanceSquared && currentDistanceSquared >= minRangeSquared)
            {
                shortestDistanceSquared = currentDistanceSquared;
                target = buildingToCheck;
            }
        }
    }
}
