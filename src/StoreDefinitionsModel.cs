/*
 * Holds the store's categories and rewards as a lazily created singleton, filled from parsed
 * JSON-style lists and dictionaries. ParseStoreDefinitionsJson builds the categories from building
 * and premium-currency entries. It then adds building and premium-currency rewards keyed by id,
 * and finally the reward tiers, which are resolved from those ids and handed to
 * StoreRewardManager. LocalizeStrings then swaps the stored keys for localized text.
 * UpdateScriptVariables sets the viewed and limit-raised flags on building options, and the
 * notification properties sum the per-category state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


// Models store categories, content information and appropriate general meta store information

public class StoreDefinitionsModel
{

	private List<StoreCategory> mCategories = new List<StoreCategory>();
	/// <summary>
	/// Keyed by reward id; building and premium-currency rewards share this one key space.
	/// </summary>
	private Dictionary<int, StoreReward> mRewards = new Dictionary<int, StoreReward>();

	private StoreDefinitionsModel()
	{
	}

	private static StoreDefinitionsModel mInstance = null;

	// Allows for quick singleton access
	public static StoreDefinitionsModel Instance()
	{
		if (mInstance == null)
			mInstance = new StoreDefinitionsModel();
		return mInstance;
	}

	// Helper method to parse the store definitions
	public void ParseStoreDefinitionsJson(List<object> categoryDefinitions, Dictionary<string, object> rewardDefinitions)
	{
		// Only the categories are cleared; rewards from an earlier parse stay in mRewards and are
		// overwritten only when an entry has the same id.
		mCategories.Clear();
		if (categoryDefinitions != null)
		{
			foreach (object obj in categoryDefinitions)
			{
				Dictionary<string, object> categoryDefinition;
				if ((categoryDefinition = obj as Dictionary<string, object>) != null)
				{
					StoreCategory category = new StoreCategory();
					object val;
					if (categoryDefinition.TryGetValue("LocName", out val))
					{
						category.LocName = Convert.ToString(val);
					}
					if (categoryDefinition.TryGetValue("ID", out val))
					{
						category.ID = Convert.ToString(val);
					}
					if (categoryDefinition.TryGetValue("AssetId", out val))
					{
						category.AssetId = Convert.ToString(val);
					}
					// A Buildings value that is not a List<object> throws InvalidCastException;
					// entries that are not dictionaries are skipped.
					if (categoryDefinition.TryGetValue("Buildings", out val))
					{
						List<object> buildings = (List<object>)val;
						foreach (object outerObj in buildings)
						{
							Dictionary<string, object> building;
							if ((building = outerObj as Dictionary<string, object>) != null)
							{
								string cacheKey = string.Empty;
								// Missing fields fall back to defaults: an empty name, level 1,
								// and neither first-free nor PC reward.
								int level = 1;
								bool firstFree = false;
								bool pcReward = false;
								if (building.TryGetValue("Name", out val))
								{
									cacheKey = Convert.ToString(val);
								}
								if (building.TryGetValue("Level", out val))
								{
									level = Convert.ToInt32(val);
								}
								if (building.TryGetValue("FirstFree", out val))
								{
									firstFree = Convert.ToBoolean(val);
								}
								if (building.TryGetValue("PCReward", out val))
								{
									pcReward = Convert.ToBoolean(val);
								}

								// Add definition to category
								PurchaseOptionBuilding tmp = new PurchaseOptionBuilding(cacheKey, level, pcReward, firstFree);
								category.Contents.Add(tmp);
							}
						}
					}
					if (categoryDefinition.TryGetValue("PC", out val))
					{
						// Premium-currency entries use "Id" rather than "ID", and a missing Amount
						// leaves the amount at 0.
						List<object> pcs = (List<object>)val;
						foreach (object pcOuterObj in pcs)
						{
							Dictionary<string, object> pc;
							if ((pc = pcOuterObj as Dictionary<string, object>) != null)
							{
								string id = string.Empty;
								string locName = string.Empty;
								string assetID = string.Empty;
								string gpID = string.Empty;
								string iosID = string.Empty;
								int amount = 0;
								if (pc.TryGetValue("Id", out val))
								{
									id = Convert.ToString(val);
								}
								if (pc.TryGetValue("LocName", out val))
								{
									locName = Convert.ToString(val);
								}
								if (pc.TryGetValue("AssetId", out val))
								{
									assetID = Convert.ToString(val);
								}
								if (pc.TryGetValue("Amount", out val))
								{
									amount = Convert.ToInt32(val);
								}
								if (pc.TryGetValue("GooglePlayId", out val))
								{
									gpID = Convert.ToString(val);
								}
								if (pc.TryGetValue("iOSId", out val))
								{
									iosID = Convert.ToString(val);
								}

								// add definition to category
								PurchaseOptionPremiumCurrency premCur = new PurchaseOptionPremiumCurrency(id, locName, assetID, amount, gpID, iosID);
								category.Contents.Add(premCur);
							}
						}
					}

					mCategories.Add(category);
				}
			}
		}

		if (rewardDefinitions != null)
		{
			// First building awards
			object buildingRewards;
			if (rewardDefinitions.TryGetValue("structures", out buildingRewards))
			{
				List<object> buildingRewardList = (List<object>)buildingRewards;
				foreach (object buildingRewardObj in buildingRewardList)
				{
					Dictionary<string, object> reward;
					if ((reward = buildingRewardObj as Dictionary<string, object>) != null)
					{
						StoreReward rewardDefinition = new StoreReward();
						rewardDefinition.Type = StoreReward.StoreRewardType.BUILDING;
						// A reward without an id gets RewardId 0, so every such reward overwrites
						// the same entry.
						if (reward.TryGetValue("id", out buildingRewards))
						{
							rewardDefinition.RewardId = Convert.ToInt32(buildingRewards);
						}
						if (reward.TryGetValue("LocMsg", out buildingRewards))
						{
							rewardDefinition.LocAwardMessage = Convert.ToString(buildingRewards);
						}
						if (reward.TryGetValue("Quant", out buildingRewards))
						{
							rewardDefinition.Quantity = Convert.ToInt32(buildingRewards);
						}
						if (reward.TryGetValue("Uniq", out buildingRewards))
						{
							rewardDefinition.IsUnique = Convert.ToBoolean(buildingRewards);
						}
						if (reward.TryGetValue("BldgName", out buildingRewards))
						{
							rewardDefinition.BuildingName = Convert.ToString(buildingRewards);
						}

						mRewards[rewardDefinition.RewardId] = rewardDefinition;
					}
				}
			}

			// Then premium currency awards
			object pcRewards;
			// Premium-currency rewards are read after building ones, so a shared id leaves the
			// premium-currency reward in the dictionary.
			if (rewardDefinitions.TryGetValue("pc", out pcRewards))
			{
				List<object> pcRewardList = (List<object>)pcRewards;
				foreach (object pcRewardObj in pcRewardList)
				{
					Dictionary<string, object> pcReward;
					if ((pcReward = pcRewardObj as Dictionary<string, object>) != null)
					{
						StoreReward rewardDefinition = new StoreReward();
						rewardDefinition.Type = StoreReward.StoreRewardType.PREMIUM_CURRENCY_MODIFIER;
						if (pcReward.TryGetValue("id", out pcRewards))
						{
							rewardDefinition.RewardId = Convert.ToInt32(pcRewards);
						}
						if (pcReward.TryGetValue("LocMsg", out pcRewards))
						{
							rewardDefinition.LocAwardMessage = Convert.ToString(pcRewards);
						}
						if (pcReward.TryGetValue("Quant", out pcRewards))
						{
							rewardDefinition.Quantity = Convert.ToInt32(pcRewards);
						}

						mRewards[rewardDefinition.RewardId] = rewardDefinition;
					}
				}
			}
			
			// Finally reward tiers
			object tierRewards;
			// Tiers are read last because they refer to rewards by id, and those rewards must
			// already be in mRewards.
			if (rewardDefinitions.TryGetValue("tiers", out tierRewards))
			{
				List<object> tierList = (List<object>)tierRewards;
				List<StoreRewardTier> tiers = new List<StoreRewardTier>();
				foreach (object tierObj in tierList)
				{
					Dictionary<string, object> tier;
					if ((tier = tierObj as Dictionary<string, object>) != null)
					{
						StoreRewardTier tierDefinition = new StoreRewardTier();
						if (tier.TryGetValue("id", out tierRewards))
						{
							tierDefinition.TierId = Convert.ToInt32(tierRewards);
						}
						if (tier.TryGetValue("points", out tierRewards))
						{
							tierDefinition.PointsNeeded = Convert.ToInt32(tierRewards);
						}
						if (tier.TryGetValue("Rewards", out tierRewards))
						{
							List<object> awards = tierRewards as List<object>;
							for (int j = 0; j < awards.Count; j++)
							{
								int awardID = Convert.ToInt32(awards[j]);
								// Have to look up the actual reward since tiers just have Id's at this point
								if (mRewards.ContainsKey(awardID))
								{
									tierDefinition.Rewards.Add(mRewards[awardID]);
								}
							}
						}
						tiers.Add(tierDefinition);
					}
				}
				// The tier list on StoreRewardManager is replaced only when a "tiers" key is
				// present.
				StoreRewardManager.Instance.RewardTiers = tiers;
			}
				
		}
	}

	// takes a categories string names and localizes them
	public void LocalizeStrings()
	{
		// Process the categories
		foreach (StoreCategory category in mCategories)
		{
			// The stored key is overwritten with its localized text, so this runs after parsing
			// and works on whatever strings the model holds at that point.
			category.LocName = Localization.Get(category.LocName);
			foreach (PurchaseOption purchaseOption in category.Contents)
			{
				purchaseOption.LocName = Localization.Get(purchaseOption.LocName);
			}
		}

		// Process the rewards
		foreach (KeyValuePair<int, StoreReward> reward in mRewards)
		{
			if (reward.Value.LocAwardMessage != null)
			{
				// The quantity is the single format parameter; for example, Quantity 50 passes
				// "50" into the message template.
				string[] newMsgParams = {reward.Value.Quantity.ToString()};
				reward.Value.LocAwardMessage = LocalizationUtil.LocPrint(reward.Value.LocAwardMessage, newMsgParams);
			}
		}
	}

	/// <summary>
	/// Handler for the 'script variables updated' event in store definitions model.
	/// </summary>
	public void UpdateScriptVariables(Dictionary<string, int> variables)
	{
		// Update the store category viewed state based on script variables.
		// Store variables with keys in the form 'Store_Viewed_CATEGORY'.
		foreach (KeyValuePair<string, int> var in variables)
		{
			// For example, "Store_Viewed_BigTower" matches a building option named "Big Tower",
			// because spaces are stripped from the name before comparing.
			if (var.Key.StartsWith("Store_Viewed_"))
			{
				string category = var.Key.Replace("Store_Viewed_", string.Empty);
				foreach (StoreCategory cat in mCategories)
				{
					foreach (PurchaseOption option in cat.Contents)
					{
						if (option is PurchaseOptionBuilding)
						{
							PurchaseOptionBuilding buildingOption = (option as PurchaseOptionBuilding);
							string optionCategory = buildingOption.BuildingName.Replace(" ", string.Empty);
							if (optionCategory == category)
							{
								// Any value above zero sets the flag and zero or below clears it;
								// options that are not buildings are never touched.
								buildingOption.HasViewed = (var.Value > 0);
							}
						}
					}
				}
			}
			else if (var.Key.StartsWith("Store_LimitRaised_"))
			{
				// The limit-raised flag uses the same name matching as the viewed flag.
				string category = var.Key.Replace("Store_LimitRaised_", string.Empty);
				foreach (StoreCategory cat in mCategories)
				{
					foreach (PurchaseOption option in cat.Contents)
					{
						if (option is PurchaseOptionBuilding)
						{
							PurchaseOptionBuilding buildingOption = (option as PurchaseOptionBuilding);
							string optionCategory = buildingOption.BuildingName.Replace(" ", string.Empty);
							if (optionCategory == category)
							{
								buildingOption.HasLimitRaised = (var.Value > 0);
							}
						}
					}
				}
			}
		}
	}

	public List<StoreCategory> GetCategories()
	{
		// Returns the live list, so callers that change it change the model's state.
		return mCategories;
	}

	public Dictionary<int, StoreReward> GetRewards()
	{
		return mRewards;
	}

	// Computed properties
	public bool ShowNewItemNotification
	{
		get 
		{
			// True as soon as any category reports a new item.
			if (mCategories != null)
			{
				foreach (StoreCategory storeCat in mCategories)
				{
					if (storeCat.ShowNewItemNotification)
						return true;
				}
			}
			return false;

		}
	}

	public int NumItemNotifications
	{
		get
		{
			int count = 0;
			if (mCategories != null)
			{
				foreach (StoreCategory storeCat in mCategories)
				{
					// The total is the sum of each category's own count.
					count += storeCat.NumItemNotifications;
				}
			}
			return count;
		}
	}
}
