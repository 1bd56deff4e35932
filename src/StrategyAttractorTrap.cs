using UnityEngine;

/// <summary>
/// Trap strategy that keeps the entity from drawing aggro until it is stocked, built and a horde
/// unit not immune to it comes within MaxAggroRadius.
/// </summary>
public class StrategyAttractorTrap : StrategyBase {

	protected World mWorld;
	private RestockBuildingBase mBuildingStocker;

	/// <summary>
	/// Staggered by entity ID, so with a period of 7 each trap scans once every 7 frames and traps
	/// spread their scans over different frames.
	/// </summary>
	private static int  ACTIVATION_CHECK_PERIOD_FRAMES					= 7;

  public StrategyAttractorTrap() { }

	#region StrategyBase implementation

	/// <summary>
	/// Aggro starts disabled here; it is only turned on by OnEnemyEnteredAttractionRadius or Exit.
	/// </summary>
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);

    mWorld = World.GetInstance();

		if(mBuildingStocker == null) {
			mBuildingStocker = GameObject.Find("RestockBuilding").GetComponent<RestockBuildingBase>();
		}

		// The stealthed entities don't attract immediately, and don't attract unless stocked.
		entity.EntityState.IsAggroEnabled = false;
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);

		if(entity.EntityState.IsStocked 
		&& entity.EntityState.IsConstructionComplete) {
			// While stocked and built, aggro that is already on is switched off again for traps
			// with a primary load cost, so a restocked attractor goes back to waiting.
			if(entity.EntityState.IsAggroEnabled) {
				if(entity.EntityDefinition.LoadCost.PrimaryResourceCount > 0) {
					entity.EntityState.IsAggroEnabled = false;
				}
			}
			else {
				if(IsActivationFrame(entity.EntityState)) {
					// Give enemies time to wander into the attraction radius before activating, to prevent humans being attracted
					// when they're just walking past. 
					System.Collections.Generic.List<UnitBase> enemies = mWorld.FindActiveUnitsInRange(entity.EntityState.CenterCell, entity.EntityDefinition.MaxAggroRadius, UnitCategory.Horde, true);
					// One non-immune enemy is enough; the loop stops after the first trigger so
					// the trap is unstocked once per activation.
					foreach(UnitBase enemy in enemies) {
						if(!enemy.EntityDefinition.IsImmuneToAggroFrom(entity)) {
							OnEnemyEnteredAttractionRadius(entity);
							break;
						}
					}
				}
			}
		}
	}

	#endregion
	
	/// <summary>
	/// Traps with no primary load cost never unstock and play no spawn sound, but still enable
	/// aggro.
	/// </summary>
	protected virtual void OnEnemyEnteredAttractionRadius(EntityBase entity) {
		// Unstock ourselves 
		if(entity.EntityDefinition.LoadCost.PrimaryResourceCount > 0) {
			SundownAudioManager.Instance.PlayUnitSpawnSfx(entity);
			mBuildingStocker.UnstockBuilding(entity);
		}
        entity.EntityState.IsAggroEnabled = true;
    }

	/// <summary>
	/// True when (FrameCount + ID) is a multiple of the period; for example, ID 3 with period 7
	/// fires on frames 4, 11, 18.
	/// </summary>
	protected bool IsActivationFrame(EntityState state) {
		if( ( World.FrameCount + state.Parent.ID ) % ACTIVATION_CHECK_PERIOD_FRAMES == 0 ) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Leaving the strategy always restores aggro, so the entity does not stay unattractive under
	/// another strategy.
	/// </summary>
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);

		entity.EntityState.IsAggroEnabled = true;
	}
}
