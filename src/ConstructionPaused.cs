using UnityEngine;

public class ConstructionPaused : ConstructionBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        if (entity.EntityState.ConstructionState == ConstructionState.State_InProgress)
        {            
            // Elapsed time is measured from ActionTime to CreationTime, not to the current clock.
            double secondsElapsed = (entity.EntityState.CreationTime - entity.EntityState.ActionTime).TotalSeconds;
            
            entity.EntityState.ConstructionTimeRemaining = Mathf.Max((int)(entity.EntityState.ConstructionLength - secondsElapsed), 0);
            // Time still left sends the building back to State_Paused, so ConstructionActive marks
            // it in progress again on Enter.
            entity.EntityState.ConstructionState = 
                entity.EntityState.ConstructionTimeRemaining > 0 ? ConstructionState.State_Paused : ConstructionState.State_Complete;
        }
    }
}
