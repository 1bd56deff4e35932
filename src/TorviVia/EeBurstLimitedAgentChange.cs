/*
 * Swaps one of the host's agents for a temporary one during a set number of attack bursts,
 * optionally after letting some bursts pass first. A burst ends on an Update where the host is not
 * attacking but was on the previous one. Each constructor overload picks the agent slot by its
 * enum type and records the slot's current agent id for restoring, the temporary id, a projectile
 * override and a delay count. Update first counts down the delay bursts, then sets the override
 * and the temporary agent, then counts down the active bursts and returns false when they run out.
 * Dispose clears the override and restores the recorded agent.
 */
using UnityEngine;

namespace TorviVia
{
    public class EeBurstLimitedAgentChange : EntityEffectBase
    {
        /// <summary>
        /// Agent slot that ApplyAgent switches; fixed by which constructor overload ran.
        /// </summary>
        private AgentType mAgentType;
        /// <summary>
        /// Slot's agent id at construction, put back in Dispose even if the temporary agent was
        /// never applied.
        /// </summary>
        private int mPreviousAgentId;
        private int mTemporaryAgentId;
        private int mBurstCount;
        /// <summary>
        /// Starts true, so the first Update where the host is not attacking counts as the end of a
        /// burst even if it never attacked.
        /// </summary>
        private bool mWasAttackingLastFrame = true;
        private string mProjectileOverride = string.Empty;

        /// <summary>
        /// Set once the temporary agent is applied; from then on burst ends count against
        /// mBurstCount instead of mDelayBurstCount.
        /// </summary>
        private bool mEffectActiveFlag = false;
        private int mDelayBurstCount = 0;

        /// <summary>
        /// Overloads differ only in the agent enum; the id is stored as an int and cast back in
        /// ApplyAgent.
        /// </summary>
        public EeBurstLimitedAgentChange(EntityState hostState, int numBursts, StrategyAgent temporaryAgent, string projectileOverride = "", int numDelayBursts = 0)
            : base(hostState, EntityEffectType.AgentChange, -1.0f)
        {
            mBurstCount = numBursts;

            mAgentType = AgentType.AGENT_STRATEGY;
            mPreviousAgentId = hostState.AgentStrategy.CurrentAgentID;
            mTemporaryAgentId = (int)temporaryAgent;
            mProjectileOverride = projectileOverride;

            // Negative delay counts are clamped to zero, meaning the agent is applied at the first
            // burst end.
            mDelayBurstCount = Mathf.Max(0, numDelayBursts);
        }

        public EeBurstLimitedAgentChange(EntityState hostState, int numBursts, NavigationAgent temporaryAgent, string projectileOverride = "", int numDelayBursts = 0)
            : base(hostState, EntityEffectType.AgentChange, -1.0f)
        {
            mBurstCount = numBursts;

            mAgentType = AgentType.AGENT_NAVIGATION;
            mPreviousAgentId = hostState.AgentNavigation.CurrentAgentID;
            mTemporaryAgentId = (int)temporaryAgent;
            mProjectileOverride = projectileOverride;

            mDelayBurstCount = Mathf.Max(0, numDelayBursts);
        }

        public EeBurstLimitedAgentChange(EntityState hostState, int numBursts, CollisionAgent temporaryAgent, string projectileOverride = "", int numDelayBursts = 0)
            : base(hostState, EntityEffectType.AgentChange, -1.0f)
        {
            mBurstCount = numBursts;

            mAgentType = AgentType.AGENT_COLLISION;
            mPreviousAgentId = hostState.AgentCollision.CurrentAgentID;
            mTemporaryAgentId = (int)temporaryAgent;
            mProjectileOverride = projectileOverride;

            mDelayBurstCount = Mathf.Max(0, numDelayBursts);
        }

        public EeBurstLimitedAgentChange(EntityState hostState, int numBursts, DestinationAgent temporaryAgent, string projectileOverride = "", int numDelayBursts = 0)
            : base(hostState, EntityEffectType.AgentChange, -1.0f)
        {
            mBurstCount = numBursts;

            mAgentType = AgentType.AGENT_DESTINATION;
            mPreviousAgentId = hostState.AgentDestination.CurrentAgentID;
            mTemporaryAgentId = (int)temporaryAgent;
            mProjectileOverride = projectileOverride;

            mDelayBurstCount = Mathf.Max(0, numDelayBursts);
        }

        public EeBurstLimitedAgentChange(EntityState hostState, int numBursts, TargetAgent temporaryAgent, string projectileOverride = "", int numDelayBursts = 0)
            : base(hostState, EntityEffectType.AgentChange, -1.0f)
        {
            mBurstCount = numBursts;

            mAgentType = AgentType.AGENT_TARGET;
            mPreviousAgentId = hostState.AgentTarget.CurrentAgentID;
            mTemporaryAgentId = (int)temporaryAgent;
            mProjectileOverride = projectileOverride;
            
            mDelayBurstCount = Mathf.Max(0, numDelayBursts);
        }

        public EeBurstLimitedAgentChange(EntityState hostState, int numBursts, MoveAgent temporaryAgent, string projectileOverride = "", int numDelayBursts = 0)
            : base(hostState, EntityEffectType.AgentChange, -1.0f)
        {
            mBurstCount = numBursts;

            mAgentType = AgentType.AGENT_MOVE;
            mPreviousAgentId = hostState.AgentMove.CurrentAgentID;
            mTemporaryAgentId = (int)temporaryAgent;
            mProjectileOverride = projectileOverride;

            mDelayBurstCount = Mathf.Max(0, numDelayBursts);
        }

        public EeBurstLimitedAgentChange(EntityState hostState, int numBursts, AttackAgent temporaryAgent, string projectileOverride = "", int numDelayBursts = 0)
            : base(hostState, EntityEffectType.AgentChange, -1.0f)
        {
            mBurstCount = numBursts;

            mAgentType = AgentType.AGENT_ATTACK;
            mPreviousAgentId = hostState.AgentAttack.CurrentAgentID;
            mTemporaryAgentId = (int)temporaryAgent;
            mProjectileOverride = projectileOverride;

            mDelayBurstCount = Mathf.Max(0, numDelayBursts);
        }

        public EeBurstLimitedAgentChange(EntityState hostState, int numBursts, ConstructionAgent temporaryAgent, string projectileOverride = "", int numDelayBursts = 0)
            : base(hostState, EntityEffectType.AgentChange, -1.0f)
        {
            mBurstCount = numBursts;

            mAgentType = AgentType.AGENT_CONSTRUCTION;
            mPreviousAgentId = hostState.AgentConstruction.CurrentAgentID;
            mTemporaryAgentId = (int)temporaryAgent;
            mProjectileOverride = projectileOverride;

            mDelayBurstCount = Mathf.Max(0, numDelayBursts);
        }

        public override bool Update(float deltaTime)
        {
            bool alive = base.Update(deltaTime);
            if (alive)
            {
                // Burst ends are only counted on frames where the host is not attacking and was
                // attacking on the previous frame.
                if (mHostState.Attacking == false)
                {
                    if (mEffectActiveFlag)
                    {
                        if (mWasAttackingLastFrame)
                        {
                            // With numBursts 2 the effect ends at the second burst end after
                            // activation; numBursts 0 or less still lets one burst run, since the
                            // check follows the decrement.
                            mBurstCount--;
                            if (mBurstCount <= 0)
                            {
                                alive = false;
                            }
                        }
                    }
                    else
                    {
                        if (mWasAttackingLastFrame)
                        {
                            // With numDelayBursts 1, the first burst end only uses up the delay
                            // and the second applies the override and agent.
                            if (mDelayBurstCount > 0)
                                mDelayBurstCount--;
                            else
                            {
                                mHostState.SetProjectileOverride(mProjectileOverride);
                                ApplyAgent(mTemporaryAgentId);
                                mEffectActiveFlag = true;
                            }

                            mWasAttackingLastFrame = false;
                        }
                    }
                }

                // Stored every live frame, so a new burst can only end after the host attacks
                // again.
                mWasAttackingLastFrame = mHostState.Attacking;
            }

            return alive;
        }

        /// <summary>
        /// Casts the stored id back to the enum of the recorded slot; an unlisted AgentType changes
        /// nothing.
        /// </summary>
        private void ApplyAgent(int agentId)
        {
            switch (mAgentType)
            {
                case AgentType.AGENT_STRATEGY:
                    mHostState.ChangeAgent((StrategyAgent)agentId);
                    break;
                case AgentType.AGENT_NAVIGATION:
                    mHostState.ChangeAgent((NavigationAgent)agentId);
                    break;
                case AgentType.AGENT_COLLISION:
                    mHostState.ChangeAgent((CollisionAgent)agentId);
                    break;
                case AgentType.AGENT_DESTINATION:
                    mHostState.ChangeAgent((DestinationAgent)agentId);
                    break;
                case AgentType.AGENT_TARGET:
                    mHostState.ChangeAgent((TargetAgent)agentId);
                    break;
                case AgentType.AGENT_MOVE:
                    mHostState.ChangeAgent((MoveAgent)agentId);
                    break;
                case AgentType.AGENT_ATTACK:
                    mHostState.ChangeAgent((AttackAgent)agentId);
                    break;
                case AgentType.AGENT_CONSTRUCTION:
                    mHostState.ChangeAgent((ConstructionAgent)agentId);
                    break;
            }
        }

        /// <summary>
        /// Override is cleared and the previous agent restored whether or not the swap happened.
        /// </summary>
        public override void Dispose()
        {
            mHostState.ClearProjectileOverride();
            ApplyAgent(mPreviousAgentId);

            base.Dispose();
        }
    }
}
