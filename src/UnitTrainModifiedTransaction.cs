/*
 * Records units added to or removed from a building's training queue, together with the resource
 * and premium costs of that change. It is cumulative: Add sums the per-type counts with later
 * modifications and keeps the queue snapshot with the latest training start time. Unlike the
 * completion transaction, it carries no army snapshot.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitTrainModifiedTransaction : Transaction
{
	private List<TorviVia.UnitCount> mUnits;
	private List<Barracks.TrainingGroup> mCurrentTrainQueue;
	private long mCurrentUnitTrainingStartTicks;
	
	/// <summary>
	/// countChange is positive for units queued and negative for units removed. Costs scale with
	/// it, so removals produce negative costs.
	/// </summary>
	public UnitTrainModifiedTransaction(long buildingId, UnitDefinition definition, System.DateTime currentTrainingUnitStartTime, List<Barracks.TrainingGroup> currentTrainQueue, int countChange = 1, float refundPercentage = 1)
		: base()
	{
		TransactionType = global::TransactionType.UnitTrainModified;
		this.Timestamp = ServerClock.Now;
		this.EntityId = buildingId;
		this.Cumulative = true;
		this.mCurrentUnitTrainingStartTicks = currentTrainingUnitStartTime.Ticks;
		this.mCurrentTrainQueue = new List<Barracks.TrainingGroup>(currentTrainQueue.Count);
		foreach (Barracks.TrainingGroup trainGroup in currentTrainQueue)
		{
			Barracks.TrainingGroup copyGroup = new Barracks.TrainingGroup();
			copyGroup.Count = trainGroup.Count;
			copyGroup.Template = trainGroup.Template;
			this.mCurrentTrainQueue.Add(copyGroup);
		}
		
		// The refund percentage applies only to removals; queuing always costs the full price.
		float refundMultiplier = (countChange < 0) ? refundPercentage : 1f;
		
		foreach (ResourceType resourceType in ResourceTypeUtil.Values)
		{
			// FloorToInt rounds toward negative infinity, so a partial refund grows in size. Cost
			// 25 with countChange -1 and refund 0.5 gives -12.5 and then -13, while cost 25 with
			// countChange 2 gives 50.
			SetCost(resourceType, Mathf.FloorToInt(definition.BuildCosts[resourceType] * countChange * refundMultiplier));
		}
		
		// Premium currency scales by countChange without the refund percentage; removing 2 units
		// with a premium cost of 5 sets -10.
		SetPremiumCurrencyCost(definition.PremiumCurrencyBuildCost * countChange);
		
		this.mUnits = new List<TorviVia.UnitCount>();
		this.mUnits.Add(new TorviVia.UnitCount(definition.Name, definition.Level, countChange));			
	}
	
	public override Dictionary<string, object> Serialize()
	{
		TransactionData = new Dictionary<string, object>();
		
		List<object> unitCountList = new List<object>();
		foreach (TorviVia.UnitCount unit in mUnits)
		{
			if (unit.Count != 0)
			{
				Dictionary<string, object> unitDict = new Dictionary<string, object>();
				unitDict.Add(unit.UnitType, unit.Count);
				unitCountList.Add(unitDict);
			}
		}
		TransactionData.Add("QueueDiff", unitCountList);
		
		TransactionData.Add("TrainStart", mCurrentUnitTrainingStartTicks);
		
		List<object> serializedQueue = new List<object>();
		foreach (var group in mCurrentTrainQueue)
		{
			if(group.Count > 0)
			{
				Dictionary<string, object> groupDict = new Dictionary<string, object>();
				groupDict.Add(group.Template.Name, group.Count);
				serializedQueue.Add(groupDict);
			}
		}
		TransactionData.Add("QueueResult", serializedQueue);
		
		return base.Serialize();
		
	}
	
	/// <summary>
	/// Merges as the completion transaction does: matching types have their counts summed and new
	/// types go to the front in their own order. For example, this [A:+2] merged with [A:-1] gives
	/// [A:+1].
	/// </summary>
	public override void Add(Transaction other)
	{
		base.Add(other);
		
		UnitTrainModifiedTransaction otherUnitTransaction = other as UnitTrainModifiedTransaction;
		if (otherUnitTransaction != null)
		{
		 	int index = 0;
			
			foreach (TorviVia.UnitCount otherUnit in otherUnitTransaction.mUnits)
			{
				TorviVia.UnitCount foundUnit = null;
				
				foreach (TorviVia.UnitCount unit in mUnits)
				{
					if (otherUnit.UnitType == unit.UnitType)
					{
						foundUnit = unit;
						break;
					}
				}
				
				if (foundUnit == null)
				{
					mUnits.Insert(index++, otherUnit);
				}
				else
				{
					foundUnit.Count += otherUnit.Count;
				}
			}
			
			// Ties favour the other transaction, so the snapshot merged in last is kept.
			if(mCurrentUnitTrainingStartTicks <= otherUnitTransaction.mCurrentUnitTrainingStartTicks)
			{
				//use the latest train queue
				mCurrentUnitTrainingStartTicks = otherUnitTransaction.mCurrentUnitTrainingStartTicks;
				mCurrentTrainQueue = otherUnitTransaction.mCurrentTrainQueue;
			}
		}
	}
}
