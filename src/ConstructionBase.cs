/// <summary>
/// Common base for construction agents; it adds nothing to AgentBase.
/// </summary>
public abstract class ConstructionBase : AgentBase
{
}
