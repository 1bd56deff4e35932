using TorviVia;

/// <summary>
/// One behaviour of one agent kind (strategy, target, destination, navigation, collision, move,
/// attack or construction). A single instance is shared by every entity, so per-entity data lives
/// in the entity's state, not here. The base does nothing; derived agents override what they need.
/// </summary>
public class AgentBase
{
    /// <summary>
    /// Called once when an entity's manager switches to this agent.
    /// </summary>
    public virtual void Enter(EntityBase entity, float deltatime)
    {
    }

    /// <summary>
    /// Called once when an entity's manager switches away from this agent, or the entity goes.
    /// </summary>
    public virtual void Exit(EntityBase entity, float deltatime)
    {
    }

    /// <summary>
    /// Called every frame while this agent is the entity's current one.
    /// </summary>
    public virtual void Update(EntityBase entity, float deltatime)
    {
    }

    /// <summary>
    /// Called when the entity dies while this agent is current.
    /// </summary>
    public virtual void OnKilled(EntityBase entity, EffectSource killer)
    {
    }
}
