using System;
using System.Collections.Generic;
using MiniJSON;

namespace TorviVia
{

// Comparer for List<T>.Sort() on raid log entries
public class RaidLogEntryComparer : IComparer<IGameplayLogEntry>
{
    private bool mDescending;

    public RaidLogEntryComparer(bool descending = false)
    {
        mDescending = descending;
    }

    public int Compare(IGameplayLogEntry firstInterface, IGameplayLogEntry secondInterface)
    {
        RaidLogEntry first = firstInterface as RaidLogEntry;
        RaidLogEntry second = secondInterface as RaidLogEntry;

        if (first != null && second != null)
        {
            if (first.StartTimestamp == second.StartTimestamp)
            {
                // Throws if first.RaidId is null.
                return first.RaidId.CompareTo(second.RaidId);
            }
            else if (first.StartTimestamp > second.StartTimestamp)
            {
                return mDescending ? -1 : 1;
            }
            else // firstEntry.Timestamp < secondEntry.Timestamp
            {
                return mDescending ? 1 : -1;
            }
        }

        // We shouldn't ever get here... but just in case we want to do something sane with it
        return 0;
    }
}

// A RaidLogEntry is an entry in a log for one raid.
// It contains all the information the client needs to know about a raid
public class RaidLogEntry : IGameplayLogEntry
{
    private string mRaidId;
    private bool mShieldBroken;

    // These are the player ids of the raider and the player being raided
    private string mRaiderId;
    private string mRaideeId;

    // The timestamp that the attack started
    private long mStartTimestamp;
    // A convenience wrapper for the timestamp that comes from ServerClock.ToDateTime
    private DateTime mStartDateTime;

    // Contains types and count for every unit the raider lost in the raid
    private ArmyManifest mExpendedUnits;

    // Contains types and counts for all the units in the raider's army at the time of the replay
    private ArmyManifest mRemainingArmy;

    // Contains the amount of resources gained in this raid
    private ResourceCount mRaidedResources;

    // this should contain resources lost in storage for now.
    private ResourceCount mBonusResources;

    // contains the total amount of resources for this raid
    private ResourceCount mTotalResources;
    
    private bool mWasSuccessfullyDeserialized;

    public string RaidId { get{ return mRaidId; } private set{} }
    public bool ShieldBroken { get { return mShieldBroken; } private set { } }
    public string RaiderId { get{ return mRaiderId; } private set{} }
    public string RaideeId { get{ return mRaideeId; } private set{} }
    public long StartTimestamp { get{ return mStartTimestamp; } private set{} }
    public DateTime StartDateTime { get{ return mStartDateTime; } private set{} }
    public ArmyManifest ExpendedUnits { get{ return mExpendedUnits; } private set{} }
    public ArmyManifest RemainingArmy { get{ return mRemainingArmy; } private set{} }
    public ResourceCount RaidedResources { get{ return mRaidedResources; } private set{} }
    public ResourceCount BonusResources { get { return mBonusResources; } private set { } }
    public ResourceCount TotalResources { get { return mTotalResources; } private set { } }
    public bool WasSuccessfullyDeserialized { get{ return mWasSuccessfullyDeserialized; } private set{} }


    // The entryData dictionary is filled from the server's raid log response
    public RaidLogEntry(Dictionary<string, object> entryData)
    {
        Deserialize(entryData);
    }

    public string GetUniqueIdentifier() {
        return mRaidId;
    }

    public long GetTimestamp()
    {
        return mStartTimestamp;
    }

    // Build the entry from the server's dictionary format
    private bool Deserialize(Dictionary<string, object> entryData)
    {
        // Assume we're going to succeed until proven otherwise
        bool success = true;

        // This is here to allow safe checkign on the iPhone which fails due to some AOT issue to evaluate as NULL and throw
        // and exception with it is inlined as the second argument of the second TryGetValue() call
        mShieldBroken = false;
        object jsonData = null;

        // Raid ID
        if( entryData.TryGetValue( "raidId", out jsonData))
        {
            mRaidId = System.Convert.ToString( jsonData);
        }
        else
        {
            success = false;
        }

        // Extra Data blob
        if ( entryData.TryGetValue( "extraData", out jsonData))
        {
            // extraData arrives as a JSON string inside the entry and is parsed a second time
            // here.
            Dictionary<string, object> extraData = Json.Deserialize( jsonData as string) as Dictionary<string, object>;
            if (extraData != null && extraData.TryGetValue("shieldBroken", out jsonData))
            {
                mShieldBroken = System.Convert.ToBoolean(jsonData);
            }
        }

        // The timestamp, which needs to be converted into a .NET DateTime
        if( entryData.TryGetValue( "startTime", out jsonData))
        {
            mStartTimestamp = System.Convert.ToInt64( jsonData);
            mStartDateTime = ServerClock.ToDateTime( mStartTimestamp);
        }
        else
        {
            success = false;
        }

        // Raider ID
        if( entryData.TryGetValue( "raiderId", out jsonData))
        {
            mRaiderId = System.Convert.ToString( jsonData);
        }
        else
        {
            success = false;
        }
        
        // RaideeID this raiee player ID 
        if( entryData.TryGetValue( "raideeId", out jsonData))
        {
            mRaideeId = System.Convert.ToString( jsonData);
        }
        else
        {
            success = false;
        }

        // Expended units. 
        // The armyManifest is an object map of "unitId"->"soldierCount".
        if (entryData.TryGetValue("expendedUnits", out jsonData) && jsonData is Dictionary<string, object>)
        {
            mExpendedUnits = ArmyManifest.CreateFromSerializedData( jsonData as Dictionary<string, object>);
        }
        else
        {
            success = false;
        }
        
        // Remaining units.
        // The armyManifest is an object map of "unitId"->"soldierCount".
        if( entryData.TryGetValue( "remainingArmy", out jsonData) && jsonData is Dictionary<string, object>)
        {
            mRemainingArmy = ArmyManifest.CreateFromSerializedData( jsonData as Dictionary<string, object>);
        }
        else
        {
            success = false;
        }
        
        // Raid resources and total resources stored as a two-entry array.  
        // First index = ammo, second index = steel
        if( entryData.TryGetValue( "raidResources", out jsonData))
        {
            List<object> raidResourcesArray = jsonData as List<object>;
            // The array must hold exactly two items, ammo first and steel second.
            if (raidResourcesArray != null && raidResourcesArray.Count == 2)
            {
                mRaidedResources = new ResourceCount( System.Convert.ToInt32( raidResourcesArray[0]), System.Convert.ToInt32( raidResourcesArray[1]));
            }
            else
            {
                success = false;
            }
        }
        else
        {
            success = false;
        }
        
        if( entryData.TryGetValue( "totalResources", out jsonData))
        {
            List<object> totalResourcesArray = jsonData as List<object>;
            if (totalResourcesArray != null && totalResourcesArray.Count == 2)
            {
                mTotalResources = new ResourceCount( System.Convert.ToInt32( totalResourcesArray[0]), System.Convert.ToInt32( totalResourcesArray[1]));
            }
            else
            {
                success = false;
            }
        }
        else
        {
            success = false;
        }

        // Bonus Resources are stored in banks
        if (success == true)
        {
            mBonusResources = new ResourceCount();
            mBonusResources[ResourceType.Ammo] = mTotalResources[ResourceType.Ammo] - mRaidedResources[ResourceType.Ammo];
            mBonusResources[ResourceType.Steel] = mTotalResources[ResourceType.Steel] - mRaidedResources[ResourceType.Steel];
        }

        // Remember to save our success or failure
        mWasSuccessfullyDeserialized = success;
        
        // If we succeeded, then we successfully decoded all the above info from the SERVER
        // If not, something messed up on the server or the client/server protocol was not right
        return success;
    }

    // Serializing translates gameplay information to an object form that can be serialized to disk later
    public Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> d = new Dictionary<string, object>();
        Dictionary<string, object> extraData = new Dictionary<string, object>();

        d.Add("raidId",        RaidId);
        extraData.Add("shieldBroken",  ShieldBroken);
        d.Add("extraData",     Json.Serialize(extraData));
        d.Add("startTime",     StartTimestamp);
        d.Add("raiderId",      RaiderId);
        d.Add("raideeId",      RaideeId);
        // Throws when the entry failed to load, since the manifests and resources can be unset
        // then.
        d.Add("expendedUnits", mExpendedUnits.Serialize());
        d.Add("remainingArmy", mRemainingArmy.Serialize());
        
        List<object> raidResources = new List<object>();
        raidResources.Add(mRaidedResources[ResourceType.Ammo]);
        raidResources.Add(mRaidedResources[ResourceType.Steel]);
        d.Add("raidResources", raidResources);

        List<object> totalResources = new List<object>();
        totalResources.Add(mTotalResources[ResourceType.Ammo]);
        totalResources.Add(mTotalResources[ResourceType.Steel]);
        d.Add("totalResources", totalResources);

        return d;
    }

    /// <summary>
    /// Hands this entry to the world's raid replay to fetch its replay data.
    /// </summary>
    public void RequestReplayData()
    {
        World.Instance.RaidReplay.RequestRaidReplayData(this);
    }
}

}
