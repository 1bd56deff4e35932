/*
 * Stops a unit moving and attacking for a duration while dealing its total damage in ticks every
 * 0.3 seconds, reporting each hit to the source entity. From the second tick on, it also arcs a
 * fresh shock to nearby units of the affected teams that are not already shocked. A particle
 * object follows the host and is depth-sorted and shown or hidden with it each frame. When the
 * timer runs out, the effect hands over to an after-shocked effect and destroys its particles;
 * Dispose also clears the shocked animation flag.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorviVia
{
	public class EeShocked : EntityEffectBase
	{
		private const float DAMAGE_TICK_PERIOD = 0.3f;
		private const float DEPTH_OFFSET = 0.2f;
		
		private EffectSource mEffectSource;
		/// <summary>
		/// Starts at -1 so the first Update, where the tick index is 0, deals damage at once.
		/// </summary>
		private int mTickCounter = -1;
		private int mNumTicks;
		private float mDamagePerTick;
		private float mTotalDamage;
		private float mPropagationRange;
		private EntityTeam mAffectedTeams;
		private string mSourceId;
		
		private GameObject mVFX;
		private SetParticleLayer mVFXLayerSetter;
		
		public EeShocked(EntityState hostState, float duration, float totalDamage, EffectSource source, float propagationRange, EntityTeam affectedTeams, string sourceId)
			: base(hostState, EntityEffectType.Shocked, duration)
		{
			mPreventsAttacking = true;
			mPreventsMovement = true;
			mHostState.AnimationState.IsShocked = true;
			mEffectSource = source;
			// The tick count rounds down: duration 1.0 gives floor(3.33) = 3, so 30 total damage
			// becomes 10 per tick; durations under 0.3 give 0, and the whole amount is dealt here
			// instead.
			mNumTicks = Mathf.FloorToInt(duration / DAMAGE_TICK_PERIOD);
			mTotalDamage = totalDamage;
			mPropagationRange = propagationRange;
			mAffectedTeams = affectedTeams;
			mSourceId = sourceId;
			
			if (mNumTicks <= 0)
			{
				mHostState.ApplyDamage(totalDamage, mEffectSource, false, false);
				if (mEffectSource.Entity != null)
				{
					mEffectSource.Entity.EntityState.OnEntityDamageDealt(mEffectSource.Entity, mHostState.Parent, totalDamage, mEffectSource, System.EventArgs.Empty);
				}
			}
			else
			{
				mDamagePerTick = totalDamage / mNumTicks;
			}
			
			mVFX = World.GetInstance().VFX.CreateUnitShockVFX();
			mVFX.transform.parent = hostState.Parent.gameObject.transform;
			mVFX.transform.localPosition = Vector3.zero;
			mVFXLayerSetter = mVFX.GetComponentInChildren<SetParticleLayer>();
		}
		
		#region EntityEffectBase overrides
		
		public override bool Update(float deltaTime)
		{
			bool shouldContinue = base.Update(deltaTime);
			
			if (shouldContinue)
			{
				if (mHostState.IsAlive)
				{
					int nextTickCount = Mathf.FloorToInt(mTimer / DAMAGE_TICK_PERIOD);
					if (nextTickCount > mTickCounter)
					{
						mTickCounter = nextTickCount;
						mHostState.ApplyDamage(mDamagePerTick, mEffectSource, false, false);
						if (mEffectSource.Entity != null)
						{
							mEffectSource.Entity.EntityState.OnEntityDamageDealt(mEffectSource.Entity, mHostState.Parent, mDamagePerTick, mEffectSource, System.EventArgs.Empty);
						}
						
						// Index 0 is skipped, so a shock never spreads on the tick it lands. The
						// new shock carries the full total damage, duration, range and teams, and
						// the shocked-type check stops a neighbour from re-shocking units that are
						// already shocked.
						if (mTickCounter > 0 && mPropagationRange > 0)
						{
							List<UnitBase> eligibleUnits = World.Instance.FindActiveUnitsInRange(mHostState.CurrentCell, mPropagationRange, UnitCategory.All, false, EntityType.Unit, EntityType.Air);
							foreach (UnitBase unit in eligibleUnits)
							{
								if ((unit.Team & mAffectedTeams) != 0 && !unit.EntityState.EntityEffectManager.HasEffectOfType(EntityEffectType.Shocked))
								{
									World.GetInstance().VFX.CreateUnitArcVFX(mHostState.Parent, unit);
									unit.EntityState.EntityEffectManager.ApplyOrRefreshShockedEffect(mSourceId, mEffectSource, mTotalDamage, mDuration, mPropagationRange, mAffectedTeams);
								}
							}
						}
					}
					
					if (mVFXLayerSetter != null)
					{
						// Depth follows the host's render position minus altitude, scaled by -100:
						// cell (3,4) with no offset at ground level gives (7 - 0.2) * -100 = -680.
						mVFXLayerSetter.Depth = (int)((mHostState.CurrentCell.x + mHostState.RenderOffset.x + mHostState.CurrentCell.y + mHostState.RenderOffset.y - mHostState.Altitude - DEPTH_OFFSET) * -100f);
					}
					
					// Keep the VFX visibility in sync with the host's hidden state.
					if (null != mVFX && mVFX.activeSelf == mHostState.Parent.Hidden)
					{	mVFX.SetActive(!mHostState.Parent.Hidden);	}
				}
			}
			else
			{
				mHostState.EntityEffectManager.ApplyOrRefreshAfterShockedEffect("afshk", mEffectSource, mDuration, 0.5f);
				RemoveVFX();
			}
			
			return shouldContinue;
		}
		
		public override void Refresh()
		{
			// Keeps only the phase inside the current tick and counts tick 0 as done, so the next
			// hit keeps its timing: a timer of 0.75 becomes 0.15, and the next damage comes 0.15
			// seconds later at 0.3, just as it would have at 0.9.
			mTimer = mTimer % DAMAGE_TICK_PERIOD;
			mTickCounter = 0;
		}
		
		private void RemoveVFX()
		{
			if (mVFX != null)
				Object.Destroy(mVFX);
		}
		
		public override void Dispose()
		{
			RemoveVFX();
			mHostState.AnimationState.IsShocked = false;
			base.Dispose();
		}
		
		#endregion
	}
}
