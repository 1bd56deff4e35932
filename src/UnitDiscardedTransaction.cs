/*
 * Records which army units were discarded and what remains, storing the Clone() results of both
 * manifests taken at construction.
 */
using System.Collections.Generic;
using TorviVia;

public class UnitDiscardedTransaction : Transaction {
   private ArmyManifest mDiscardedUnits;
   private ArmyManifest mRemainingUnits;

   public UnitDiscardedTransaction(ArmyManifest discardedUnits, ArmyManifest remainingUnits) {
      this.TransactionType = TransactionType.ArmyUnitDiscarded;
      this.Timestamp = ServerClock.Now;
      this.mDiscardedUnits = discardedUnits.Clone();
      this.mRemainingUnits = remainingUnits.Clone();
   }

   /// <summary>
   /// TransactionData is rebuilt on every call, with the "discarded" and "army" keys holding each
   /// manifest's serialization, before the base fields are added.
   /// </summary>
   public override Dictionary<string,  object> Serialize() {
      this.TransactionData = new Dictionary<string, object>();
      this.TransactionData.Add("discarded", this.mDiscardedUnits.Serialize());
      this.TransactionData.Add("army", this.mRemainingUnits.Serialize());
      Dictionary<string, object> result = base.Serialize();
      return result;
   }
}
