/*
 * Shows the player's name, level and experience in the HUD and keeps them current through events.
 * Initialize finds the World, subscribes to the progress manager's ExperienceChanged once that
 * manager exists and pushes its current values at once, and subscribes to owner name changes.
 * Update keeps retrying Initialize while auto-update is on and the experience subscription has not
 * been made. OnDeactivated removes both subscriptions.
 */
using TorviVia;
using System;
using UnityEngine;

public class UiXPMeter : ActivatedBehavior
{
	public UILabel UserNameLabel;
	public UILabel XPLabel;
	public UILabel LevelLabel;
	public UI2DSprite XPIcon;
	public UiMeter XPMeter;

	public bool ShouldAutoUpdate = true;
	
	public Sprite[] XPIconSprites;
	
	/// <summary>
	/// Prevents a second ExperienceChanged subscription and tells Update whether it still needs to
	/// retry.
	/// </summary>
	private bool mIsHookedUpToProgressManager = false;

	private World mWorld;

	private const int LEVELS_PER_BACKGROUND_ICON = 5;
	
	private void Initialize()
	{
		if(mWorld == null)
		{
			mWorld = World.GetInstance();
		}

		if(ShouldAutoUpdate && !mIsHookedUpToProgressManager && mWorld.AccountProgressManager != null)
		{
			mWorld.AccountProgressManager.ExperienceChanged += OnUserXPUpdated;
			mIsHookedUpToProgressManager = true;

			// Applies the current values right away rather than waiting for the next change.
			OnUserXPUpdated(mWorld.AccountProgressManager.Level, mWorld.AccountProgressManager.Experience, mWorld.AccountProgressManager.GetMaxXPForCurrentLevel());
		}

		// Removing before adding keeps exactly one OwnerNameChanged subscription, since Initialize
		// can run many times.
		mWorld.OwnerNameChanged -= OnOwnerNameChanged;
		mWorld.OwnerNameChanged += OnOwnerNameChanged;
	}
	
	protected override void OnActivated()
	{
		Initialize();
		UserNameLabel.text = LocalizationUtil.LocPrint("TXT_GENERIC_COLON", mWorld.GetOwnerName());
	}

	protected override void OnDeactivated()
	{
		if(mIsHookedUpToProgressManager)
		{
			mWorld.AccountProgressManager.ExperienceChanged -= OnUserXPUpdated;
			mIsHookedUpToProgressManager = false;
		}

		// World is a Unity object here, so this check is false when it was never set or has been
		// destroyed.
		if(mWorld)
		{
			mWorld.OwnerNameChanged -= OnOwnerNameChanged;
		}
	}

	public void Update()
	{
		if(ShouldAutoUpdate && !mIsHookedUpToProgressManager)
		{
			Initialize();
		}
	}

	private void OnUserXPUpdated(int userLevel, int userXP, int userXPCapacity)
	{
		LevelLabel.text = userLevel.ToString();
		XPLabel.text = userXP.ToString();
		XPMeter.SetValue(userXP, userXPCapacity);

		// One icon covers five levels, capped at the last sprite: with 4 sprites, level 7 uses
		// index 1 and level 30 uses index 3.
		XPIcon.sprite2D = XPIconSprites[Math.Min(userLevel / LEVELS_PER_BACKGROUND_ICON, XPIconSprites.Length - 1)];
	}

	private void OnOwnerNameChanged(string newName)
	{
		UserNameLabel.text = LocalizationUtil.LocPrint("TXT_GENERIC_COLON", newName);
	}
}
