/*
 * Clears the stocked flag of a completed building, then notifies subclasses through a virtual hook
 * and, if it is a BuildingBase, the building itself.
 */
using UnityEngine;

public class RestockBuildingBase : MonoBehaviour
{
    public void UnstockBuilding(EntityBase building)
    {
        if (building != null && building.EntityState.ConstructionState == ConstructionState.State_Complete &&
            building.EntityState.IsStocked)
        {
            building.EntityState.IsStocked = false;
            OnBuildingUnstocked(building);
            BuildingBase buildingBase = building as BuildingBase;
            if (buildingBase != null)
            {
                buildingBase.OnBuildingUnstocked();
            }
        }
    }

    protected virtual void OnBuildingUnstocked(EntityBase building)
    {

    }
}
