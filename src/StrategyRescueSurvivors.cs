/*
 * Keeps a carrier entity picking up attacker troops until it should leave. It then sends the
 * entity to cell (0,0) and deactivates it there. Enter caches the attacker troop list that both
 * Update and CanPickupRemainingSurvivors read.
 */
using UnityEngine;
using TorviVia;

public class StrategyRescueSurvivors : StrategyBase {
	private HumanTroops mAttackerTroops;
	
	public StrategyRescueSurvivors() {}
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		mAttackerTroops = World.GetInstance().AttackerTroops;
		entity.EntityState.ResetHealth();
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);
		if (entity.EntityState.AgentDestination.CurrentAgentID == (int)DestinationAgent.DESTINATION_TARGETPOSITION) {
			if (entity.EntityState.AtDestination()) {
				entity.EntityState.Active = false;
				entity.gameObject.SetActive(false);
			}
		}
		else {
			// The carrier leaves when no troops remain, when none fits its spare capacity, or when
			// health falls to the tuning percentage or below. For example, 300 of 1000 health is
			// 30, which leaves at a threshold of 30.
			if (mAttackerTroops.Units.Count == 0 || !CanPickupRemainingSurvivors(entity) ||
				((entity.EntityState.CurrentHealth * 100f) / entity.EntityDefinition.MaxHealth) <= TuningVariables.Instance().GetVariableAsFloat("Helicopter Min Health", 0)) {
				
				entity.EntityState.ChangeAgent(DestinationAgent.DESTINATION_TARGETPOSITION);
				entity.EntityState.CurrentTargetCell = new Vector2(0, 0);
			}
		}
	}
	
	private bool CanPickupRemainingSurvivors(EntityBase entity) {
		// Spare capacity is unit capacity minus units carried; a single troop whose housing space
		// fits is enough.
		int spareCapacity = entity.EntityDefinition.UnitCapacity - entity.EntityState.UnitsCarried;
		
		foreach (UnitBase attacker in mAttackerTroops.Units) {
			if (attacker.EntityDefinition.HousingSpace <= spareCapacity) {
				return true;
			}
		}
		
		return false;
	}
	
	public override void Exit(EntityBase entity, float deltatime) {
	}
}
