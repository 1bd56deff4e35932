/*
 * Sets up one button in a unit research menu from a unit's current and next level definitions, an
 * affordability flag and two building-level flags, and sends presses back to the menu. Initialize
 * must run before OnButtonPressed, because it stores the menu and both definitions that the press
 * handler passes on. It also links drag scrolling to the menu's scroll view and picks one of four
 * looks: researchable, max level, blocked only by the laboratory level, or fully locked.
 */
using UnityEngine;

using TorviVia;

public class UiUnitResearchMenuButton : MonoBehaviour 
{
	/// <summary>
	/// The next level's UiAssetId is appended to this prefix to form the portrait sprite id.
	/// </summary>
	const string ASSET_ID_UNIT_PORTRAIT_PREFIX				= "ui_unit_portrait_small_";

	public UIButton Button;
	public UIWidget CostInfoContainer;
	public UI2DSprite Backing;
	public UI2DSprite LockedBacking;
	public UI2DSprite LockedColourOverlay;
	public UI2DSprite PulsatingBacking;
	public UI2DSprite UnitPortrait;
	public UI2DSprite CostIcon;
	public UILabel CostLabel;
	public UILabel LevelLabel;
	public UILabel RequirementLabel;
	public UiSpriteGrayscaleSwitcher[] GrayscaleSwitchers;
    public UIDragScrollView DragScrollView;


	UiUnitResearchMenu mResearchMenu;
	UnitDefinition mCurrLevelDef;
	UnitDefinition mNextLevelDef;

	
	public void Initialize(UiUnitResearchMenu researchMenu, UnitDefinition currLevelDef, UnitDefinition nextLevelDef, 
		bool isAffordable, bool hasResearchLabLevelRequired, bool hasBarracksLevelRequired)
	{
		mResearchMenu = researchMenu;

		mCurrLevelDef = currLevelDef;
		mNextLevelDef = nextLevelDef;

        DragScrollView.scrollView = researchMenu.ScrollView;


		UnitPortrait.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ID_UNIT_PORTRAIT_PREFIX + mNextLevelDef.UiAssetId);

		CostLabel.text = mNextLevelDef.ResearchCost.PrimaryResourceCount.ToString();

		// Only levels above 1 are shown, so level 3 shows "3" and level 1 shows an empty label.
		if (mCurrLevelDef.Level > 1)
			LevelLabel.text = mCurrLevelDef.Level.ToString();
		else
			LevelLabel.text = string.Empty;


		// The pulsing backing is switched off on every call and turned on again only when this
		// unit's next level is the research in progress.
		PulsatingBacking.gameObject.SetActive(false);

        // The caller marks the max level by passing the same definition as both current and next.
        bool isMax = currLevelDef == nextLevelDef;

		if (hasResearchLabLevelRequired && hasBarracksLevelRequired) 
		{
			Backing.gameObject.SetActive(true);
			LockedBacking.gameObject.SetActive(false);
			LockedColourOverlay.gameObject.SetActive(false);

			// Any primary resource other than Ammo shows the steel icon.
			if (mNextLevelDef.ResearchCost.PrimaryResource == ResourceType.Ammo)
				CostIcon.sprite2D = UISpriteManager.Instance.FindSprite("ui_icon_ammo");
			else
				CostIcon.sprite2D = UISpriteManager.Instance.FindSprite("ui_icon_steel");


			if (!isMax) 
			{
				// While a different unit is being researched, this button is greyed out but stays
				// enabled, because the enabled flag is set further down.
				if (mResearchMenu.IsCurrentlyResearching && mResearchMenu.CurrentResearch != mNextLevelDef)
				{
					CostLabel.color = UiUtil.Instance().ColorTextDisabled;

					LevelLabel.color = UiUtil.Instance().ColorTextDisabled;
					LevelLabel.effectColor = UiUtil.Instance().ColorTextOutlineDisabled;

					Backing.sprite2D = UISpriteManager.Instance.FindSprite("ui_panel_gray_black_stroke");

					foreach (var g in GrayscaleSwitchers)
						g.SetGrayscale(true);
				} 
				else 
				{
					if (mResearchMenu.IsCurrentlyResearching && mResearchMenu.CurrentResearch == mNextLevelDef)
						PulsatingBacking.gameObject.SetActive(true);


					// If the cost can't be paid, only the cost text turns to the alert colour, and
					// the button stays pressable.
					if (isAffordable)
						CostLabel.color = Color.white;
					else
						CostLabel.color = UiUtil.Instance().ColorTextAlert;


					LevelLabel.color = UiUtil.Instance().ColorTextStandard;
					LevelLabel.effectColor = UiUtil.Instance().ColorTextOutlineStandard;

					Backing.sprite2D = UISpriteManager.Instance.FindSprite("ui_panel_btn_purple");

					foreach (var g in GrayscaleSwitchers)
						g.SetGrayscale(false);
				}


				LevelLabel.gameObject.SetActive(true);
				RequirementLabel.gameObject.SetActive(false);

				CostInfoContainer.gameObject.SetActive(true);
				Button.isEnabled = true;
			} 
			else 
			{
				// At max level the cost is hidden, a max-level message is shown and the button is
				// disabled.
				LevelLabel.color = UiUtil.Instance().ColorTextDisabled;
				LevelLabel.effectColor = UiUtil.Instance().ColorTextOutlineDisabled;

				Backing.sprite2D = UISpriteManager.Instance.FindSprite("ui_panel_gray_black_stroke");

				RequirementLabel.text = LocalizationUtil.LocPrint("TXT_UNIT_RESEARCH_MAX_LEVEL_MSG", new string[0]);

				RequirementLabel.gameObject.SetActive(true);

				CostInfoContainer.gameObject.SetActive(false);
				Button.isEnabled = false;

				foreach (var g in GrayscaleSwitchers)
					g.SetGrayscale(true);
			}
		} 
		else 
		{
			// If only the laboratory level is missing, the required laboratory level is shown and
			// the button stays enabled.
			if (hasBarracksLevelRequired && !hasResearchLabLevelRequired)
			{
				RequirementLabel.text = LocalizationUtil.LocPrint("TXT_UNIT_RESEARCH_REQUIREMENT_MSG", new string[] { mNextLevelDef.LaboratoryLevel.ToString() });
				RequirementLabel.gameObject.SetActive(true);

				Backing.sprite2D = UISpriteManager.Instance.FindSprite("ui_panel_gray_black_stroke");
				Backing.gameObject.SetActive(true);
				LockedBacking.gameObject.SetActive(false);
				LockedColourOverlay.gameObject.SetActive(false);

				LevelLabel.gameObject.SetActive(true);
				LevelLabel.color = UiUtil.Instance().ColorTextDisabled;
				LevelLabel.effectColor = UiUtil.Instance().ColorTextOutlineDisabled;

				Button.isEnabled = true;
			} 
			else 
			{
				// If the barracks level is missing, the button is locked and disabled whatever the
				// laboratory level is.
				RequirementLabel.gameObject.SetActive(false);

				Backing.gameObject.SetActive(false);
				LockedBacking.gameObject.SetActive(true);
				LockedColourOverlay.gameObject.SetActive(true);

				LevelLabel.gameObject.SetActive(false);

				Button.isEnabled = false;
			}


			// Both failing-requirement looks hide the cost and grey out every switcher.
			CostInfoContainer.gameObject.SetActive(false);

			foreach (var g in GrayscaleSwitchers)
				g.SetGrayscale(true);
		}
	}


	public void OnButtonPressed()
	{
		// The menu gets the definitions stored by Initialize and decides what the press does.
		mResearchMenu.OnUnitResearchMenuButtonPressed(mCurrLevelDef, mNextLevelDef);
	}
}
