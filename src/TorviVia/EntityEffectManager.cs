/*
 * Keeps the timed status effects of one entity in a dictionary keyed by source id, so one source
 * holds at most one effect and applying it again refreshes that entry instead of stacking a second
 * one. Each ApplyOrRefresh method checks the host definition's resistances, reuses or creates the
 * effect, stores it through AddEffect, and then usually updates the movement and attack blocking
 * flags at once. Update ticks every effect, removes the ones whose Update returns false, and
 * rebuilds the blocking flags from those still running. Effects added while that loop runs are
 * held in a pending dictionary and merged afterwards. A bitmask of the stored effect types is
 * rebuilt on every add and remove so type queries stay cheap.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TorviVia
{
	public class EntityEffectManager
	{
		#region Events

		/// <summary>
		/// Raised just before the new effect is written into mEffects, either at once from
		/// AddEffect or later when Update merges pending effects, so handlers do not yet find it
		/// through HasEffectFromSource.
		/// </summary>
		public event EntityEffectAppliedEventHandler EntityEffectApplied;
		public delegate void EntityEffectAppliedEventHandler(EntityEffectManager sender, string sourceId, EntityEffectBase effect, EntityBase entity);

		protected virtual void OnEntityEffectApplied(string sourceId, EntityEffectBase effect, EntityBase entity)
		{
			if (EntityEffectApplied != null) EntityEffectApplied(this, sourceId, effect, entity);
		}

		/// <summary>
		/// Raised only by ClearAllIgnitedEffects, before the effect is taken out of mEffects and
		/// disposed; RemoveEffect, expiry in Update and ClearAllEffects do not raise it.
		/// </summary>
		public event EntityEffectEventHandler EntityEffectRemoved;
		public delegate void EntityEffectEventHandler(EntityEffectManager sender, EntityEffectBase effect, EffectRemovalSourceType removalSourceType, EntityBase entity);

		protected virtual void OnEntityEffectRemoved(EntityEffectBase effect, EffectRemovalSourceType removalSourceType, EntityBase entity)
		{
			if (EntityEffectRemoved != null) EntityEffectRemoved(this, effect, removalSourceType, entity);
		}

		#endregion

		/// <summary>
		/// Reset at the start of every Update and set again by CheckLimitingEffects for each effect
		/// that survives the tick; apply calls between ticks can only turn it on, never off.
		/// </summary>
		public bool IsMovementPrevented
		{
			get { return mIsMovementPrevented; }
		}
		public bool IsAttackingPrevented
		{
			get { return mIsAttackingPrevented; }
		}

		private EntityState mHostState;
		/// <summary>
		/// One effect per source id; any apply call with an id already present refreshes that
		/// entry, whatever concrete effect type it holds.
		/// </summary>
		private Dictionary<string, EntityEffectBase> mEffects;
		/// <summary>
		/// Holds effects created while Update is iterating mEffects, because writing to that
		/// dictionary mid-enumeration is not allowed; they are merged after the loop.
		/// </summary>
		private Dictionary<string, EntityEffectBase> mPendingEffects;
		/// <summary>
		/// Holds only groups that were active when registered; ClearAllEffects ungroups and forgets
		/// all of them.
		/// </summary>
		private List<EntityEffectGroup> mRegisteredEffectGroups;
		private bool mIsMovementPrevented;
		private bool mIsAttackingPrevented;
		/// <summary>
		/// Bitwise OR of the Type of every entry in mEffects, rebuilt by
		/// RecalculateCurrentEffectTypes; pending effects are not included until merged.
		/// </summary>
		private EntityEffectType mCurrentEffectCombination;

		/// <summary>
		/// True only while Update enumerates mEffects; AddEffect checks it to decide between
		/// storing the effect directly and queuing it.
		/// </summary>
		private bool mIsInUpdateLoop = false;

		public EntityEffectManager(EntityState hostState)
		{
			mEffects = new Dictionary<string, EntityEffectBase>();
			mPendingEffects = new Dictionary<string, EntityEffectBase>();
			mRegisteredEffectGroups = new List<EntityEffectGroup>();
			mHostState = hostState;
		}

		#region Add Effect

		// Move speed.
		public EntityEffectBase ApplyOrRefreshMoveSpeedEffect(string sourceId, float moveSpeedMultiplier, float duration = -1.0f)
		{
			// A speed-up passes even on an entity that resists Slow, but a slowdown does not: with
			// Slow resisted, 1.5 is applied while 0.5 returns null.
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.MoveSpeed))
			{
				if (moveSpeedMultiplier >= 1.0f ||
					!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Slow))
				{
					EntityEffectBase effect;
					// An existing entry gets its multiplier and duration overwritten and
					// restarted.
					if (mEffects.ContainsKey(sourceId))
					{
						effect = mEffects[sourceId];
						effect.MoveSpeedMultiplier = moveSpeedMultiplier;
						effect.Duration = duration;
						effect.Refresh();
					}
					else
					{
						effect = new EntityEffectBase(mHostState, EntityEffectType.MoveSpeed, duration);
						effect.MoveSpeedMultiplier = moveSpeedMultiplier;
						AddEffect(sourceId, effect);
					}

					CheckLimitingEffects(effect);

					// If this ran during Update, the new effect is only pending at this point, so
					// this recalculation happens before it is in mEffects.
					mHostState.RecalculateMovementSpeed();

					return effect;
				}
			}
			return null;
		}

		// Ramping move speed.
		public EeRampingMoveSpeed ApplyOrRefreshRampingMoveSpeedEffect(
			string sourceId,
			float duration,
			float moveSpeedMultiplierFrom,
			float moveSpeedMultiplierTo = 1.0f)
		{
			// && binds tighter than ||, so Slow resistance is skipped only when both endpoints are
			// at least 1.0; a ramp from 0.5 to 1.0 on a Slow-resistant entity returns null.
			if (duration > 0.0f &&
				!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.MoveSpeed))
			{
				if (moveSpeedMultiplierFrom >= 1.0f && moveSpeedMultiplierTo >= 1.0f ||
					!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Slow))
				{
					EeRampingMoveSpeed effect;
					if (mEffects.ContainsKey(sourceId))
					{
						// Requires that this source id has only ever held an EeRampingMoveSpeed,
						// because as yields null for any other type before Refresh is called on
						// it.
						effect = mEffects[sourceId] as EeRampingMoveSpeed;
						effect.Refresh(duration, moveSpeedMultiplierFrom, moveSpeedMultiplierTo);
					}
					else
					{
						effect = new EeRampingMoveSpeed(mHostState, duration, moveSpeedMultiplierFrom, moveSpeedMultiplierTo);
						AddEffect(sourceId, effect);
					}

					CheckLimitingEffects(effect);

					mHostState.RecalculateMovementSpeed();

					return effect;
				}
			}
			return null;
		}

		// Movement blocking.
		public EntityEffectBase ApplyOrRefreshMovementBlockingEffect(string sourceId, float duration = -1.0f)
		{
			// Unlike the speed methods, this does not recalculate movement speed; it only marks
			// the effect as blocking so CheckLimitingEffects raises the movement flag.
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.MoveBlock))
			{
				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					effect.PreventsMovement = true;
					effect.Duration = duration;
					effect.Refresh();
				}
				else
				{
					effect = new EntityEffectBase(
						mHostState,
						EntityEffectType.MoveBlock,
						duration);
					effect.PreventsMovement = true;
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);

				return effect;
			}
			return null;
		}

		// Ignited.
		public EeIgnited ApplyOrRefreshIgnitedEffect(
			string sourceId,
			EffectSource effectSource,
			float damagePerSecond,
			float duration = -1.0f)
		{
			// damagePerSecond and effectSource are used only when the effect is created;
			// refreshing keeps the existing effect's damage.
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Ignited))
			{
				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					float durationRemaining = effect.DurationRemaining;
					// Refreshes only when the new application would last longer: a negative
					// duration replaces a non-infinite one, and otherwise the remaining time must
					// be shorter. With 3 seconds remaining, applying 2 keeps the 3, while applying
					// 5 restarts at 5.
					if (duration < 0.0f && !effect.IsInfiniteDuration ||
						durationRemaining < duration)
					{
						effect.Duration = duration;
						effect.Refresh();
					}
				}
				else
				{
					effect = new EeIgnited(
						mHostState,
						effectSource,
						duration,
						damagePerSecond,
						0.5f);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);

				// Returns null if the entry under this source id is not an EeIgnited, even though
				// it was kept or refreshed above.
				return effect as EeIgnited;
			}
			return null;
		}

		// Shocked.
		public EeShocked ApplyOrRefreshShockedEffect(
			string sourceId,
			EffectSource effectSource,
			float totalDamage,
			float duration,
			float propagationRange,
			EntityTeam affectedTeams)
		{
			// Checks the cached type mask, so a new shock is refused while any AfterShocked effect
			// is stored, whatever its source.
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Shocked)
				&& !HasEffectOfType(EntityEffectType.AfterShocked))
			{
				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					effect.Duration = duration;
					effect.Refresh();
				}
				else
				{
					effect = new EeShocked(
						mHostState,
						duration,
						totalDamage,
						effectSource,
						propagationRange,
						affectedTeams,
						sourceId);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);

				return effect as EeShocked;
			}
			return null;
		}

		// After Shocked.
		public EeAfterShocked ApplyOrRefreshAfterShockedEffect(
			string sourceId,
			EffectSource effectSource,
			float duration,
			float moveSpeedMultiplier)
		{
			// Gated by Shocked resistance, so an entity that resists shocks also never gets the
			// after-shock effect.
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Shocked))
			{
				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					effect.Duration = duration;
					effect.Refresh();
				}
				else
				{
					effect = new EeAfterShocked(
						mHostState,
						duration,
						moveSpeedMultiplier);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);

				return effect as EeAfterShocked;
			}
			return null;
		}

		// Bubbled.
		public EeBubbled ApplyOrRefreshBubbleEffect(
			string sourceId,
			float moveSpeedMultiplier = 1.0f,
			float duration = -1.0f)
		{
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Bubbled))
			{
				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					effect.MoveSpeedMultiplier = moveSpeedMultiplier;

					float durationRemaining = effect.DurationRemaining;
					if (duration < 0.0f && !effect.IsInfiniteDuration ||
						durationRemaining < duration)
					{
						effect.Duration = duration;
						effect.Refresh();
					}
				}
				else
				{
					effect = new EeBubbled(
						mHostState,
						moveSpeedMultiplier,
						duration,
						0.5f);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);

				return effect as EeBubbled;
			}
			return null;
		}

		// Wet.
		public EeWet ApplyOrRefreshWetEffect(
			string sourceId,
			float duration,
			bool showSmoke)
		{
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Wet))
			{
				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];

					float durationRemaining = effect.DurationRemaining;
					if (duration < 0.0f && !effect.IsInfiniteDuration ||
						durationRemaining < duration)
					{
						effect.Duration = duration;
						effect.Refresh();
					}
				}
				else
				{
					effect = new EeWet(
						mHostState,
						duration,
						showSmoke);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);

				return effect as EeWet;
			}
			return null;
		}

		// Damage Modifier.
		public EntityEffectBase ApplyOrRefreshDamageModifierEffect(
			string sourceId,
			float damageMultiplier,
			float duration = -1.0f)
		{
			// Buffs of 1.0 or more always apply; only reductions are blocked by DamageDebuff
			// resistance.
			if (damageMultiplier >= 1.0f ||
				!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.DamageDebuff))
			{
				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					// On refresh only the duration changes; the multiplier passed at creation
					// stays on the existing effect.
					effect = mEffects[sourceId];
					effect.Duration = duration;
					effect.Refresh();
				}
				else
				{
					effect = new EeDamageModifier(
						mHostState,
						sourceId,
						duration,
						damageMultiplier);
					AddEffect(sourceId, effect);
				}

				return effect;
			}
			return null;
		}

		// Damage Mitigation.
		public EntityEffectBase ApplyOrRefreshDamageMitigationEffect(
			string sourceId,
			float damageMitigation,
			float duration = -1.0f)
		{
			// No resistance check and no CheckLimitingEffects call here, so this effect never
			// touches the blocking flags when applied.
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeDamageMitigation(
					mHostState,
					sourceId,
					duration,
					damageMitigation);
				AddEffect(sourceId, effect);
			}

			return effect;
		}

		// Sprite Scale.
		public EntityEffectBase ApplyOrRefreshSpriteScaleEffect(
			string sourceId,
			float spriteScaleMultiplier,
			float duration = -1.0f)
		{
			// Same shape as the mitigation method: no resistance check, and the scale passed on
			// refresh is not applied to an existing entry.
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeSpriteScale(
					mHostState,
					sourceId,
					duration,
					spriteScaleMultiplier);
				AddEffect(sourceId, effect);
			}

			return effect;
		}

		// Endanced.
		public EeEndanced ApplyOrRefreshEndancedEffect(
			string sourceId,
			float duration = -1.0f)
		{
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Endanced))
			{
				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					effect.Duration = duration;
					effect.Refresh();
				}
				else
				{
					effect = new EeEndanced(
						mHostState,
						duration);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);

				return effect as EeEndanced;
			}
			return null;
		}

		// Zombification, stackable.
		public void ApplyOrStackZombifyEffect(
			string sourceId,
			float duration,
			int targetStacks = 1)
		{
			// targetStacks is used only when the effect is first created; later calls with the
			// same source id just reset the duration.
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Zombify))
			{
				EntityEffectBase effect;

				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					effect.Duration = duration;
					effect.Refresh();
				}
				else
				{
					effect = new EeZombify(
						mHostState,
						duration,
						targetStacks);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);
			}
		}

		// Grooving, stackable.
		public void ApplyOrStackGroovingEffect(
			string sourceId,
			float moveSpeedMultiplier = 1.0f,
			float duration = -1.0f,
			int targetStacks = 1)
		{
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Grooving))
			{
				EntityEffectBase effect;

				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					effect.Duration = duration;
					// The multiplier is updated on refresh, but unlike the panic and move speed
					// methods no movement speed recalculation follows.
					effect.MoveSpeedMultiplier = moveSpeedMultiplier;
					effect.Refresh();
				}
				else
				{
					effect = new EeGrooving(
						mHostState,
						moveSpeedMultiplier,
						duration,
						targetStacks);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);
			}
		}

		// Distracted.
		public EeDistracted ApplyOrRefreshDistractedEffect(
			string sourceId, 
			EntityBase distractionTarget,
			float moveSpeedMultiplier,
			float duration = -1.0f)
		{
			// distractionTarget is used only at creation; refreshing an existing entry keeps its
			// original target.
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Distracted))
			{
				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					effect.Duration = duration;
					effect.MoveSpeedMultiplier = moveSpeedMultiplier;
					effect.Refresh();
				}
				else
				{
					effect = new EeDistracted(
						mHostState,
						distractionTarget,
						duration,
						moveSpeedMultiplier);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);

				return effect as EeDistracted;
			}
			return null;
		}

		// Panicked.
		public EntityEffectBase ApplyOrRefreshPanickedEffect(
			string sourceId, 
			float moveSpeedMultiplier = 1.0f,
			float duration = -1.0f)
		{
			if (!mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Panicked))
			{
				// Entities that resist slows never panic below normal speed.
				if (mHostState.Parent.EntityDefinition.ResistsEffect(EntityEffectType.Slow))
				{
					// For example, 0.5 becomes 1.0 on such an entity, while 1.3 stays 1.3.
					moveSpeedMultiplier = Mathf.Max(moveSpeedMultiplier, 1.0f);
				}

				EntityEffectBase effect;
				if (mEffects.ContainsKey(sourceId))
				{
					effect = mEffects[sourceId];
					effect.MoveSpeedMultiplier = moveSpeedMultiplier;
					effect.Duration = duration;
					effect.Refresh();
				}
				else
				{
					effect = new EePanicked(
						mHostState, 
						duration,
						moveSpeedMultiplier);
					AddEffect(sourceId, effect);
				}

				CheckLimitingEffects(effect);

				mHostState.RecalculateMovementSpeed();

				return effect;
			}
			return null;
		}

		// Timed agent changes.
		public EeTimedAgentChange ApplyOrRefreshTimedStrategyAgentChangeEffect(string sourceId, float duration, StrategyAgent temporaryAgentId)
		{
			// All seven timed agent methods below share this shape and differ only in the agent
			// type passed to EeTimedAgentChange; the temporary agent is set only at creation, and
			// refreshes only reset the duration.
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeTimedAgentChange(mHostState, duration, temporaryAgentId);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeTimedAgentChange;
		}
		public EeTimedAgentChange ApplyOrRefreshTimedNavigationAgentChangeEffect(string sourceId, float duration, NavigationAgent temporaryAgentId)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeTimedAgentChange(mHostState, duration, temporaryAgentId);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeTimedAgentChange;
		}
		public EeTimedAgentChange ApplyOrRefreshTimedCollisionAgentChangeEffect(string sourceId, float duration, CollisionAgent temporaryAgentId)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeTimedAgentChange(mHostState, duration, temporaryAgentId);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeTimedAgentChange;
		}
		public EeTimedAgentChange ApplyOrRefreshTimedDestinationAgentChangeEffect(string sourceId, float duration, DestinationAgent temporaryAgentId)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeTimedAgentChange(mHostState, duration, temporaryAgentId);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeTimedAgentChange;
		}
		public EeTimedAgentChange ApplyOrRefreshTimedTargetAgentChangeEffect(string sourceId, float duration, TargetAgent temporaryAgentId)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeTimedAgentChange(mHostState, duration, temporaryAgentId);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeTimedAgentChange;
		}
		public EeTimedAgentChange ApplyOrRefreshTimedMoveAgentChangeEffect(string sourceId, float duration, MoveAgent temporaryAgentId)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeTimedAgentChange(mHostState, duration, temporaryAgentId);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeTimedAgentChange;
		}
		public EeTimedAgentChange ApplyOrRefreshTimedAttackAgentChangeEffect(string sourceId, float duration, AttackAgent temporaryAgentId)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeTimedAgentChange(mHostState, duration, temporaryAgentId);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeTimedAgentChange;
		}
		public EeTimedAgentChange ApplyOrRefreshTimedConstructionAgentChangeEffect(string sourceId, float duration, ConstructionAgent temporaryAgentId)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeTimedAgentChange(mHostState, duration, temporaryAgentId);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeTimedAgentChange;
		}

		// Zombie Repellant.
		public EeZombieRepellant ApplyOrRefreshZombieRepellantEffect(string sourceId, float duration = -1.0f)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = duration;
				effect.Refresh();
			}
			else
			{
				effect = new EeZombieRepellant(mHostState, duration);
				AddEffect(sourceId, effect);
			}

			return effect as EeZombieRepellant;
		}

		// Agent change with burst limit.
		public EeBurstLimitedAgentChange ApplyOrRefreshBurstLimitedStrategyAgentChangeEffect(string sourceId, int burstLimit, StrategyAgent temporaryAgentId, string projectileOverride = "", int numDelayBursts = 0)
		{
			// All seven burst-limited methods share this shape. Refreshing an existing entry sets
			// its duration to -1 instead of a time, and burstLimit, projectileOverride and
			// numDelayBursts apply only when the effect is created.
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = -1.0f;
				effect.Refresh();
			}
			else
			{
				effect = new EeBurstLimitedAgentChange(mHostState, burstLimit, temporaryAgentId, projectileOverride, numDelayBursts);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeBurstLimitedAgentChange;
		}
		public EeBurstLimitedAgentChange ApplyOrRefreshBurstLimitedNavigationAgentChangeEffect(string sourceId, int burstLimit, NavigationAgent temporaryAgentId, string projectileOverride = "", int numDelayBursts = 0)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = -1.0f;
				effect.Refresh();
			}
			else
			{
				effect = new EeBurstLimitedAgentChange(mHostState, burstLimit, temporaryAgentId, projectileOverride, numDelayBursts);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeBurstLimitedAgentChange;
		}
		public EeBurstLimitedAgentChange ApplyOrRefreshBurstLimitedCollisionAgentChangeEffect(string sourceId, int burstLimit, CollisionAgent temporaryAgentId, string projectileOverride = "", int numDelayBursts = 0)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = -1.0f;
				effect.Refresh();
			}
			else
			{
				effect = new EeBurstLimitedAgentChange(mHostState, burstLimit, temporaryAgentId, projectileOverride, numDelayBursts);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeBurstLimitedAgentChange;
		}
		public EeBurstLimitedAgentChange ApplyOrRefreshBurstLimitedDestinationAgentChangeEffect(string sourceId, int burstLimit, DestinationAgent temporaryAgentId, string projectileOverride = "", int numDelayBursts = 0)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = -1.0f;
				effect.Refresh();
			}
			else
			{
				effect = new EeBurstLimitedAgentChange(mHostState, burstLimit, temporaryAgentId, projectileOverride, numDelayBursts);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeBurstLimitedAgentChange;
		}
		public EeBurstLimitedAgentChange ApplyOrRefreshBurstLimitedTargetAgentChangeEffect(string sourceId, int burstLimit, TargetAgent temporaryAgentId, string projectileOverride = "", int numDelayBursts = 0)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = -1.0f;
				effect.Refresh();
			}
			else
			{
				effect = new EeBurstLimitedAgentChange(mHostState, burstLimit, temporaryAgentId, projectileOverride, numDelayBursts);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeBurstLimitedAgentChange;
		}
		public EeBurstLimitedAgentChange ApplyOrRefreshBurstLimitedMoveAgentChangeEffect(string sourceId, int burstLimit, MoveAgent temporaryAgentId, string projectileOverride = "", int numDelayBursts = 0)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = -1.0f;
				effect.Refresh();
			}
			else
			{
				effect = new EeBurstLimitedAgentChange(mHostState, burstLimit, temporaryAgentId, projectileOverride, numDelayBursts);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeBurstLimitedAgentChange;
		}
		public EeBurstLimitedAgentChange ApplyOrRefreshBurstLimitedAttackAgentChangeEffect(string sourceId, int burstLimit, AttackAgent temporaryAgentId, string projectileOverride = "", int numDelayBursts = 0)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = -1.0f;
				effect.Refresh();
			}
			else
			{
				effect = new EeBurstLimitedAgentChange(mHostState, burstLimit, temporaryAgentId, projectileOverride, numDelayBursts);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeBurstLimitedAgentChange;
		}
		public EeBurstLimitedAgentChange ApplyOrRefreshBurstLimitedConstructionAgentChangeEffect(string sourceId, int burstLimit, ConstructionAgent temporaryAgentId, string projectileOverride = "", int numDelayBursts = 0)
		{
			EntityEffectBase effect;
			if (mEffects.ContainsKey(sourceId))
			{
				effect = mEffects[sourceId];
				effect.Duration = -1.0f;
				effect.Refresh();
			}
			else
			{
				effect = new EeBurstLimitedAgentChange(mHostState, burstLimit, temporaryAgentId, projectileOverride, numDelayBursts);
				AddEffect(sourceId, effect);
			}

			CheckLimitingEffects(effect);

			return effect as EeBurstLimitedAgentChange;
		}

		/// <summary>
		/// During Update the effect is queued under its key, replacing any effect queued with the
		/// same key; the applied event and mask rebuild wait until the merge. The apply methods
		/// look only in mEffects, so two applications with one new source id in the same tick
		/// create two effects, and the later one replaces the earlier.
		/// </summary>
		private void AddEffect(string sourceId, EntityEffectBase effect)
		{
			if (mIsInUpdateLoop)
			{
				mPendingEffects[sourceId] = effect;
			}
			else
			{
				// Otherwise the event fires, the effect is stored, and the type mask is rebuilt at
				// once, in that order.
				OnEntityEffectApplied(sourceId, effect, mHostState.Parent);
				mEffects[sourceId] = effect;
				RecalculateCurrentEffectTypes();
			}
		}

		#endregion

		/// <summary>
		/// Does nothing for an unknown source id. The effect is disposed before it leaves the
		/// dictionary, and speed is recalculated only if its multiplier was not exactly 1.0. No
		/// removal event is raised.
		/// </summary>
		public void RemoveEffect(string sourceId)
		{
			if (mEffects.ContainsKey(sourceId))
			{
				EntityEffectBase effect = mEffects[sourceId];
				effect.Dispose();
				mEffects.Remove(sourceId);
				if (effect.MoveSpeedMultiplier != 1.0f)
				{
					mHostState.RecalculateMovementSpeed();
				}
				RecalculateCurrentEffectTypes();
			}
		}

		/// <summary>
		/// Finds the key by a linear search using Equals and removes the first match; if the effect
		/// is not stored, it is not disposed either.
		/// </summary>
		public void RemoveEffect(EntityEffectBase effect)
		{
			string sourceId = String.Empty;
			foreach (KeyValuePair<string, EntityEffectBase> kvp in mEffects)
			{
				if (kvp.Value.Equals(effect))
				{
					sourceId = kvp.Key;
					break;
				}
			}
			if (sourceId != String.Empty)
			{
				effect.Dispose();
				mEffects.Remove(sourceId);
				if (effect.MoveSpeedMultiplier != 1.0f)
				{
					mHostState.RecalculateMovementSpeed();
				}
				RecalculateCurrentEffectTypes();
			}
		}

		/// <summary>
		/// Removes every stored effect without raising removal events and resets the blocking flags
		/// and type mask directly.
		/// </summary>
		public void ClearAllEffects()
		{
			// Ungroup any grouped effects.
			foreach (EntityEffectGroup group in mRegisteredEffectGroups)
			{
				group.Ungroup();
			}
			mRegisteredEffectGroups.Clear();

			// The effects are copied and the dictionary is emptied before any Dispose runs, so
			// disposal code sees an empty manager and cannot disturb the enumeration.
			List<EntityEffectBase> effects = new List<EntityEffectBase>();
			foreach (KeyValuePair<string, EntityEffectBase> kvp in mEffects)
			{
				effects.Add(kvp.Value);
			}
			mEffects.Clear();

			foreach (EntityEffectBase effect in effects)
			{
				effect.Dispose();
			}

			mIsMovementPrevented = false;
			mIsAttackingPrevented = false;

			mHostState.RecalculateMovementSpeed();

			mCurrentEffectCombination = EntityEffectType.None;
		}

		public void ClearAllIgnitedEffects(EffectRemovalSourceType removalSourceType = EffectRemovalSourceType.Default)
		{
			// Remove all ignited effects right away instead of waiting for updates.
			List<KeyValuePair<string, EntityEffectBase>> ignitedEffects = new List<KeyValuePair<string, EntityEffectBase>>();
			// Ignited entries are collected first because mEffects cannot be changed while it is
			// being enumerated.
			foreach (KeyValuePair<string, EntityEffectBase> kvp in mEffects)
			{
				if (kvp.Value is EeIgnited)
				{
					ignitedEffects.Add(new KeyValuePair<string, EntityEffectBase>(kvp.Key, kvp.Value));
				}
			}
			foreach (KeyValuePair<string, EntityEffectBase> kvp in ignitedEffects)
			{
				// The event fires before removal, and the ContainsKey check allows for the entry
				// already being gone when the handler returns, for example removed by that
				// handler.
				OnEntityEffectRemoved(kvp.Value, removalSourceType, mHostState.Parent);
				if (mEffects.ContainsKey(kvp.Key))
				{
					mEffects.Remove(kvp.Key);
				}
				kvp.Value.Dispose();
			}

			// Movement speed is not recalculated here, unlike in RemoveEffect.
			RecalculateCurrentEffectTypes();
		}

		public void RegisterEffectGroup(EntityEffectGroup group)
		{
			// Inactive groups are silently ignored, so ClearAllEffects will not ungroup them.
			if (group.IsActive)
			{
				mRegisteredEffectGroups.Add(group);
			}
		}

		public void UnregisterEffectGroup(EntityEffectGroup group)
		{
			mRegisteredEffectGroups.Remove(group);
		}

		public bool HasEffectFromSource(string sourceId)
		{
			return mEffects.ContainsKey(sourceId);
		}

		/// <summary>
		/// types may combine several flags and the result is true if any one of them is present:
		/// asking for Ignited | Wet returns true when only Wet is stored. Pending effects are not
		/// seen until merged.
		/// </summary>
		public bool HasEffectOfType(EntityEffectType types)
		{
			if (types == EntityEffectType.None)
			{
				return false;
			}

			return (mCurrentEffectCombination & types) != 0;
		}

		public bool IsAtTargetGroovingStacks(string sourceId)
		{
			// Returns false when the source id is unknown or its effect is not an EeGrooving.
			if (mEffects.ContainsKey(sourceId))
			{
				EntityEffectBase effect = mEffects[sourceId];
				if (effect is EeGrooving)
				{
					EeGrooving groovingEffect = effect as EeGrooving;
					return groovingEffect.NumStacks >= groovingEffect.TargetStacks;
				}
			}
			return false;
		}

		/// <summary>
		/// Multiplies the multipliers of every stored effect, starting from 1.0, so no effects
		/// gives 1.0 and effects of 0.5 and 1.5 give 0.75. Pending effects are not counted.
		/// </summary>
		public float GetTotalMoveSpeedMultiplier()
		{
			float totalMoveSpeedMultiplier = 1.0f;
			foreach (KeyValuePair<string, EntityEffectBase> kvp in mEffects)
			{
				totalMoveSpeedMultiplier *= kvp.Value.MoveSpeedMultiplier;
			}

			return totalMoveSpeedMultiplier;
		}

		public void Update(float deltaTime)
		{
			// The flags are cleared first and rebuilt only from effects that survive this tick, so
			// a blocking effect that expires stops blocking on the same tick.
			mIsAttackingPrevented = false;
			mIsMovementPrevented = false;

			if (mEffects.Count > 0)
			{
				mIsInUpdateLoop = true;
				List<string> keysToRemove = new List<string>();

				try
				{
					foreach (KeyValuePair<string, EntityEffectBase> kvp in mEffects)
					{
						// An effect whose Update returns false is queued for removal instead of
						// being removed here, because removing it would change the dictionary
						// being enumerated.
						if (kvp.Value.Update(deltaTime))
						{
							CheckLimitingEffects(kvp.Value);
						}
						else
						{
							keysToRemove.Add(kvp.Key);
						}

						// Once the host dies, the remaining effects are not ticked on this frame
						// and cannot set the blocking flags.
						if (!mHostState.IsAlive)
						{
							break;
						}
					}
				}
				catch (Exception)
				{
					// The dictionary can be modified in the middle of the loop. This catches when that happens and moves on.
				}

				// Cleared before the removals and the merge, so any effect added from here on, for
				// example during Dispose, goes straight into mEffects.
				mIsInUpdateLoop = false;

				// Remove expired effects.
				foreach (string key in keysToRemove)
				{
					// RemoveEffect disposes each expired effect, recalculates speed if needed and
					// rebuilds the type mask.
					RemoveEffect(key);
				}

				// Check any effects that may have been applied during this update.
				if (mPendingEffects.Count > 0)
				{
					foreach (KeyValuePair<string, EntityEffectBase> kvp in mPendingEffects)
					{
						OnEntityEffectApplied(kvp.Key, kvp.Value, mHostState.Parent);
						// A pending effect overwrites any entry already stored under the same key,
						// and the type mask is rebuilt once after all of them are merged.
						mEffects[kvp.Key] = kvp.Value;

						CheckLimitingEffects(kvp.Value);
					}
					RecalculateCurrentEffectTypes(); 
					mPendingEffects.Clear();
				}
			}
		}

		/// <summary>
		/// Only ever sets the flags; clearing happens only in Update and ClearAllEffects, so a flag
		/// raised by an apply call stays set until the next tick.
		/// </summary>
		private void CheckLimitingEffects(EntityEffectBase effect)
		{
			if (effect.PreventsAttacking)
			{
				mIsAttackingPrevented = true;
			}
			if (effect.PreventsMovement)
			{
				mIsMovementPrevented = true;
			}
		}

		private void RecalculateCurrentEffectTypes()
		{
			// Rebuilt from scratch rather than toggling single bits, so removing one of two
			// Ignited effects from different sources keeps the Ignited bit set.
			mCurrentEffectCombination = EntityEffectType.None;
			foreach (KeyValuePair<string, EntityEffectBase> kvp in mEffects)
			{
				mCurrentEffectCombination |= kvp.Value.Type;
			}
		}
	}
}
