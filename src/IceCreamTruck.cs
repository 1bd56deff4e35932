/*
 * Truck unit whose aggro-radius indicator is visible only while it is alive with aggro enabled;
 * Start scales the indicator to twice the aggro radius.
 */
using UnityEngine;

public class IceCreamTruck : GasPoweredVehicle
{
    public GameObject RadiusIndicator;

    public void Start()
    {
        AdjustRadiusScale(EntityState.CurrentSpriteScale);
    }

    public override void UpdateEntity()
    {
        base.UpdateEntity();
        RadiusIndicator.SetActive(EntityState.IsAlive && EntityState.IsAggroEnabled);
    }

    private void AdjustRadiusScale(float entityScale)
    {
        float scaleMultiplier = EntityState.CurrentAggroRadius*2;
        RadiusIndicator.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier, 1.0f);
    }
}
