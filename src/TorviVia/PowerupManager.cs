/*
 * Gives one gun entity at a time a powerup, which is an effect that swaps its attack agent for a
 * limited burst. GrantRandomPowerup makes a weighted choice among the definitions the gun's level
 * allows and passes it to GrantPowerup. GrantPowerup applies the effect under a source key of
 * "pow" plus the definition name and subscribes to that effect's disposal. On disposal,
 * OnGunEffectDisposed clears the current powerup and raises PowerupConsumed. Initialize must
 * supply the gun first; until then every grant does nothing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace TorviVia {
    public class PowerupManager {

        public event PowerupAcquiredEventHandler PowerupAcquired;
        public delegate void PowerupAcquiredEventHandler(EntityBase entity, PowerupDefinition type, Vector3 acquiredWorldPosition, EventArgs e);

        public event PowerupConsumedEventHandler PowerupConsumed;
        public delegate void PowerupConsumedEventHandler(EntityBase entity, EventArgs e);

        private const string SOURCE_PREFIX = "pow";

        private EntityBase mGun;
        private PowerupDefinition mCurrentPowerupDefinition;


        public PowerupManager() { }

        /// <summary>
        /// Binds the gun and forgets any cached powerup. Effects already on the gun are not removed
        /// here.
        /// </summary>
        public void Initialize(EntityBase gunToPowerUp) {
            this.mGun = gunToPowerUp;
            this.mCurrentPowerupDefinition = null;
        }

        /// <summary>
        /// Skips the grant when a powerup is active, unless stompExisting is set.
        /// </summary>
        public void GrantRandomPowerup(AIEngine aiEngine, Vector3 acquiredWorldPosition, bool stompExisting = false) {
            if (this.mGun != null) {
                if (stompExisting || !this.IsPowerupActive()) {

                    PowerupModel powerupModel = PowerupModel.Instance();
                    List<PowerupDefinition> possibles = new List<PowerupDefinition>(powerupModel.Definitions.Count);
                    float totalRep = 0;
                    foreach (PowerupDefinition definition in powerupModel.Definitions) {
                        // Definitions above the gun's level are left out, and so is any definition
                        // with a weight of 0 or less.
                        if (definition.ReqGunLevel <= this.mGun.EntityDefinition.Level) {
                            if (definition.Representation > 0) {
                                possibles.Add(definition);
                                totalRep += definition.Representation;
                            }
                        }
                    }
                    // This is a cumulative-weight pick. With weights 2, 3 and 5 (total 10) and a
                    // random value of 4, the running sum goes 2 and then 5, so the second
                    // definition is chosen. When nothing qualifies, the loop is empty and the
                    // default powerup is used.
                    float randValue = aiEngine.RandomRange(0, totalRep);
                    PowerupDefinition chosenPowerupDefinition = powerupModel.DefaultPowerup;
                    float runningRep = 0;
                    foreach (PowerupDefinition definition in possibles) {
                        runningRep += definition.Representation;
                        if (runningRep >= randValue) {
                            chosenPowerupDefinition = definition;
                            break;
                        }
                    }

                    this.GrantPowerup(chosenPowerupDefinition, acquiredWorldPosition, stompExisting);
                }
            }
        }

        public void GrantPowerup(PowerupDefinition definition, Vector3 acquiredWorldPosition, bool stompExisting = false) {
            if (this.mGun != null && definition != null) {
                if (stompExisting || !this.IsPowerupActive()) {

                    this.mCurrentPowerupDefinition = definition;

                    AttackAgent aa = BrainDefinition.ParseAttackAgent(definition.AttackAgentName);
                    // The source key is "pow" plus the definition name, which is what
                    // RemoveAllPowerups and IsPowerupActiveThorough look up later. The disposal
                    // hook is attached only when the effect manager returns an effect.
                    EeBurstLimitedAgentChange res = this.mGun.EntityState.EntityEffectManager.ApplyOrRefreshBurstLimitedAttackAgentChangeEffect(SOURCE_PREFIX + definition.Name, 1, aa, definition.ProjectileName);
                    if (res != null) {
                        res.OnDisposedEvent += new OnEntityEffectDisposed(this.OnGunEffectDisposed);
                    }
                    if (this.PowerupAcquired != null) { this.PowerupAcquired(this.mGun, definition, acquiredWorldPosition, EventArgs.Empty); }
                }
            }
        }

        public void GrantDefaultPowerup(Vector3 acquiredWorldPosition, bool stompExisting = false) {
            this.GrantPowerup(PowerupModel.Instance().DefaultPowerup, acquiredWorldPosition, stompExisting);
        }

        private void OnGunEffectDisposed(EntityEffectBase effect, EntityState hostState) {
            // Unsubscribing with a new delegate to the same method works, because delegate removal
            // compares the target and the method.
            effect.OnDisposedEvent -= new OnEntityEffectDisposed(this.OnGunEffectDisposed);
            this.mCurrentPowerupDefinition = null;
            if (this.PowerupConsumed != null) { this.PowerupConsumed(this.mGun, EventArgs.Empty); }
        }

        /// <summary>
        /// Because it removes the effect for every defined powerup, it does not need to know which
        /// one is active. It does nothing when no powerup is cached.
        /// </summary>
        public void RemoveAllPowerups() {
            if (this.mGun != null && this.mCurrentPowerupDefinition != null) {
                foreach (PowerupDefinition definition in PowerupModel.Instance().Definitions) {
                    this.mGun.EntityState.EntityEffectManager.RemoveEffect(SOURCE_PREFIX + definition.Name);
                }
                if (this.PowerupConsumed != null) { this.PowerupConsumed(this.mGun, EventArgs.Empty); }
                this.mCurrentPowerupDefinition = null;
            }
        }

        public bool IsPowerupActive() {
            return this.mCurrentPowerupDefinition != null;
        }

        /// <summary>
        /// Asks the gun's effect manager directly for any powerup source key, instead of trusting
        /// the cached definition that IsPowerupActive reads.
        /// </summary>
        public bool IsPowerupActiveThorough() {
            if (this.mGun != null) {
                foreach (PowerupDefinition definition in PowerupModel.Instance().Definitions) {
                    if (this.mGun.EntityState.EntityEffectManager.HasEffectFromSource(SOURCE_PREFIX + definition.Name)) {
                        return true;
                    }
                }
            }
            return false;
        }

        public PowerupDefinition CurrentPowerupDefinition {
            get { return this.mCurrentPowerupDefinition; }
        }

    }
}
