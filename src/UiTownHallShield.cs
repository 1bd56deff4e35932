using UnityEngine;

public class UiTownHallShield : ActivatedBehavior
{
    public UILabel ShieldRemainingLabel;
    public UI2DSprite ShieldRemainingIcon;
    public TweenScale ShieldScaleTween;

    /// <summary>
    /// Shows the full shield count and the intact icon, and activates the object, which triggers
    /// the positioning in OnActivated.
    /// </summary>
    public void Initialize(int maxShieldValue)
    {
        // Set label and icon contents
        ShieldRemainingLabel.text = maxShieldValue.ToString();
        ShieldRemainingLabel.gameObject.SetActive(true);
        ShieldRemainingIcon.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_shield");

        // Show shield
        gameObject.SetActive(true);
    }

    protected override void OnActivated()
    {
        // Local position of the bunker is used as a world position, so the offset is correct only
        // while the bunker's parent sits at the origin.
        Vector3 townHallPosition = World.Instance.Bunker.transform.localPosition;

        gameObject.transform.position = new Vector3(townHallPosition.x + 2f, townHallPosition.y + 12f, townHallPosition.z);
    }

    protected override void OnDeactivated()
    {
    }

    public void UpdateShieldProgress(int currentRemainingShield)
    {
        // Only update if this element is active
        if (gameObject.activeSelf)
        {
            // If Town Hall has shield remaining
            if (currentRemainingShield > 0)
            {
                // Update label
                ShieldRemainingLabel.text = currentRemainingShield.ToString();

                // Animate label
                ShieldScaleTween.ResetToBeginning();
                ShieldScaleTween.PlayForward();
            }
            // If Town Hall has no shield remaining, update icon and hide label
            else
            {
                // At zero or below the number is hidden and the icon switches to the cracked
                // shield; Initialize is needed to show it again.
                ShieldRemainingLabel.gameObject.SetActive(false);
                ShieldRemainingIcon.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_cracked_shield");

                // Animate icon
                ShieldScaleTween.ResetToBeginning();
                ShieldScaleTween.PlayForward();
            }
        }
    }
}
