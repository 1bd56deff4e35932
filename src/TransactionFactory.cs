/*
 * Static builders for every kind of transaction. Most start from CreateBaseTransaction, which sets
 * the type and a ServerClock.Now timestamp, and then set the flags, the EntityId, the data keys
 * and the signed amounts. The unit-list builders construct their subclasses directly and mark them
 * Cumulative. Discounted purchases add a tuned premium-currency amount to the cost, and
 * cancellations turn a percentage of the build or research cost into negative costs, which are
 * stored as positive amounts.
 */
using System;
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

public class TransactionFactory {
   /// <summary>
   /// Marked Absolute, with the target cell carried as CellX and CellY.
   /// </summary>
   public static Transaction CreateBuildingMoveTransaction(long buildingId, int newCellx, int newCelly) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BuildingMove);
      transaction.Absolute = true;
      transaction.EntityId = buildingId;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("CellX", newCellx);
      data.Add("CellY", newCelly);
      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// A value of long.MinValue for actionEndTimestamp means no ActEnd key is written. Costs come
   /// from the building's ConstructionCosts, and when those are null no amounts are set and no
   /// Discount flag is added, even if requestDiscount is true.
   /// </summary>
   public static Transaction CreateBuildingConstructTransaction(long buildingId, BuildingBase building, int cellX, int cellY, bool requestDiscount = false, long actionEndTimestamp = long.MinValue) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BuildingConstruct);
      transaction.Critical = true;
      transaction.EntityId = buildingId;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("CellX", cellX);
      data.Add("CellY", cellY);
      data.Add("Name", building.EntityDefinition.Name);
      data.Add("Level", building.EntityDefinition.Level);
      if(actionEndTimestamp != long.MinValue) {
         data.Add("ActEnd", actionEndTimestamp);
      }

      SpentResourcesReceipt costs = building.EntityState.ConstructionCosts;
      if(costs != null) {
         foreach(ResourceType type in ResourceTypeUtil.Values) {
            transaction.SetCost(type, costs.SpentResources[type]);
         }

         if(requestDiscount) {
            data.Add("Discount", true);
            // The discount raises the premium cost: 10 spent plus a tuned amount of 5 gives 15,
            // which is stored as -15. A fallback of 0 is passed for the tuning lookup.
            transaction.SetPremiumCurrencyCost(costs.SpentPremiumCurrency + TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0));
         } else {
            transaction.SetPremiumCurrencyCost(costs.SpentPremiumCurrency);
         }
      }

      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// Non-critical, and it carries only the new level.
   /// </summary>
   public static Transaction CreateBuildingCompleteTransaction(long buildingId, int newLevel) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BuildingComplete);
      transaction.Critical = false;
      transaction.EntityId = buildingId;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("Level", newLevel);
      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// TransactionData is created only on the discount path; otherwise it stays null and Serialize
   /// omits "data".
   /// </summary>
   public static Transaction CreateBuildingUpgradeTransaction(long buildingId, BuildingBase building, bool requestDiscount = false) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BuildingUpgrade);
      transaction.Critical = true;
      transaction.EntityId = buildingId;
      SpentResourcesReceipt costs = building.EntityState.ConstructionCosts;
      if(costs != null) {
         foreach(ResourceType type in ResourceTypeUtil.Values) {
            transaction.SetCost(type, costs.SpentResources[type]);
         }

         if(requestDiscount) {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("Discount", true);
            transaction.TransactionData = data;
            transaction.SetPremiumCurrencyCost(costs.SpentPremiumCurrency + TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0));
         } else {
            transaction.SetPremiumCurrencyCost(costs.SpentPremiumCurrency);
         }
      }

      return transaction;
   }

   /// <summary>
   /// Only a premium-currency cost is recorded, against the building's id.
   /// </summary>
   public static Transaction CreateBuildingHurryTransaction(long buildingId, int premiumCurrencyCost) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BuildingHurry);
      transaction.Critical = true;
      transaction.EntityId = buildingId;
      transaction.SetPremiumCurrencyCost(premiumCurrencyCost);
      return transaction;
   }

   /// <summary>
   /// A refund is built as negative costs. With the discount applied, a cost of 200 and a reduction
   /// of 25 give 200 - Convert.ToInt32(50.0) = 150, and a refundPercentage of 0.5 gives floor(75) =
   /// 75, so SetCost(type, -75) stores +75.
   /// </summary>
   public static Transaction CreateBuildingCancelConstructionTransaction(BuildingBase building, float refundPercentage) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BuildingCancelConstruction);
      EntityDefinition definition = building.EntityDefinition;
      transaction.Critical = true;
      transaction.EntityId = building.ID;
      if(building.EntityState.ConstructionDiscountApplied) {
         foreach(ResourceType type in ResourceTypeUtil.Values) {
            int cost = definition.BuildCosts[type];
            // Convert.ToInt32 rounds a double to the nearest integer, with halves going to the
            // even neighbour.
            int discountedCost = cost - Convert.ToInt32(cost * TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage", 0) * 0.01);
            transaction.SetCost(type, -Mathf.FloorToInt((float)discountedCost * refundPercentage));
         }

         // Passing the negated tuned amount stores it as positive, which returns the extra premium
         // currency the discount charged.
         transaction.SetPremiumCurrencyCost(-TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0));
      } else {
         foreach(ResourceType type in ResourceTypeUtil.Values) {
            transaction.SetCost(type, -Mathf.FloorToInt((float)definition.BuildCosts[type] * refundPercentage));
         }
      }

      return transaction;
   }

   /// <summary>
   /// Same arithmetic as cancelling construction, but the build costs come from the definition
   /// passed in rather than from the building's own definition.
   /// </summary>
   public static Transaction CreateBuildingCancelUpgradeTransaction(BuildingBase building, BuildingDefinition definition, float refundPercentage) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BuildingCancelUpgrade);
      transaction.Critical = true;
      transaction.EntityId = building.ID;
      if(building.EntityState.ConstructionDiscountApplied) {
         foreach(ResourceType type in ResourceTypeUtil.Values) {
            int cost = definition.BuildCosts[type];
            int discountedCost = cost - Convert.ToInt32(cost * TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage", 0) * 0.01);
            transaction.SetCost(type, -Mathf.FloorToInt((float)discountedCost * refundPercentage));
         }

         transaction.SetPremiumCurrencyCost(-TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0));
      } else {
         foreach(ResourceType type in ResourceTypeUtil.Values) {
            transaction.SetCost(type, -Mathf.FloorToInt((float)definition.BuildCosts[type] * refundPercentage));
         }
      }

      return transaction;
   }

   /// <summary>
   /// Each type's cost is read from the ResourceCount and stored negated.
   /// </summary>
   public static Transaction CreateBuildingRestockTransaction(long buildingId, ResourceCount cost) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BuildingRestock);
      transaction.Absolute = false;
      transaction.EntityId = buildingId;
      foreach(ResourceType type in ResourceTypeUtil.Values) {
         transaction.SetCost(type, cost[type]);
      }

      return transaction;
   }

   /// <summary>
   /// Absolute, carrying only the entity id and no amounts.
   /// </summary>
   public static Transaction CreateBuildingUnstockTransaction(long buildingId) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BuildingUnstock);
      transaction.Absolute = true;
      transaction.EntityId = buildingId;
      return transaction;
   }

   /// <summary>
   /// Like the unstock builder, it carries only the entity id, with Absolute set.
   /// </summary>
   public static Transaction CreateSniperBuildingRemoveTransaction(long buildingId) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.SniperBuildingDelete);
      transaction.Absolute = true;
      transaction.EntityId = buildingId;
      return transaction;
   }

   /// <summary>
   /// Only the types present in the dictionary are set; all other types stay 0.
   /// </summary>
   public static Transaction CreateResourceCollectTransaction(long buildingId, Dictionary<ResourceType,  int> amounts) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.ResourceCollect);
      transaction.EntityId = buildingId;
      foreach(KeyValuePair<ResourceType, int> amount in amounts) {
         transaction.SetProfit(amount.Key, amount.Value);
      }

      return transaction;
   }

   /// <summary>
   /// Reuses the ResourceCollect type; the objective id goes under "objective".
   /// </summary>
   public static Transaction CreatePremiumCurrencyCollectTransaction(long buildingId, int amount, string objectiveId) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.ResourceCollect);
      transaction.EntityId = buildingId;
      transaction.SetPremiumCurrencyProfit(amount);
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("objective", objectiveId);
      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// No EntityId is set, so it stays 0 from the constructor.
   /// </summary>
   public static Transaction CreateMissionDispatchTransaction(MissionInfo mission, float heroStamina) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.MissionDispatch);
      transaction.Critical = true;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("MissionID", mission.Id);
      data.Add("NewStamina", heroStamina);
      transaction.TransactionData = data;
      return transaction;
   }

   public static Transaction CreateMissionStartedTransaction() {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.MissionStarted);
      transaction.Critical = true;
      return transaction;
   }

   /// <summary>
   /// Stores the Cancelled, Victory and xp keys.
   /// </summary>
   public static Transaction CreateMissionCompletedTransaction(string replayData, bool victory, bool cancelled, int xpGained) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.MissionCompleted);
      transaction.Critical = true;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("Cancelled", cancelled);
      data.Add("Victory", victory);
      data.Add("xp", xpGained);
      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// The new stamina goes under "NewStamina" and pcCost is stored as a premium-currency cost.
   /// </summary>
   public static Transaction CreateHeroStaminaRefilledTransaction(float heroStamina, int pcCost) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.HeroStaminaRefilled);
      transaction.Critical = true;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("NewStamina", heroStamina);
      transaction.TransactionData = data;
      transaction.SetPremiumCurrencyCost(pcCost);
      return transaction;
   }

   /// <summary>
   /// Records the boost duration and the resulting stamina, with pcCost stored as a cost.
   /// </summary>
   public static Transaction CreateHeroStaminaBoostedTransaction(int pcCost, int boostDuration, float heroStamina) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.HeroStaminaBoosted);
      transaction.Critical = true;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("Duration", boostDuration);
      data.Add("NewStamina", heroStamina);
      transaction.TransactionData = data;
      transaction.SetPremiumCurrencyCost(pcCost);
      return transaction;
   }

   /// <summary>
   /// Built directly rather than through CreateBaseTransaction, so the type and timestamp are set
   /// here. The unit list fills "data" at serialization.
   /// </summary>
   public static TransactionUnitList CreateSurvivorLostTransaction(EntityDefinition definition) {
      TransactionUnitList transaction = new TransactionUnitList();
      transaction.TransactionType = TransactionType.SurvivorLost;
      transaction.Timestamp = ServerClock.Now;
      transaction.Cumulative = true;
      transaction.AddUnit(definition);
      return transaction;
   }

   public static TransactionUnitList CreateSurvivorRescuedTransaction(EntityDefinition definition) {
      TransactionUnitList transaction = new TransactionUnitList();
      transaction.TransactionType = TransactionType.SurvivorRescued;
      transaction.Timestamp = ServerClock.Now;
      transaction.Cumulative = true;
      // The bit test means only definitions carrying the Survivor flag add resource capacity,
      // population and premium currency as profit; all others are only recorded as units.
      if((definition.EntityType & EntityType.Survivor) != 0) {
         foreach(ResourceType type in ResourceTypeUtil.Values) {
            transaction.SetProfit(type, definition.ResourceCapacity[type]);
         }

         transaction.SetPopulationIncrease(definition.PopulationSupport);
         transaction.SetPremiumCurrencyProfit(definition.PremiumCurrencyCapacity);
      }

      transaction.AddUnit(definition);
      return transaction;
   }

   /// <summary>
   /// The quadrant picks which of the four direction lists receives the unit.
   /// </summary>
   public static TransactionDirectionalUnitList CreateZombieDestroyedTransaction(EntityDefinition definition, Direction quadrant) {
      TransactionDirectionalUnitList transaction = new TransactionDirectionalUnitList();
      transaction.TransactionType = TransactionType.ZombieDestroyed;
      transaction.Timestamp = ServerClock.Now;
      transaction.Cumulative = true;
      transaction.AddUnit(definition, quadrant);
      return transaction;
   }

   /// <summary>
   /// Uses the same construction as the destroyed builder, only with the ZombieGenerated type.
   /// </summary>
   public static TransactionDirectionalUnitList CreateZombieGeneratedTransaction(EntityDefinition definition, Direction quadrant) {
      TransactionDirectionalUnitList transaction = new TransactionDirectionalUnitList();
      transaction.TransactionType = TransactionType.ZombieGenerated;
      transaction.Timestamp = ServerClock.Now;
      transaction.Cumulative = true;
      transaction.AddUnit(definition, quadrant);
      return transaction;
   }

   /// <summary>
   /// count is stored as a negative population change.
   /// </summary>
   public static Transaction CreatePopulationKilledTransaction(int count) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.PopulationKilled);
      transaction.SetPopulationCost(count);
      return transaction;
   }

   /// <summary>
   /// Absolute, with the start time converted through ServerClock.ToTimestamp.
   /// </summary>
   public static Transaction CreateAttritionIntervalStartedTransaction(DateTime startTime) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.AttritionIntervalStarted);
      transaction.Absolute = true;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("StartTime", ServerClock.ToTimestamp(startTime));
      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// The data is the whole dictionary returned by the ScriptManager's SerializeScriptData, marked
   /// Absolute.
   /// </summary>
   public static Transaction CreateScriptVariableUpdateTransaction() {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.TutorialVariableUpdated);
      transaction.Absolute = true;
      Dictionary<string, object> data = World.GetInstance().ScriptManager.SerializeScriptData();
      transaction.TransactionData = data;
      return transaction;
   }

   public static Transaction CreateAccountXpTransaction(int xpGained) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.AccountXpUpdated);
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("xp", xpGained);
      transaction.TransactionData = data;
      return transaction;
   }

   public static Transaction CreateAccountLevelUpTransaction(int xpDeducted) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.AccountLevelUp);
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("xp", xpDeducted);
      transaction.TransactionData = data;
      return transaction;
   }

   public static Transaction CreateHeroXpTransaction(int xpGained) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.HeroXpUpdated);
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("xp", xpGained);
      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// Raider maps to "raidhero" and every other hero type to "hero". "discounted" is written only
   /// when discountPercent &gt; 0, and a null receipt leaves all amounts at 0.
   /// </summary>
   public static Transaction CreateHeroLevelUpTransaction(Hero.HeroType heroType, int xpDeducted, SpentResourcesReceipt receipt = null, int discountPercent = 0) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.HeroLevelUp);
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("xp", xpDeducted);
      string heroTypeName = heroType == Hero.HeroType.Raider?"raidhero":"hero";
      data.Add("heroType", heroTypeName);
      if(discountPercent > 0) {
         data.Add("discounted", true);
      }

      transaction.TransactionData = data;
      if(receipt != null) {
         foreach(ResourceType type in ResourceTypeUtil.Values) {
            transaction.SetCost(type, Mathf.FloorToInt((float)receipt.SpentResources[type]));
         }

         transaction.SetPremiumCurrencyCost(receipt.SpentPremiumCurrency);
      }

      return transaction;
   }

   /// <summary>
   /// Duration and accumulated boost are written as total seconds, and the last accumulation time
   /// as a server timestamp.
   /// </summary>
   public static Transaction CreateBuildingBoostTransaction(BuildingBase building) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.BoostBuilding);
      transaction.Critical = true;
      transaction.EntityId = building.ID;
      transaction.SetPremiumCurrencyCost(building.EntityDefinition.BoostPcCost);
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("duration", building.EntityDefinition.BoostDuration.TotalSeconds);
      data.Add("lastacc", ServerClock.ToTimestamp(building.EntityState.LastBoostAccumulationTime));
      data.Add("boostacc", building.EntityState.AccumulatedBoostDiscount.TotalSeconds);
      transaction.TransactionData = data;
      return transaction;
   }

   public static Transaction CreateHeroNameUpdatedTransaction(Hero.HeroType heroType, string username) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.HeroNameUpdated);
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("heroname", username);
      string heroTypeName = heroType == Hero.HeroType.Raider?"raidhero":"hero";
      data.Add("heroType", heroTypeName);
      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// The "Walls" key always holds the current PerimeterWall serialization; the costs and the
   /// discount follow the same rules as construction.
   /// </summary>
   public static Transaction CreatePerimeterWallUpdatedTransaction(SpentResourcesReceipt receipt, bool requestDiscount) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.PerimeterWallUpdated);
      transaction.Critical = true;
      SpentResourcesReceipt costs = receipt;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("Walls", World.GetInstance().PerimeterWall.Serialize());
      if(costs != null) {
         foreach(ResourceType type in ResourceTypeUtil.Values) {
            transaction.SetCost(type, costs.SpentResources[type]);
         }

         if(requestDiscount) {
            data.Add("Discount", true);
            transaction.SetPremiumCurrencyCost(costs.SpentPremiumCurrency + TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0));
         } else {
            transaction.SetPremiumCurrencyCost(costs.SpentPremiumCurrency);
         }
      }

      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// The data is the World's SerializeArmyData result, marked Absolute.
   /// </summary>
   public static Transaction DEBUG_CreateArmyUpdatedTransaction() {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.ArmyUpdated);
      transaction.Absolute = true;
      Dictionary<string, object> data = World.GetInstance().SerializeArmyData();
      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// receipt is dereferenced with no null check, so it must be non-null here.
   /// </summary>
   public static Transaction CreateUnitResearchStartTransaction(long buildingId, ResearchInfo info, SpentResourcesReceipt receipt) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.UnitResearchStart);
      transaction.EntityId = buildingId;
      transaction.Critical = true;
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("CurrentResearchUnit", info.CurrentResearchUnit);
      transaction.TransactionData = data;
      UnitDefinition newDefinition = info.NewDefinition;

      foreach(ResourceType type in ResourceTypeUtil.Values) {
         transaction.SetCost(type, receipt.SpentResources[type]);
      }

      transaction.SetPremiumCurrencyCost(receipt.SpentPremiumCurrency);
      return transaction;
   }

   /// <summary>
   /// The refund is the floored percentage of the new definition's ResearchCost, stored as positive
   /// amounts.
   /// </summary>
   public static Transaction CreateUnitResearchCancelTransaction(long buildingId, ResearchInfo info, float refundPercentage) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.UnitResearchCancel);
      transaction.EntityId = buildingId;
      transaction.Critical = true;
      UnitDefinition newDefinition = info.NewDefinition;

      foreach(ResourceType type in ResourceTypeUtil.Values) {
         transaction.SetCost(type, -Mathf.FloorToInt((float)newDefinition.ResearchCost[type] * refundPercentage));
      }

      return transaction;
   }

   /// <summary>
   /// The data is the World's SerializeUnitLevels result, and finishCost is charged as premium
   /// currency.
   /// </summary>
   public static Transaction CreateUnitResearchCompleteTransaction(long buildingId, int finishCost) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.UnitResearchComplete);
      transaction.Critical = true;
      transaction.EntityId = buildingId;
      Dictionary<string, object> data = World.Instance.SerializeUnitLevels();
      transaction.TransactionData = data;
      transaction.SetPremiumCurrencyCost(finishCost);
      return transaction;
   }

   public static Transaction CreateSpellRestockTransaction(int amount) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.SpellRestock);
      transaction.Critical = true;
      transaction.SetPremiumCurrencyCost(amount);
      return transaction;
   }

   /// <summary>
   /// The platform string is "android" or "ios" on those runtime platforms and "pc" otherwise, and
   /// the purchase timestamp is truncated to long.
   /// </summary>
   public static Transaction CreateRequestPremiumCurrencyPurchaseTransaction(int amount, string receipt, float price, string orderId, string productId, string hwid, string uid, double timestamp, string currencyCode) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.RequestPremiumCurrencyPurchase);
      transaction.Critical = true;
      transaction.SetPremiumCurrencyProfit(amount);
      string platform = "pc";
      if(Application.platform == RuntimePlatform.Android) {
         platform = "android";
      } else if(Application.platform == RuntimePlatform.IPhonePlayer) {
         platform = "ios";
      }

      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("receipt", receipt);
      data.Add("price", price);
      data.Add("orderId", orderId);
      data.Add("productId", productId);
      data.Add("purchaseTime", (long)timestamp);
      data.Add("platform", platform);
      data.Add("hwid", hwid);
      data.Add("uid", uid);
      data.Add("currency", currencyCode);
      transaction.TransactionData = data;
      return transaction;
   }

   /// <summary>
   /// Grants premium currency against the Bunker's id, using the ResourceCollect type.
   /// </summary>
   public static Transaction DBG_CreatePremiumCurrencyAddTransaction(int amount) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.ResourceCollect);
      transaction.EntityId = World.Instance.Bunker.ID;
      transaction.SetPremiumCurrencyProfit(amount);
      return transaction;
   }

   /// <summary>
   /// Charging currentAmount as a cost cancels the current balance.
   /// </summary>
   public static Transaction DBG_CreatePremiumCurrencyClearTransaction(int currentAmount) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.ResourceCollect);
      transaction.EntityId = World.Instance.Bunker.ID;
      transaction.SetPremiumCurrencyCost(currentAmount);
      return transaction;
   }

   /// <summary>
   /// Reuses the PopulationKilled type but sets a positive population change.
   /// </summary>
   public static Transaction DBG_CreateAddPopulationTransaction(int amount) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.PopulationKilled);
      transaction.SetPopulationIncrease(amount);
      return transaction;
   }

   public static Transaction DBG_CreateDetroyBuildingTransaction(BuildingBase building) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.DBG_BuildingDestroy);
      transaction.Critical = true;
      transaction.EntityId = building.ID;
      return transaction;
   }

   /// <summary>
   /// The negated arguments are stored as positive amounts, so pcAmount 100 stores +100. Only Ammo
   /// and Steel are set.
   /// </summary>
   public static Transaction DBG_CreateAddResourcesTransaction(int pcAmount, int ammoAmount, int steelAmount) {
      Transaction transaction = TransactionFactory.CreateBaseTransaction(TransactionType.DBG_AddingResources);
      transaction.SetPremiumCurrencyCost(-pcAmount);
      transaction.SetCost(ResourceType.Ammo, -ammoAmount);
      transaction.SetCost(ResourceType.Steel, -steelAmount);
      return transaction;
   }

   /// <summary>
   /// Sets only the type and timestamp; the id comes from the Transaction constructor.
   /// </summary>
   private static Transaction CreateBaseTransaction(TransactionType type) {
      Transaction transaction = new Transaction();
      transaction.TransactionType = type;
      transaction.Timestamp = ServerClock.Now;
      return transaction;
   }
}
