using UnityEngine;

/// <summary>
/// Trap strategy that removes the entity's traversal cost until it is stocked, built and a horde
/// unit enters MaxAggroRadius, then restores it.
/// </summary>
public class StrategyBlockadeTrap : StrategyBase {

	protected World mWorld;
	private RestockBuildingBase mBuildingStocker;

	
	/// <summary>
	/// Checked every third frame, offset by entity ID so blockades do not all scan together.
	/// </summary>
	private static int  ACTIVATION_CHECK_PERIOD_FRAMES					= 3;

  public StrategyBlockadeTrap() { }

	#region StrategyBase implementation

	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);

		mWorld = World.GetInstance();

		if(mBuildingStocker == null) {
			mBuildingStocker = GameObject.Find("RestockBuilding").GetComponent<RestockBuildingBase>();
		}

		// The stealthed entities don't attract immediately, and don't attract unless stocked.
		entity.EntityState.IsTraversalCostEnabled = false;
		// The navigation grid must be refreshed after any change to traversal cost, or pathing
		// keeps using the old cost.
		mWorld.NavigationGrid.RequestRefresh(entity, ChangeType.Modification);
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);

		if(entity.EntityState.IsStocked 
		&& entity.EntityState.IsConstructionComplete) {
			// If cost is on while stocked, it is switched off and the grid refreshed for traps with a
			// primary load cost; the radius scan only runs once the cost is already off.
			if(entity.EntityState.IsTraversalCostEnabled) {
				if(entity.EntityDefinition.LoadCost.PrimaryResourceCount > 0) {
					entity.EntityState.IsTraversalCostEnabled = false;
					mWorld.NavigationGrid.RequestRefresh(entity, ChangeType.Modification);
				}
			}
			else {
				if(IsActivationFrame(entity.EntityState)) {
					bool check = mWorld.HasActiveUnitsInRange(entity.EntityState.CenterCell, entity.EntityDefinition.MaxAggroRadius, UnitCategory.Horde, 
            true, EntityType.All, EntityType.None, TorviVia.EntityEffectType.None, false);
					if(check) {
						OnEnemyEnteredRadius(entity);
					}
				}
			}
		}
	}

	#endregion
	
	/// <summary>
	/// Unstocking happens only when the trap has a primary load cost; traversal cost is re-enabled
	/// and the grid refreshed either way.
	/// </summary>
	protected virtual void OnEnemyEnteredRadius(EntityBase entity) {
		// Unstock ourselves 
		if(entity.EntityDefinition.LoadCost.PrimaryResourceCount > 0) {
			mBuildingStocker.UnstockBuilding(entity);
		}

		entity.EntityState.IsTraversalCostEnabled = true;
		mWorld.NavigationGrid.RequestRefresh(entity, ChangeType.Modification);
	}

	protected bool IsActivationFrame(EntityState state) {
		if( ( World.FrameCount + state.Parent.ID ) % ACTIVATION_CHECK_PERIOD_FRAMES == 0 ) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Traversal cost is restored here without a grid refresh.
	/// </summary>
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);

		entity.EntityState.IsTraversalCostEnabled = true;
	}
}
