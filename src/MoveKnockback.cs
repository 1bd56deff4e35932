/*
 * Pushes an entity 0.9 cells directly away from the last cell that damaged it, along a short hop.
 * Enter stores the start, end, elapsed time and total time under keyed entries in AgentStateStore.
 * Update reads and advances those entries each frame, and Exit removes them. Once the time runs
 * out, the entity lands and returns to its previous move agent.
 */
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

public class MoveKnockback : MoveBase
{
	const float					SPEED_MOD = 1.0f;		// Speed increase required for movement.
	const float					KNOCKBACK_DISTANCE = 0.9f;

    private float mJumpGravity = -6.6f;

    public MoveKnockback()
	{
        // Halving the tuned gravity gives a lower, slower arc than MoveJump's for the same flight
        // time.
        mJumpGravity = -TuningVariables.Instance().GetVariableAsFloat("Jump Gravity", 0f) * 0.5f;
	}

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
		
		// Compute knockback destination.
		Vector2 startCoord = entity.EntityState.CurrentCell;
		// The push direction is the unit vector from the damage source to the entity.
		Vector2 endCoord = entity.EntityState.CurrentCell + (entity.EntityState.CurrentCell - entity.EntityState.LastDamageSourceCell).normalized * KNOCKBACK_DISTANCE;
		float distanceToDestination = (startCoord - endCoord).magnitude;
		
		// If bad coordinates i.e. start and end is the same then force non zero number.
		if (distanceToDestination == 0.0f)
		{
			// If the entity stands exactly on the damage source, the normalized direction is zero,
			// so the push is forced along +x instead.
			endCoord = new Vector2( entity.EntityState.CurrentCell.x + KNOCKBACK_DISTANCE, entity.EntityState.CurrentCell.y);
			distanceToDestination = KNOCKBACK_DISTANCE;
		}
		
		float xSpeed = entity.EntityState.CurrentSpeed * SPEED_MOD;
		
		// This must not be zero.
		if (xSpeed < float.Epsilon)
		{
			// With this fallback, a 0.9-cell push takes 0.9 time units.
			xSpeed = 1.0f;
		}
		
		// Total time taken travelling.
		float tTime = distanceToDestination / xSpeed;
		
		// Add to state machine state dictionary.
		entity.EntityState.AgentStateStore.Add("MoveKnockback_startCell", entity.EntityState.CurrentCell);
		// Update casts these entries back to their types, so Enter must run before Update. Exit
		// removes all four.
		entity.EntityState.AgentStateStore.Add("MoveKnockback_destinationCell", endCoord);
		entity.EntityState.AgentStateStore.Add("MoveKnockback_accumulatedTime", 0.0f);
		entity.EntityState.AgentStateStore.Add("MoveKnockback_totalTime", tTime);
	}
	
    public override void Exit(EntityBase entity, float deltatime)
    {
		// Remove from state machine state dictionary.
		entity.EntityState.AgentStateStore.Remove("MoveKnockback_startCell");
		entity.EntityState.AgentStateStore.Remove("MoveKnockback_destinationCell");
		entity.EntityState.AgentStateStore.Remove("MoveKnockback_accumulatedTime");
		entity.EntityState.AgentStateStore.Remove("MoveKnockback_totalTime");
		
        base.Exit(entity, deltatime);
    }

    public override void Update(EntityBase entity, float deltatime)
    {        
        base.Update(entity, deltatime);
		
		EntityState es = entity.EntityState;

		Vector2 startCoord = (Vector2)entity.EntityState.AgentStateStore["MoveKnockback_startCell"];
		Vector2 destinationCoord = (Vector2)entity.EntityState.AgentStateStore["MoveKnockback_destinationCell"];
	
		float tTime = (float)entity.EntityState.AgentStateStore["MoveKnockback_totalTime"];
		float accumulatedTime = (float)entity.EntityState.AgentStateStore["MoveKnockback_accumulatedTime"];
		
		// Elapsed time is written back each frame because the stored value is the only record of
		// progress.
		accumulatedTime += deltatime;
		entity.EntityState.AgentStateStore["MoveKnockback_accumulatedTime"] = accumulatedTime;
		// Once the full time has passed, altitude is zeroed before switching back, so the entity
		// never remains in the air.
		if (accumulatedTime >= tTime)
		{
            es.Altitude = 0.0f;
			entity.EntityState.AgentMove.ChangeToPreviousAgent();
		}
		else
		{
            // The position is interpolated linearly from start to end by the elapsed share of the
            // time.
            float percent = accumulatedTime / tTime;
            Vector2 coord = startCoord + (destinationCoord - startCoord) * percent;
            
            EntityType entityTypeAtPosition = World.GetInstance().NavigationGrid.EntityTypeGrid.GridValue(
                                                Mathf.FloorToInt(coord.x), 
                                                Mathf.FloorToInt(coord.y));
            // A cell that is destructible or impassible for this entity leaves it where it is, but
            // time still advances and the arc continues.
            if (!entity.EntityState.IsTypeDestructableOrImpassible(entityTypeAtPosition))
            {
                es.CurrentCell = coord;
            }
            
			// Jump - Y coordinate.
			float vi = -0.5f * mJumpGravity * tTime;
			float at = accumulatedTime;
			float y = vi * at + 0.5f * mJumpGravity * at * at;
			
            es.Altitude = y;
		}
    }
}
