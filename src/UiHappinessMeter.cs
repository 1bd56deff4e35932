/*
 * Shows the world's happiness as a sprite plus coloured text. On activation it captures the
 * Happiness object, subscribes to its change event and draws once; every change redraws, and
 * deactivation unsubscribes from the same captured object.
 */
using UnityEngine;

/// <summary>
/// Displays the happiness of the player.
/// </summary>
public class UiHappinessMeter : ActivatedBehavior {

	private Happiness mHappiness;
	public UI2DSprite HappinessSprite;
	public UILabel HappinessLabel;
	
	/// <summary>
	/// The level derived from the value picks the sprite and the colour, while the text is built
	/// from the raw value.
	/// </summary>
	private void UpdateDisplay()
	{
		int currentHappiness = mHappiness.CurrentHappiness;
		HappinessLevel level = HappinessLevelUtil.GetLevelFromHappiness(currentHappiness);
		// Refresh the smiley sprite.
		HappinessSprite.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite(HappinessLevelUtil.GetSpriteNameFromLevel(level));
		
		// Refresh the text on the label.
		HappinessLabel.color = HappinessLevelUtil.GetTextColorFromLevel(level);
		HappinessLabel.text = HappinessLevelUtil.GetHappinessStringFromHappiness(currentHappiness);
	}

	protected override void OnActivated()
	{
		mHappiness = World.GetInstance().Happiness;
		mHappiness.HappinessChanged += mHappiness_HappinessChanged;
		UpdateDisplay();
	}

	void mHappiness_HappinessChanged (Happiness sender, int oldValue, int newValue)
	{
		UpdateDisplay();
	}

	protected override void OnDeactivated ()
	{
		mHappiness.HappinessChanged -= mHappiness_HappinessChanged;
	}
}
