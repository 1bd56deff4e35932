/*
 * Drives an enraged healer. On entering, it makes the bunker its home, switches its target,
 * destination, navigation, collision and move agents to healer behaviour, and attaches a flower
 * aura effect two units above the entity. The aura's GameObject and its particle layer component
 * are kept in the entity's AgentStateStore under two keys. Update reads the layer component to
 * re-sort the particles each frame. OnKilled and Exit destroy the aura and drop both entries.
 */
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

public class StrategyEnragedHealer : StrategyEnragedBase {
	private const string KEY_FLOWER_AURA = "flaura";
	private const string KEY_FLOWER_LAYER_SETTER = "fllayer";
	/// <summary>
	/// This offset adds 20 to the particle depth once the position sum is multiplied by -100.
	/// </summary>
	private const float DEPTH_OFFSET = 0.2f;

	public StrategyEnragedHealer() {}
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		EntityState state = entity.EntityState;
		state.Home = mWorld.Bunker;
		state.ChangeAgent(TargetAgent.TARGET_NEARESTDAMAGEDALLY);
		state.ChangeAgent(DestinationAgent.DESTINATION_HEALER);
		state.ChangeAgent(NavigationAgent.NAVIGATION_PATHFINDING_WALK);
		state.ChangeAgent(CollisionAgent.COLLISION_ENRAGEDZOMBIE);
		state.ChangeAgent(MoveAgent.MOVE_AGGRESSIVE);
		
		SetupFlowerAura(entity);
	}

	public override void OnKilled(EntityBase entity, EffectSource killer) {
		CleanupFlowerAura(entity);
		base.OnKilled(entity, killer);
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);
		
		HandleRunOverByGate(entity.EntityState);
		
		// The layer setter is stored only when the aura has one, so this key check also covers
		// auras without it.
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_FLOWER_LAYER_SETTER)) {
			SetParticleLayer setParticleLayer = entity.EntityState.AgentStateStore[KEY_FLOWER_LAYER_SETTER] as SetParticleLayer;
			if (setParticleLayer != null) {
				// Depth is recomputed every frame from the current cell so the particles keep
				// sorting with the moving entity. For example, cell (10,5) with zero render offset
				// and altitude gives (15 - 0.2) * -100 = -1480.
				setParticleLayer.Depth = (int)((entity.EntityState.CurrentCell.x + entity.EntityState.RenderOffset.x + entity.EntityState.CurrentCell.y + entity.EntityState.RenderOffset.y - entity.EntityState.Altitude - DEPTH_OFFSET) * -100);
			}
		}
	}
	
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
		
		CleanupFlowerAura(entity);
	}
	
	//
	// Helpers
	//
	
	private void SetupFlowerAura(EntityBase entity) {
		GameObject flowerAura = mWorld.VFX.CreateFlowerAuraVFX(entity.EntityDefinition.Level);
		flowerAura.transform.parent = entity.gameObject.transform;
		flowerAura.transform.localPosition = new Vector3(0, 2, 0);
		SetParticleLayer setParticleLayer = flowerAura.GetComponentInChildren<SetParticleLayer>();
		if (setParticleLayer != null) {
			setParticleLayer.Depth = (int)((entity.EntityState.CurrentCell.x + entity.EntityState.RenderOffset.x + entity.EntityState.CurrentCell.y + entity.EntityState.RenderOffset.y - entity.EntityState.Altitude - DEPTH_OFFSET) * -100);
			// The depth is set here as well as in Update, so the aura sorts correctly from its
			// first frame.
			entity.EntityState.AgentStateStore[KEY_FLOWER_LAYER_SETTER] = setParticleLayer;
		}
		entity.EntityState.AgentStateStore[KEY_FLOWER_AURA] = flowerAura;
	}
	
	/// <summary>
	/// Each key is checked before use, so a second call, such as from both OnKilled and Exit, finds
	/// nothing and does nothing.
	/// </summary>
	private void CleanupFlowerAura(EntityBase entity) {
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_FLOWER_AURA)) {
			GameObject flowerAura = entity.EntityState.AgentStateStore[KEY_FLOWER_AURA] as GameObject;
			if (flowerAura != null) {
				Object.Destroy(flowerAura);
			}
			entity.EntityState.AgentStateStore.Remove(KEY_FLOWER_AURA);
		}
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_FLOWER_LAYER_SETTER)) {
			entity.EntityState.AgentStateStore.Remove(KEY_FLOWER_LAYER_SETTER);
		}
	}
}
