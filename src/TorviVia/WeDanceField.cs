/*
 * Runs a timed field around a grid cell. Every quarter second it gives each non-air horde unit
 * within the radius a short dance effect that can be refreshed, but only when the horde's team is
 * among the affected teams. Initialize must run first, because it sets the world, position, radius
 * and duration that activation and Update rely on. OnActivated starts the clock and spawns the
 * music particles. Update ticks until the field duration passes and then asks the world's effect
 * manager to remove the field. Dispose tears down the particles, the disco building's bar and the
 * move subscription. When a disco building is given, the field follows it when it moves and drives
 * its duration bar.
 */
using UnityEngine;

namespace TorviVia
{
    public class WeDanceField : WorldEffectBase
    {
        private World mWorld;
        private bool mEnabled;
        
        private float mTimer;
        private int mTickCounter;
        private static float EFFECT_REAPPLY_PERIOD = 0.25f;
        private static float EFFECT_DURATION = 0.4f;
        
        public static string DANCE_SOURCE_ID = "wedf";
        
        private GameObject mDanceMusicParticles;

        private float mRadiusSquared;
        private float mFieldDuration;
        private EntityTeam mAffectedTeams;
        private DiscoBuilding mDiscoBuilding;

        public void Initialize(World world, Vector2 gridPosition, float radius, float fieldDuration, EntityTeam affectedTeams, DiscoBuilding discoBuilding = null)
        {
            mWorld = world;
            gameObject.transform.localPosition = mWorld.GridToWorldPosition(gridPosition);
            mGridPosition = gridPosition;
            // Stored squared so range tests can compare squared distances without a square root; a
            // radius of 3 is stored as 9.
            mRadiusSquared = radius * radius;
            mFieldDuration = fieldDuration;
            mAffectedTeams = affectedTeams;
            mDiscoBuilding = discoBuilding;

            if (mDiscoBuilding != null)
            {
                // Starts the bar at 1 out of 1 until the first running Update replaces this with
                // the elapsed time against the field duration.
                mDiscoBuilding.EffectDurationBar.UpdateDisplay(string.Empty, 1f, 1f);
                // Removed again in Dispose; while subscribed, every move of the building calls
                // back into this field.
                mDiscoBuilding.BuildingMoved += OnDiscoBuildingMoved;
            }
        }

        // Behaviour start
        protected override void OnActivated()
        {
            ResetTimer();
            mEnabled = true;
            mDanceMusicParticles = mWorld.VFX.CreateDanceMusicParticles();
            mDanceMusicParticles.transform.localPosition = gameObject.transform.localPosition;
            mDanceMusicParticles.SetActive(true);
        }

        // Behaviour end
        protected override void OnDeactivated()
        {
            mEnabled = false;
            
            if (mDanceMusicParticles != null)
            {
                Destroy(mDanceMusicParticles);
            }
        }
        
        public override void Update()
        {
            base.Update();
            
            if (mEnabled)
            {
                mTimer += World.DeltaTime;
                
                if (mTimer > mFieldDuration)
                {
                    mEnabled = false;
                    mWorld.WorldEffectManager.RemoveEffect(this);
                }
                else
                {
                    // Counts whole reapply periods elapsed. mTickCounter starts at 0, so the first
                    // pass runs once the timer reaches 0.25, then at 0.5, 0.75 and so on, and a
                    // long frame that spans several periods still triggers only one pass.
                    int tickCount = Mathf.FloorToInt(mTimer / EFFECT_REAPPLY_PERIOD);
                    if (tickCount > mTickCounter)
                    {
                        mTickCounter = tickCount;
                        ApplyEffectsToAllInRange();
                    }
                    if (mDiscoBuilding != null)
                    {
                        // While the field runs, the bar is shown and refreshed every frame at the
                        // building's current transform position.
                        mDiscoBuilding.EffectDurationBar.Show();
                        mDiscoBuilding.EffectDurationBar.UpdateDisplay(string.Empty,
                            mTimer, mFieldDuration);
                        mDiscoBuilding.EffectDurationBar.UpdatePosition(mDiscoBuilding.transform.position.x,
                                                                        mDiscoBuilding.transform.position.y);
                    }
                }
            }
            else if (mDiscoBuilding != null && mDiscoBuilding.EffectDurationBar != null)
            {
                // Once the field is disabled, the bar is hidden on every Update.
                mDiscoBuilding.EffectDurationBar.Hide();
            }
        }

        private void OnDiscoBuildingMoved(float xCoord, float yCoord)
        {
            // The coordinates passed in are ignored; the field recentres on the building's centre
            // cell.
            SetGridPosition(mDiscoBuilding.EntityState.CenterCell);
        }

        public override void SetGridPosition(Vector2 newPosition)
        {
            mGridPosition = newPosition;
            gameObject.transform.localPosition = mWorld.GridToWorldPosition(mGridPosition);
            if (mDanceMusicParticles != null)
            {
                mDanceMusicParticles.transform.localPosition = gameObject.transform.localPosition;
            }
        }

        // Cleanup
        public override void Dispose()
        {
            if (mDanceMusicParticles != null)
            {
                mDanceMusicParticles.SetActive(false);
                Destroy(mDanceMusicParticles);
            }

            if (mDiscoBuilding != null)
            {
                if (mDiscoBuilding.EffectDurationBar != null)
                {
                    mDiscoBuilding.EffectDurationBar.Hide();
                }
                mDiscoBuilding.BuildingMoved -= OnDiscoBuildingMoved;
            }
            
            mEnabled = false;
            base.Dispose();
        }
        
        private void ApplyEffectsToAllInRange()
        {
            // A bitwise test of team flags: only horde units are considered, and only when the
            // horde's team shares a flag with mAffectedTeams.
            if ((mWorld.Horde.Team & mAffectedTeams) != 0)
            {
                foreach (UnitBase unit in mWorld.Horde.Units)
                {
                    // Dancing does not affect air
                    if (unit.IsOfType(EntityType.Air))
                    {
                        continue;
                    }

                    ApplyEffectsIfInRange(unit);
                }
            }
        }
        
        private void ApplyEffectsIfInRange(UnitBase unit)
        {
            float distanceSquared = (unit.EntityState.CurrentCell - mGridPosition).sqrMagnitude;
            if (distanceSquared <= mRadiusSquared)
            {
                EntityEffectManager entityEffectManager = unit.EntityState.EntityEffectManager;
                // EFFECT_DURATION of 0.4 outlasts the 0.25 reapply period, so a unit that stays in
                // range keeps the effect without gaps and loses it about 0.4 seconds after its
                // last refresh.
                entityEffectManager.ApplyOrRefreshEndancedEffect(DANCE_SOURCE_ID, EFFECT_DURATION);
            }
        }
        
        private void ResetTimer()
        {
            mTimer = 0.0f;
            mTickCounter = 0;
        }
    }
}
