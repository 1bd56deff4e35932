/*
 * Ties several effects on one host together so they end together. Critical effects anchor the
 * group: when any one is disposed, the group removes every other member through the host's effect
 * manager, detaches its handlers, goes inactive, raises OnDisposedEvent and unregisters itself. A
 * non-critical effect that is disposed on its own is only dropped from the list. The static
 * builders apply the member effects through the manager, add them and register the group, and
 * Ungroup lets the members carry on without the link.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
	public delegate void OnEntityGroupDisposed(EntityState hostState);
	
	public class EntityEffectGroup
	{
		public event OnEntityGroupDisposed OnDisposedEvent;
		
		private List<EntityEffectBase> mCriticalEffects;
		private List<EntityEffectBase> mNonCriticalEffects;
		private bool mIsActive = true;
		
		public EntityEffectGroup()
		{
			mCriticalEffects = new List<EntityEffectBase>();
			mNonCriticalEffects = new List<EntityEffectBase>();
		}
		
		public void AddCriticalEffect(EntityEffectBase effect)
		{
			// An inactive group ignores new members; unlike AddNonCriticalEffect there is no null
			// check, so callers pass an effect they have already checked.
			if (IsActive)
			{
				effect.OnDisposedEvent += OnCriticalEffectDisposed;
				mCriticalEffects.Add(effect);
			}
		}
		
		public void AddNonCriticalEffect(EntityEffectBase effect)
		{
			// Null is accepted and ignored, so ApplyOrRefresh results can be passed straight in.
			if (effect != null && IsActive)
			{
				effect.OnDisposedEvent += OnNonCriticalEffectDisposed;
				mNonCriticalEffects.Add(effect);
			}
		}
		
		public void Ungroup()
		{
			// Handlers are detached, but the effects stay on the host.
			IsActive = false;
			foreach (EntityEffectBase effect in mCriticalEffects) { effect.OnDisposedEvent -= OnCriticalEffectDisposed; }
			foreach (EntityEffectBase effect in mNonCriticalEffects) { effect.OnDisposedEvent -= OnNonCriticalEffectDisposed; }
			mCriticalEffects.Clear();
			mNonCriticalEffects.Clear();
		}
		
		private void OnCriticalEffectDisposed(EntityEffectBase triggeringEffect, EntityState hostState)
		{
			foreach (EntityEffectBase effect in mCriticalEffects)
			{
				// Each handler is detached before RemoveEffect, so if removal disposes the effect,
				// its event cannot re-enter this group while these lists are being enumerated; the
				// triggering effect is skipped because it is already disposing.
				effect.OnDisposedEvent -= OnCriticalEffectDisposed;
				if (!effect.Equals(triggeringEffect))
				{	hostState.EntityEffectManager.RemoveEffect(effect);	}
			}

			foreach (EntityEffectBase effect in mNonCriticalEffects)
			{
				effect.OnDisposedEvent -= OnNonCriticalEffectDisposed;
				hostState.EntityEffectManager.RemoveEffect(effect);
			}

			mCriticalEffects.Clear();
			mNonCriticalEffects.Clear();
			IsActive = false;
			
			if (OnDisposedEvent != null)
			{	OnDisposedEvent(hostState);	}
			// Unregistering comes last, after listeners have been told.
			hostState.EntityEffectManager.UnregisterEffectGroup(this);
		}
		
		private void OnNonCriticalEffectDisposed(EntityEffectBase triggeringEffect, EntityState hostState)
		{
			mNonCriticalEffects.Remove(triggeringEffect);
		}
		
		public bool IsActive
		{
			get { return mIsActive; }
			private set { mIsActive = value; }
		}
		
		#region Utility Functions
		
		public static EntityEffectGroup CreateIgnitedHumanEffectGroup(string groupSourceId, EntityEffectManager manager, EffectSource source)
		{
			TuningVariables tune = TuningVariables.Instance();
			float fleeMultiplier = tune.GetVariableAsFloat("Fire Speedup Human", 0);
			float dps = tune.GetVariableAsFloat("Fire DPS Human", 0);
			
			EntityEffectGroup effectGroup = new EntityEffectGroup();
			
			// Burning is infinite (-1), so the group lasts until the fire effect is disposed;
			// member ids are the group id plus a suffix, so each gets its own entry. If ignition
			// returns null, nothing is added or registered and an empty group is returned.
			EeIgnited ignitedEffect = manager.ApplyOrRefreshIgnitedEffect(EntityEffectBase.SOURCE_ID_FIRE, source, dps, -1);
			if (ignitedEffect != null)
			{
				effectGroup.AddCriticalEffect(ignitedEffect);
				effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshPanickedEffect(groupSourceId + "pnc", fleeMultiplier, -1));
				effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshTimedDestinationAgentChangeEffect(groupSourceId + "pncagnt", -1, DestinationAgent.DESTINATION_PANICKEDFORWATER));
				manager.RegisterEffectGroup(effectGroup);
			}

			return effectGroup;
		}
		
		public static EntityEffectGroup CreateIgnitedZombieEffectGroup(string groupSourceId, EntityEffectManager manager, EffectSource source)
		{
			TuningVariables tune = TuningVariables.Instance();
			float fleeMultiplier = tune.GetVariableAsFloat("Fire Speedup Zombie", 0);
			float dps = tune.GetVariableAsFloat("Fire DPS Zombie", 0);
			EntityEffectGroup effectGroup = new EntityEffectGroup();
			
			EeIgnited ignitedEffect = manager.ApplyOrRefreshIgnitedEffect(EntityEffectBase.SOURCE_ID_FIRE, source, dps, -1);
			if (ignitedEffect != null)
			{
				effectGroup.AddCriticalEffect(ignitedEffect);
				effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshPanickedEffect(groupSourceId + "pnc", fleeMultiplier, -1));
				// Besides panicking, a burning zombie has its strategy, attack and target agents
				// set to their null entries and its navigation, destination and move agents set to
				// direct or panicked ones, all infinite so they end with the group.
				effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshTimedStrategyAgentChangeEffect(groupSourceId + "pncstrat", -1, StrategyAgent.STRATEGY_NULL));
				effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshTimedAttackAgentChangeEffect(groupSourceId + "pncattk", -1, AttackAgent.ATTACK_NULL));
				effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshTimedTargetAgentChangeEffect(groupSourceId + "pnctrg", -1, TargetAgent.TARGET_NULL));
				effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshTimedNavigationAgentChangeEffect(groupSourceId + "pncnav", -1, NavigationAgent.NAVIGATION_DIRECT));
				effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshTimedDestinationAgentChangeEffect(groupSourceId + "pncdest", -1, DestinationAgent.DESTINATION_PANICKED));
				effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshTimedMoveAgentChangeEffect(groupSourceId + "pncmov", -1, MoveAgent.MOVE_DIRECT));
				manager.RegisterEffectGroup(effectGroup);
			}

			return effectGroup;
		}
		
		public static void CreateOrRefreshRallyBuffEffectGroup(EntityEffectManager manager, float duration, float moveSpeedMultiplier, float damageMultiplier, float damageMitigation, float spriteScaleMultiplier)
		{
			string groupSourceId = EntityEffectBase.SOURCE_ID_RALLY;
			string effectSourceId = groupSourceId + "bub";
			
			// If the bubble already exists, only it is reapplied with the new speed multiplier and
			// duration; no new group is made, and the damage, mitigation and scale effects are not
			// touched.
			if (manager.HasEffectFromSource(effectSourceId))
			{
				manager.ApplyOrRefreshBubbleEffect(groupSourceId + "bub", moveSpeedMultiplier, duration);
			}
			else
			{
				EntityEffectBase bubbleEffect = manager.ApplyOrRefreshBubbleEffect(groupSourceId + "bub", moveSpeedMultiplier, duration);
				if (bubbleEffect != null)
				{
					EntityEffectGroup effectGroup = new EntityEffectGroup();
					// The bubble is the only critical member, so the infinite damage, mitigation
					// and scale effects end when it does.
					effectGroup.AddCriticalEffect(bubbleEffect);
					effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshDamageModifierEffect(groupSourceId + "dmg", damageMultiplier, -1));
					effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshDamageMitigationEffect(groupSourceId + "mit", damageMitigation, -1));
					effectGroup.AddNonCriticalEffect(manager.ApplyOrRefreshSpriteScaleEffect(groupSourceId + "scl", spriteScaleMultiplier, -1));
					manager.RegisterEffectGroup(effectGroup);
				}
			}
		}
		
		#endregion
	}
}
