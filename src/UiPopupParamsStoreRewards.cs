/*
 * Parameters for the StoreRewards popup, exposing the reward as a public field rather than a
 * property.
 */
using UnityEngine;

public class UiPopupParamsStoreRewards : UiPopupParamsBase
{
	public StoreReward Reward;

	public UiPopupParamsStoreRewards(StoreReward reward) : base(UiPopupType.StoreRewards, 0)
	{
		this.Reward = reward;
	}
}
