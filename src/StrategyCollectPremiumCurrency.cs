using UnityEngine;
using System;

/// <summary>
/// Adds premium currency at PremiumCurrencyLootRate per minute, up to the building's spare
/// capacity.
/// </summary>
public class StrategyCollectPremiumCurrency : AgentBase
{
    private static float SECONDS_IN_MINUTE = 60.0f;

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);

        EntityState entityState = entity.EntityState;

        entityState.ActionTime = ServerClock.Now;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        EntityState entityState = entity.EntityState;
        DateTime now = ServerClock.Now;

        int sparePremiumCurrency = entity.GetSparePremiumCurrencyCapacity();
        if (sparePremiumCurrency > 0)
        {
            float seconds = (float)(now - entityState.ActionTime).TotalSeconds;
            float accumulatedMinutes = seconds/SECONDS_IN_MINUTE;
            float accumulatedPremiumCurrency = entity.EntityDefinition.PremiumCurrencyLootRate * accumulatedMinutes;
            // Example: at rate 2 per minute, 90 s gives 3.0 and stores 3. 45 s gives 1.5, stores 1
            // and carries 0.5 forward.
            int accumulatedPremiumCurrencyInt = Mathf.FloorToInt(accumulatedPremiumCurrency);
            if (accumulatedPremiumCurrencyInt > 0)
            {
                accumulatedPremiumCurrencyInt = Mathf.Min(sparePremiumCurrency, accumulatedPremiumCurrencyInt);
                entity.EntityState.StorePremiumCurrency(accumulatedPremiumCurrencyInt);

                // The remainder is kept by moving ActionTime back. Example: 0.5 left at rate 2
                // sets ActionTime 0.25 minutes before now.
                float partialPremiumCurrency = accumulatedPremiumCurrency - accumulatedPremiumCurrencyInt;
                entityState.ActionTime = ServerClock.Now.AddMinutes((double)(-partialPremiumCurrency / entity.EntityDefinition.PremiumCurrencyLootRate));
            }
        }
        else
        {
            // When storage is full, time does not build up, so nothing is paid out in bulk once
            // space frees.
            entityState.ActionTime = now;
        }
    }
}
