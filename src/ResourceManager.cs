/*
 * Keeps per-type resource totals by summing the current amount and capacity of every storage
 * building into a cached ResourceStorage, which is rebuilt once per frame or on request and raises
 * ResourceUpdated for each type whose totals changed. Stores and spends are spread across storage
 * buildings in proportion to each one's spare room or contents, and each call then forces a
 * rebuild. Raid code turns tuning variables, level difference and building health into raidable
 * totals, per-building losses and production times. The premium-currency balance raises an event
 * on change and queues server transactions. StoreRewardManager is a lazy singleton whose point
 * setter recomputes the tier, and the tier setter recomputes the purchase modifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TorviVia;


/// <summary>
/// Maps each type to a ResourceTotal object. GetResource hands out the stored object itself, so
/// changes made through it show up in later reads. The constructor seeds Ammo and Steel with zero
/// totals.
/// </summary>
public class ResourceStorage
{
	readonly Dictionary<ResourceType, ResourceTotal> mResources = new Dictionary<ResourceType, ResourceTotal>();
	
	public ResourceStorage()
	{
		mResources.Add(ResourceType.Ammo, new ResourceTotal());
		mResources.Add(ResourceType.Steel, new ResourceTotal());
	}
	
	/// <summary>
	/// A type that is missing gets a new zero total that is not added to the map, so writes to it
	/// are lost.
	/// </summary>
	public ResourceTotal GetResource(ResourceType type)
	{
		ResourceTotal val = null;
		
		mResources.TryGetValue(type, out val);
		
		return val == null ? new ResourceTotal() : val;
	}
	
	/// <summary>
	/// Changes the existing object in place, so references taken earlier from GetResource see the
	/// new values at once.
	/// </summary>
	public void SetResource(ResourceType type, int amount, int capacity)
	{
		if (mResources.ContainsKey(type))
		{	
			ResourceTotal total = mResources[type];
			total.Amount = amount;
			total.Capacity = capacity;
		}
		else
		{
			mResources.Add(type, new ResourceTotal(amount, capacity));
		}
	}
	
	/// <summary>
	/// Stores the caller's object by reference, so later changes the caller makes to it show up
	/// here too.
	/// </summary>
	public void SetResource(ResourceType type, ResourceTotal value)
	{
		if (mResources.ContainsKey(type))
		{	
			mResources[type] = value;
		}
		else
		{
			mResources.Add(type, value);
		}
	}
	
	/// <summary>
	/// Clamps the new amount to the range 0 to Capacity and returns old minus new, so the result is
	/// positive when the amount fell. Example: amount 50, capacity 100, delta +70 gives 100 and
	/// returns -50; delta -80 gives 0 and returns 50. A missing type returns 0.
	/// </summary>
	public int AdjustResource(ResourceType type, int delta)
	{
		if(mResources.ContainsKey(type))
		{
			int oldValue = mResources[type].Amount;
			
			mResources[type].Amount = Mathf.Max(0, Mathf.Min(mResources[type].Amount + delta, mResources[type].Capacity));
			
			return oldValue - mResources[type].Amount;
		}
		return 0;
	}
	
	/// <summary>
	/// Adds the source's ResourceTotal objects themselves, so after this call both storages share
	/// the same totals and an AdjustResource on one changes the other.
	/// </summary>
	public void Copy(ResourceStorage source)
	{
		mResources.Clear();
		
		foreach(KeyValuePair<ResourceType, ResourceTotal> kvp in source.mResources)
		{
			mResources.Add(kvp.Key, kvp.Value);
		}
	}
	
	public void Clear()
	{
		mResources.Clear();	
	}
}

public class ResourceTotal
{
	public ResourceTotal()
	{
		Amount = 0;
		Capacity = 0;
	}
	
	public ResourceTotal(int amount, int capacity)
	{
		Amount = amount;
		Capacity = capacity;
	}
	
	public int Amount { get; set; }
	public int Capacity { get; set; }
	
	/// <summary>
	/// Not clamped, so it is negative whenever Amount is above Capacity.
	/// </summary>
	public int AvailableCapacity { get { return Capacity - Amount; } }
	
	public ResourceTotal Clone()
	{
		return new ResourceTotal { Amount=Amount, Capacity=Capacity };
	}
}

public class ResourceTypeUtil
{
	/// <summary>
	/// Computed once when the type is first used. The manager sizes arrays by Count and indexes
	/// them with (int)type, which requires the enum values to run from 0 without gaps.
	/// </summary>
	public static readonly IEnumerable<ResourceType> Values = EnumUtil.GetValues<ResourceType>();
	public static readonly int Count = EnumUtil.GetCount<ResourceType>();
}


public class ResourceManager : MonoBehaviour
{
	public BuildingList BuildingList;
	public CurrentGameMode CurrentGameMode;
	
	public delegate void ResourceUpdatedHandler(ResourceType type, int newValue, int capacity);
	public event ResourceUpdatedHandler ResourceUpdated;
	
	public delegate void PremiumCurrencyUpdatedHandler(int newValue);
	public event PremiumCurrencyUpdatedHandler PremiumCurrencyUpdated;
	
	/// <summary>
	/// Frame stamp -1 matches no real frame, so the first GetStoredResources call always builds the
	/// snapshot.
	/// </summary>
	ResourceStorage mCurrentStoredResources = new ResourceStorage();
	int mCurrentStoredResourcesFrame = -1;
	
	ResourceStorage mCurrentRaidableResources = new ResourceStorage();
	int mCurrentRaidableResourcesFrame = -1;
	
	private int mPremiumCurrencyBalance;
	/// <summary>
	/// Set by StoreResources and ClearStoredResources so that the next GetStoredResources rebuilds
	/// even within the same frame.
	/// </summary>
	private bool mShouldRecalculate;
	/// <summary>
	/// These defaults last only until Start. Start falls back to 0 for the two percentages when
	/// their tuning variables are absent.
	/// </summary>
	private float mStorageRaidPercent = 1.0f;
	private int mStorageRaidMax = int.MaxValue;
	private float mCollectorRaidPercent = 1.0f;
	private int mCollectorRaidMax = int.MaxValue;
	
	/// <summary>
	/// One building's raid result from GetRaidBuildingDamage: lost amounts per type, and for
	/// factories the production time for what remains.
	/// </summary>
	public class DamageData
	{
		public ResourceStorage Storage;
		public TimeSpan AccTime;
	}
	
	
	void Start()
	{
		if(World.GetInstance().DebugMenu != null)
		{
			World.GetInstance().DebugMenu.RegisterDebugMenuItem("Resources", "Add Premium\nCurrency",	DebugAddPremiumCurrency, true);
			World.GetInstance().DebugMenu.RegisterDebugMenuItem("Resources", "Clear Premium\nCurrency", DebugClearPremiumCurrency, true);
			
			World.GetInstance().DebugMenu.RegisterDebugMenuItem("Resources", "Add Ammo",	DEBUG_AddAmmo, true);
			World.GetInstance().DebugMenu.RegisterDebugMenuItem("Resources", "Add Steel",		DEBUG_AddSteel, true);
			World.GetInstance().DebugMenu.RegisterDebugMenuItem("Resources", "Remove Ammo",	DEBUG_RemoveAmmo, true);
			World.GetInstance().DebugMenu.RegisterDebugMenuItem("Resources", "Remove Steel",	DEBUG_RemoveSteel, true);
		}
		
		// GetRaidableResources multiplies these percentages directly, while GetRaidBuildingDamage
		// reads the same variables again and divides by 100.
		mStorageRaidPercent = TuningVariables.Instance().GetVariableAsFloat("Storage Raid Percent", 0);
		mStorageRaidMax = TuningVariables.Instance().GetVariableAsInt("Storage Raid Max", mStorageRaidMax);
		mCollectorRaidPercent = TuningVariables.Instance().GetVariableAsFloat("Collector Raid Percent", 0);
		mCollectorRaidMax = TuningVariables.Instance().GetVariableAsInt("Collector Raid Max", mCollectorRaidMax);
	}
	
	/// <summary>
	/// Rebuilds when forced, when the recalculate flag is set, or on the first call of a new frame.
	/// Otherwise it returns the cached object, which callers share. The rebuild sums current amount
	/// and capacity over every Storage building, then writes the totals into the cache.
	/// </summary>
	public ResourceStorage GetStoredResources(bool forceRecalculation=false)
	{
		if(forceRecalculation || mShouldRecalculate || Time.frameCount!=mCurrentStoredResourcesFrame)
		{
			mShouldRecalculate = false;
			
			int[] amount		= new int[ResourceTypeUtil.Count];
			int[] capacity	= new int[ResourceTypeUtil.Count];
			
			for(int i=0; i<amount.Length; i++)
			{
				amount[i]		= 0;
				capacity[i]	= 0;
			}
			
			//get amount stored in storage buildings
			foreach(BuildingBase building in BuildingList.Buildings)
			{
				if(building.IsOfType(EntityType.Storage))
				{
					for(int i=0; i<amount.Length; i++)
					{
						amount[i] += building.EntityState.GetCurrentResources((ResourceType)i);
						capacity[i] += building.GetResourceCapacity((ResourceType)i);
					}
				}
			}
			
			//populate the resource structure
			foreach(ResourceType type in Enum.GetValues(typeof(ResourceType)))
			{
				ResourceTotal mCurrentResourceTotal = mCurrentStoredResources.GetResource(type);
				// Read into locals before SetResource, because the total is changed in place and
				// would otherwise compare against its own new values.
				int oldAmount = mCurrentResourceTotal.Amount;
				int oldCapacity = mCurrentResourceTotal.Capacity;
				
				mCurrentStoredResources.SetResource(type, amount[(int)type], capacity[(int)type]);

				ResourceTotal newTotal = mCurrentStoredResources.GetResource(type);
				
				if(ResourceUpdated != null)
				{
					// The event fires only when amount or capacity changed. After
					// ClearStoredResources every non-zero type counts as changed.
					if(newTotal.Amount != oldAmount || newTotal.Capacity != oldCapacity)
					{
						ResourceUpdated(type, newTotal.Amount, newTotal.Capacity);
					}
				}
			}
			
			// Stamped after the loop, so a ResourceUpdated handler that calls GetStoredResources
			// during the rebuild triggers a second rebuild.
			mCurrentStoredResourcesFrame = Time.frameCount;
		}
		
		return mCurrentStoredResources;
	}
	
	/// <summary>
	/// The result is cached per frame regardless of the levels passed. A second call in the same
	/// frame with other levels returns the first call's totals.
	/// </summary>
	public ResourceStorage GetRaidableResources(int raiderLevel, int raideeLevel)
	{
		if(Time.frameCount != mCurrentRaidableResourcesFrame)
		{
			int[] amount = new int[ ResourceTypeUtil.Count ];
			int[] capacity = new int[ ResourceTypeUtil.Count ];
			// Raidee minus raider picks the tuning key. Example: raider 5 and raidee 3 give -2, so
			// "Mod-2"; raidee 1 gives -4, which falls to "Mod-3"; raidee 9 gives 4, so "Mod+2". A
			// missing key keeps 1.0.
			int modifierIndex = raideeLevel - raiderLevel;
			float modifier = 1.0f;
			if(modifierIndex == 0)
				modifier = TuningVariables.Instance().GetVariableAsFloat("Resource Raid Mod", modifier);
			else if(modifierIndex == -1)
				modifier = TuningVariables.Instance().GetVariableAsFloat("Resource Raid Mod-1", modifier);
			else if(modifierIndex == 1)
				modifier = TuningVariables.Instance().GetVariableAsFloat("Resource Raid Mod+1", modifier);
			else if(modifierIndex == -2)
				modifier = TuningVariables.Instance().GetVariableAsFloat("Resource Raid Mod-2", modifier);
			else if(modifierIndex >= 2)
				modifier = TuningVariables.Instance().GetVariableAsFloat("Resource Raid Mod+2", modifier);
			else
				modifier = TuningVariables.Instance().GetVariableAsFloat("Resource Raid Mod-3", modifier);

			for(int i=0; i < ResourceTypeUtil.Count; i++)
			{
				amount[i] = 0;
				capacity[i] = 0;
			}
			
			foreach(BuildingBase building in BuildingList.Buildings)
			{
				float mRaidPercent = 0.0f;
				int mRaidMax = 0;
				// The Storage check comes first, so a building of both types uses storage values.
				// Buildings of neither type keep max 0 and are skipped.
				if(building.IsOfType(EntityType.Storage))
				{
					mRaidPercent = mStorageRaidPercent * modifier;
					mRaidMax = mStorageRaidMax;
				}
				else if(building.IsOfType(EntityType.Factory))
				{
					mRaidPercent = mCollectorRaidPercent * modifier;
					mRaidMax = mCollectorRaidMax;
				}
				if( mRaidMax > 0 )
				{
					for(int i=0; i < ResourceTypeUtil.Count; i++)
					{
						// Capacity gets the raidable share, amount gets that share scaled by
						// health. Example: percent 0.2, max 150, 1000 stored gives min(150, 200) =
						// 150 to capacity; at 40 of 100 health, amount gets 60.
						int tmpAmt = Mathf.Min(mRaidMax, (int)(mRaidPercent * building.EntityState.GetCurrentResources((ResourceType)i)));
						capacity[i] += tmpAmt;
						amount[i] += (int)(tmpAmt * building.EntityState.CurrentHealth / building.EntityState.TotalMaxHealth);
					}
				}
			}
			
			for(int i=0; i < ResourceTypeUtil.Count; i++)
			{
				// Writes every index, adding types beyond the two seeded ones if the enum has
				// more.
				mCurrentRaidableResources.SetResource((ResourceType)i, amount[i], capacity[i]);
			}

			mCurrentRaidableResourcesFrame = Time.frameCount;
		}
		
		return mCurrentRaidableResources;
	}
	
	/// <summary>
	/// Builds a fresh map from building ID on each call and re-reads the tuning variables. The
	/// Factory check is not an else, so factory values override storage values for a building of
	/// both types.
	/// </summary>
	public Dictionary<long, DamageData> GetRaidBuildingDamage()
	{
		Dictionary<long, DamageData> damages = new Dictionary<long, DamageData> ();
		foreach(BuildingBase building in BuildingList.Buildings)
		{
			float mRaidPercent = 0;
			int mRaidMax = 0;
			if(building.IsOfType(EntityType.Storage))
			{
				mRaidPercent = TuningVariables.Instance().GetVariableAsFloat("Storage Raid Percent", 0) / 100;
				mRaidMax = TuningVariables.Instance().GetVariableAsInt("Storage Raid Max", 0);
			}
			if(building.IsOfType(EntityType.Factory))
			{
				mRaidPercent = TuningVariables.Instance().GetVariableAsFloat("Collector Raid Percent", 0) / 100;
				mRaidMax = TuningVariables.Instance().GetVariableAsInt("Collector Raid Max", 0);
			}
			if( mRaidMax > 0 )
			{
				DamageData dd = new DamageData ();
				ResourceStorage storage = new ResourceStorage ();
				bool added = false;
				for(int i=0; i < ResourceTypeUtil.Count; i++)
				{
					int totAmount = building.EntityState.GetCurrentResources((ResourceType)i);
					int tmpAmt = Mathf.Min(mRaidMax, (int)(mRaidPercent * totAmount));
					// Splits the raidable share by health. Example: 1000 stored, 20 percent, max
					// 150 gives 150; at 40 of 100 health tmpAmt2 is 60, so 90 is recorded as lost
					// and 910 remains.
					int tmpAmt2 = (int)(tmpAmt * building.EntityState.CurrentHealth / building.EntityState.TotalMaxHealth);
					int lostAmt = tmpAmt - tmpAmt2;
					int remainAmt = totAmount - lostAmt;
					storage.SetResource ((ResourceType)i, lostAmt, totAmount);
					if(tmpAmt > 0) 
					{
						if(building.IsOfType(EntityType.Factory))
						{
							// Overwritten on each type with a share, so the last such type in enum
							// order sets AccTime.
							TimeSpan ts = CalculateResourcesGenerationTime (building, (ResourceType)i, remainAmt, ServerClock.Now);
							dd.AccTime = ts;
						}
						added = true;
					}
				}
				if(added)
				{
					dd.Storage = storage;
					damages.Add (building.ID, dd);
				}
			}
		}
		return damages;
	}

	/// <summary>
	/// Returns how long before endTime the building would have needed to produce amount, working
	/// back from endTime through three windows: normal rate after the boost, boosted rate during
	/// it, and normal rate before it, which never goes back past ActionTime. LootRate is per
	/// minute, and results are truncated to whole seconds. Example: rate 10, multiplier 2, amount
	/// 300, boost from ActionTime+10 to +20 min, endTime at +30. The last 10 minutes give 100; the
	/// boost window covers the remaining 200 in exactly 10 minutes; the result is 20 minutes.
	/// </summary>
	public TimeSpan CalculateResourcesGenerationTime (BuildingBase building, ResourceType resourceType, float amount, DateTime endTime) {
		TimeSpan result = TimeSpan.Zero;
		
		if(building.EntityState.ActionTime >= endTime) return TimeSpan.Zero;

		DateTime boostStartTime = building.EntityState.BoostStartTime;
		DateTime boostEndTime = building.EntityState.BoostEndTime;
		
		// Clamps both boost ends into [ActionTime, endTime]. A boost that ended before ActionTime
		// becomes an empty window at ActionTime.
		if(boostStartTime < building.EntityState.ActionTime)
			boostStartTime = building.EntityState.ActionTime;
		if(boostStartTime > endTime)
			boostStartTime = endTime;
		
		if(boostEndTime < building.EntityState.ActionTime)
			boostEndTime = building.EntityState.ActionTime;
		if(boostEndTime > endTime)
			boostEndTime = endTime;

		TimeSpan normalTime = TimeSpan.Zero;
		TimeSpan boostedTime = TimeSpan.Zero;
		TimeSpan previousTime = TimeSpan.Zero;

		float timeTaken = amount / building.EntityDefinition.LootRate[resourceType];
		normalTime = new TimeSpan(0, 0, (int)(timeTaken * 60));
		if ((endTime - boostEndTime) >= normalTime) {
			result = normalTime;
		} else {
			normalTime = endTime - boostEndTime;
			amount -= (float)normalTime.TotalMinutes * building.EntityDefinition.LootRate[resourceType];
			timeTaken = amount / building.EntityDefinition.LootRate[resourceType] / building.EntityDefinition.BoostMultiplier;
			boostedTime = new TimeSpan(0, 0, (int)(timeTaken * 60));
			if ((boostEndTime - boostStartTime) > boostedTime) {
				result = boostedTime + normalTime;
			} else {
				boostedTime = boostEndTime - boostStartTime;
				amount -= (float)boostedTime.TotalMinutes * building.EntityDefinition.LootRate[resourceType] * building.EntityDefinition.BoostMultiplier;
				timeTaken = amount / building.EntityDefinition.LootRate[resourceType];
				previousTime = new TimeSpan(0, 0, (int)(timeTaken * 60));
				// Production before the boost cannot start earlier than ActionTime.
				if (previousTime > (boostStartTime - building.EntityState.ActionTime)) {
					previousTime = (boostStartTime - building.EntityState.ActionTime);
				}
				result = previousTime + boostedTime + normalTime;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Spreads the request over storage buildings by spare room. scale is totalCount / total spare.
	/// Each building gets ceil(spare * scale), capped by what is left. Example: 50 into buildings
	/// with 60 and 40 spare gives scale 0.5, so they receive 30 and 20. Returns the amount actually
	/// placed, and 0 when there is no room.
	/// </summary>
	public int StoreResources(ResourceType type, int resourcecount)
	{
		int requestedAmount = resourcecount;
		
		ResourceStorage storedResources	= GetStoredResources();
		int availableCapacity				= storedResources.GetResource(type).AvailableCapacity;
		
		if(availableCapacity>0)
		{
			int totalCount = Math.Min(resourcecount, availableCapacity);
			float scale = (float)totalCount / (float)availableCapacity;
			
			foreach(BuildingBase building in BuildingList.Buildings)
			{
				if(building.IsOfType(EntityType.Storage) && resourcecount>0)
				{
					int available = building.GetSpareResourceCapacity(type);
					if(available>0)
					{
						// Rounding up lets earlier buildings in the list take slightly more, so
						// later ones may receive less than their share or nothing.
						int maxResourcesCanAdd = Mathf.CeilToInt(available * scale);
						
						int toAdd = Mathf.Min(resourcecount, maxResourcesCanAdd);
						resourcecount -= toAdd;
						building.EntityState.StoreResources(type, toAdd);
						
						if(resourcecount<=0)
							break;
					}
				}
			}
		}
		
		// Set even when nothing was stored, so the next read rebuilds. When ResourceUpdated has
		// subscribers, the event fires for this type on every call.
		mShouldRecalculate = true;
		
		if(ResourceUpdated!=null)
		{
			ResourceTotal total = GetStoredResources(true).GetResource(type);
			ResourceUpdated(type, total.Amount, total.Capacity);
		}
		
		int usedResources = requestedAmount - resourcecount;
		
		return usedResources;
	}
	
	/// <summary>
	/// The balance changes locally first, through the setter that raises PremiumCurrencyUpdated. An
	/// id of 0 is replaced by the bunker's ID before the transaction is queued.
	/// </summary>
	public void StorePremiumCurrency(int increaseAmount, long id = 0, string objectiveId = "")
	{
		PremiumCurrencyBalance += increaseAmount;
		if(id == 0)
		{
			id = World.Instance.Bunker.ID;
		}
		
		Transaction trans = TransactionFactory.CreatePremiumCurrencyCollectTransaction(id, increaseAmount, objectiveId);
		World.GetInstance().ServerSync.EnqueueTransaction(trans);		
	}
	
	/// <summary>
	/// Spends each positive cost in full, with no discount and no premium currency.
	/// </summary>
	public void SpendResources(ResourceCount cost)
	{
		foreach(ResourceType type in Enum.GetValues(typeof(ResourceType)))
		{
			int count = cost[type];
			if(count>0)
			{
				SpendResources(type, count);
			}
		}
	}
	
	/// <summary>
	/// validPercent turns a discount into a factor. Example: 25 percent gives 0.75, so a cost of
	/// 200 spends Convert.ToInt32(150.0), which is 150. The currency top-up is priced from the
	/// undiscounted cost against the cached totals, and the balance is lowered without a check
	/// here.
	/// </summary>
	public SpentResourcesReceipt SpendResources(ResourceCount cost, int discountPercent, bool supplementDeficitWithPC = false)
	{
		int usedPCount = 0;
				
		float validPercent = 1.0f - (discountPercent*0.01f);
		
		// The receipt starts as a clone of the full cost, so types with zero cost keep their cost
		// entry.
		SpentResourcesReceipt spentReceipt = new SpentResourcesReceipt(cost, usedPCount);

		//if there are insufficient resources then use premium currency
		if(supplementDeficitWithPC)
		{
			// calculate the amounts of PC required to make up the shortfall
			usedPCount = CalculateEquivalentPremiumCurrencyForResources(GetResourceDeficit(cost));
			
			//remove PC from balance
			PremiumCurrencyBalance -= usedPCount;
			spentReceipt.SpentPremiumCurrency = usedPCount;
		}

		//actually remove the resources from buildings, as is possible
		foreach(ResourceType type in Enum.GetValues(typeof(ResourceType)))
		{
			int count = cost[type];
			if(count>0)
			{
				spentReceipt.SpentResources[type] = SpendResources(type, Convert.ToInt32(count * validPercent));
			}
		}
		return spentReceipt;
	}
		
	
	/// <summary>
	/// Clamps the request to the stored amount, then removes ceil(amount * scale) from each storage
	/// building with capacity. Example: spending 30 from buildings holding 50 and 25 gives scale
	/// 0.4, so 20 and 10 are removed. Returns the clamped request, not the sum of what buildings
	/// reported removing.
	/// </summary>
	public int SpendResources(ResourceType type, int resourcecount)
	{
		//how much is available?
		ResourceStorage storedResources	= GetStoredResources();
		int availableResources				= storedResources.GetResource(type).Amount;
		
		int totalCount							= Math.Min(resourcecount, availableResources);
		resourcecount = totalCount;
		
		// With nothing stored this is 0/0, which is NaN as a float. NaN > 0 is false, so no
		// building is touched.
		float scale								= (float)resourcecount / (float)availableResources;
		
		//now remove the resources
		if(scale>0)
		{
			foreach(BuildingBase building in BuildingList.Buildings)
			{
				if(building.IsOfType(EntityType.Storage) && resourcecount>0)
				{
					int capacity = building.GetResourceCapacity(type);
					if(capacity>0)
					{
						int amount = building.EntityState.GetCurrentResources(type);
						int maxResourcesCanRemove = Mathf.CeilToInt(amount * scale);
						
						int toRemove = Mathf.Min(resourcecount, maxResourcesCanRemove);
						resourcecount -= toRemove;
						building.EntityState.RemoveResources(type, toRemove);
					}
				}
			}
		}
			
		if(ResourceUpdated!=null)
		{
			ResourceTotal total = GetStoredResources(true).GetResource(type);
			ResourceUpdated(type, total.Amount, total.Capacity);
		}
		return totalCount;
	}
	
	/// <summary>
	/// Compares against the cached snapshot without refreshing it, so the result is only current if
	/// GetStoredResources ran earlier.
	/// </summary>
	public bool CanSpendResources(ResourceCount buildCost)
	{
		foreach(ResourceType type in ResourceTypeUtil.Values)
		{
			if(buildCost[type] > mCurrentStoredResources.GetResource(type).Amount)
				return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// With supplementing on, the per-type check never fails, so the answer depends only on the
	/// premium-currency price of the undiscounted deficit. With it off, the price is 0, so a
	/// negative balance still makes this false.
	/// </summary>
	public bool CanSpendResources(ResourceCount buildCost, int discountPercent, bool supplementDeficitWithPC = false)
	{
		int equivPCCount = 0;
		float validPercent = 1.0f - (discountPercent*0.01f);
		if(supplementDeficitWithPC)
		{
			equivPCCount = CalculateEquivalentPremiumCurrencyForResources(GetResourceDeficit(buildCost));
		}

		foreach(ResourceType type in ResourceTypeUtil.Values)
		{
			if(Convert.ToInt32(buildCost[type] * validPercent) > mCurrentStoredResources.GetResource(type).Amount && !supplementDeficitWithPC)
				return false;
		}	
		
		return equivPCCount <= PremiumCurrencyBalance;
	}
	
	/// <summary>
	/// Sums the price each type's count costs in premium currency, as given by PricingVariables.
	/// </summary>
	public int CalculateEquivalentPremiumCurrencyForResources(ResourceCount resources)
	{
		int count = 0;
		foreach(ResourceType type in ResourceTypeUtil.Values)
		{
			count += PricingVariables.Instance().GetPrice(type, resources[type]);
		}
		
		return count;
	}
	
	/// <summary>
	/// Per-type shortfall, never below zero. Example: cost 500 with 320 stored gives 180; with 600
	/// stored it gives 0. Uses the cached snapshot.
	/// </summary>
	public ResourceCount GetResourceDeficit(ResourceCount buildCost)
	{
		ResourceCount deficit = new ResourceCount();
		
		foreach(ResourceType type in ResourceTypeUtil.Values)
		{
			deficit[type] = Math.Max(0, buildCost[type] - mCurrentStoredResources.GetResource(type).Amount);
		}
		
		return deficit;
	}
	
	/// <summary>
	/// Returns the first short type in enum order. It also returns Ammo when no type is short, so
	/// the result alone cannot show whether there is a shortfall.
	/// </summary>
	public ResourceType GetInsufficientResource(ResourceCount buildCost)
	{
		foreach(ResourceType type in ResourceTypeUtil.Values)
		{
			if(buildCost[type] > mCurrentStoredResources.GetResource(type).Amount)
				return type;
		}
		
		return ResourceType.Ammo;
	}
	
	public bool IsPurchasableResource(ResourceType type)
	{
		if(type == ResourceType.Ammo || type == ResourceType.Steel)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Empties the cache, including the seeded types, so reads give zero totals until the flagged
	/// rebuild runs.
	/// </summary>
	public void ClearStoredResources()
	{
		mCurrentStoredResources.Clear();
		mShouldRecalculate = true;
	}
	
	/// <summary>
	/// Forces a rebuild, raising ResourceUpdated for each type whose totals changed.
	/// </summary>
	public void OnBuildingsUpdated()
	{
		GetStoredResources (true);
	}
	
	
	public void OnPremiumCurrencyUpdated()
	{
		if(PremiumCurrencyUpdated!=null)
		{
			PremiumCurrencyUpdated(PremiumCurrencyBalance);
		}
	}
	
	
	private void DEBUG_AddAmmo(DebugMenuButtonInfo buttonInfo)
	{
		DebugAddAmmo();
	}	
	
	/// <summary>
	/// Fills to the cached free capacity, and the transaction reports that capacity even if
	/// StoreResources placed less.
	/// </summary>
	public void DebugAddAmmo()
	{
		int availableCapacity = mCurrentStoredResources.GetResource(ResourceType.Ammo).AvailableCapacity;
		StoreResources(ResourceType.Ammo, availableCapacity);

		Transaction trans = TransactionFactory.DBG_CreateAddResourcesTransaction (0, availableCapacity, 0);
		World.GetInstance().ServerSync.EnqueueTransaction(trans);
	}
		
	private void DEBUG_RemoveAmmo(DebugMenuButtonInfo buttonInfo)
	{
		DebugRemoveAmmo();
	}
	
	public void DebugRemoveAmmo()
	{
		// Requests the whole stored amount, which empties every storage building of this type.
		SpendResources(ResourceType.Ammo, GetStoredResources().GetResource(ResourceType.Ammo).Amount);
	}

	
	private void DEBUG_AddSteel(DebugMenuButtonInfo buttonInfo)
	{
		DebugAddSteel();
	}	
	
	public void DebugAddSteel()
	{
		int availableCapacity = mCurrentStoredResources.GetResource(ResourceType.Steel).AvailableCapacity;
		StoreResources(ResourceType.Steel, availableCapacity);
		
		Transaction trans = TransactionFactory.DBG_CreateAddResourcesTransaction (0, 0, availableCapacity);
		World.GetInstance().ServerSync.EnqueueTransaction(trans);
	}
		
	private void DEBUG_RemoveSteel(DebugMenuButtonInfo buttonInfo)
	{
		DebugRemoveSteel();
	}
	
	public void DebugRemoveSteel()
	{
		SpendResources(ResourceType.Steel, GetStoredResources().GetResource(ResourceType.Steel).Amount);
	}

	public void DebugAddPremiumCurrency(DebugMenuButtonInfo buttonInfo)
	{
		DebugAddPremiumCurrency(10000);
	}
	
	public void DebugAddPremiumCurrency(int increaseAmount)
	{
		PremiumCurrencyBalance += increaseAmount;
		
		Transaction trans = TransactionFactory.DBG_CreatePremiumCurrencyAddTransaction(increaseAmount);
		World.GetInstance().ServerSync.EnqueueTransaction(trans);
	}
	
	public void DebugClearPremiumCurrency(DebugMenuButtonInfo buttonInfo)
	{
		// The transaction carries the balance from before the reset.
		Transaction trans = TransactionFactory.DBG_CreatePremiumCurrencyClearTransaction(PremiumCurrencyBalance);
		World.GetInstance().ServerSync.EnqueueTransaction(trans);
		
		PremiumCurrencyBalance = 0;
	}	
	
	/// <summary>
	/// The setter raises PremiumCurrencyUpdated only when the value actually changes, so assigning
	/// the same balance is silent.
	/// </summary>
	public int PremiumCurrencyBalance
	{
		get { return mPremiumCurrencyBalance; }
		set {
			if(mPremiumCurrencyBalance != value)
			{
				mPremiumCurrencyBalance = value;
				OnPremiumCurrencyUpdated();
			}
		}
	}
}


public class SpentResourcesReceipt
{
	//***Constructor***
	public SpentResourcesReceipt(ResourceCount buildCosts, int pcCost)
	{		
		// SpentPremiumCurrency starts at 0 whatever pcCost holds. SpendResources sets it only when
		// it uses premium currency.
		SpentResources = buildCosts.Clone();
		SpentPremiumCurrency = 0;
	}

	//***Properties***
	public ResourceCount SpentResources	{ get; set; }
	public int SpentPremiumCurrency		{ get; set; }
}


/// <summary>
/// Keeps reward points, the reached tier and the best purchase modifier unlocked so far. Setting
/// points recomputes the tier, and setting the tier recomputes the modifier, which raises
/// PremiumCurrencyModifierChanged when it changes.
/// </summary>
class StoreRewardManager
{
	//***Delegates***
	public delegate void PremiumCurrencyModifierChangedHandler ();
	
	//***Events***
	public event PremiumCurrencyModifierChangedHandler PremiumCurrencyModifierChanged;
	
	void OnPremiumCurrencyModifierChanged()
	{
		if(PremiumCurrencyModifierChanged != null)
		{
			PremiumCurrencyModifierChanged();
		}
	}
	
	//***Singleton Creator***
	private static StoreRewardManager sInstance = null;
	public static StoreRewardManager Instance {
		get {
			if(sInstance == null)
			{
				sInstance = new StoreRewardManager();
			}
			
			return sInstance;
		}
	}
	
	//***Methods***
	public int GetTotalPremiumBuildingsUnlocked(BuildingDefinition definition)
	{
		int count = 0;
		if(RewardTiers != null)
		{
			// Treats list entries 0 to CurrentRewardTier-1 as unlocked and counts their building
			// rewards whose name matches the definition.
			for(int iter = 0; iter < CurrentRewardTier; ++iter)
			{
				StoreRewardTier tier = RewardTiers[iter];
				foreach(StoreReward reward in tier.Rewards)
				{
					if(reward.Type == StoreReward.StoreRewardType.BUILDING && reward.BuildingName == definition.Name)
					{
						++count;
					}
				}
			}
		}
		return count;
	}
	
	public int GetNumTiersUnlockedForAmount(int amount)
	{
		int amountRemaining = amount;
		int totalTiers = RewardTiers.Count;
		int tiersUnlocked = 0;
		
		// Dry run of AwardPoints: it counts the tiers that amount would unlock without changing
		// any state. It subtracts CurrentRewardPoints plus the points already counted from every
		// tier, which fits PointsNeeded values that count up.
		while(amountRemaining > 0 && (CurrentRewardTier + tiersUnlocked) < totalTiers)
		{
			StoreRewardTier tier = RewardTiers[CurrentRewardTier + tiersUnlocked]; 
			// Example: 40 points with tiers needing 50 and 120 and current tier 0. Amount 100
			// first spends 10, then needs 120 - 50 = 70, leaving 20, so 2 tiers are returned.
			int pointsToTierUp = Math.Max(0, tier.PointsNeeded - (CurrentRewardPoints + amount - amountRemaining));
			int pointsToAward = Math.Min(amountRemaining, pointsToTierUp);
			
			if(amountRemaining >= pointsToTierUp)
			{
				amountRemaining -= pointsToAward;
				++tiersUnlocked;
			}
			else
			{
				break;
			}
		}
		
		
		return tiersUnlocked;
	}
	
	/// <summary>
	/// Each pass awards only the points needed for the next tier. Setting CurrentRewardPoints moves
	/// CurrentRewardTier forward inside the loop, so the next pass reads the following tier.
	/// Example: 40 points, tiers needing 50 and 120, amount 50: the first pass adds 10 and unlocks
	/// the first tier, and the second adds 40, ending at 90 points.
	/// </summary>
	public void AwardPoints(int amount)
	{
		int amountRemaining = amount;
		int totalTiers = RewardTiers.Count;
		int iterationCount = 0;
		int initialTier = CurrentRewardTier;
		// iterationCount caps the loop at one pass per tier.
		while(amountRemaining > 0 && iterationCount++ < totalTiers)
		{
			if(CurrentRewardTier < totalTiers)
			{
				StoreRewardTier tier = RewardTiers[CurrentRewardTier]; 
				int pointsToTierUp = Math.Max(0, tier.PointsNeeded - CurrentRewardPoints);
				int pointsToAward = Math.Min(amountRemaining, pointsToTierUp);
				CurrentRewardPoints += pointsToAward;
				
				if(amountRemaining >= pointsToTierUp)
				{
					UnlockRewardTier(tier);
				}
				amountRemaining -= pointsToAward;; 
			}
			else
			{
				CurrentRewardPoints += amountRemaining;
				amountRemaining = 0;
			}
		}
		
		// Runs only on the first climb out of tier 0, and only when the PlayerPrefs int is 0,
		// which GetInt also returns for a missing key.
		if(initialTier == 0 && CurrentRewardTier > initialTier)
		{
			if (PlayerPrefs.GetInt("FacebookEnabled") == 0)
			{
				UiNavigator mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();		
				mNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_FACEBOOK_RECOMMEND_TITLE"), LocalizationUtil.LocPrint("TXT_FACEBOOK_RECOMMEND_TEXT"), false, true);
			}
		}
	}
	
	/// <summary>
	/// Finds the navigator by object name on each unlock. Any exception, such as a missing object,
	/// ends the loop silently, so later rewards in the tier get no popup or modifier update.
	/// </summary>
	private void UnlockRewardTier(StoreRewardTier tier)
	{
		List<StoreReward> allRewards = tier.Rewards;
		try
		{
			UiNavigator mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();		
			foreach(StoreReward reward in allRewards)
			{
				if(reward.Type == StoreReward.StoreRewardType.PREMIUM_CURRENCY_MODIFIER)
				{
					UpdatePremiumCurrencyPurchaseModifier();
				}
				mNavigator.ShowStoreRewardsPopup(reward);
			}
		}
		catch(Exception)
		{
			
		}
	}
	
	
	//***Member Variables***
	List<StoreRewardTier>	mRewardTiers;
	int									mCurrentRewardPoints;
	int									mCurrentRewardTier;

	
	//***Constructor***
	public StoreRewardManager ()
	{
		// The RewardTiers setter already resets the tier and the modifier. Setting the points then
		// runs the first tier calculation.
		RewardTiers = new List<StoreRewardTier>();
		PremiumCurrencyPurchaseModifier = 0;
		CurrentRewardPoints = 0;
	}
	
	
	//***Properties***
	public int CurrentRewardPoints {
		get { return mCurrentRewardPoints; }
		set { 
			// Every assignment recomputes the tier, even when the value is unchanged.
			mCurrentRewardPoints = value;
			UpdateCurrentRewardTier ();
		}
	}
	
	public int CurrentRewardTier {
		get { return mCurrentRewardTier; }
		set { 
			mCurrentRewardTier = value;
			UpdatePremiumCurrencyPurchaseModifier ();
		}
	}
	
	/// <summary>
	/// Replacing the tiers resets the modifier and the tier but keeps the points.
	/// </summary>
	public List<StoreRewardTier> RewardTiers {
		get { return mRewardTiers; }
		set { 
			mRewardTiers = value;
			PremiumCurrencyPurchaseModifier = 0;
			CurrentRewardTier = 0;
		}
	}
	
	public int PremiumCurrencyPurchaseModifier { get; set; }
	
	/// <summary>
	/// Picks the TierId of the last listed tier whose PointsNeeded is met, or 0 when none is.
	/// CurrentRewardTier is then used as a list index, so each TierId must equal its index plus one
	/// for the next tier to be found.
	/// </summary>
	private void UpdateCurrentRewardTier()
	{
		int newTier = 0;
		if(RewardTiers != null)
		{
			foreach(StoreRewardTier tier in RewardTiers)
			{
				if(CurrentRewardPoints >= tier.PointsNeeded)
				{
					newTier = tier.TierId;
				}
			}
		}
		CurrentRewardTier = newTier;
	}
	 
	private void UpdatePremiumCurrencyPurchaseModifier()
	{
		// Starts from the current modifier, so it only rises here, to the largest modifier
		// quantity in the tiers below CurrentRewardTier. Only the RewardTiers setter lowers it
		// back to 0.
		int newModifier = PremiumCurrencyPurchaseModifier;
		if(RewardTiers != null)
		{
			for(int iter = 0; iter < CurrentRewardTier; ++iter)
			{
				StoreRewardTier tier = RewardTiers[iter];
				foreach(StoreReward reward in tier.Rewards)
				{
					if(reward.Type == StoreReward.StoreRewardType.PREMIUM_CURRENCY_MODIFIER && reward.Quantity > newModifier)
					{
						newModifier = reward.Quantity;
					}
				}
			}
			
			if(newModifier != PremiumCurrencyPurchaseModifier)
			{
				PremiumCurrencyPurchaseModifier = newModifier;
				OnPremiumCurrencyModifierChanged();
			}
		}
	}
}
