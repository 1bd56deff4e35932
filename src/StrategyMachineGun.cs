/*
 * Idles an entity by sweeping its aim between random points while it has nothing to shoot. Three
 * AgentStateStore entries hold the aim cell, the time left on that aim point, and the time left to
 * finish turning toward it. Enter creates or resets the entries, Update reads and writes them each
 * frame, and Exit removes them. When the entity is not ready or has a target in range, Update
 * resets the entries so a fresh aim point is picked on the next idle frame.
 */
using UnityEngine;
using TorviVia;

public class StrategyMachineGun : StrategyBase {
	public StrategyMachineGun() {}
	
	private const string KEY_TARGETCELL = "StrategyMachineGun_targetCell";
	private const string KEY_TARGETTIME = "StrategyMachineGun_targetTime";
	private const string KEY_AIMTIME = "StrategyMachineGun_aimTime";
	
	private const float MACHINE_GUN_AIM_TIME = 1f;
	private const float MACHINE_GUN_TARGET_TIME_MIN = 1f;
	private const float MACHINE_GUN_TARGET_TIME_MAX = 10f;
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
	
		entity.EntityState.Aggressive = true;
		
		// Existing entries are overwritten and missing ones added, so Enter works whether or not
		// an earlier run left them behind.
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_TARGETCELL)) {
			entity.EntityState.AgentStateStore[KEY_TARGETCELL] = entity.EntityState.EntranceCell;
		}
		else {
			entity.EntityState.AgentStateStore.Add(KEY_TARGETCELL, entity.EntityState.EntranceCell);
		}
			
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_TARGETTIME)) {
			entity.EntityState.AgentStateStore[KEY_TARGETTIME] = 0f;
		}
		else {
			entity.EntityState.AgentStateStore.Add(KEY_TARGETTIME, 0f);
		}
		
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_AIMTIME)) {
			entity.EntityState.AgentStateStore[KEY_AIMTIME] = 0f;
		}
		else {
			entity.EntityState.AgentStateStore.Add(KEY_AIMTIME, 0f);
		}
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		if (entity.EntityState.AttackingState == EntityState.AttackState.Ready) {
			
				// Idle sweeping happens only when the entity is ready and has no target, or its
				// target is out of range; otherwise control falls through to the reset at the end.
				if (entity.EntityState.TargetEntity == null || !entity.TargetInRange(entity.EntityState.TargetEntity)) {
					Vector2 targetCell = (Vector2)entity.EntityState.AgentStateStore[KEY_TARGETCELL];
					float targetTime = (float)entity.EntityState.AgentStateStore[KEY_TARGETTIME];
					float aimTime = (float)entity.EntityState.AgentStateStore[KEY_AIMTIME];
					
					targetTime -= deltatime;
					aimTime -= deltatime;
						
					// While the aim point is current, turnAmount rises from 0 to 1 as aimTime
					// counts down over one second. For example, aimTime 0.25 gives 0.75, measured
					// from the rotation reached on the previous frame.
					if (targetTime > 0f) {
						float turnAmount = 1 - (aimTime / MACHINE_GUN_AIM_TIME);
						turnAmount = Mathf.Clamp01(turnAmount);
						
						Animator[] animators = entity.GetComponentsInChildren<Animator>();
						if (animators.Length > 0) {
							// The angle runs from the spawn cell to the aim cell and is turned by
							// 180 degrees. For example, an aim point straight along +x gives 0 +
							// 180 = 180.
							float targetRotation = Mathf.Atan2(targetCell.y - entity.EntityState.SpawnCell.y, targetCell.x - entity.EntityState.SpawnCell.x) * Mathf.Rad2Deg + 180;
							
							float currentRotation = animators[0].GetFloat("Rotation");
							
							float lerpedRotation = Mathf.LerpAngle(currentRotation, targetRotation, turnAmount);
							
							// One wrap brings the lerped angle back into 0 to 360; for example,
							// -30 becomes 330.
							if (lerpedRotation < 0) {
								lerpedRotation += 360;
							}
							if (lerpedRotation > 360) {
								lerpedRotation -= 360;
							}
	
							// Every animator gets the same angle; only the first animator's value
							// is read as the current rotation.
							foreach (Animator animator in animators) {
								animator.SetFloat("Rotation", lerpedRotation);
								animator.SetInteger("IRotation", GridUtils.GetDirectionFromAngle(lerpedRotation, entity.SpriteState.NumDirections));
							}
							
							if (entity.SpriteState.Rotator) {
								float rotationOffset = GridUtils.GetRotationOffsetFromAngle(lerpedRotation, entity.SpriteState.NumDirections);
								
								// This will clear all other rotations - this is how it was originally and it works
								entity.SpriteState.Rotator.transform.rotation = new Quaternion();
								entity.SpriteState.Rotator.transform.Rotate(new Vector3(0, 0, 1), rotationOffset);
							}
						}
					}
					else {
						// A new aim cell is drawn within 3 cells of the centre cell on each axis.
						// It is held for 1 to 10 seconds, with one second to turn toward it.
						float targetX = UnityEngine.Random.Range(entity.EntityState.CenterCell.x - 3, entity.EntityState.CenterCell.x + 3);
						float targetY = UnityEngine.Random.Range(entity.EntityState.CenterCell.y - 3, entity.EntityState.CenterCell.y + 3);
						
						targetTime = UnityEngine.Random.Range(MACHINE_GUN_TARGET_TIME_MIN, MACHINE_GUN_TARGET_TIME_MAX);
						aimTime = MACHINE_GUN_AIM_TIME;
						
						entity.EntityState.AgentStateStore[KEY_TARGETCELL] = new Vector2(targetX, targetY);
					}
					
					entity.EntityState.AgentStateStore[KEY_TARGETTIME] = targetTime;
					entity.EntityState.AgentStateStore[KEY_AIMTIME] = aimTime;
					return;
				}
		}
		
		// Zeroing both timers makes the next idle frame see targetTime at or below 0 and pick a
		// new aim point at once.
		entity.EntityState.AgentStateStore[KEY_TARGETCELL] = entity.EntityState.EntranceCell;
		entity.EntityState.AgentStateStore[KEY_TARGETTIME] = 0f;
		entity.EntityState.AgentStateStore[KEY_AIMTIME] = 0f;
	}
	
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
		
		entity.EntityState.AgentStateStore.Remove(KEY_TARGETCELL);
		entity.EntityState.AgentStateStore.Remove(KEY_TARGETTIME);
		entity.EntityState.AgentStateStore.Remove(KEY_AIMTIME);
	}
}
