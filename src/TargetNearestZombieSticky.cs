/*
 * Keeps a zombie target until it becomes untargetable or drifts too far away, then switches to the
 * nearest one found anywhere.
 */
using UnityEngine;

public class TargetNearestZombieSticky : TargetBase
{
    private readonly float MAX_STICKY_DISTANCE_SQR = 100f; //if the target gets >10 tiles away, target a new closest target
    public TargetNearestZombieSticky() : base()
    {

    }

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        entity.EntityState.TargetEntity = null;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        EntityState entityState = entity.EntityState;
        if (ShouldUpdateTarget(entity))
        {
            // The distance is taken between current cells and compared squared; for example, a
            // target 11 cells away gives 121 > 100, which forces a new search.
            if (entityState.TargetEntity == null || !CanTargetEntity(entity, entityState.TargetEntity)
            || (entityState.TargetEntity.EntityState.CurrentCell-entityState.CurrentCell).sqrMagnitude > MAX_STICKY_DISTANCE_SQR)
            {
                UnitBase target = GetNearestZombieTarget(entity, 1000f, TargetArea.Everywhere);
                if (target != null)
                {
                    // The target cell is recomputed only when a different object is chosen, so
                    // picking the same zombie again keeps its existing cell.
                    if (!ReferenceEquals(target, entityState.TargetEntity))
                        entityState.CurrentTargetCell = target.GetTargetCell(entity);
                    entityState.TargetEntity = target;
                }
            }
        }
    }
}
