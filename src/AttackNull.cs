/// <summary>
/// Overrides Update with an empty body, so no per-frame attack logic runs.
/// </summary>
public class AttackNull : AttackBase
{
    public override void Update(EntityBase entity, float deltatime)
    {
    }
}
