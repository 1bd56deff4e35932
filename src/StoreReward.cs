/*
 * Plain data record for a store reward, either a building or a premium currency modifier, which
 * starts unconsumed.
 */
using System;

public class StoreReward
{
	public enum StoreRewardType
	{
		BUILDING,
		PREMIUM_CURRENCY_MODIFIER
	}

	public StoreReward()
	{
		IsConsumed = false;
	}

	public StoreRewardType Type { get; set; }
	public string LocAwardMessage { get; set; }
	public int RewardId { get; set; }
	public int Quantity { get; set; }
	public bool IsUnique { get; set; }	
	public string BuildingName { get; set; }
	public bool IsConsumed { get; set; }
}
