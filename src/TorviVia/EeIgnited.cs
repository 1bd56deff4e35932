/*
 * Sets the host on fire for a duration and burns it in periodic ticks. Buildings get the building
 * fire visual at their definition's fire offset, other entities the unit fire at their origin;
 * IsOnFire is raised while the effect lives. Each Update while the host is alive applies one tick
 * of damage when a new tick period is reached, reports it to the source entity, re-sorts the
 * fire's particle depth and matches its visibility to the host. A dead host loses the fire visual;
 * Dispose clears IsOnFire and removes it.
 */
using System;
using UnityEngine;

namespace TorviVia
{
    public class EeIgnited : EntityEffectBase
    {
        private const float DEFAULT_TICK_PERIOD = 0.5f;
        private const float DEPTH_OFFSET = 0.2f;

        private int mTickCounter;
        private float mTickPeriod;

        private float mDamagePerTick;

        private GameObject mFireVFX;
        private SetParticleLayer mFireVFXLayerSetter;

        private EffectSource mEffectSource;

        public EeIgnited(EntityState hostState, EffectSource effectSource, float duration, float damagePerSecond, float tickPeriod = DEFAULT_TICK_PERIOD)
            : base(hostState, EntityEffectType.Ignited, duration)
        {
            mTickPeriod = tickPeriod;

            // damagePerSecond is a fraction of max health: 0.1 with 200 max health and period 0.5
            // gives 10 per tick, 20 per second.
            mDamagePerTick = damagePerSecond * hostState.Parent.EntityState.TotalMaxHealth * mTickPeriod;
            mEffectSource = effectSource;

            if (hostState.Parent.IsOfType(EntityType.Building))
            {
                mFireVFX = World.GetInstance().VFX.CreateBuildingFire();
                mFireVFX.transform.parent = hostState.Parent.gameObject.transform;
                mFireVFX.transform.localPosition = hostState.Parent.EntityDefinition.FireOffset;
            }
            else
            {
                mFireVFX = World.GetInstance().VFX.CreateUnitFire();
                mFireVFX.transform.parent = hostState.Parent.gameObject.transform;
                mFireVFX.transform.localPosition = Vector3.zero;
            }

            mFireVFX.gameObject.SetActive(true);

            mFireVFXLayerSetter = mFireVFX.GetComponentInChildren<SetParticleLayer>();

            hostState.IsOnFire = true;
        }

        public override bool Update(float deltaTime)
        {
            bool alive = base.Update(deltaTime);

            if (alive)
            {
                if (mHostState.IsAlive)
                {
                    // One damage tick per Update at most: a timer jumping from 0.4 to 1.1 with
                    // period 0.5 moves the count from 0 to 2 but deals damage once.
                    int tickCounter = Mathf.FloorToInt(mTimer / mTickPeriod);
                    if (tickCounter > mTickCounter)
                    {
                        mTickCounter = tickCounter;
                        mHostState.ApplyDamage(mDamagePerTick, mEffectSource, false, true);

                        // Damage is reported back only when the source carries an entity.
                        if (mEffectSource.Entity != null)
                        {
                            mEffectSource.Entity.EntityState.OnEntityDamageDealt(mEffectSource.Entity, mHostState.Parent, mDamagePerTick, mEffectSource, EventArgs.Empty);
                        }
                    }

                    if (mFireVFXLayerSetter != null)
                    {
                        mFireVFXLayerSetter.Depth = (int)((mHostState.CurrentCell.x + mHostState.RenderOffset.x +
                            mHostState.CurrentCell.y + mHostState.RenderOffset.y - mHostState.Altitude - DEPTH_OFFSET) * -100.0f);
                    }

                    // Toggles only on a mismatch: an active fire on a hidden host turns off, an
                    // inactive fire on a visible host turns on.
                    if (null != mFireVFX && mFireVFX.activeSelf == mHostState.Parent.Hidden)
                        mFireVFX.SetActive(!mHostState.Parent.Hidden);
                }
                else
                    RemoveFireVFX();
            }

            return alive;
        }
        /// <summary>
        /// Replaces base.Refresh: the timer keeps its remainder within a period (1.7 becomes 0.2
        /// with period 0.5) and the count resets, so no tick fires at once.
        /// </summary>
        public override void Refresh()
        {
            mTimer = mTimer % mTickPeriod;
            mTickCounter = 0;
        }
        public override void Dispose()
        {
            mHostState.IsOnFire = false;
            RemoveFireVFX();

            base.Dispose();
        }
        private void RemoveFireVFX()
        {
            if (mFireVFX != null)
            {
                UnityEngine.Object.Destroy(mFireVFX);
            }
        }
    }
}
