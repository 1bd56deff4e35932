using UnityEngine;

public class StrategySniperChairSit : StrategyBase {
	public StrategySniperChairSit() {}
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
        Animator[] animators = entity.GetComponentsInChildren<Animator>();
        foreach (Animator animator in animators) {
            animator.SetTrigger("Sit");
        }
        
        entity.EntityState.Aggressive = true;
	}

	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);
		
		System.DateTime finishTime = entity.GetActionEndTime();
		
		// If the sniper was recalled (changed to active), we move it back onto the ground, 
		// and if it's finished, we remove it from the world
		if (entity.EntityState.Active && finishTime != System.DateTime.MinValue && finishTime < ServerClock.Now) {
			if (entity.Hidden) {
				RemoveSniper(entity);
			} else {
				entity.Hide();
			}
		}
	}
	
	private void RemoveSniper(EntityBase entity) {
		if (entity is BuildingBase) {
			BuildingBase building = entity as BuildingBase;
			
			//Send message to server to remove the building
			if (World.Instance.IsLocalPlayer && !World.Instance.MissionReplay.ReplayActive) {
				Transaction transaction = TransactionFactory.CreateSniperBuildingRemoveTransaction(entity.ID);
				World.Instance.ServerSync.EnqueueTransaction(transaction);
			}

			entity.Hide();
			entity.EntityState.Active = false;
			World.Instance.BuildingList.RequestRemoval(building);
			
			GameObject tombstone = World.Instance.VFX.CreateTombstone();
			Vector3 pos = entity.gameObject.transform.localPosition;
			// The tombstone sits 2.5 units left of the chair and uses the chair's depth.
			pos.x -= 2.5f;
			tombstone.transform.localPosition = pos;
			SpriteState.SetDepth(tombstone.GetComponent<SpriteRenderer>(), entity.SpriteState.Depth);
		}
	}
}
