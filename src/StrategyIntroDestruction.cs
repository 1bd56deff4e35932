/*
 * Makes an entity rush the bunker entrance as an enraged zombie. Enter swaps in enraged target,
 * destination, navigation, collision and move agents and turns on its rage particles; Exit removes
 * the speed effect and turns the particles off again. Each Update crushes the entity if it stands
 * on a gate. It falls back to the docile strategy when the entity is outside the perimeter wall
 * and no gate is opening or passable. Otherwise it refreshes a speed effect whose multiplier
 * depends on whether the current target is a unit.
 */
using UnityEngine;
using TorviVia;

public class StrategyIntroDestruction : StrategyBase {
	private static string ENRAGED_EFFECT_SOURCE_ID = "rage";
	private static float ENRAGED_MULTIPLIER = 1f;
	private static float ENRAGED_LOS_MULTIPLIER = 1f;
	
	public StrategyIntroDestruction() {
		// These fields are static, so each construction reloads the tuning values for every
		// instance of this strategy.
		ENRAGED_MULTIPLIER = TuningVariables.Instance().GetVariableAsFloat("Enraged Zombie Speedup", 0f);
		ENRAGED_LOS_MULTIPLIER = TuningVariables.Instance().GetVariableAsFloat("Enraged Zombie Speedup LOS", 0f);
	}

	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		EntityState state = entity.EntityState;
		state.Home = World.Instance.Bunker;
		state.CurrentDestinationCell = state.Home.GetEntranceCell(entity);
		state.ChangeAgent(TargetAgent.TARGET_WHILEENRAGED);
		state.ChangeAgent(DestinationAgent.DESTINATION_ENRAGED);
		state.ChangeAgent(NavigationAgent.NAVIGATION_PATHFINDING_WALK);
		state.ChangeAgent(CollisionAgent.COLLISION_ENRAGEDZOMBIE);
		state.ChangeAgent(MoveAgent.MOVE_AGGRESSIVE);
		
		Transform particleEffect = entity.gameObject.transform.Find("ZombieEnragedParticles");
		if (particleEffect != null) {
			particleEffect.gameObject.SetActive(true);
		}
	}	
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);
		
		World world = World.GetInstance();
		EntityState state = entity.EntityState;
		
		// Flooring maps a fractional position such as (12.7, 4.2) to grid cell (12, 4) for the
		// gate lookup.
		int currentX = Mathf.FloorToInt(state.CurrentCell.x);
		int currentY = Mathf.FloorToInt(state.CurrentCell.y);
		
		// If we are on top of a gate, destroy that gate.
		if ((world.NavigationGrid.EntityTypeGrid.GridValue(currentX, currentY) & EntityType.Gate) != EntityType.None) { 
			BuildingBase gate = world.NavigationGrid.BuildingList.FindBuilding(currentX, currentY, EntityType.Gate, EntityType.None);
			// The gate is passed as the source of the kill.
			state.Kill(new EffectSource(gate), false);
			state.AnimationState.IsSquashed = true;
		}	
		
		bool anyGateOpen = world.PerimeterWall.IsAnyGateOpeningOrPassible();
		bool inWorld = world.PerimeterWall.IsPointInsideWall(state.CurrentCell);
		
		if (!anyGateOpen && !inWorld) {
			state.ChangeAgent(StrategyAgent.STRATEGY_DOCILE);
		}
		else if (state.TargetEntity != null && state.TargetEntity.IsOfType(EntityType.Unit)) {
			// Both branches use one effect ID, so switching between them changes the multiplier of
			// the single effect that Exit removes by that ID.
			state.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(ENRAGED_EFFECT_SOURCE_ID, ENRAGED_LOS_MULTIPLIER, -1f);
		}
		else {
			state.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(ENRAGED_EFFECT_SOURCE_ID, ENRAGED_MULTIPLIER, -1f);
		}
	}

	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
		
		entity.EntityState.EntityEffectManager.RemoveEffect(ENRAGED_EFFECT_SOURCE_ID);
		
		Transform particleEffect = entity.gameObject.transform.Find("ZombieEnragedParticles");
		if (particleEffect != null) {
			particleEffect.gameObject.SetActive(false);
		}
	}
}
