/*
 * Swaps one of the host's agents for a temporary one for a duration, and puts the previous agent
 * back when disposed. Each of the eight constructors handles one agent kind: it records the kind,
 * reads the host's current agent id for that kind, then switches the host to the temporary agent.
 * Dispose uses the recorded kind to choose which enum the saved id is cast back to before
 * restoring it.
 */
namespace TorviVia
{
	public class EeTimedAgentChange : EntityEffectBase
	{
		/// <summary>
		/// Selects the restore branch in Dispose, so it must match the agent kind whose id was
		/// saved.
		/// </summary>
		private AgentType mAgentType;
		/// <summary>
		/// Held as an int so one field serves every agent enum; it is cast back to the enum of the
		/// recorded kind.
		/// </summary>
		private int mPreviousAgentId;
		
		public EeTimedAgentChange(EntityState hostState, float duration, StrategyAgent temporaryAgent)
			: base(hostState, EntityEffectType.AgentChange, duration)
		{
			mAgentType = AgentType.AGENT_STRATEGY;
			// The current id is read before ChangeAgent; otherwise the temporary agent would be
			// the one restored.
			mPreviousAgentId = (int)hostState.AgentStrategy.CurrentAgentID;
			hostState.ChangeAgent(temporaryAgent);
		}
		
		public EeTimedAgentChange(EntityState hostState, float duration, NavigationAgent temporaryAgent)
			: base(hostState, EntityEffectType.AgentChange, duration)
		{
			mAgentType = AgentType.AGENT_NAVIGATION;
			mPreviousAgentId = (int)hostState.AgentNavigation.CurrentAgentID;
			hostState.ChangeAgent(temporaryAgent);
		}
		
		public EeTimedAgentChange(EntityState hostState, float duration, CollisionAgent temporaryAgent)
			: base(hostState, EntityEffectType.AgentChange, duration)
		{
			mAgentType = AgentType.AGENT_COLLISION;
			mPreviousAgentId = (int)hostState.AgentCollision.CurrentAgentID;
			hostState.ChangeAgent(temporaryAgent);
		}
		
		public EeTimedAgentChange(EntityState hostState, float duration, DestinationAgent temporaryAgent)
			: base(hostState, EntityEffectType.AgentChange, duration)
		{
			mAgentType = AgentType.AGENT_DESTINATION;
			mPreviousAgentId = (int)hostState.AgentDestination.CurrentAgentID;
			hostState.ChangeAgent(temporaryAgent);
		}
		
		public EeTimedAgentChange(EntityState hostState, float duration, TargetAgent temporaryAgent)
			: base(hostState, EntityEffectType.AgentChange, duration)
		{
			mAgentType = AgentType.AGENT_TARGET;
			mPreviousAgentId = (int)hostState.AgentTarget.CurrentAgentID;
			hostState.ChangeAgent(temporaryAgent);
		}
		
		public EeTimedAgentChange(EntityState hostState, float duration, MoveAgent temporaryAgent)
			: base(hostState, EntityEffectType.AgentChange, duration)
		{
			mAgentType = AgentType.AGENT_MOVE;
			mPreviousAgentId = (int)hostState.AgentMove.CurrentAgentID;
			hostState.ChangeAgent(temporaryAgent);
		}
		
		public EeTimedAgentChange(EntityState hostState, float duration, AttackAgent temporaryAgent)
			: base(hostState, EntityEffectType.AgentChange, duration)
		{
			mAgentType = AgentType.AGENT_ATTACK;
			mPreviousAgentId = (int)hostState.AgentAttack.CurrentAgentID;
			hostState.ChangeAgent(temporaryAgent);
		}
		
		public EeTimedAgentChange(EntityState hostState, float duration, ConstructionAgent temporaryAgent)
			: base(hostState, EntityEffectType.AgentChange, duration)
		{
			mAgentType = AgentType.AGENT_CONSTRUCTION;
			mPreviousAgentId = (int)hostState.AgentConstruction.CurrentAgentID;
			hostState.ChangeAgent(temporaryAgent);
		}
		
		#region EntityEffectBase overrides
		
		public override void Dispose()
		{
			// Restoring before base.Dispose means handlers of the disposed event already see the
			// host on its previous agent.
			switch (mAgentType)
			{
				case AgentType.AGENT_STRATEGY:
					mHostState.ChangeAgent((StrategyAgent)mPreviousAgentId);
					break;
				case AgentType.AGENT_NAVIGATION:
					mHostState.ChangeAgent((NavigationAgent)mPreviousAgentId);
					break;
				case AgentType.AGENT_COLLISION:
					mHostState.ChangeAgent((CollisionAgent)mPreviousAgentId);
					break;
				case AgentType.AGENT_DESTINATION:
					mHostState.ChangeAgent((DestinationAgent)mPreviousAgentId);
					break;
				case AgentType.AGENT_TARGET:
					mHostState.ChangeAgent((TargetAgent)mPreviousAgentId);
					break;
				case AgentType.AGENT_MOVE:
					mHostState.ChangeAgent((MoveAgent)mPreviousAgentId);
					break;
				case AgentType.AGENT_ATTACK:
					mHostState.ChangeAgent((AttackAgent)mPreviousAgentId);
					break;
				case AgentType.AGENT_CONSTRUCTION:
					mHostState.ChangeAgent((ConstructionAgent)mPreviousAgentId);
					break;
				// Every constructor sets one of the eight handled kinds, so no shown path reaches
				// this branch.
				default:
					break;
			}
			base.Dispose();
		}
		
		#endregion
	}
}
