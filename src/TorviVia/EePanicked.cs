/*
 * Panic status effect that applies the given move speed multiplier, marks the effect as preventing
 * attacks, and raises the host's panicked animation flag until Dispose lowers it.
 */
#region Using Statements

using UnityEngine;

#endregion

namespace TorviVia
{
	public class EePanicked :
		EntityEffectBase
	{
		public EePanicked(EntityState hostState, float duration, float moveSpeedMultiplier = 1.0f) :
			base(hostState, EntityEffectType.Panicked, duration)
		{
			this.mMoveSpeedMultiplier = moveSpeedMultiplier;
			this.mPreventsAttacking = true;
			hostState.AnimationState.IsPanicked = true;
		}

		/// <summary>
		/// Clears the panicked animation state before the base disposal.
		/// </summary>
		public override void Dispose()
		{
			mHostState.AnimationState.IsPanicked = false;
			base.Dispose();
		}
	}
}
