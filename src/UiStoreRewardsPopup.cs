/*
 * Presents a single store reward in a popup. Show hides every portrait and the quantity label,
 * then enables either the fuel portrait with a percentage (for premium currency modifiers) or the
 * portrait matching the building name. It then sets the reward name and raises a TopLevel scrim.
 * Hide lowers that scrim, plays the unlock sound and asks the navigator to pop the screen, and
 * escape routes to Hide. Start prepares the refinery portrait from its level 1 building
 * definition.
 */
using UnityEngine;

public class UiStoreRewardsPopup : TorviVia.UiScreenBase
{
	public UILabel 						MessageLabel1;
	public UILabel 						MessageLabel2;
	public UILabel						MessageLabel3;
	public UILabel						RewardNameLabel;
	public UILabel 						QuantityLabel;
	
	public UI2DSprite					FuelPortrait;
	public UI2DSprite					OilDerrickPortrait;
	public UI2DSprite					PumpjackPortrait;
	public UiBuildingPortrait			RefineryPortrait;

	private ScrimManagerController 		mScrimManager;

	public void Start()
	{
		// The refinery portrait is a building portrait component rather than a sprite, so it is
		// initialized with the level 1 definition of the "Refinery" template.
		BuildingDefinition refDef = BuildingTemplateModel.Instance ().GetTemplateByName ("Refinery").FindDefinitionByLevel (1);

		RefineryPortrait.Initialize (refDef, true);
	}

	//------------------------------------------------------------------------------
	//	Show()
	//------------------------------------------------------------------------------
	public void Show(StoreReward reward)
	{
		// Everything is switched off first, so a portrait left on by an earlier reward does not
		// stay visible.
		FuelPortrait.gameObject.SetActive (false);
		OilDerrickPortrait.gameObject.SetActive (false);
		PumpjackPortrait.gameObject.SetActive (false);
		RefineryPortrait.gameObject.SetActive (false);
		QuantityLabel.gameObject.SetActive (false);
		
		// Quantity goes through a percentage format; for example, a Quantity of 10 is passed as
		// "10" to TXT_ADDITIVE_PERCENTAGE_VALUE.
		if (reward.Type == StoreReward.StoreRewardType.PREMIUM_CURRENCY_MODIFIER) {
			FuelPortrait.gameObject.SetActive (true);
			QuantityLabel.gameObject.SetActive (true);
			QuantityLabel.text = LocalizationUtil.LocPrint ("TXT_ADDITIVE_PERCENTAGE_VALUE", reward.Quantity.ToString());
			RewardNameLabel.text = LocalizationUtil.LocPrint ("TXT_POPUP_FUEL_REWARDS_FUEL_BONUS");
		} else {
			// A name outside these three cases shows no portrait, but the name label below is
			// still looked up from the building template by that name.
			switch(reward.BuildingName) {
			case "Oil Derrick" : OilDerrickPortrait.gameObject.SetActive(true); break;
			case "PumpJack" : PumpjackPortrait.gameObject.SetActive(true); break;
			case "Refinery" : RefineryPortrait.gameObject.SetActive(true); break;
			}
			RewardNameLabel.text = LocalizationUtil.LocPrint (BuildingTemplateModel.Instance ().GetTemplateByName (reward.BuildingName).
			                                                  FindDefinitionByLevel (1).LocName);
		}

		// The scrim manager is found lazily, on whichever of Show or Hide runs first.
		if (mScrimManager == null) {
			TorviVia.UiContentManager contentManagerComponent = GameObject.Find("UIContentManager").GetComponent<TorviVia.UiContentManager>();
			mScrimManager = contentManagerComponent.GetUiContent(TorviVia.UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
		}
		mScrimManager.ShowScrim(ScrimType.TopLevel);
		
		gameObject.SetActive(true);
	}
	
//------------------------------------------------------------------------------
//	Hide()
//------------------------------------------------------------------------------
	public override void Hide()
	{
		gameObject.SetActive(false);
		
		if (mScrimManager == null) {
			TorviVia.UiContentManager contentManagerComponent = GameObject.Find("UIContentManager").GetComponent<TorviVia.UiContentManager>();
			mScrimManager = contentManagerComponent.GetUiContent(TorviVia.UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
		}
		mScrimManager.HideScrim(ScrimType.TopLevel);
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIPCRewardUnlock);

		// Notify the UiNavigator that this screen needs to be popped.
		DispatchEscapePressed();
	}
	
	
	//------------------------------------------------------------------------------
	//	HandleEscapePressed()
	//------------------------------------------------------------------------------
	public override void HandleEscapePressed()
	{
		// Close the window
		Hide();
	}
	
}
