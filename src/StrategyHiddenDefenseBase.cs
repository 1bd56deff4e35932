/*
 * Adds concealment to the defense trap and tracks stealth in the entity's AgentStateStore under
 * the isStealthed key. Enter sets the flag and hides the entity. The first Update that finds the
 * entity attacking shows it and clears the flag. With the rehide option, a limited-burst trap that
 * has no bursts left hides again once it stops attacking.
 */
using UnityEngine;
using TorviVia;

public class StrategyHiddenDefenseBase : StrategyDefenseTrap {

	private bool mMakeSemitransparent;
	private bool mHideAfterUnstocked;

	private string KEY_ISSTEALTHED 				= "isStealthed";

	private Color TINT_FULL 					= new Color(1f, 1f, 1f, 1.0f);
	private Color TINT_SEMI 					= new Color(1f, 1f, 1f, 1f);
	
	public StrategyHiddenDefenseBase(bool makeSemitransparent, bool hideAfterUnstocked) {
		mMakeSemitransparent = makeSemitransparent;
		mHideAfterUnstocked = hideAfterUnstocked;
	}
	
	#region StrategyBase implementation
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);

		// Keep track of whether we're still stealthed.
		if(entity.EntityState.AgentStateStore.ContainsKey(KEY_ISSTEALTHED)) {
			entity.EntityState.AgentStateStore.Remove(KEY_ISSTEALTHED);
		}
		entity.EntityState.AgentStateStore.Add(KEY_ISSTEALTHED, true);

		Hide(entity);
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);

		// Update relies on Enter having stored the key, and the stored value is read as a bool.
		if((bool)entity.EntityState.AgentStateStore[KEY_ISSTEALTHED]) {
			if(entity.EntityState.Attacking) {
				Unhide(entity);
				entity.EntityState.AgentStateStore[KEY_ISSTEALTHED] = false;
			}
		}
		else {
			// Rehiding needs every condition to hold: the option is on, the entity is visible, it
			// uses limited bursts with none left, and it is not attacking. It calls entity.Hide
			// directly, so buildings are hidden rather than tinted.
			if(mHideAfterUnstocked
			&& !entity.Hidden
			&& entity.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.Yes
			&& entity.EntityState.BurstsAvailable == 0
			&& !entity.EntityState.Attacking) {
				entity.Hide();
			}
		}
	}

	#endregion

	private void Hide(EntityBase entity) {
		if(mMakeSemitransparent && entity is BuildingBase) {
			(entity as BuildingBase).Tint(TINT_SEMI);
		}
		else {
			entity.Hide();
		}
	}
	
	private void Unhide(EntityBase entity, bool exiting = false) {
		entity.Show();

		if(entity is BuildingBase) {
			(entity as BuildingBase).Tint(TINT_FULL);
		}

		if(entity.EntityState.AgentStateStore.ContainsKey(KEY_ISSTEALTHED)) {
			entity.EntityState.AgentStateStore.Remove(KEY_ISSTEALTHED);
		}
	}
	
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
		Unhide(entity, true);
	}
}
