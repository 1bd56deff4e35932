/*
 * Ties a defensive trap's auto-attack to its stock: auto-attack is on only while the trap is
 * stocked and fully built, and a trap whose load costs primary resources unstocks itself through
 * the RestockBuilding component once it is seen attacking.
 */
using UnityEngine;

public class StrategyDefenseTrap : StrategyBase {

	private RestockBuildingBase mBuildingStocker;

  public StrategyDefenseTrap() { }

	#region StrategyBase implementation

	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);

    if (mBuildingStocker == null)
    {
      // Cached on the strategy instance, so the scene search runs only on the first Enter.
      mBuildingStocker = GameObject.Find("RestockBuilding").GetComponent<RestockBuildingBase>();
    }

    if (!entity.EntityState.IsStocked)
    {
      // Will only attack if stocked.
      entity.EntityState.AutoAttackEnabled = false;
    }
  }
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);

    if (entity.EntityState.IsStocked 
		&& entity.EntityState.IsConstructionComplete) {
			// A trap with a primary load cost of 0 never takes this branch, so it keeps
			// auto-attacking as long as it stays stocked and built.
			if(entity.EntityState.Attacking
			&& entity.EntityDefinition.LoadCost.PrimaryResourceCount > 0) {
				// Unstock ourselves 
				mBuildingStocker.UnstockBuilding(entity);

				// Will not auto-attack again.
				entity.EntityState.AutoAttackEnabled = false;
			}
			else {
				entity.EntityState.AutoAttackEnabled = true;
			}
		}
		else {
			// Unstocked or still under construction, so auto-attack stays off until both
			// conditions hold again.
			entity.EntityState.AutoAttackEnabled = false;
		}
	}

	#endregion
}
