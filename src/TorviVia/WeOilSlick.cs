/*
 * Puts down an oil slick that plays an impact, waits out a 0.9 second intro and then shows the
 * slick. From then on, every 0.3 seconds, it slows units of the affected teams that stand within
 * its radius. Initialize must run before activation, since it fetches the slick visual, stores the
 * tuning values and subscribes to world explosions. An explosion overlapping the slick ignites it;
 * this restarts the timer, switches the lifetime from the slick duration to the ignited duration,
 * and sets units in range on fire unless they are wet. When the current duration passes, Update
 * asks the world's effect manager to remove the slick, and Dispose hides the visuals.
 */
using UnityEngine;

namespace TorviVia
{
    public class WeOilSlick : WorldEffectBase
    {
        private const float INTRO_ANIM_DURATION = 0.9f;
        
        private World mWorld;
        private bool mEnabled;

        private bool mIsIgnited;
        /// <summary>
        /// True until the first application pass ends; only that pass tints the units it reaches
        /// gray.
        /// </summary>
        private bool mIsFirstTick = true;
        private bool mIsAnimatingIn = true;
        
        private float mTimer;
        /// <summary>
        /// Starts at -1 so that the first check, with tickCount 0, applies effects at once instead
        /// of after one period.
        /// </summary>
        private int mSlowCounter = -1;
        private static float SLOW_REAPPLY_PERIOD = 0.3f;
        private static string SLOW_SOURCE_ID = "oil";
        public static float FIRE_SIZE_FUDGE_FACTOR = 1.4f;
        
        private GameObject mOilSlickVfx;
        private GameObject mOilFireVfx;
        private GameObject mOilImpactVfx;

        private float mRadius;
        private float mRadiusSquared;
        private float mMoveSpeedMultiplierOil;
        private float mSlowDuration;
        private float mSlickDuration;
        private float mIgnitedDuration;
        private EffectSource mIgnitedSource;
        private EntityTeam mAffectedTeams;

        public void Initialize(Vector3 worldPosition, Vector2 gridPosition, float radius, float moveSpeedMultiplierOilSlow,
                               float slickDuration, float ignitedDuration, float slowDuration, EntityTeam affectedTeams, EntityBase sourceEntity = null)
        {
            mWorld = World.GetInstance();
            mOilSlickVfx = mWorld.VFX.GetOilSlick();
            mOilSlickVfx.SetActive(false);
            mOilSlickVfx.transform.localPosition = worldPosition;
            gameObject.transform.localPosition = worldPosition;
            
            mGridPosition = gridPosition;
            // The slick sprite is scaled to the full diameter; for example, a radius of 1.5 gives
            // a scale of 3 by 3.
            float diameter = radius * 2;
            mOilSlickVfx.transform.localScale = new Vector3(diameter, diameter, 1);
            mRadius = radius;
            mRadiusSquared = radius * radius;
            mMoveSpeedMultiplierOil = moveSpeedMultiplierOilSlow;
            mSlickDuration = slickDuration;
            mIgnitedDuration = ignitedDuration;
            mSlowDuration = slowDuration;
            mAffectedTeams = affectedTeams;
            mSlowCounter = -1;
            mIsFirstTick = true;
            // Fire damage is attributed to the given entity when there is one, and otherwise to
            // the slick itself.
            if (sourceEntity == null)
            {
                mIgnitedSource = new EffectSource(this);
            }
            else
            {
                mIgnitedSource = new EffectSource(sourceEntity);
            }
            
            // Unsubscribed in OnDeactivated when the world is set.
            mWorld.ExplosionEvent += OnWorldExplosion;
        }

        // Behaviour start
        protected override void OnActivated()
        {
            ResetTimer();
            mEnabled = true;
            mIsAnimatingIn = true;
            mOilImpactVfx = mWorld.VFX.CreateOilImpact();
            mOilImpactVfx.transform.localPosition = mOilSlickVfx.transform.localPosition;
            mOilImpactVfx.SetActive(true);
        }

        // Behaviour end
        protected override void OnDeactivated()
        {
            mEnabled = false;
            
            if (mWorld != null)
            {
                mWorld.ExplosionEvent -= OnWorldExplosion;
            }
        }

        public override void Update()
        {
            base.Update();
            
            if (mEnabled)
            {
                mTimer += World.DeltaTime;

                if (mIsAnimatingIn)
                {
                    // The timer is reset when the intro ends, so the slick and ignited durations
                    // count from the moment the slick appears, and the tick counter goes back to
                    // -1 so the first pass is immediate.
                    if (mTimer >= INTRO_ANIM_DURATION)
                    {
                        mIsAnimatingIn = false;
                        ResetTimer();
                        mOilSlickVfx.SetActive(true);
                    }
                }
                else if ((mIsIgnited && mTimer > mIgnitedDuration) || (!mIsIgnited && mTimer > mSlickDuration))
                {
                    // The limit depends on ignition: an ignited slick uses mIgnitedDuration
                    // counted from ignition, and an unlit one uses mSlickDuration counted from the
                    // end of the intro.
                    mEnabled = false;
                    mWorld.WorldEffectManager.RemoveEffect(this);
                }
                else
                {
                    // With a period of 0.3 and the counter at -1, passes run at timer 0, 0.3, 0.6
                    // and so on.
                    int tickCount = Mathf.FloorToInt(mTimer / SLOW_REAPPLY_PERIOD);
                    if (tickCount > mSlowCounter)
                    {
                        mSlowCounter = tickCount;
                        ApplyEffectsToAllInRange();
                    }
                }
            }
        }

        public override void SetGridPosition(Vector2 newPosition)
        {
            mGridPosition = newPosition;
            gameObject.transform.localPosition = mWorld.GridToWorldPosition(mGridPosition);
        }

        // Cleanup
        public override void Dispose()
        {
            // Hides the slick. If the slick was ignited, it also hides the fire and plays the fire
            // stop sound.
            mOilSlickVfx.SetActive(false);

            if (mOilFireVfx != null)
            {
                mOilFireVfx.SetActive(false);
                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.GameplayOilFireStop);
            }
            
            mEnabled = false;
            base.Dispose();
        }
        
        private void ApplyEffectsToAllInRange()
        {
            // Horde units are included as a whole once the horde's team matches, while troop units
            // are also checked one by one against the affected teams.
            if ((mWorld.Horde.Team & mAffectedTeams) != 0)
            {
                foreach (UnitBase unit in mWorld.Horde.Units)
                {
                    ApplyEffectsIfInRange(unit, mIsFirstTick);
                }
            }

            if ((mWorld.AttackerTroops.Team & mAffectedTeams) != 0)
            {
                foreach (UnitBase unit in mWorld.AttackerTroops.Units)
                {
                    if ((unit.Team & mAffectedTeams) != 0)
                    {
                        ApplyEffectsIfInRange(unit, mIsFirstTick);
                    }
                }
            }

            if ((mWorld.DefenderTroops.Team & mAffectedTeams) != 0)
            {
                foreach (UnitBase unit in mWorld.DefenderTroops.Units)
                {
                    if ((unit.Team & mAffectedTeams) != 0)
                    {
                        ApplyEffectsIfInRange(unit, mIsFirstTick);
                    }
                }
            }
            // Cleared after the first pass whether or not any unit was in range, so units arriving
            // later are not tinted by this slick.
            mIsFirstTick = false;
        }
        
        private void ApplyEffectsIfInRange(UnitBase unit, bool blackenUnit)
        {
            float distanceSquared = (unit.EntityState.CurrentCell - mGridPosition).sqrMagnitude;
            if (distanceSquared <= mRadiusSquared)
            {
                EntityEffectManager entityEffectManager = unit.EntityState.EntityEffectManager;
                // The slip sound plays only for units that have no effect from this source, that
                // is, on first entering or after the slow has lapsed.
                if (!entityEffectManager.HasEffectFromSource(SLOW_SOURCE_ID))
                {
                    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.GameplayOilSlip);
                }
                if (blackenUnit)
                {
                    unit.SpriteState.SetTint(SpriteLayer.All, Color.gray);
                }

                // Refreshed on every pass while the unit is in range; a unit that leaves keeps the
                // slow for mSlowDuration.
                entityEffectManager.ApplyOrRefreshMoveSpeedEffect(SLOW_SOURCE_ID, mMoveSpeedMultiplierOil, mSlowDuration);
                // Wet units are still slowed but are not set on fire.
                if (mIsIgnited && !unit.EntityState.IsWet)
                {
                    if (unit.IsOfType(EntityType.Zombie))
                    {
                        EntityEffectGroup.CreateIgnitedZombieEffectGroup(EntityEffectBase.SOURCE_ID_FIRE, entityEffectManager, mIgnitedSource);
                    }
                    else if (unit.IsHero)
                    {
                        // Heroes get an ignited effect applied directly, with damage from the
                        // tuning variable, defaulting to 0 when it is missing.
                        float heroDamage = TuningVariables.Instance().GetVariableAsFloat("Fire DPS Human", 0.0f);
                        entityEffectManager.ApplyOrRefreshIgnitedEffect(EntityEffectBase.SOURCE_ID_FIRE, mIgnitedSource, heroDamage, -1);
                    }
                    else
                    {
                        EntityEffectGroup.CreateIgnitedHumanEffectGroup(EntityEffectBase.SOURCE_ID_FIRE, entityEffectManager, mIgnitedSource);
                    }
                }
            }
        }

        private void ResetTimer()
        {
            mTimer = 0.0f;
            // Reset to -1 rather than 0, so a pass runs at timer 0 right after the intro ends or
            // after ignition.
            mSlowCounter = -1;
        }

        void OnWorldExplosion(Vector2 centerCell, float radius, float magnitude, ExplosionParams explosionParams)
        {
            if (!mIsIgnited)
            {
                // Compares the squared distance with the sum of both squared radii. A slick radius
                // of 2 and a blast radius of 1 give 5, so explosion centres closer than about 2.24
                // cells ignite the slick.
                if ((centerCell - mGridPosition).sqrMagnitude < mRadiusSquared + (radius * radius))
                {
                    Ignite();
                }
            }
        }

        private void Ignite()
        {
            // The guard stops a second explosion from restarting the timer or fetching another
            // fire visual.
            if (!mIsIgnited)
            {
                mIsIgnited = true;
                ResetTimer();

                mOilFireVfx = mWorld.VFX.GetOilFire();
                mOilFireVfx.transform.localPosition = mOilSlickVfx.transform.localPosition;
                // The fire is drawn larger than the slick; a radius of 2 gives a scale of 2 * 2 *
                // 1.4 = 5.6.
                float diameter = mRadius * 2 * FIRE_SIZE_FUDGE_FACTOR;
                mOilFireVfx.transform.localScale = new Vector3(diameter, diameter, 1);
                mOilFireVfx.SetActive(true);

                TimedGameObjectDeactivator tGOD = mOilFireVfx.GetComponent<TimedGameObjectDeactivator>();
                if (tGOD != null)
                {
                    // Disables the object's TimedGameObjectDeactivator, if it has one, so that
                    // component does not run while the fire burns; Dispose hides the fire.
                    tGOD.enabled = false;
                }

                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.GameplayOilFireStart);
            }
        }
    }
}
