/// <summary>
/// Enter caches the attacker troop collection from the world. In Update, the branch for a
/// helicopter unit sets the destination to the helicopter's cell. Boarding requires that the entity
/// has arrived, that the helicopter's altitude is below the "Max Pickup Altitude" tuning value
/// (default 0), and that there is free capacity for the entity's housing space. Boarding adds that
/// space to the carried count, removes the unit from the cached troops, and deactivates it.
/// </summary>
public class DestinationHelicopter : DestinationBase
{
    #region Data Members
    HumanTroops mAttackerTroops;
    #endregion

    #region Methods
    public override void Enter(EntityBase entity, float deltatime)
    {
        mAttackerTroops = World.GetInstance().AttackerTroops;
    }
    
    public override void Update(EntityBase entity, float deltatime)
    {
        UnitBase unitHelicopter = null;
        if (unitHelicopter != null)
        {
            entity.EntityState.CurrentDestinationCell = unitHelicopter.EntityState.CurrentCell;
            if (entity.EntityState.AtDestination() && 
                unitHelicopter.EntityState.Altitude < TuningVariables.Instance().GetVariableAsFloat("Max Pickup Altitude", 0f) &&
                unitHelicopter.EntityDefinition.UnitCapacity - unitHelicopter.EntityState.UnitsCarried >= entity.EntityDefinition.HousingSpace)
            {
                // pick up the unit
                unitHelicopter.EntityState.UnitsCarried += entity.EntityDefinition.HousingSpace;
                mAttackerTroops.RemoveUnit((UnitBase)entity);
                entity.gameObject.SetActive(false);
                entity.EntityState.Active = false;
            }
        }
    }
    #endregion
}
