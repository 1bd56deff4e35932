/// <summary>
/// Runs only the base MoveBase update and moves nothing on its own.
/// </summary>
public class MoveNull : MoveBase
{
    public MoveNull()
	{
	}

    public override void Update(EntityBase entity, float deltatime)
    {        
        base.Update(entity, deltatime);
    }
}
