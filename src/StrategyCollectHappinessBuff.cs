using UnityEngine;
using System;

/// <summary>
/// Marks one stored bonus after TIME_TO_COLLECT seconds; it holds at most one until something
/// resets the flag.
/// </summary>
public class StrategyCollectHappinessBuff : AgentBase
{
    #region [KEYS]
    public static string KEY_HAPPINESS_STORED = "stratcollhapstored";
    #endregion

    /// <summary>
    /// Can be overridden from tuning on Enter. Because it is static, the tuned value applies to all
    /// instances.
    /// </summary>
    private static float TIME_TO_COLLECT = 600f; // Generate one happiness buf every 10 minutes

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);

        EntityState entityState = entity.EntityState;

        entityState.ActionTime = ServerClock.Now;

        // Initialize
        entity.EntityState.AgentStateStore.Add(KEY_HAPPINESS_STORED, 0);

        TIME_TO_COLLECT = TuningVariables.Instance().GetVariableAsFloat("EasterEgg Collection Time", TIME_TO_COLLECT);
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        EntityState entityState = entity.EntityState;
        DateTime now = ServerClock.Now;
        int isHappinessStored = (int)entityState.AgentStateStore[KEY_HAPPINESS_STORED];
        if (isHappinessStored == 0)
        {
            float secondsSinceLastLoot = (float)(now - entityState.ActionTime).TotalSeconds;
            if (secondsSinceLastLoot >= TIME_TO_COLLECT)
            {
                entityState.ActionTime = now;
                entity.EntityState.AgentStateStore[KEY_HAPPINESS_STORED] = 1;
            }
        }
        else
        {
            // While a bonus is stored, the timer is pinned to now so time does not build up toward
            // the next one.
            entityState.ActionTime = now;
        }
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        entity.EntityState.AgentStateStore.Remove(KEY_HAPPINESS_STORED);
    }
}
