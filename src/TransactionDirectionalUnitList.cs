/*
 * Records units per compass direction alongside the normal amounts. AddUnit appends to one of four
 * per-direction lists, and Serialize replaces TransactionData with nested counts before handing
 * off to base serialization. Add merges both the amounts and, when the other transaction is of
 * this same type, the unit lists.
 */
using System.Collections.Generic;
using TorviVia;

public class TransactionDirectionalUnitList : Transaction {
   /// <summary>
   /// The constructor creates exactly four keys, so AddUnit with any other Direction value throws
   /// KeyNotFoundException.
   /// </summary>
   private Dictionary<Direction, List<EntityDefinition>> mUnits = new Dictionary<Direction, List<EntityDefinition>>();

   public TransactionDirectionalUnitList() {
      this.mUnits.Add(Direction.North, new List<EntityDefinition>());
      this.mUnits.Add(Direction.East, new List<EntityDefinition>());
      this.mUnits.Add(Direction.South, new List<EntityDefinition>());
      this.mUnits.Add(Direction.West, new List<EntityDefinition>());
   }

   public void AddUnit(EntityDefinition unit, Direction quadrant) {
      this.mUnits[quadrant].Add(unit);
   }

   /// <summary>
   /// Builds direction name, then unit name, then level as a string, then count. For example, two
   /// level-1 units named A in the North list give {"North": {"A": {"1": 2}}}. Directions with no
   /// units still appear with an empty map.
   /// </summary>
   private Dictionary<string,  object> SerializeUnitList() {
      Dictionary<string, object> result = new Dictionary<string, object>();

      foreach(KeyValuePair<Direction, List<EntityDefinition>> entry in this.mUnits) {
         Dictionary<string, object> unitsByName = new Dictionary<string, object>();

         foreach(EntityDefinition unit in entry.Value) {
            string name = unit.Name;
            int level = unit.Level;
            if(!unitsByName.ContainsKey(name)) {
               unitsByName.Add(name, new Dictionary<string, object>());
            }

            Dictionary<string, object> countsByLevel = (Dictionary<string, object>)unitsByName[name];
            if(!countsByLevel.ContainsKey(level.ToString())) {
               countsByLevel.Add(level.ToString(), 0);
            }

            countsByLevel[level.ToString()] = (int)countsByLevel[level.ToString()] + 1;
         }

         result.Add(entry.Key.ToString(), unitsByName);
      }

      return result;
   }

   public override Dictionary<string,  object> Serialize() {
      // This overwrites any TransactionData assigned earlier, and it has to run before
      // base.Serialize so that the counts are emitted under "data".
      this.TransactionData = this.SerializeUnitList();
      Dictionary<string, object> result = base.Serialize();
      return result;
   }

   /// <summary>
   /// If other is a plain Transaction or another subclass, only the amounts are summed and no units
   /// are copied.
   /// </summary>
   public override void Add(Transaction other) {
      base.Add(other);
      TransactionDirectionalUnitList otherList = other as TransactionDirectionalUnitList;
      foreach(KeyValuePair<Direction, List<EntityDefinition>> entry in this.mUnits) {
         if(otherList != null && otherList.mUnits.ContainsKey(entry.Key)) {
            this.mUnits[entry.Key].AddRange(otherList.mUnits[entry.Key]);
         }
      }

   }
}
