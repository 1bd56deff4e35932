/// <summary>
/// A destination agent whose Update does nothing; subclasses set destinations.
/// </summary>
public class DestinationBase : AgentBase
{
    public override void Update(EntityBase entity, float deltatime)
    {
    }
}
