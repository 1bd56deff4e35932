using TorviVia;

/// <summary>
/// Holds an entity's agents of one kind (the AI engine's shared row, indexed by agent id) and
/// which of them is current. ChangeAgent only requests a change; the switch (Exit of the old
/// agent, Enter of the new one) happens at the next Update, so an agent may request changes from
/// inside its own Enter or Update. Asking for the agent that is already current changes nothing.
/// </summary>
public class AgentManager
{
    private const int NO_AGENT = -1;

    private AgentBase[] mAgents;
    private AgentBase mCurrentAgent;
    private int mCurrentAgentID = NO_AGENT;
    private int mNextAgentID = NO_AGENT;
    private int mPreviousAgentID = NO_AGENT;

    public AgentManager(AgentBase[] agents)
    {
        mAgents = agents;
    }

    /// <summary>
    /// Null until the first Update after the first ChangeAgent.
    /// </summary>
    public AgentBase CurrentAgent
    {
        get { return mCurrentAgent; }
    }

    /// <summary>
    /// -1 while no agent has been entered yet.
    /// </summary>
    public int CurrentAgentID
    {
        get { return mCurrentAgentID; }
    }

    /// <summary>
    /// The agent that the next Update switches to; equals CurrentAgentID when no change is pending.
    /// </summary>
    public int NextAgentID
    {
        get { return mNextAgentID; }
    }

    public void ChangeAgent(int agentid)
    {
        mNextAgentID = agentid;
    }

    /// <summary>
    /// Requests the agent that was current before the last switch. Without one nothing changes.
    /// </summary>
    public void ChangeToPreviousAgent()
    {
        if (mPreviousAgentID != NO_AGENT)
        {
            mNextAgentID = mPreviousAgentID;
        }
    }

    /// <summary>
    /// Restarts the current agent: it exits and enters again, so it drops what it kept.
    /// </summary>
    public void ResetAgent(EntityBase entity)
    {
        if (mCurrentAgent != null)
        {
            mCurrentAgent.Exit(entity, 0.0f);
            mCurrentAgent.Enter(entity, 0.0f);
        }
    }

    /// <summary>
    /// Applies a pending change, then updates the current agent.
    /// </summary>
    public void Update(EntityBase entity, float deltatime)
    {
        if (mNextAgentID != mCurrentAgentID)
        {
            if (mCurrentAgent != null)
            {
                mCurrentAgent.Exit(entity, deltatime);
                mPreviousAgentID = mCurrentAgentID;
            }

            mCurrentAgentID = mNextAgentID;
            mCurrentAgent = mAgents[mCurrentAgentID];

            if (mCurrentAgent != null)
            {
                mCurrentAgent.Enter(entity, deltatime);
            }
        }

        if (mCurrentAgent != null)
        {
            mCurrentAgent.Update(entity, deltatime);
        }
    }

    public void OnKilled(EntityBase entity, EffectSource killer)
    {
        if (mCurrentAgent != null)
        {
            mCurrentAgent.OnKilled(entity, killer);
        }
    }

    /// <summary>
    /// The entity is going away: the current agent exits and none is current afterwards.
    /// </summary>
    public void OnDestroy(EntityBase entity)
    {
        if (mCurrentAgent != null)
        {
            mCurrentAgent.Exit(entity, 0.0f);
        }

        mCurrentAgent = null;
        mCurrentAgentID = NO_AGENT;
        mNextAgentID = NO_AGENT;
    }
}
