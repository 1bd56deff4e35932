/// <summary>
/// Enrage and Becalm return false when a strategy does not handle the mode change; overrides return
/// true.
/// </summary>
public class StrategyBase : AgentBase
{
    virtual public bool Enrage(EntityBase entity)
    {
        return false;
    }

    virtual public bool Becalm(EntityBase entity)
    {
        return false;
    }
}
