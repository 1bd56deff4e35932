/*
 * Transaction that records a flat list of units. Serialize replaces TransactionData with per-name,
 * per-level counts before base serialization, and Add sums the amounts and appends the other
 * list's units when the other transaction is of this type.
 */
using System.Collections.Generic;
using TorviVia;

public class TransactionUnitList : Transaction {
   private List<EntityDefinition> mUnits = new List<EntityDefinition>();

   public TransactionUnitList() {
   }

   public void AddUnit(EntityDefinition unit) {
      this.mUnits.Add(unit);
   }

   /// <summary>
   /// Builds unit name, then level string, then count. For example, units A level 1, A level 1 and
   /// A level 2 give {"A": {"1": 2, "2": 1}}, and an empty list gives an empty map.
   /// </summary>
   private Dictionary<string,  object> SerializeUnitList() {
      Dictionary<string, object> result = new Dictionary<string, object>();

      foreach(EntityDefinition unit in this.mUnits) {
         string name = unit.Name;
         int level = unit.Level;
         if(!result.ContainsKey(name)) {
            result.Add(name, new Dictionary<string, object>());
         }

         Dictionary<string, object> countsByLevel = (Dictionary<string, object>)result[name];
         if(!countsByLevel.ContainsKey(level.ToString())) {
            countsByLevel.Add(level.ToString(), 0);
         }

         countsByLevel[level.ToString()] = (int)countsByLevel[level.ToString()] + 1;
      }

      return result;
   }

   public override Dictionary<string,  object> Serialize() {
      // Overwrites any earlier TransactionData, and it must run before base.Serialize.
      this.TransactionData = this.SerializeUnitList();
      Dictionary<string, object> result = base.Serialize();
      return result;
   }

   public override void Add(Transaction other) {
      base.Add(other);
      TransactionUnitList otherList = other as TransactionUnitList;
      if(otherList != null) {
         this.mUnits.AddRange(otherList.mUnits);
      }

   }
}
