using UnityEngine;

public class TargetRaid : TargetBase
{
    /// <summary>
    /// TargetRaid Constructor
    /// </summary>
    public TargetRaid() : base()
    {
    }


    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
    }



    /// <summary>
    /// Update the passed in entity
    /// </summary>
    /// <param name="entity">Entity to update</param> 
    /// <param name="deltatime">The amount of time that has passed since this knows it was called last</param> 
    public override void Update(EntityBase entity, float deltatime)
    {
        if (ShouldUpdateTarget(entity))
        {
            EntityState entityState = entity.EntityState;

            // Always null at this point, so the following check always passes.
            EntityBase nearestTarget = null;

            if (nearestTarget == null)
            {
                nearestTarget = FindNearestPreferredTarget(entity);
            }
            entityState.TargetEntity = nearestTarget;

            if (nearestTarget != null)
            {
                entityState.CurrentTargetCell = (nearestTarget.GetTargetCell(entity));
            }
        }
    }

    //TargetRaid overrides ShouldUpdateTarget to only retarget if the target is dead or null
    public override bool ShouldUpdateTarget(EntityBase entity)
    {
        if (base.ShouldUpdateTarget(entity))
        {
            if (entity.EntityState.TargetEntity == null)
            {
                return true;
            }

            if (!entity.EntityState.TargetEntity.EntityState.IsAlive)
            {
                return true;
            }
        }
        return false;
    }

}
