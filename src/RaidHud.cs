/*
 * Shows the raid HUD: shield, loot still available, the attacker's ammo and steel meters, and
 * percentage looted. Show has to come first, since it stores the starting totals from which
 * UpdateExternal derives the user's growing resources as available loot drains. UpdateExternal
 * does anything only while the loot container, meter container and shield HUD are all active, and
 * it compares against cached last values so unchanged meters and labels aren't touched again. Hide
 * deactivates those objects, which stops UpdateExternal until they are active again.
 */
using System;
using UnityEngine;

public class RaidHud : TorviVia.UiScreenBase
{
	public GameObject AvailableLootContainer;
	public GameObject UserResourceMeterContainer;
	public UiResourceMeter UserAmmoMeter;
	public UiResourceMeter UserSteelMeter;
	public UILabel AvailableLootAmmoLabel;
	public UILabel AvailableLootSteelLabel;
	public UILabel OpponentNameLabel;
	public UILabel AttackerNameLabel;
	public UILabel PercentageLootedLabel;
	public UIShieldHud ShieldHud;

	/// <summary>
	/// Snapshots stored by Show; UpdateExternal reads Amount and Capacity from them, so they must
	/// be set before it runs.
	/// </summary>
	private ResourceTotal mStartingUserAmmoResourceTotal = null;
	private ResourceTotal mStartingUserSteelResourceTotal = null;
	private int mStartingAvailableLootAmmo = 0;
	private int mStartingAvailableLootSteel = 0;
	private int mLastUserAmmoTotal;
	private int mLastUserSteelTotal;
	/// <summary>
	/// Last shown values, compared in UpdateExternal to skip redundant UI updates.
	/// </summary>
	private int mLastShieldRemaining = 0;
	private int mLastPercentageLooted = 0;
	private TorviVia.UiNavigator mNavigator;

	public void Start()
	{
		mNavigator = GameObject.Find("UINavigator").GetComponent<TorviVia.UiNavigator>();
	}

	public void UpdateExternal(int shieldRemaining, int availableLootAmmo, int availableLootSteel)
	{
		if (AvailableLootContainer.activeSelf && UserResourceMeterContainer.activeSelf && ShieldHud.gameObject.activeSelf)
		{
			if (mLastShieldRemaining != shieldRemaining)
			{
				ShieldHud.UpdateShieldProgress(shieldRemaining);
				mLastShieldRemaining = shieldRemaining;
			}

			AvailableLootAmmoLabel.text = LocalizationUtil.LocalizeNumber((float)availableLootAmmo, 0);
			AvailableLootSteelLabel.text = LocalizationUtil.LocalizeNumber((float)availableLootSteel, 0);

			// User total is the starting amount plus loot taken so far, capped at capacity: amount
			// 500, capacity 900, loot falling from 800 to 300 gives 500+500=1000, shown as 900.
			int ammo = Math.Min(mStartingUserAmmoResourceTotal.Amount + mStartingAvailableLootAmmo - availableLootAmmo, mStartingUserAmmoResourceTotal.Capacity);
			int steel = Math.Min(mStartingUserSteelResourceTotal.Amount + mStartingAvailableLootSteel - availableLootSteel, mStartingUserSteelResourceTotal.Capacity);

			if (mLastUserAmmoTotal != ammo && ammo <= mStartingUserAmmoResourceTotal.Capacity)
			{
				UserAmmoMeter.OnResourceUpdated(ResourceType.Ammo, ammo, mStartingUserAmmoResourceTotal.Capacity);
				mLastUserAmmoTotal = ammo;
			}

			if (mLastUserSteelTotal != steel && steel <= mStartingUserSteelResourceTotal.Capacity)
			{
				UserSteelMeter.OnResourceUpdated(ResourceType.Steel, steel, mStartingUserSteelResourceTotal.Capacity);
				mLastUserSteelTotal = steel;
			}

			int startingLootTotal = mStartingAvailableLootAmmo + mStartingAvailableLootSteel;
			// Floored share of combined loot taken, e.g. starting 400+600=1000 with 150+200=350
			// left gives 65; zero starting loot shows 0 instead of dividing by zero.
			int percentageLooted = startingLootTotal > 0 ? Mathf.FloorToInt((startingLootTotal - availableLootAmmo - availableLootSteel) * 100.0f / startingLootTotal) : 0;
			if (mLastPercentageLooted != percentageLooted)
			{
				PercentageLootedLabel.text = LocalizationUtil.LocPrint("TXT_PERCENTAGE_VALUE", percentageLooted.ToString());
				mLastPercentageLooted = percentageLooted;
			}
		}
	}

	public void Show(string userName, string opponentName, int maxShieldValue, ResourceTotal userStartingAmmoResourceTotal, ResourceTotal userStartingSteelResourceTotal, int startingAvailableLootAmmo, int startingAvailableLootSteel)
	{
		// Seeded with the maximum, so the shield bar is only refreshed once UpdateExternal reports
		// a different value.
		mLastShieldRemaining = maxShieldValue;
		ShieldHud.Initialize(mLastShieldRemaining, true);
		AvailableLootContainer.SetActive(true);

		UserResourceMeterContainer.SetActive(true);
		mStartingUserAmmoResourceTotal = userStartingAmmoResourceTotal;
		// Last totals start at the starting amounts, so meters are only updated once the derived
		// amount changes.
		mLastUserAmmoTotal = mStartingUserAmmoResourceTotal.Amount;
		UserAmmoMeter.Initialize(mStartingUserAmmoResourceTotal.Amount, mStartingUserAmmoResourceTotal.Capacity);
		mStartingUserSteelResourceTotal = userStartingSteelResourceTotal;
		mLastUserSteelTotal = mStartingUserSteelResourceTotal.Amount;
		UserSteelMeter.Initialize(mStartingUserSteelResourceTotal.Amount, mStartingUserSteelResourceTotal.Capacity);

		mStartingAvailableLootAmmo = startingAvailableLootAmmo;
		AvailableLootAmmoLabel.text = LocalizationUtil.LocalizeNumber((float)mStartingAvailableLootAmmo, 0);
		mStartingAvailableLootSteel = startingAvailableLootSteel;
		AvailableLootSteelLabel.text = LocalizationUtil.LocalizeNumber((float)mStartingAvailableLootSteel, 0);
		// Matches the cache to the "0" label so the first nonzero percentage triggers a refresh.
		mLastPercentageLooted = 0;
		PercentageLootedLabel.text = LocalizationUtil.LocPrint("TXT_PERCENTAGE_VALUE", "0");

		OpponentNameLabel.text = opponentName;
		AttackerNameLabel.text = userName;
	}

	public override void Hide ()
	{
		AvailableLootContainer.SetActive(false);
		UserResourceMeterContainer.SetActive(false);
		ShieldHud.gameObject.SetActive(false);
	}

	public override void HandleEscapePressed()
	{
		if (mNavigator != null)
		{
			// OK calls OnExit, which quits the application; Cancel has no callback and only closes
			// the popup.
			mNavigator.ShowPopupGeneric(Localization.Get("TXT_POPUP_QUIT"), Localization.Get("TXT_POPUP_EXIT_RAID"), false, true,
										new GenericPopup.GenericPopupOption[]
			{
				new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), OnExit),
				new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_CANCEL"), null)
			});

			DispatchEscapePressed();
		}
	}

	/// <summary>
	/// The button index is ignored; any call quits.
	/// </summary>
	void OnExit(int popupButtonIndex)
	{
		Application.Quit();
	}

	/// <summary>
	/// Replacing the snapshot changes what UpdateExternal derives from, but does not re-initialize
	/// the meters or the last-total cache.
	/// </summary>
	public ResourceTotal StartingUserAmmoResourceTotal
	{
		get{return mStartingUserAmmoResourceTotal;}
		set{mStartingUserAmmoResourceTotal = value;}
	}

	public ResourceTotal StartingUserSteelResourceTotal
	{
		get{return mStartingUserSteelResourceTotal;}
		set{mStartingUserSteelResourceTotal = value;}
	}
}
