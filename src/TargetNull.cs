/*
 * Target behavior whose Update leaves the entity's target state untouched.
 */
using UnityEngine;

public class TargetNull : TargetBase
{
    public TargetNull() : base()
    {
    }

    public override void Update(EntityBase entity, float deltatime)
    {

    }
}
