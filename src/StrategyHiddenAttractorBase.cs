/*
 * Adds concealment to the attractor trap. On Enter the entity is hidden, or tinted with TINT_SEMI
 * when the flag is set and it is a building. It is shown again with a spawn sound when the base
 * trap detects an enemy in its radius, and shown without sound on Exit.
 */
using UnityEngine;
using TorviVia;

public class StrategyHiddenAttractorBase : StrategyAttractorTrap {

	private bool mMakeSemitransparent;

	private Color TINT_FULL 					= new Color(1f, 1f, 1f, 1.0f);
	private Color TINT_SEMI 					= new Color(1f, 1f, 1f, 1f);
	
	public StrategyHiddenAttractorBase(bool makeSemitransparent)  {
		mMakeSemitransparent = makeSemitransparent;
	}
	
	#region StrategyBase implementation
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		Hide(entity);
	}
	
	/// <summary>
	/// The base runs first, so unstocking and re-enabling aggro happen before the entity becomes
	/// visible.
	/// </summary>
	protected override void OnEnemyEnteredAttractionRadius(EntityBase entity) {
		base.OnEnemyEnteredAttractionRadius(entity);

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

	protected virtual void Unhide(EntityBase entity, bool exiting = false) {
		entity.Show();
		// Exit passes true, so leaving the strategy reveals the entity without the spawn sound.
		if (!exiting) {
			SundownAudioManager.Instance.PlayUnitSpawnSfx(entity);
		}

		if(entity is BuildingBase) {
			(entity as BuildingBase).Tint(TINT_FULL);
		}
	}
	
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
		Unhide(entity, true);
	}
}
