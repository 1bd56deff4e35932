/*
 * Keeps the current zombie target while it is targetable and in range, and otherwise searches
 * everywhere within 1000 for the nearest one.
 */
using UnityEngine;

public class TargetNearestZombie : TargetBase
{
    public TargetNearestZombie() : base()
    {

    }

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        // Clearing the target makes the first eligible update run a fresh search.
        entity.EntityState.TargetEntity = null;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState entityState = entity.EntityState;
        
        if (ShouldUpdateTarget(entity))
        {
            if (entityState.TargetEntity == null || !CanTargetEntity(entity, entityState.TargetEntity) || !entity.TargetInRange(entityState.TargetEntity))
            {
                UnitBase target = GetNearestZombieTarget(entity,1000f,TargetArea.Everywhere);
                // If the search finds nothing, the previous target stays assigned.
                if(target != null)
                {
                    entityState.TargetEntity = target;
                    entityState.CurrentTargetCell = target.GetTargetCell(entity);
                }
            }
        }
    }
}
