/*
 * Drives a building's range circles, a main one and an optional minimum-range one, from live game
 * state. Setup sizes both and starts them inactive. Each UpdateEntity outside Manual mode picks
 * one measure by mode: the nearest enemy unit's squared distance for attraction or targeting, or
 * the squared distance to the current target for firing. That value is passed to the indicators.
 * HideMaxRange stops updates to the main circle, IgnoredEffectResistances filters out enemies that
 * resist the given effect, and a dead building hides both circles.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorviVia
{
    public class RangeIndicatedBuilding : BuildingBase
    {
        //
        // inspector properties
        //
        public RangeIndicator RadiusIndicator;
        public RangeIndicator MinRadiusIndicator;
        public GameObject AdditionalVisualsContainer;

        //
        // member properties
        //
        private bool mHasMaxRange = true;
        private bool mHasMinRange = false;
        /// <summary>
        /// Cast to EntityEffectType to filter enemies in GetClosestEnemyUnitDistanceSquared.
        /// </summary>
        private uint mIgnoredEffectResistances = 0;
        private Mode mMode = Mode.Manual;
        private bool mRangeIndicatesAttraction = false;

        //
        // public properties
        //
        public bool HideMaxRange
        {
            get { return !mHasMaxRange; }
            // Setting this to true hides the main circle at once and stops its per-frame updates.
            // Setting it to false does not show the circle again by itself.
            set
            {
                mHasMaxRange = !value;
                if (!mHasMaxRange)
                {
                    RadiusIndicator.Hide();
                }
            }
        }

        public uint IgnoredEffectResistances
        {
            get { return mIgnoredEffectResistances; }
            set { mIgnoredEffectResistances = value; }
        }

        public Mode CurrentMode
        {
            get { return mMode; }
            set { mMode = value; }
        }

        public bool RangeIndicatesAttraction
        {
            get { return mRangeIndicatesAttraction; }
            // Applies the new radius at once: MaxAggroRadius when true and MaxRange when false.
            // The minimum circle, when assigned, always gets MinRange and the minimum-range tint.
            set
            {
                mRangeIndicatesAttraction = value;
                float newRadius = mRangeIndicatesAttraction ? EntityDefinition.MaxAggroRadius : EntityState.MaxRange;
                RadiusIndicator.SetRadius(newRadius);

                if (MinRadiusIndicator != null)
                {
                    MinRadiusIndicator.SetRadius(EntityState.MinRange);
                    MinRadiusIndicator.SetTint(RangeIndicator.MIN_RANGE_COLOR);
                }
            }
        }


        //
        // public methods
        //
        public override void Setup(EntityDefinition definition, long id = 0)
        {
            base.Setup(definition, id);
            RangeIndicatesAttraction = IsOfType(EntityType.Attractor);
            // MinRadiusIndicator is optional throughout, which is why every use of it is
            // null-checked.
            RadiusIndicator.gameObject.SetActive(false);
            if (MinRadiusIndicator != null)
            {
                MinRadiusIndicator.gameObject.SetActive(false);
            }
            UpdateIndicatorPosition();
        }

        public override void UpdateEntity()
        {
            base.UpdateEntity();

            if (mHidden || mMode == Mode.Manual)
            {
                return;
            }

            if (EntityState.IsAlive)
            {
                switch (mMode)
                {
                    case Mode.NearestEnemyAttraction:
                    {
                        if (mHasMaxRange)
                        {
                            float attractionDistance = GetClosestEnemyUnitDistanceSquared();
                            RadiusIndicator.DynamicUpdateForGameplayAttraction(attractionDistance);
                        }
                        break;
                    }
                    case Mode.NearestEnemyTarget:
                    {
                        // Recomputed on each frame before the distance scan, because the scan
                        // reads it to choose its stopping threshold. A MinRange of 0 means no
                        // minimum circle is driven.
                        mHasMinRange = (MinRadiusIndicator != null) && (EntityState.MinRange > 0.0f);

                        float targetDistance = GetClosestEnemyUnitDistanceSquared();
                        if (mHasMaxRange)
                        {
                            RadiusIndicator.DynamicUpdateForGameplayTargeting(targetDistance);
                        }
                        if (mHasMinRange)
                        {
                            MinRadiusIndicator.DynamicUpdateForMinimumRange(targetDistance);
                        }
                        break;
                    }
                    case Mode.NearestAllyFire:
                    {
                        if (mHasMaxRange)
                        {
                            float fireDistance = GetClosestAllyFireDistanceSquared();
                            // hasTarget holds when the squared distance to the target is within
                            // MaxRangeSquared. With no target, the distance is float.MaxValue.
                            bool hasTarget = fireDistance <= EntityState.MaxRangeSquared;
                            RadiusIndicator.DynamicUpdateForGameplayFire(hasTarget, fireDistance);
                        }
                        break;
                    }
                    default:
                        break;
                }
            }
            else
            {
                RadiusIndicator.Hide();
                if (MinRadiusIndicator != null)
                {
                    MinRadiusIndicator.Hide();
                }
            }
        }


        //
        // private methods
        //
        private float GetClosestEnemyUnitDistanceSquared()
        {
            List<UnitBase> enemyUnits = mWorld.FindActiveUnitsOfTeams(TeamsAggressiveAgainst);

            float closestDistanceSqr = float.MaxValue;
            foreach (UnitBase unit in enemyUnits)
            {
                if (mRangeIndicatesAttraction && unit.EntityDefinition.IsImmuneToAggroFrom(this))
                {
                    continue;
                }

                // Units that resist the effect set by IgnoredEffectResistances are skipped, so
                // they never count as nearest.
                if (unit.EntityDefinition.ResistsEffect((EntityEffectType)mIgnoredEffectResistances))
                {
                    continue;
                }

                float distanceSqr = (unit.EntityState.CurrentCell - EntityState.CenterCell).sqrMagnitude;
                closestDistanceSqr = Mathf.Min(distanceSqr, closestDistanceSqr);
                // With a minimum circle, the scan stops at that circle's threshold instead of the
                // main one's. The result is the true minimum only above that threshold, and
                // float.MaxValue when nothing qualifies.
                float indicatorDistanceThreshold = mHasMinRange
                    ? MinRadiusIndicator.SmallestRelevantDistanceSqr
                    : RadiusIndicator.SmallestRelevantDistanceSqr;
                if (closestDistanceSqr <= indicatorDistanceThreshold)
                {
                    break;
                }
            }

            return closestDistanceSqr;
        }

        private float GetClosestAllyFireDistanceSquared()
        {
            float fireDistanceSqr = float.MaxValue;
            if (EntityState.TargetEntity != null)
            {
                // Measures to the target's GetClosestCell for this building rather than to its
                // CurrentCell.
                fireDistanceSqr = (EntityState.TargetEntity.GetClosestCell(this) - EntityState.CenterCell).sqrMagnitude;
            }
            return fireDistanceSqr;
        }

        public void UpdateIndicatorPosition()
        {
            // Unstacked, the circles sit at the footprint centre as a local offset, so 3 by 2
            // gives 1.5 and 1.0 cells. Stacked, they go to the StackBase centre cell in world
            // space. The minimum circle copies the main circle's position in both cases.
            if (StackBase == null)
            {
                RadiusIndicator.gameObject.transform.localPosition = World.GetInstance().GridToWorldOffset(
                    EntityDefinition.Width / 2.0f, EntityDefinition.Height / 2.0f);
                if (MinRadiusIndicator != null)
                {
                    MinRadiusIndicator.gameObject.transform.localPosition =RadiusIndicator.gameObject.transform.localPosition;
                }
            }
            else
            {
                RadiusIndicator.gameObject.transform.position = World.GetInstance().GridToWorldPosition(
                    StackBase.EntityState.CenterCell.x, StackBase.EntityState.CenterCell.y);
                if (MinRadiusIndicator != null)
                {
                    MinRadiusIndicator.gameObject.transform.position = RadiusIndicator.gameObject.transform.position;
                }
            }
        }

        public void HideRangeIndicators()
        {
            // Deactivates both circle objects without changing the mode or the range flags.
            RadiusIndicator.gameObject.SetActive(false);
            if (MinRadiusIndicator != null)
            {
                MinRadiusIndicator.gameObject.SetActive(false);
            }
        }

        public override void Hide()
        {
            base.Hide();
            AdditionalVisualsContainer.SetActive(false);
        }

        public override void Show()
        {
            base.Show();

            AdditionalVisualsContainer.SetActive(true);
            // Showing the building restores the extra visuals but leaves both circles inactive.
            RadiusIndicator.gameObject.SetActive(false);
            if (MinRadiusIndicator != null)
            {
                MinRadiusIndicator.gameObject.SetActive(false);
            }
        }

        public void SetForArmedBuilding()
        {
            // Uses the attack ranges whatever RangeIndicatesAttraction holds, tints the main
            // circle ARMED_COLOR and re-centres both circles.
            RadiusIndicator.SetTint(RangeIndicator.ARMED_COLOR);
            RadiusIndicator.SetRadius(EntityState.MaxRange, 1.0f);
            if (MinRadiusIndicator != null)
            {
                MinRadiusIndicator.SetRadius(EntityState.MinRange, 1.0f);
                MinRadiusIndicator.SetTint(RangeIndicator.MIN_RANGE_COLOR);
            }
            UpdateIndicatorPosition();
        }


        //
        // nested types
        //
        public enum Mode
        {
            Manual,
            NearestEnemyAttraction,
            NearestEnemyTarget,
            NearestAllyFire,
        }
    }
}
