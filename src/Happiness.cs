/*
 * Keeps the player's happiness as the population support of counted buildings minus total
 * population, recomputing it when population or the building list changes and raising
 * HappinessChanged when the value moves. OnActivated caches the world, population and building
 * list and subscribes the handlers, and OnDeactivated removes the same subscriptions; both only
 * act when HappinessEnabled is set. Change events that arrive while the world is deserializing are
 * ignored, and WorldLoaded then recomputes once. After loading, a drop from zero or above to below
 * zero stamps AttritionIntervalStart with the server clock, which queues a server transaction.
 */
using System;

/// <summary>
/// This class tracks the current happiness of the player.
/// </summary>
public class Happiness : ActivatedBehavior
{
    private int mCurrentHappiness;
    private DateTime mAttritionIntervalStart;
    /// <summary>
    /// Stays false until the first WorldLoaded recompute finishes; while it is false, going
    /// negative does not restart the attrition interval.
    /// </summary>
    private bool mInitialized = false;

    private World mWorld;
    private Population mPopulation;
    private BuildingList mBuildingList;

    public bool HappinessEnabled = true;

    public delegate void HappinessChangedEventHandler(Happiness sender, int oldValue, int newValue);
    public event HappinessChangedEventHandler HappinessChanged;
    protected virtual void OnHappinessChanged(int oldValue, int newValue)
    {
        if (HappinessChanged != null)
        {
            HappinessChanged(this, oldValue, newValue);
        }
    }

    protected override void OnActivated()
    {
        mWorld = World.GetInstance();
        mPopulation = mWorld.Population;
        mBuildingList = mWorld.BuildingList;

        if (HappinessEnabled)
        {
            mWorld.WorldLoaded += World_WorldLoaded;
            mPopulation.PopulationChanged += Population_PopulationChanged;
            mBuildingList.BuildingAdded += BuildingList_Changed;
            mBuildingList.BuildingRemoved += BuildingList_Changed;
            mBuildingList.BuildingCompleted += BuildingList_Changed;
        }
    }

    void BuildingList_Changed(BuildingList sender, BuildingBase building)
    {
        if (!mWorld.IsDeserializing)
        {
            CalculateHappiness();
        }
    }

    void World_WorldLoaded(object sender, EventArgs e)
    {
        mInitialized = false;
        CalculateHappiness();
        mInitialized = true;
    }

    void Population_PopulationChanged(Population sender, int oldValue, int newValue)
    {
        if (!mWorld.IsDeserializing)
        {
            CalculateHappiness();
        }
    }

    protected override void OnDeactivated()
    {
        if (HappinessEnabled)
        {
            mWorld.WorldLoaded -= World_WorldLoaded;
            mPopulation.PopulationChanged -= Population_PopulationChanged;
            mBuildingList.BuildingAdded -= BuildingList_Changed;
            mBuildingList.BuildingRemoved -= BuildingList_Changed;
            mBuildingList.BuildingCompleted -= BuildingList_Changed;
        }
    }

    void CalculateHappiness()
    {
        // Example: population 30 and two counted buildings supporting 20 each give -30 + 40 = 10.
        int happiness = -mPopulation.TotalPopulation;

        foreach (BuildingBase building in mBuildingList.Buildings)
        {
            // A building counts when its construction is complete, or when its construction type
            // is anything other than Type_New, even while that construction is under way.
            if (building.EntityState.ConstructionState == ConstructionState.State_Complete
                || building.EntityState.ConstructionType != ConstructionType.Type_New)
            {
                happiness += building.EntityDefinition.PopulationSupport;
            }
        }

        // An equal value raises no event and does not reset attrition; when it differs, the event
        // fires before the attrition check.
        if (happiness != mCurrentHappiness)
        {
            int oldHappiness = mCurrentHappiness;
            mCurrentHappiness = happiness;
            OnHappinessChanged(oldHappiness, mCurrentHappiness);

            // Only a crossing from non-negative to negative restarts the interval: 2 to -1 stamps
            // it, while -1 to -5 keeps the earlier start.
            if (mInitialized && 
                oldHappiness >= 0 && mCurrentHappiness < 0)
            {
                // Reset the start of the attrition interval.
                AttritionIntervalStart = ServerClock.Now;
            }
        }
    }

    // Current player happiness
    public int CurrentHappiness 
    { 
        get
        {
            return mCurrentHappiness;
        }
        set
        {
            // Writes the field directly, with no event and no attrition check.
            mCurrentHappiness = value;
        }
    }

    // Server time when we entered the negative happiness range.
    public DateTime AttritionIntervalStart
    { 
        get
        {
            return mAttritionIntervalStart;
        }
        set
        {
            // When happiness is disabled the assignment is dropped and the stored start is kept.
            if (HappinessEnabled)
            {
                mAttritionIntervalStart = value;

                // During deserialization the value is only set locally, so loading does not send a
                // transaction to the server.
                if (!mWorld.IsDeserializing)
                {
                    // Attrition interval has changed, so enqueue a transaction to notify the server.
                    Transaction t = TransactionFactory.CreateAttritionIntervalStartedTransaction(mAttritionIntervalStart);
                    mWorld.ServerSync.EnqueueTransaction(t);
                }
            }
        }
    }

    public bool Initialized
    {
        get { return mInitialized; }
    }
}
