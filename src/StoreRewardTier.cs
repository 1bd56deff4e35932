/*
 * Data record for a reward tier: id, points needed and its rewards, defaulting to zero and an
 * empty list.
 */
using System.Collections.Generic;

internal class StoreRewardTier
{
	public StoreRewardTier()
	{
		TierId = 0;
		PointsNeeded = 0;
		Rewards = new List<StoreReward> ();
	}

	public int TierId { get; set; }
	public int PointsNeeded { get; set; }

	public List<StoreReward> Rewards { get; set; }

}
