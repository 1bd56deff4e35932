using UnityEngine;

using TorviVia;

/// <summary>
/// Component to reload the player's main weapon
/// </summary>
public class ScriptReloadMainWeaponComponent : ScriptComponent
{
    public ScriptReloadMainWeaponComponent(ScriptArguments args) : base(args)
    {
    }

    public override void Start()
    {
        // The top of the bunker stack is taken as the main weapon; with an empty stack nothing is
        // reloaded but the step still completes.
        BuildingBase mainWeapon = World.Instance.Bunker.StackTop;
        if (null != mainWeapon)
        {
            mainWeapon.EntityState.BurstsAvailable = mainWeapon.EntityDefinition.BurstCapacity;
        }
        Complete = true;        // done (we don't need to wait)
    }
}
