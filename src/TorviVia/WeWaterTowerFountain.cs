/*
 * Runs a water fountain around a grid cell that, every 0.3 seconds, puts out fires on burning
 * units and buildings within its radius and leaves them wet. Units are only treated in groups
 * (horde, attacker troops, defender troops, townsfolk) that the source building is not aggressive
 * against. Initialize must come before activation, since it sets the world, the visual and the
 * source building. RefreshDuration restarts the countdown, so repeated triggers extend the
 * fountain. Update asks the world's effect manager to remove the fountain once the timer passes
 * the duration.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
    public class WeWaterTowerFountain : WorldEffectBase
    {
        private World mWorld;
        private bool mEnabled;
        
        private float mTimer;
        private int mExtinguishCounter;
        private static float EXTINGUISH_REAPPLY_PERIOD = 0.3f;

        private GameObject mWaterTowerFountainVFX;

        private float mRadius;
        private float mRadiusSquared;
        private float mDuration;
        private BuildingBase mSourceBuilding;

        public void Initialize(World world, BuildingBase sourceBuilding, Vector2 gridPosition, float radius, float duration)
        {
            mWorld = world;
            mWaterTowerFountainVFX = mWorld.VFX.GetWaterTowerFountain();
            mWaterTowerFountainVFX.SetActive(false);
            // The effect object and its visual share one world position; SetGridPosition later
            // moves only the effect object.
            Vector3 worldPos = mWorld.GridToWorldPosition(gridPosition);
            mWaterTowerFountainVFX.transform.localPosition = worldPos;
            gameObject.transform.localPosition = worldPos;

            mGridPosition = gridPosition;
            float diameter = radius * 2;
            mWaterTowerFountainVFX.transform.localScale = new Vector3(diameter, diameter, 1);
            mRadius = radius;
            mRadiusSquared = radius * radius;
            mDuration = duration;
            mSourceBuilding = sourceBuilding;
        }

        // Behaviour start
        protected override void OnActivated()
        {
            ResetTimer();
            mEnabled = true;
            mWaterTowerFountainVFX.SetActive(true);
        }

        // Behaviour end
        protected override void OnDeactivated()
        {
            mEnabled = false;
        }

        public override void SetGridPosition(Vector2 newPosition)
        {
            mGridPosition = newPosition;
            gameObject.transform.localPosition = mWorld.GridToWorldPosition(mGridPosition);
        }

        public void RefreshDuration(float newDuration = 1f)
        {
            // Zero or negative values keep the current duration, and the timer restarts either
            // way; RefreshDuration(0) runs the existing duration again from the start.
            if (newDuration > 0.0f)
            {
                mDuration = newDuration;
            }
            ResetTimer();
        }

        public override void Update()
        {
            base.Update();
            
            if (mEnabled)
            {
                mTimer += World.DeltaTime;
                
                if (mTimer > mDuration)
                {
                    mEnabled = false;
                    mWorld.WorldEffectManager.RemoveEffect(this);
                }
                else
                {
                    // The counter starts at 0, so the first extinguish pass comes at timer 0.3,
                    // then 0.6; RefreshDuration resets this schedule as well.
                    int tickCount = Mathf.FloorToInt(mTimer / EXTINGUISH_REAPPLY_PERIOD);
                    if (tickCount > mExtinguishCounter)
                    {
                        mExtinguishCounter = tickCount;
                        ApplyEffectsToAllInRange();
                    }
                }
            }
        }
        
        private void ApplyEffectsToAllInRange()
        {

            if (!mSourceBuilding.IsAggressiveAgainst(mWorld.Horde.Team))
            {
                foreach (UnitBase unit in mWorld.Horde.Units)
                {
                    ApplyEffectsIfInRange(unit);
                }                
            }
            if (!mSourceBuilding.IsAggressiveAgainst(mWorld.AttackerTroops.Team))
            {
                foreach (UnitBase unit in mWorld.AttackerTroops.Units)
                {
                    ApplyEffectsIfInRange(unit);
                }                
            }
            if (!mSourceBuilding.IsAggressiveAgainst(mWorld.DefenderTroops.Team))
            {
                foreach (UnitBase unit in mWorld.DefenderTroops.Units)
                {
                    ApplyEffectsIfInRange(unit);
                }                
            }
            if (!mSourceBuilding.IsAggressiveAgainst(mWorld.Townsfolk.Team))
            {
                foreach (UnitBase unit in mWorld.Townsfolk.Units)
                {
                    ApplyEffectsIfInRange(unit);
                }                
            }
            
            // Buildings are found by a range search that uses the plain radius, with
            // EntityType.All and a mask of walls, decorations and traps. Unlike units, they are
            // not filtered by the source building's aggression.
            List<BuildingBase> list = mWorld.FindBuildingsInRange(mGridPosition, mRadius, EntityType.All,
                                                                                        EntityType.Wall | EntityType.Decoration | EntityType.Trap);
            foreach (BuildingBase building in list)
            {
                if (building.EntityState.IsOnFire)
                {
                    // Ignited effects are cleared before the wet effect is applied; the wet
                    // duration comes from tuning and defaults to 2 seconds.
                    building.EntityState.EntityEffectManager.ClearAllIgnitedEffects(EffectRemovalSourceType.Water);
                    building.EntityState.EntityEffectManager.ApplyOrRefreshWetEffect(EntityEffectBase.SOURCE_ID_WET, TuningVariables.Instance().GetVariableAsFloat("Wet Duration", 2.0f),
                                                                                         true);
                }
            }
        }
        
        private void ApplyEffectsIfInRange(EntityBase entity)
        {
            // Only burning entities are checked for distance, so units in range that are not on
            // fire are left unchanged.
            if (entity.EntityState.IsOnFire)
            {
                float distanceSquared = (entity.EntityState.CurrentCell - mGridPosition).sqrMagnitude;
                if (distanceSquared <= mRadiusSquared)
                {
                    entity.EntityState.EntityEffectManager.ClearAllIgnitedEffects(EffectRemovalSourceType.Water);
                    entity.EntityState.EntityEffectManager.ApplyOrRefreshWetEffect(EntityEffectBase.SOURCE_ID_WET, TuningVariables.Instance().GetVariableAsFloat("Wet Duration", 2.0f),
                                                                                         true);
                }
            }
        }
        
        // Cleanup
        public override void Dispose()
        {
            mWaterTowerFountainVFX.SetActive(false);
            mEnabled = false;
            base.Dispose();
        }

        public BuildingBase GetSourceBuilding()
        {
            return mSourceBuilding;
        }

        private void ResetTimer()
        {
            mTimer = 0.0f;
            mExtinguishCounter = 0;
        }

        public float DurationRemaining
        {
            // Drops below zero once the timer passes the duration, because the timer stops
            // advancing only after the effect is disabled.
            get { return mDuration - mTimer; }
        }
    }
}
