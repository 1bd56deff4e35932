/*
 * Direct movement with constant hopping. When the entity is on the ground or its jump timer has
 * run out, the timer restarts at JumpDuration, and the jump update then sets the altitude.
 */
using UnityEngine;

public class MoveBounce : MoveDirect
{
    public MoveBounce()
    {
    }

    public override void Enter( EntityBase entity, float deltatime )
    {
        base.Enter( entity, deltatime );
    }

    public override void Update( EntityBase entity, float deltatime )
    {
        base.Update( entity, deltatime );

        EntityState state = entity.EntityState;

        if ( state.Altitude <= 0.0f || state.JumpTimer <= 0.0f )
        {
            state.JumpTimer = state.JumpDuration;
        }
        
        UpdateJump( state, deltatime );
    }

}; // end MoveBounce Class
