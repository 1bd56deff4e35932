/*
 * Moves a host's speed multiplier in equal steps, one per half second of effect time, from a start
 * value toward a target (1 by default), and has the host recalculate its speed after each step;
 * disposing puts the multiplier back to 1.
 */
using UnityEngine;

namespace TorviVia
{
	public class EeRampingMoveSpeed : EntityEffectBase
	{
		private const float RECALCULATE_PERIOD = 0.5f;
		
		private float mChangePerTick;
		private int mTickCounter;
		
		public EeRampingMoveSpeed(EntityState hostState, float duration, float rampFrom, float rampTo = 1)
			: base(hostState, EntityEffectType.MoveSpeed, duration)
		{
			// Step size is the total change divided by the number of half-second periods: duration
			// 2, from 0.5 to 1, gives (1 - 0.5) / 4 = 0.125 per step.
			mChangePerTick = (rampTo - rampFrom) / (duration / RECALCULATE_PERIOD);
			MoveSpeedMultiplier = rampFrom;
			mTickCounter = 0;
		}
		
		#region EntityEffectBase overrides
		
		public override bool Update(float deltaTime)
		{
			bool shouldContinue = base.Update(deltaTime);
			
			if (shouldContinue && mHostState.IsAlive)
			{
				int nextTickCount = Mathf.FloorToInt(mTimer / RECALCULATE_PERIOD);
				if (nextTickCount > mTickCounter)
				{
					mTickCounter = nextTickCount;
					MoveSpeedMultiplier += mChangePerTick;
					mHostState.RecalculateMovementSpeed();
				}
			}
			
			return shouldContinue;
		}
		
		public void Refresh(float duration, float rampFrom, float rampTo = 1)
		{
			mChangePerTick = (rampTo - rampFrom) / (duration / RECALCULATE_PERIOD);
			MoveSpeedMultiplier = rampFrom;
			Refresh();
		}
		
		/// <summary>
		/// Zeroing the step counter together with the base timer reset restarts stepping from the
		/// current multiplier.
		/// </summary>
		public override void Refresh()
		{
			mTickCounter = 0;
			base.Refresh();
		}
		
		public override void Dispose()
		{
			MoveSpeedMultiplier = 1;
			mHostState.RecalculateMovementSpeed();
			base.Dispose();
		}
		
		#endregion
	}
}
