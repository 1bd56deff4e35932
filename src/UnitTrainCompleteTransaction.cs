/*
 * Records units finishing training at a building as a cumulative transaction, so successive
 * completions merge into one through Add. Each instance snapshots the remaining train queue, the
 * start time of the next unit and the trained army. Serialize sends the summed queue change
 * together with the newest snapshot.
 */
using UnityEngine;
using TorviVia;
using System.Collections.Generic;

public class UnitTrainCompleteTransaction : Transaction
{
	/// <summary>
	/// Count changes per unit type. The constructor starts it with a single -1 for the finished
	/// unit, and Add sums matching types.
	/// </summary>
	private List<UnitCount> mUnits;
	private List<Barracks.TrainingGroup> mCurrentTrainQueue;
	private long mCurrentUnitTrainingStartTicks;
	private Dictionary<string, object> mSerializedArmy;
	
	public UnitTrainCompleteTransaction(long buildingId, UnitDefinition definition, System.DateTime nextTrainingUnitStartTime, List<Barracks.TrainingGroup> currentTrainQueue, ArmyManifest currentTrainedArmy)
		: base()
	{
		TransactionType = global::TransactionType.UnitTrainComplete;
		this.Timestamp = ServerClock.Now;
		this.EntityId = buildingId;
		this.Cumulative = true;
		this.mCurrentUnitTrainingStartTicks = nextTrainingUnitStartTime.Ticks;
		// Groups are copied into new objects so later changes to the barracks' groups do not alter
		// this record.
		this.mCurrentTrainQueue = new List<Barracks.TrainingGroup>(currentTrainQueue.Count);
		foreach (Barracks.TrainingGroup trainGroup in currentTrainQueue)
		{
			Barracks.TrainingGroup copyGroup = new Barracks.TrainingGroup();
			copyGroup.Count = trainGroup.Count;
			copyGroup.Template = trainGroup.Template;
			this.mCurrentTrainQueue.Add(copyGroup);
		}
		this.mSerializedArmy = currentTrainedArmy.Serialize();
		this.mUnits = new List<UnitCount>();
		this.mUnits.Add(new UnitCount(definition.Name, definition.Level, -1));
	}
	
	public override Dictionary<string, object> Serialize()
	{
		TransactionData = new Dictionary<string, object>();
		
		List<object> unitCountList = new List<object>();
		foreach (UnitCount unit in mUnits)
		{
			// Types whose merged count is zero are left out; two completions of the same type send
			// {type: -2}.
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
			// Only groups that still have units queued go into QueueResult.
			if(group.Count > 0)
			{
				Dictionary<string, object> groupDict = new Dictionary<string, object>();
				groupDict.Add(group.Template.Name, group.Count);
				serializedQueue.Add(groupDict);
			}
		}
		TransactionData.Add("QueueResult", serializedQueue);
		
		TransactionData.Add("army", mSerializedArmy);
		
		// TransactionData is rebuilt from scratch on each call, so repeated calls do not hit
		// duplicate keys in Add.
		return base.Serialize();
		
	}
	
	/// <summary>
	/// Types from the other transaction that are not found here are inserted at the front, keeping
	/// their own relative order. For example, this [A:-1] merged with [B:-1, A:-1] gives [B:-1,
	/// A:-2].
	/// </summary>
	public override void Add(Transaction other)
	{
		base.Add(other);
		
		UnitTrainCompleteTransaction otherUnitTransaction = other as UnitTrainCompleteTransaction;
		if (otherUnitTransaction != null)
		{
		 	int index = 0;
		
			foreach (UnitCount otherUnit in otherUnitTransaction.mUnits)
			{
				UnitCount foundUnit = null;
				
				foreach (UnitCount unit in mUnits)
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
			
			// With equal start ticks the other transaction's snapshot wins, so the one merged in
			// last is kept.
			if(mCurrentUnitTrainingStartTicks <= otherUnitTransaction.mCurrentUnitTrainingStartTicks)
			{
				//use the latest train queue
				mCurrentUnitTrainingStartTicks = otherUnitTransaction.mCurrentUnitTrainingStartTicks;
				mCurrentTrainQueue = otherUnitTransaction.mCurrentTrainQueue;
				mSerializedArmy = otherUnitTransaction.mSerializedArmy;
			}
		}
	}
}
