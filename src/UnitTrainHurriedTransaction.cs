/*
 * Records queued units being finished at once for premium currency; the transaction is marked
 * critical rather than cumulative. It snapshots the hurried groups as negative counts, the groups
 * still waiting, the training start time and the trained army. Serialize writes them under the
 * same keys the other training transactions use, with each group in TrainingGroup's own serialized
 * form.
 */
using UnityEngine;
using TorviVia;
using System.Collections.Generic;

public class UnitTrainHurriedTransaction : Transaction
{
	private List<Barracks.TrainingGroup> mHurriedTrainQueue;
	private List<Barracks.TrainingGroup> mRemainingTrainQueue;
	private Dictionary<string, object> mSerializedArmy;
	private long mCurrentUnitTrainingStartTicks;
	
	public UnitTrainHurriedTransaction(long buildingId, List<Barracks.TrainingGroup> hurriedTrainQueue, List<Barracks.TrainingGroup> remainingTrainQueue, System.DateTime currentTrainingUnitStartTime, ArmyManifest currentTrainedArmy, int pcCost)
		: base()
	{
		TransactionType = global::TransactionType.UnitTrainHurried;
		this.Timestamp = ServerClock.Now;
		this.EntityId = buildingId;
		this.Critical = true;
		
		this.mCurrentUnitTrainingStartTicks = currentTrainingUnitStartTime.Ticks;
		
		this.mHurriedTrainQueue = new List<Barracks.TrainingGroup>(hurriedTrainQueue.Count);
		foreach (Barracks.TrainingGroup trainGroup in hurriedTrainQueue)
		{
			Barracks.TrainingGroup copyGroup = new Barracks.TrainingGroup();
			// Negated because these units leave the queue; a hurried group of 3 appears in
			// QueueDiff as -3.
			copyGroup.Count = -trainGroup.Count; //negative.
			copyGroup.Template = trainGroup.Template;
			this.mHurriedTrainQueue.Add(copyGroup);
		}
		
		this.mRemainingTrainQueue = new List<Barracks.TrainingGroup>(remainingTrainQueue.Count);
		foreach (Barracks.TrainingGroup trainGroup in remainingTrainQueue)
		{
			Barracks.TrainingGroup copyGroup = new Barracks.TrainingGroup();
			copyGroup.Count = trainGroup.Count;
			copyGroup.Template = trainGroup.Template;
			this.mRemainingTrainQueue.Add(copyGroup);
		}
		
		this.mSerializedArmy = currentTrainedArmy.Serialize();
		SetPremiumCurrencyCost(pcCost);
	}
	
	public override Dictionary<string, object> Serialize()
	{
		TransactionData = new Dictionary<string, object>();
		
		List<object> unitCountList = new List<object>();
		foreach (Barracks.TrainingGroup unitGroup in mHurriedTrainQueue)
		{
			// Zero-count groups are skipped, so QueueDiff holds only the negative hurried counts,
			// while QueueResult below keeps only positive ones.
			if (unitGroup.Count != 0)
			{
				unitCountList.Add(unitGroup.Serialize());
			}
		}
		TransactionData.Add("QueueDiff", unitCountList);
		
		TransactionData.Add("TrainStart", mCurrentUnitTrainingStartTicks);
		
		List<object> serializedQueue = new List<object>();
		foreach (var group in mRemainingTrainQueue)
		{
			if(group.Count > 0)
			{
				serializedQueue.Add(group.Serialize());
			}
		}
		TransactionData.Add("QueueResult", serializedQueue);
		
		TransactionData.Add("army", mSerializedArmy);
		
		return base.Serialize();
		
	}
}
