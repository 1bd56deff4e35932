/*
 * Searches for the nearest zombie inside the wall on every eligible update, replacing the target
 * each time.
 */
using UnityEngine;

public class TargetNearestZombieInsideWall : TargetBase
{
    public TargetNearestZombieInsideWall() : base()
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
            EntityState entityState = entity.EntityState;
            UnitBase target = GetNearestZombieTarget(entity, 1000f, TargetArea.InsideWall);

            // Assigned even when null, so a target that leaves the walled area is dropped.
            entityState.TargetEntity = target;
            if (target != null)
            {
                entityState.CurrentTargetCell = target.GetTargetCell(entity);
            }
        }
    }
}
