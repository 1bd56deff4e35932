/*
 * Puts the host in a bubble for a duration: it stops attacking humans and moves at a given speed
 * multiplier. The constructor attaches the bubble visual under the host, saves the host's
 * aggression team mask and strips its Human bit, and drops a current human target. While the
 * effect lives, each Update re-sorts the bubble's particle depth and shows or hides it with the
 * host; once the host dies the bubble is destroyed. Dispose removes the bubble, reports the
 * elapsed time through OnRallyBuffExpired and puts the saved mask back.
 */
using System;
using UnityEngine;

namespace TorviVia
{
    public class EeBubbled : EntityEffectBase
    {
        private const float DEFAULT_TICK_PERIOD = 0.5f;
        private const float DEPTH_OFFSET = 0.2f;

        private int mTickCounter;
        private float mTickPeriod;

        private float mElapsedTime;

        private GameObject mBubbleVFX;
        private SetParticleLayer mBubbleVFXLayerSetter;

        /// <summary>
        /// Mask taken before the Human bit is cleared; Dispose writes it back whole, so changes
        /// made to the mask while bubbled are lost.
        /// </summary>
        private EntityTeam mCachedTeamsAggressiveAgainst;

        public EeBubbled(EntityState hostState, float moveSpeedMultiplier, float duration, float tickPeriod = DEFAULT_TICK_PERIOD)
            : base(hostState, EntityEffectType.Bubbled, duration)
        {
            mTickPeriod = tickPeriod;

            mBubbleVFX = World.GetInstance().VFX.CreateUnitBubble();
            mBubbleVFX.transform.parent = hostState.Parent.gameObject.transform;
            mBubbleVFX.transform.localPosition = Vector3.zero;

            mBubbleVFXLayerSetter = mBubbleVFX.GetComponentInChildren<SetParticleLayer>();

            mCachedTeamsAggressiveAgainst = hostState.Parent.TeamsAggressiveAgainst;
            // Disable all human attacks
            hostState.Parent.TeamsAggressiveAgainst &= ~EntityTeam.Human;

            // Make human targets idle as this can cause problems for the agents
            if(hostState.TargetEntity != null && hostState.TargetEntity.IsOfType(EntityType.Human))
                hostState.TargetEntity = null;
            MoveSpeedMultiplier = moveSpeedMultiplier;
        }

        public override bool Update( float deltaTime )
        {
            bool alive = base.Update( deltaTime );

            if( alive )
            {
                mElapsedTime += deltaTime;

                if( mHostState.IsAlive )
                {
                    // Whole tick periods passed on the base timer, e.g. mTimer 1.2 with period 0.5
                    // gives 2; here it is only stored.
                    int tickCounter = Mathf.FloorToInt( mTimer / mTickPeriod );
                    if( tickCounter > mTickCounter )
                    {
                        mTickCounter = tickCounter;
                    }

                    if( mBubbleVFXLayerSetter != null )
                    {
                        // Depth is (x + offset x + y + offset y - altitude - 0.2) * -100,
                        // truncated to int; cell (3, 4) with zero offsets and altitude gives -680,
                        // so cells further along x + y get lower depth.
                        mBubbleVFXLayerSetter.Depth = (int)( (mHostState.CurrentCell.x + mHostState.RenderOffset.x +
                            mHostState.CurrentCell.y + mHostState.RenderOffset.y - mHostState.Altitude - DEPTH_OFFSET) * -100.0f );
                    }

                    if (null != mBubbleVFX)
                        mBubbleVFX.SetActive(!mHostState.Parent.Hidden);
                }
                else
                    RemoveBubbleVFX();
            }

            return alive;
        }
        /// <summary>
        /// Does not call base.Refresh: the timer keeps only its remainder within one tick period
        /// (1.3 with period 0.5 becomes 0.3) and the tick count restarts at zero.
        /// </summary>
        public override void Refresh()
        {
            mTimer = mTimer % mTickPeriod;
            mTickCounter = 0;
        }
        public override void Dispose()
        {
            RemoveBubbleVFX();
            mHostState.OnRallyBuffExpired( mElapsedTime, EventArgs.Empty );
            mHostState.Parent.TeamsAggressiveAgainst = mCachedTeamsAggressiveAgainst;
            base.Dispose();
        }
        private void RemoveBubbleVFX()
        {
            if( mBubbleVFX != null )
            {
                UnityEngine.Object.Destroy( mBubbleVFX );
            }
        }
    }
}
