/*
 * Base class for timed effects on an entity. Update adds frame time to a timer and reports whether
 * the effect should keep running, Refresh restarts the timer, and Dispose marks the effect
 * disposed and raises OnDisposedEvent once, however often it is called. Subclasses set the
 * movement and attack flags and the speed multiplier.
 */
using UnityEngine;

namespace TorviVia
{
	public delegate void OnEntityEffectDisposed(EntityEffectBase effect, EntityState hostState);
	
	public class EntityEffectBase
	{
		public static readonly string SOURCE_ID_FIRE = "onFire";
		public static readonly string SOURCE_ID_WET = "wet";
		public static readonly string SOURCE_ID_RALLY = "rly";
		public static readonly string SOURCE_ID_ZOMBIFY = "zombify";
		
		public event OnEntityEffectDisposed OnDisposedEvent;
		
		protected EntityState mHostState;
		protected float mTimer;
		protected float mDuration;
		protected bool mPreventsMovement;
		protected bool mPreventsAttacking;
		protected bool mIsDisposed;
		protected EntityEffectType mType;

		protected float mMoveSpeedMultiplier = 1;
		
		public EntityEffectBase(EntityState hostState, EntityEffectType type, float duration = -1)
		{
			mHostState = hostState;
			// The default of -1 makes an effect infinite unless a duration is given.
			Duration = duration;
			mType = type;
		}
		
		public virtual bool Update(float deltaTime)
		{
			mTimer += deltaTime;
			// A duration of zero or less never expires; otherwise, duration 2 with timer 1.9 and a
			// 0.2 step gives 2.1, and the effect stops.
			return IsInfiniteDuration || mTimer < mDuration;
		}
		
		public virtual void Refresh()
		{
			ResetTimer();
		}
		
		public virtual void Dispose()
		{
			// The flag makes repeat calls do nothing, so listeners hear of a disposal only once.
			if (!IsDisposed)
			{
				IsDisposed = true;
				
				if (OnDisposedEvent != null)
				{	OnDisposedEvent(this, mHostState);	}
			}
		}
		
		protected void ResetTimer()
		{
			mTimer = 0;
		}
		
		#region Public Properties
		
		public float MoveSpeedMultiplier
		{
			get { return mMoveSpeedMultiplier; }
			set { mMoveSpeedMultiplier = value; }
		}
		
		public bool IsInfiniteDuration
		{
			get { return mDuration <= 0; }
		}
		
		public float Duration
		{
			get { return mDuration; }
			set { mDuration = value; }
		}
		
		public float DurationRemaining
		{
			get { return mDuration - mTimer; }
		}
		
		public EntityEffectType Type
		{
			get { return mType; }
		}
		
		public bool PreventsMovement
		{
			get { return mPreventsMovement; }
			set { mPreventsMovement = value; }
		}
		
		public bool PreventsAttacking
		{
			get { return mPreventsAttacking; }
			set { mPreventsAttacking = value; }
		}
		
		public bool IsDisposed
		{
			get { return mIsDisposed; }
			private set { mIsDisposed = value; }
		}
		
		#endregion
	}
}
