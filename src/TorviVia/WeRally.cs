/*
 * Runs a rally aura that, every 0.3 seconds, boosts zombies within its radius. It checks the horde
 * and both troop groups and, for each zombie in range, refreshes speed, damage, sprite scale and
 * bubble effects and enrages it. One Initialize overload fixes the aura at a position. The other
 * attaches it to a host entity, whose centre cell the base Update copies every frame, so the aura
 * and its visual follow the host. Effects last only the linger time and fade shortly after a
 * zombie leaves the area or the aura ends. A positive duration ends the aura through the world's
 * effect manager; the default of -1 keeps it running until it is removed from outside.
 */
using UnityEngine;

namespace TorviVia
{
    public class WeRally : WorldEffectBase
    {
        private World mWorld;
        private bool mEnabled;

        private bool mAppliesToHost;

        private float mTimer;
        private int mEffectTickCounter;
        private static float EFFECT_REAPPLY_PERIOD = 0.3f;
        private static string SPEED_SOURCE_ID = "rly_ms";
        private static string DAMAGE_SOURCE_ID = "rly_dmg";
        private static string SCALE_SOURCE_ID = "rly_scl";
        private static string BUBBLE_SOURCE_ID = "rly_bub";

        private GameObject mRallyVfx;

        private float mRadiusSquared;
        private float mMoveSpeedMultiplier;
        private float mDamageMultiplier;
        private float mDuration;
        private float mLingerDuration;
        private float mSpriteScaleMultiplier;
        
        public void Initialize(Vector3 worldPosition, Vector2 gridPosition, float radius, 
            float moveSpeedMultiplier, float damageMultiplier, float duration = -1, float lingerDuration = 0.5f, float spriteScaleMultiplier = 1.0f)
        {
            // With no host set, the base Update never repositions this aura.
            mHost = null;
            mWorld = World.GetInstance();
            mRallyVfx = mWorld.VFX.CreateRallyVFX();
            mRallyVfx.SetActive(false);
            mRallyVfx.transform.localPosition = worldPosition;
            gameObject.transform.localPosition = worldPosition;
            mGridPosition = gridPosition;
            float diameter = radius * 2;
            mRallyVfx.transform.localScale = new Vector3(diameter, diameter, 1);
            mRadiusSquared = radius * radius;
            mMoveSpeedMultiplier = moveSpeedMultiplier;
            mDamageMultiplier = damageMultiplier;
            mDuration = duration;
            mAppliesToHost = false;
            mLingerDuration = lingerDuration;
            mSpriteScaleMultiplier = spriteScaleMultiplier;
        }

        public void Initialize(EntityBase hostEntity, float radius, float moveSpeedMultiplier, float damageMultiplier, bool appliesToHost, float duration = -1, float lingerDuration = 0.5f, float spriteScaleMultiplier = 1.0f)
        {
            mHost = hostEntity;
            mWorld = World.GetInstance();
            mRallyVfx = mWorld.VFX.CreateRallyVFX();
            mRallyVfx.SetActive(false);
            // The aura starts at the host's centre cell, and afterwards the base Update keeps it
            // there.
            Vector3 position = mWorld.GridToWorldPosition(hostEntity.EntityState.CenterCell);
            mRallyVfx.transform.localPosition = position;
            gameObject.transform.localPosition = position;
            float diameter = radius * 2;
            mRallyVfx.transform.localScale = new Vector3(diameter, diameter, 1);
            mRadiusSquared = radius * radius;
            mMoveSpeedMultiplier = moveSpeedMultiplier;
            mDamageMultiplier = damageMultiplier;
            mDuration = duration;
            // When false, the host itself gets no boost.
            mAppliesToHost = appliesToHost;
            mLingerDuration = lingerDuration;
            mSpriteScaleMultiplier = spriteScaleMultiplier;
        }
        
        // Behaviour start
        protected override void OnActivated()
        {
            ResetTimer();
            mEnabled = true;
            mRallyVfx.SetActive(true);
        }

        // Behaviour end
        protected override void OnDeactivated()
        {
            mEnabled = false;
        }

        public override void Update()
        {
            base.Update();
            
            if (mEnabled)
            {
                mTimer += World.DeltaTime;
                
                // A duration of zero or below never expires here, so with the default of -1 the
                // aura ends only when it is removed from outside.
                if (mDuration > 0 && mTimer >= mDuration)
                {
                    mEnabled = false;
                    mWorld.WorldEffectManager.RemoveEffect(this);
                }
                else
                {
                    // The counter starts at 0, so the first pass happens at timer 0.3, then 0.6
                    // and 0.9.
                    int tickCount = Mathf.FloorToInt(mTimer / EFFECT_REAPPLY_PERIOD);
                    if (tickCount > mEffectTickCounter)
                    {
                        mEffectTickCounter = tickCount;
                        ApplyEffectsToAllInRange();
                    }
                }
            }
        }

        public override void SetGridPosition(Vector2 newPosition)
        {
            mGridPosition = newPosition;
            // The visual moves with the effect, so an aura that follows a host is still drawn on
            // that host.
            Transform trans = mRallyVfx.transform;
            Vector3 position = mWorld.GridToWorldPosition(mGridPosition);
            gameObject.transform.localPosition = position;
            trans.localPosition = position;
        }

        // Cleanup
        public override void Dispose()
        {
            mRallyVfx.SetActive(false);
            Destroy(mRallyVfx);
            mEnabled = false;
            base.Dispose();
        }
        
        private void ApplyEffectsToAllInRange()
        {
            // No need to filter unit types here because rallies only target zombies
            foreach (UnitBase unit in mWorld.Horde.Units)
            {
                ApplyEffectsIfInRange(unit);
            }
            foreach (UnitBase unit in mWorld.AttackerTroops.Units)
            {
                ApplyEffectsIfInRange(unit);
            }
            foreach (UnitBase unit in mWorld.DefenderTroops.Units)
            {
                ApplyEffectsIfInRange(unit);
            }
        }
        
        private void ApplyEffectsIfInRange(UnitBase unit)
        {
            if (unit.IsOfType(EntityType.Zombie))
            {
                // Passes for fixed auras, when the host is included, or for any unit whose ID
                // differs from the host's.
                if (mHost == null || mAppliesToHost || unit.ID != mHost.ID)
                {
                    float distanceSquared = (unit.EntityState.CurrentCell - mGridPosition).sqrMagnitude;
                    if (distanceSquared <= mRadiusSquared)
                    {
                        // Move speed, damage and sprite scale increases
                        unit.EntityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(SPEED_SOURCE_ID, mMoveSpeedMultiplier, mLingerDuration);
                        unit.EntityState.EntityEffectManager.ApplyOrRefreshDamageModifierEffect(DAMAGE_SOURCE_ID, mDamageMultiplier, mLingerDuration);
                        unit.EntityState.EntityEffectManager.ApplyOrRefreshSpriteScaleEffect(SCALE_SOURCE_ID, mSpriteScaleMultiplier, mLingerDuration);
                        // Each effect gets the linger duration, 0.5 by default, which outlasts the
                        // 0.3 period. Boosts therefore stay continuous while a zombie is in range
                        // and drop about half a second after its last refresh.
                        unit.EntityState.EntityEffectManager.ApplyOrRefreshBubbleEffect(BUBBLE_SOURCE_ID, mLingerDuration);

                        // Rally enrage
                        if (!unit.EntityState.Enraged)
                        {
                            // Enrage is called only on units not yet enraged; nothing here
                            // reverses it when they leave.
                            unit.EntityState.Enrage();
                        }
                    }
                }
            }
        }
        
        private void ResetTimer()
        {
            mTimer = 0.0f;
            mEffectTickCounter = 0;
        }
    }
}
