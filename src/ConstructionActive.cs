/*
 * Advances a building's construction timer using the server clock. Enter moves a paused build back
 * to in progress and runs Update at once. Update only works while construction is in progress and
 * the game is in build mode. Remaining time is the construction length minus the seconds since
 * ActionTime, truncated to an int and floored at 0. When the build is hurried or time runs out,
 * ActionTime is advanced and the entity's completion handler runs.
 */
using System;
using UnityEngine;

public class ConstructionActive : ConstructionBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        if (entity.EntityState.ConstructionState == ConstructionState.State_Paused)
        {
            entity.EntityState.ConstructionState = ConstructionState.State_InProgress;
        }

        Update(entity, deltatime);
    }

    public override void Update (EntityBase entity, float deltatime)
    {
        // The timer only advances in build mode.
        if (entity.EntityState.ConstructionState == ConstructionState.State_InProgress &&
            CurrentGameMode.Instance.GameModeType == GameModeType.Build)
        {
            DateTime now = ServerClock.Now;
            // For example, a length of 600 with 250.7 seconds elapsed gives (int)349.3 = 349
            // remaining.
            double secondsElapsed = (now - entity.EntityState.ActionTime).TotalSeconds;
            
            entity.EntityState.ConstructionTimeRemaining = Mathf.Max((int)(entity.EntityState.ConstructionLength - secondsElapsed), 0);
            if (entity.EntityState.ConstructionHurried || entity.EntityState.ConstructionTimeRemaining <= 0)
            {
                if (entity.EntityState.ConstructionHurried)
                {
                    // A hurried build moves ActionTime forward only by the time actually spent,
                    // for example 600 − 349 = 251 seconds. A build that finished normally moves it
                    // by the full length.
                    entity.EntityState.ActionTime = entity.EntityState.ActionTime.AddSeconds(entity.EntityState.ConstructionLength - entity.EntityState.ConstructionTimeRemaining);
                }
                else
                {
                  entity.EntityState.ActionTime = entity.EntityState.ActionTime.AddSeconds(entity.EntityState.ConstructionLength);
                }
                entity.EntityState.ConstructionTimeRemaining = 0;

                entity.OnConstructionComplete();
            }
        }
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
    }   
}
