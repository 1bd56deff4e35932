/*
 * Adds concealment to the blockade trap: the entity is hidden or tinted on Enter, shown at full
 * tint when an enemy enters its radius, and shown again on Exit. Unlike the attractor version,
 * revealing it plays no sound.
 */
using UnityEngine;
using TorviVia;

public class StrategyHiddenBlockadeBase : StrategyBlockadeTrap {
	
	private bool mMakeSemitransparent;
	
	private Color TINT_FULL 					= new Color(1f, 1f, 1f, 1.0f);
	private Color TINT_SEMI 					= new Color(1f, 1f, 1f, 1f);

	public StrategyHiddenBlockadeBase(bool makeSemitransparent)  {
		mMakeSemitransparent = makeSemitransparent;
	}
	
	#region StrategyBase implementation
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		Hide(entity);
	}
	
	/// <summary>
	/// The base runs first, so traversal cost is enabled and the grid refresh is requested before
	/// the entity becomes visible.
	/// </summary>
	protected override void OnEnemyEnteredRadius(EntityBase entity) {
		base.OnEnemyEnteredRadius(entity);

		Unhide(entity);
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
	
	private void Unhide(EntityBase entity) {
		entity.Show();

		if(entity is BuildingBase) {
			(entity as BuildingBase).Tint(TINT_FULL);
		}
	}

	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
		Unhide(entity);
	}
}
