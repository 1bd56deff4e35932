/*
 * Targets the nearest unit on any team this entity is aggressive against, measured from its center
 * cell. When nothing qualifies, Update keeps the previous target.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetNearestEnemy : TargetBase
{
    public TargetNearestEnemy() : base()
    {
    }


    private UnitBase GetNearestEnemy(EntityBase entity)
    {
        EntityState entityState = entity.EntityState;

        UnitBase targetEntity = null;
        Vector2 center = entityState.CenterCell;
        float minRangeSquared = entity.EntityState.MinRangeSquared;

        // Only active units of the teams in TeamsAggressiveAgainst are fetched, and
        // CanTargetEntity filters them further.
        List<UnitBase> targets = mWorld.FindActiveUnitsOfTeams(entity.TeamsAggressiveAgainst,false);

        // The starting threshold means a unit at squared distance 100000000 (10000 cells) or more
        // is never chosen.
        float shortestDistanceSquared = 100000000;


        foreach (UnitBase target in targets)
        {
            if(CanTargetEntity(entity,target))
            {
                Vector2 result = target.EntityState.CurrentCell;
                Vector2 distance = result - center;
                float currentSquared = distance.sqrMagnitude;
                // Unlike the ally search, a target at exactly the minimum range is accepted here.
                if (currentSquared < shortestDistanceSquared && currentSquared >= minRangeSquared)
                {
                    shortestDistanceSquared = currentSquared;
                    targetEntity = target;
                }
            }
        }

        return targetEntity;
    }


    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
    }


    public override void Update(EntityBase entity, float deltatime)
    {
        if (ShouldUpdateTarget(entity))
        {
            EntityState entityState = entity.EntityState;
            UnitBase nearestEnemy = GetNearestEnemy(entity);
            // When no enemy is found, TargetEntity and CurrentTargetCell are left unchanged.
            if (nearestEnemy != null)
            {
                entityState.TargetEntity = nearestEnemy;
                entityState.CurrentTargetCell = nearestEnemy.GetTargetCell(entity);
            }
        }
    }
}
