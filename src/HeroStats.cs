/*
 * Tracks one hero's level, experience, stamina, stamina boost and display name, and mirrors each
 * player-driven change to the server by enqueuing a transaction on World's ServerSync. Level
 * thresholds and stamina caps come from the HeroDefinitionsModel singleton, so its definitions
 * must be parsed before these numbers mean anything. Stamina is never ticked. It is stored as a
 * baseline value plus the time that baseline was taken, and every read recomputes it from the time
 * elapsed since then at the tuning recovery rate, adding the boosted rate for the part of that
 * time inside the boost window. Serialize and Deserialize use the same keys.
 */
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using Mathf = UnityEngine.Mathf;
using Telemetry;

/// <summary>
/// This class handles what the customer sees in the Warrior Stats MenuPopup.
/// </summary>
public class HeroStats
{
    public delegate void HeroLevelUpEventHandler(HeroStats sender, EventArgs args);
    /// <summary>
    /// Raised once per successful level-up call, after the level and transactions are updated, so
    /// handlers see the new level.
    /// </summary>
    public event HeroLevelUpEventHandler HeroLevelUp;
    protected virtual void OnHeroLevelUpEventHandler(EventArgs args)
    {
        if (HeroLevelUp != null)
        {
            HeroLevelUp(this, args);
        }
    }

    public const string DefaultName = "TXT_DEFAULT_HERO_NAME";

    public HeroStats ()
	{
        mName = Localization.Get(DefaultName);
	}

    /// <summary>
    /// Returns true if upgade was successful
    /// </summary>
    public bool UpgradeWithResources(Hero.HeroType heroType, SpentResourcesReceipt receipt, int discountPercent = 0)
    {
        if (!IsMaxLevel())
        {
            // This is the cost of leaving the current level. A hero who is short of it still
            // levels up, and the missing XP is sent to the server first. For example, with a cost
            // of 100 and 40 experience, an XP transaction for 60 is enqueued and experience
            // becomes 0.
            int xpCost = HeroDefinitionsModel.Instance().GetXpForLevel(mLevel);
            if (xpCost > mExperience)
            {
                // add enough xp so that you're at your MAX before performing the upgrade
                int addXp = xpCost - mExperience;
                
                Transaction xpTransaction = TransactionFactory.CreateHeroXpTransaction(addXp);
                World.GetInstance().ServerSync.EnqueueTransaction(xpTransaction);

                mExperience = 0;
            }
            else
            {
                // deduct exp
                mExperience = mExperience - xpCost;
            }

            mLevel++;

            // upgrade hero
            Transaction upgradeTransaction = TransactionFactory.CreateHeroLevelUpTransaction(heroType, xpCost, receipt, discountPercent);
            // This is enqueued after any top-up XP transaction above. The telemetry event that
            // follows reports the new level and whether a discount applied.
            World.GetInstance().ServerSync.EnqueueTransaction(upgradeTransaction);

            // Record hero level up as telemetry event
            TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateHeroUpgradedEvent(heroType, mLevel, discountPercent > 0));

            // Invoke the event
            OnHeroLevelUpEventHandler(EventArgs.Empty);

            return true;
        }

        return false;
    }

    public bool IsMaxLevel()
    {
        // This is true whenever the definitions are unparsed, because MaxLevel is then 0 and the
        // level starts at 1.
        return mLevel >= HeroDefinitionsModel.Instance().MaxLevel;
    }

    // add experience points
    public void AddExperience(int xp, Hero.HeroType heroType)
    {
        // Zero or negative amounts are ignored entirely, and no transaction is sent.
        if (xp > 0)
        {
            mExperience = mExperience + xp;
            int nextLevelXp = HeroDefinitionsModel.Instance().GetXpForLevel(mLevel);

            // The server receives the full amount once. Each level gained below then gets its own
            // level-up transaction, with no receipt and no discount.
            Transaction transaction = TransactionFactory.CreateHeroXpTransaction(xp);
            World.GetInstance().ServerSync.EnqueueTransaction(transaction);

            if (mExperience >= nextLevelXp)
            {
                // The loop lets a large grant cross several levels, subtracting each level's
                // threshold in turn. For example, with thresholds of 50 at level 1 and 80 at level
                // 2, adding 140 to 0 leaves 90 at level 2, then 10 at level 3, and stops there if
                // level 3 needs more than 10.
                while (mExperience >= nextLevelXp)
                {
                    mExperience = mExperience - nextLevelXp;
                    mLevel++;

                    Transaction upgradeTransaction = TransactionFactory.CreateHeroLevelUpTransaction(heroType, nextLevelXp, null, 0);
                    World.GetInstance().ServerSync.EnqueueTransaction(upgradeTransaction);

                    nextLevelXp = HeroDefinitionsModel.Instance().GetXpForLevel(mLevel);
                }

                // The event fires once, however many levels were gained.
                OnHeroLevelUpEventHandler(EventArgs.Empty);
            }
        }
    }

    public bool TryPaidRefillStamina()
    {
        // If stamina is already full, this returns false without charging and without showing a
        // popup.
        if (Stamina < MaxStamina)
        {
            World world = World.GetInstance();
            // The cost defaults to 0 when the tuning variable is absent, in which case the balance
            // check always passes and nothing is deducted.
            int refillCost = TuningVariables.Instance().GetVariableAsInt("Hero XP Refill Cost", 0);

            if (world.ResourceManager.PremiumCurrencyBalance >= refillCost)
            {
                // Captured before the refill so the telemetry event can report the stamina the
                // local hero had beforehand.
                float staminaBeforeRefill = world.LocalHero.Stats.FractionalStamina;

                // The FractionalStamina setter rebases to MaxStamina as of now, so recovery
                // restarts from full.
                world.LocalHero.Stats.FractionalStamina = world.LocalHero.Stats.MaxStamina;

                Transaction transaction = TransactionFactory.CreateHeroStaminaRefilledTransaction(world.LocalHero.Stats.Stamina, TuningVariables.Instance().GetVariableAsInt("Hero XP Refill Cost", 0));
                world.ServerSync.EnqueueTransaction(transaction);

                // deduct resource
                world.ResourceManager.PremiumCurrencyBalance -= refillCost;

                // Send telemetry event
                TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRefillHeroStaminaEvent(world.LocalHero.Stats.Level, staminaBeforeRefill));
                TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(refillCost, "HeroRefillStamina"));

                return true;
            }
            else
            {
                // When there is too little premium currency, the insufficient-currency popup is
                // shown through the UINavigator object and nothing is charged.
                UnityEngine.GameObject.Find("UINavigator").GetComponent<TorviVia.UiNavigator>().ShowPopupInsufficientPremiumCurrency(null, null);
                return false;
            }
        }

        return false;
    }

    public void Deserialize(Dictionary<string, object> heroDict)
    {
        object tmp = null;

        // Every key is optional. A missing key leaves the current value in place, so a partial
        // dictionary updates only the fields it carries.
        if (heroDict.TryGetValue("level", out tmp))
        {
            mLevel = Convert.ToInt32(tmp);
        }

        if (heroDict.TryGetValue("xp", out tmp))
        {
            mExperience = Convert.ToInt32(tmp);
        }


        if (heroDict.TryGetValue("stamina", out tmp))
        {
            // Together, stamina and timestamp restore the baseline; the current stamina is
            // recomputed from them on each read.
            mLastStaminaUpdateValue = Convert.ToSingle(tmp);
        }

        if (heroDict.TryGetValue("timestamp", out tmp))
        {
            mLastStaminaUpdateTime = ServerClock.ToDateTime(Convert.ToInt64(tmp));
        }

        if (heroDict.TryGetValue("boosttimestamp", out tmp))
        {
            mBoostStartTime = ServerClock.ToDateTime(Convert.ToInt64(tmp));
        }

        if (heroDict.TryGetValue("boostduration", out tmp))
        {
            mBoostDuration = ServerClock.ToTimeSpan(Convert.ToInt64(tmp));
        }

        if (heroDict.TryGetValue("name", out tmp))
        {
            mName = Convert.ToString(tmp);
        }
    }

    public Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> output = new Dictionary<string, object>();

        // Writes the keys Deserialize reads. The stamina written is the stored baseline, not the
        // recomputed current value.
        output.Add("level", mLevel);
        output.Add("xp", mExperience);
        output.Add("stamina", mLastStaminaUpdateValue);
        output.Add("timestamp", ServerClock.ToTimestamp(mLastStaminaUpdateTime));
        output.Add("boosttimestamp", ServerClock.ToTimestamp(mBoostStartTime));
        output.Add("boostduration", mBoostDuration.TotalSeconds);
        output.Add("name", mName);

        return output;
    }

    public void SetName(Hero.HeroType heroType, string value)
    {
        // A null or empty name falls back to the localized default, and the stored name is what
        // gets sent to the server. The Name setter, unlike this method, enqueues no transaction.
        mName = string.IsNullOrEmpty(value) ? LocalizationUtil.LocPrint(DefaultName) : value;

        Transaction transaction = TransactionFactory.CreateHeroNameUpdatedTransaction(heroType, mName);
        World.GetInstance().ServerSync.EnqueueTransaction(transaction);
    }

    public bool Boost()
    {
        // A boost can't be bought while one is running; Boost returns false in that case.
        if (!IsBoosted)
        {
            int boostCost = TuningVariables.Instance().GetVariableAsInt("Stamina Boost Cost", 0);

            World world = World.GetInstance();
            // Only the balance is checked here. The cost goes to the server in the transaction,
            // and this method deducts nothing locally.
            if (world.ResourceManager.PremiumCurrencyBalance >= boostCost)
            {
                // snapshot our current value as the baseline
                mLastStaminaUpdateValue = FractionalStamina;
                mLastStaminaUpdateTime = ServerClock.Now;

                // boost must start now
                mBoostStartTime = ServerClock.Now;

                // TV is in minutes, TimeSpan expects T in 100 nanoseconds
                mBoostDuration = new TimeSpan(TuningVariables.Instance().GetVariableAsInt("Stamina Boost Duration", 10) * 600000000L);

                // make the transaction after we have the final duration
                // this way client and server timers should sync nie
                Transaction transaction = TransactionFactory.CreateHeroStaminaBoostedTransaction(boostCost, (int)mBoostDuration.TotalSeconds, FractionalStamina);
                // The duration is sent in whole seconds. With the default of 10 minutes, 10 ×
                // 600,000,000 ticks is 6,000,000,000 ticks, or 600 seconds.
                world.ServerSync.EnqueueTransaction(transaction);
                return true;
            }
        }

        return false;
    }

    public bool IsBoosted
    {
        get
        {
            // The window is half-open: the hero is boosted from the start time up to, but not
            // including, start plus duration. With the initial MinValue start and zero duration,
            // the hero is never boosted.
            return ServerClock.Now >= mBoostStartTime && ServerClock.Now < (mBoostStartTime + mBoostDuration);
        }
    }

    /// <summary>
    /// Returns the raw, unclamped stamina; FractionalStamina and Stamina cap it at MaxStamina.
    /// Rates are in stamina per hour. The normal rate applies to all time since the baseline, and
    /// the boosted rate is added on top for the overlap between that span and the boost window. For
    /// example, with a baseline of 2, 3 hours elapsed, the last hour inside a boost, and rates of 1
    /// and 2, the result is 2 + 3 + 2 = 7.
    /// </summary>
    private float CalculateFractionalStamina()
    {
        // calculate unboosted time
        TimeSpan unboostedTimePassed = (ServerClock.Now - mLastStaminaUpdateTime);

        // calculate boosted time
        TimeSpan boostedTimePassed = ServerClock.Min(ServerClock.Now, mBoostStartTime + mBoostDuration) - ServerClock.Max(mLastStaminaUpdateTime, mBoostStartTime);

        // time should never be negative, clamp it to 0
        if (boostedTimePassed.Ticks < 0)
        {
            // A boost that ended before the baseline time gives a negative overlap, which would
            // otherwise subtract stamina.
            boostedTimePassed = TimeSpan.Zero;
        }

        float unboostedDelta = (float)unboostedTimePassed.TotalHours * TuningVariables.Instance().GetVariableAsFloat("Stamina Recovery Rate", 1.0f);
        float boostedDelta = (float)boostedTimePassed.TotalHours * TuningVariables.Instance().GetVariableAsFloat("Boosted Stamina Recovery Rate", 1.0f);

        float deltaValue = unboostedDelta + boostedDelta;

        return mLastStaminaUpdateValue + deltaValue;
    }


    /// <summary>
    /// Returns the seconds needed to gain remainingAmount stamina, using the boosted rate only for
    /// the boost time still left. For example, with rates of 1 and 2 per hour, 1800 boost seconds
    /// left and 3 stamina needed, the boost yields 1800 × 3/3600 = 1.5 stamina, so the answer is
    /// 1800 + 1.5 × 3600 = 7200 seconds.
    /// </summary>
    public float CalculateRemainingTime(float remainingAmount)
    {
        // TV is in hours; remaining time is requested in seconds
        float _staminaSecondsRate = TuningVariables.Instance().GetVariableAsFloat("Stamina Recovery Rate", 1.0f) / 3600;

        // calculate time for unboosted remainder
        float remainingTime = remainingAmount / _staminaSecondsRate;

        // if boosted, need to deal with boosted amount
        if (IsBoosted)
        {
            // calculate boosted time
            TimeSpan boostedTimePassed = ServerClock.Max(ServerClock.Now, mBoostStartTime + mBoostDuration) - ServerClock.Now;

            // time should never be negative, clamp it to 0
            if (boostedTimePassed.Ticks < 0)
            {
                boostedTimePassed = TimeSpan.Zero;
            }

            // Despite its name, boostedTimePassed holds the boost time remaining. Integer division
            // truncates it to whole seconds.
            float boostedSeconds = boostedTimePassed.Ticks / 10000000;

            float _staminaBoostedSecondsRate = TuningVariables.Instance().GetVariableAsFloat("Boosted Stamina Recovery Rate", 1.0f) / 3600;
            float boostedTimeRemaining = boostedSeconds * _staminaBoostedSecondsRate;

            // totalTimeForStamAmount is an amount of stamina: what the remaining boost yields at
            // the normal and boosted rates combined.
            float totalTimeForStamAmount = boostedTimeRemaining + boostedSeconds * _staminaSecondsRate;
            float totalStaminaSecondsRate = _staminaSecondsRate + _staminaBoostedSecondsRate;

            if (totalTimeForStamAmount < remainingAmount)
            {
                float remainingAmountAfterBoost = remainingAmount - totalTimeForStamAmount;

                // When the boost can't cover the amount, the boost part takes exactly the
                // remaining boost seconds, and the rest accrues at the normal rate.
                remainingTime = totalTimeForStamAmount / totalStaminaSecondsRate;
                remainingTime += (remainingAmountAfterBoost / _staminaSecondsRate);
            }
            else
            {
                remainingTime = remainingAmount / totalStaminaSecondsRate;
            }
        }
        
        return remainingTime;
    }

    public float SecondsPerStaminaPointRecovery
    {
        get
        {
            // Ignores any boost. For example, a rate of 1 per hour gives 3600 seconds per point.
            return 1 / (TuningVariables.Instance().GetVariableAsFloat("Stamina Recovery Rate", 1.0f) / 3600);
        }
    }

    public float SecondsForFullStaminaRecovery
    {
        get
        {
            // Time from zero to full at the normal rate only. For example, 10 max stamina at 2 per
            // hour takes 18000 seconds.
            return MaxStamina / (TuningVariables.Instance().GetVariableAsFloat("Stamina Recovery Rate", 1.0f) / 3600);
        }
    }

    public float TimeUntilStaminaFull
    {
        get
        {
            // Read once so that the comparison and the remaining amount use the same instant; when
            // stamina is full, this returns 0.
            float staminaFractional = FractionalStamina;
            float remainingTime = 0;

            if (staminaFractional < MaxStamina)
            {
                float remainingAmount = MaxStamina - staminaFractional;
                remainingTime = CalculateRemainingTime(remainingAmount);
            }

            return remainingTime;
        }
    }

    public float TimeUntilNextStaminaPoint
    {
        get
        {
            float staminaFractional = FractionalStamina;
            float remainingTime = 0;

            if (staminaFractional < MaxStamina)
            {
                // This is the distance to the next whole point. For example, 4.25 needs 0.75, and
                // exactly 4.0 needs a full 1.0.
                float remainingAmount = Mathf.FloorToInt(staminaFractional + 1) - staminaFractional;

                remainingTime = CalculateRemainingTime(remainingAmount);
            }

            return remainingTime;
        }
    }

    public float FractionalStamina
    {
        get
        {
            // can't be higher than maximum
            return Mathf.Min(MaxStamina, CalculateFractionalStamina());
        }
        set
        {
            // Setting rebases stamina: the new value becomes the baseline as of now, and any time
            // elapsed before this is discarded.
            mLastStaminaUpdateValue = value;
            mLastStaminaUpdateTime = ServerClock.Now;
        }
    }

    public int Stamina
    {
        // Floors before capping, so 6.9 shows as 6, and a value above the cap shows as MaxStamina.
        get
        {
            // floor the value so it always shows an int
            return Mathf.Min(MaxStamina, Mathf.FloorToInt(CalculateFractionalStamina()));
        }
    }

    public int MaxStamina
    {
        get
        {
            // Returns 0 for a level without a definition, which caps both stamina reads at 0.
            return HeroDefinitionsModel.Instance().GetMaxStaminaForLevel(mLevel);
        }
    }

    public int TargetExperience
    {
        get
        {
            // Int32.MaxValue for an undefined level.
            return HeroDefinitionsModel.Instance().GetXpForLevel(mLevel);
        }
    }

    public int Level
    {
        get
        {
            return mLevel;
        }
        set
        {
            // Sets the level directly, with no transaction and no level-up event.
            mLevel = value;
        }
    }

    public int Experience
    {
        get
        {
            return mExperience;
        }
    }

    public string Name
    {
        get
        {
            return mName;
        }
        set
        {
            mName = value;
        }
    }

    //
    // member variables
    //
    private int mLevel = 1;
    private int mExperience = 0;
    /// <summary>
    /// Stamina as of mLastStaminaUpdateTime; the current stamina is derived from this pair on every
    /// read.
    /// </summary>
    private float mLastStaminaUpdateValue = 0;
    private DateTime mLastStaminaUpdateTime = DateTime.MinValue;
    /// <summary>
    /// Start and length of the boost window. Their defaults make IsBoosted false.
    /// </summary>
    private DateTime mBoostStartTime = DateTime.MinValue;
    private TimeSpan mBoostDuration = TimeSpan.Zero;
    private string mName;
}
