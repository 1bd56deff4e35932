using UnityEngine;

public class StrategyBounceMortar : StrategyProjectile
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        // Starts just above the ground so the landing check in Update does not fire on the first
        // frame.
        entity.EntityState.Altitude = 0.1f;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        // Altitude at or below zero means a landing; the agent check stops this from firing again
        // while move agent 13 is active.
        if (entity.EntityState.Altitude <= 0.0f &&
            entity.EntityState.AgentMove.CurrentAgentID != 13)
        {
            entity.EntityState.Altitude = 0.1f;
            entity.EntityState.JumpTimer = entity.EntityState.JumpDuration = 2.0f;  // add two seconds of hang time for animation
            entity.EntityState.JumpGravity = 12.0f;
            entity.EntityState.JumpVelocity = 12.0f;
            entity.EntityState.AgentMove.ChangeAgent(13);
        }


        base.Update(entity, deltatime);
    }
}
