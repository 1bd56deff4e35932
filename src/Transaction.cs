/*
 * Holds one game-state change as signed amounts of premium currency, population and each resource
 * type, along with an id, entity id, timestamp, type, three flags and an optional free-form data
 * dictionary. The cost setters store the negated value and the profit setters store it unchanged,
 * and each call overwrites the earlier value. Serialize flattens everything into a string-keyed
 * dictionary, and Add sums another transaction's amounts into this one. Callers report the outcome
 * through OnTransactionSucceeded or OnTransactionFailed, which raise the matching event.
 */
using System;
using System.Collections.Generic;

public class Transaction {
   private int mPremiumCurrencyValue;
   private int mPopulationValue;
   /// <summary>
   /// Indexed by casting ResourceType to int, so each resource type's integer value must be below
   /// ResourceTypeUtil.Count, or an IndexOutOfRangeException is thrown.
   /// </summary>
   private int[] mResourceValue = new int[ResourceTypeUtil.Count];
   private Dictionary<string,  object> mTransactionData;

   public Transaction() {
      // Every construction, subclass constructors included, takes a fresh id from the World's
      // IdManager.
      this.TransactionID = World.GetInstance().IdManager.AssignId();
      this.EntityId = 0L;
      this.Critical = false;
      this.Absolute = false;
      this.Cumulative = false;

      for(int index = 0; index < ResourceTypeUtil.Count; ++index) {
         this.mResourceValue[index] = 0;
      }
   }

   public delegate void TransactionFailedEventHandler(Transaction sender, TransactionResultEventArgs e);

   public delegate void TransactionSucceededEventHandler(Transaction sender, TransactionResultEventArgs e);

   public long TransactionID {
      get;
      set;
   }

   public long EntityId {
      get;
      set;
   }

   public DateTime Timestamp {
      get;
      set;
   }

   public TransactionType TransactionType {
      get;
      set;
   }

   public bool Critical {
      get;
      set;
   }

   public bool Absolute {
      get;
      set;
   }

   public bool Cumulative {
      get;
      set;
   }

   public event Transaction.TransactionFailedEventHandler TransactionFailed;

   public event Transaction.TransactionSucceededEventHandler TransactionSucceeded;

   /// <summary>
   /// The event is raised only when it has subscribers; with none, the call does nothing.
   /// </summary>
   public virtual void OnTransactionSucceeded(TransactionResultEventArgs e) {
      if(this.TransactionSucceeded != null) {
         this.TransactionSucceeded(this, e);
      }

   }

   public virtual void OnTransactionFailed(TransactionResultEventArgs e) {
      if(this.TransactionFailed != null) {
         this.TransactionFailed(this, e);
      }

   }

   public void SetCost(ResourceType type, int value) {
      // The value is stored negated, so SetCost(type, 50) stores -50, while a negative argument,
      // as the refund factories pass, stores a positive entry.
      this.mResourceValue[(int)type] = -value;
   }

   public void SetProfit(ResourceType type, int value) {
      this.mResourceValue[(int)type] = value;
   }

   public void SetPremiumCurrencyCost(int value) {
      this.mPremiumCurrencyValue = -value;
   }

   public void SetPremiumCurrencyProfit(int value) {
      this.mPremiumCurrencyValue = value;
   }

   public void SetPopulationCost(int value) {
      this.mPopulationValue = -value;
   }

   public void SetPopulationIncrease(int value) {
      this.mPopulationValue = value;
   }

   public Dictionary<string,  object> TransactionData {
      get {
         return this.mTransactionData;
      }
      set {
         this.mTransactionData = value;
      }
   }

   /// <summary>
   /// Keys are ID, EntityID, timestamp, type, pc, pop, resources (a list in resource index order)
   /// and, only when TransactionData is non-null, data.
   /// </summary>
   public virtual Dictionary<string,  object> Serialize() {
      Dictionary<string, object> result = new Dictionary<string, object>();
      result.Add("ID", this.TransactionID);
      result.Add("EntityID", this.EntityId);
      // The DateTime is converted through ServerClock.ToTimestamp rather than written as-is.
      result.Add("timestamp", ServerClock.ToTimestamp(this.Timestamp));
      result.Add("type", TransactionTypeUtil.TransactionTypeToString(this.TransactionType));
      result.Add("pc", this.mPremiumCurrencyValue);
      result.Add("pop", this.mPopulationValue);
      List<object> resources = new List<object>();

      for(int index = 0; index < this.mResourceValue.Length; ++index) {
         resources.Add(this.mResourceValue[index]);
      }

      result.Add("resources", resources);
      if(this.mTransactionData != null) {
         result.Add("data", this.mTransactionData);
      }

      return result;
   }

   /// <summary>
   /// Sums the signed amounts, so a stored cost of 50 (-50) plus another transaction's profit of 20
   /// (+20) leaves -30. Id, type, flags, timestamp and data are not merged, and other must be
   /// non-null.
   /// </summary>
   public virtual void Add(Transaction other) {
      this.mPremiumCurrencyValue += other.mPremiumCurrencyValue;

      for(int index = 0; index < ResourceTypeUtil.Count; ++index) {
         this.mResourceValue[index] += other.mResourceValue[index];
      }

      this.mPopulationValue += other.mPopulationValue;
   }
}
