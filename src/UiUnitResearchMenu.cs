using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists researchable units for a research lab and shows the current research with a pay-to-finish
/// cost.
/// </summary>
public class UiUnitResearchMenu : TorviVia.UiScreenBase
{
	private const string UNIT_PORTRAIT_PATH = "ui/art/characterportraits/";	// Location of unit portrait textures.
	private const string ASSET_ID_UNIT_PORTRAIT_PREFIX = "ui_portrait_";	// Unit portrait assetID prefix.
	private const string ASSET_ID_UNIT_NAME_SUFFIX = "_NAME_SINGULAR";		// Unit locName suffix to get to singular version of the localization string.
	private const int RESEARCH_MENU_BUTTON_WIDTH = 220;						// Width of the UiUnitResearchMenuButton

	// Prefabs
	public UILabel TitleLabel;				// The main header.
	public UILabel UnitNameLabel;				// Name of the unit currently being researched.
	public UILabel UpgradeTimeLabel;			// The label that displays the remaining time. Updated on Update().
	public UILabel FinishCostLabel;			// The label that displays how much to finish Research.
	public UI2DSprite UnitPortrait;			// The portrait of the unit currently being researched.
	public UIWidget AdvisorContainer;			// The container widget for the unit research section.
	public UIWidget CurrentUpgradeContainer;	// The container widget for the current upgrade section.
	public UIScrollView ScrollView;				// The scroll view that contains the button options.
	public UIWidget ScrollViewWidget;			// The ScrollView's main widget.
	public UIGrid ScrollViewGrid;				// The grid of the ScrollView, used to layout the button options.
	public GameObject UnitResearchMenuButtonPrefab; // The button option prefab.

	private ResearchBuilding 	mResearchLab;			// The Research owner of the screen, if any.
	
	private List<GameObject> mButtonInstanceList;		// The list of button instances, used to clean out on screen close.
	
	private bool				mIsCurrentlyResearching;
	private	UnitDefinition		mCurrentResearch;
	
	private UiNonInteractiveMessaging mNonInteractiveMessaging;
	private PricingVariables mPricingVariables;

	protected override void Awake()
	{
		base.Awake ();
		TorviVia.UiContentManager contentManagerComponent = GameObject.Find("UIContentManager").GetComponent<TorviVia.UiContentManager>();
		mNonInteractiveMessaging = contentManagerComponent.GetUiContent(TorviVia.UiContentManager.UiContentId.CONTENT_HUD_NONINTERACTIVE_MESSAGING).GetComponent<UiNonInteractiveMessaging>();

		mPricingVariables = PricingVariables.Instance ();
	}

	/// <summary>
	/// Does nothing when already open for the same lab, so reopening keeps the buttons and scroll
	/// position.
	/// </summary>
	public void Show(ResearchBuilding researchLab)
	{
		if (!gameObject.activeSelf ||
		    researchLab != mResearchLab) {
			mResearchLab = researchLab;
			
			// Set the state.
			mIsCurrentlyResearching = (mResearchLab != null) && (mResearchLab.ResearchInfo != null) && mResearchLab.ResearchInfo.IsValid ();
			
			if (mIsCurrentlyResearching) {
				mCurrentResearch = mResearchLab.ResearchInfo.NewDefinition;
			}
			
			gameObject.SetActive (true);
			RefreshPage ();
		}
	}

	public override void Hide()
	{
		if (gameObject.activeSelf) {
			gameObject.SetActive(false);

			if(mButtonInstanceList != null) {
				CleanUpResearchMenuButtons();
			}

			mResearchLab = null;

			// Notify the UiNavigator that this screen needs to be popped.
			DispatchEscapePressed();
		}
	}
	
	//------------------------------------------------------------------------------
	//	HandleEnteredTopUiScreenStack()
	//------------------------------------------------------------------------------
	public override void HandleEnteredTopUiScreenStack()
	{
		// Removes the handler added in HandleLeftTopUiScreenStack once this screen is back on top.
		mUiNavigator.ScreenStackPushed -= OnUiScreenStackPushed;
		
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
	}
	
	//------------------------------------------------------------------------------
	//	HandleLeftTopUiScreenStack()
	//------------------------------------------------------------------------------
	public override void HandleLeftTopUiScreenStack()
	{
		// Removing before adding keeps exactly one subscription when this is called more than
		// once.
		mUiNavigator.ScreenStackPushed -= OnUiScreenStackPushed;
		mUiNavigator.ScreenStackPushed += OnUiScreenStackPushed;
	}

	private void OnUiScreenStackPushed(TorviVia.UiScreenBase pushedScreen)
	{
		// Only a Store pushed over this menu hides it; other screens leave it visible underneath.
		if (pushedScreen is Store) {
			gameObject.SetActive (false);
		}
	}

	public void OnCloseButtonPressed()
	{
		// Close the window
		Hide();
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}

	/// <summary>
	/// Polls the lab every frame; when research starts or ends the whole page is rebuilt, buttons
	/// included.
	/// </summary>
	public void Update()
	{
		bool isLabResearching =  (mResearchLab != null) && (mResearchLab.ResearchInfo != null) && mResearchLab.ResearchInfo.IsValid ();
		if (mIsCurrentlyResearching != isLabResearching) {
			if(mIsCurrentlyResearching) {
				mCurrentResearch = null;
			}

			mIsCurrentlyResearching = isLabResearching;

			RefreshPage();
		}

		if (mIsCurrentlyResearching) {
			// Time remaining is in milliseconds and is cut to whole seconds. The price uses whole
			// minutes rounded up, so 61 s costs the same as 2 minutes.
			int researchTimeRemaining = (int)(mResearchLab.GetResearchTimeRemaining () / 1000);
			UpgradeTimeLabel.text = LocalizationUtil.TimeToString(researchTimeRemaining);
			FinishCostLabel.text = mPricingVariables.GetPrice(PricingVariables.Category.Units,
			                                                  Mathf.CeilToInt(researchTimeRemaining / 60.0f)).ToString ();
		}
	}
	
	public void OnFinishButtonPressed()
	{
		// Computes minutes straight from milliseconds, so the charge can differ from the displayed
		// cost. For example 60,500 ms shows the price for 1 minute but charges the price for 2.
		int bpCost = PricingVariables.Instance().GetPrice(PricingVariables.Category.Units, Mathf.CeilToInt((float)mResearchLab.GetResearchTimeRemaining()/ (60.0f * 1000.0f)));
		if(World.GetInstance().ResourceManager.PremiumCurrencyBalance >= bpCost) {
			mUiNavigator.ShowConfirmationPopupSpendPremiumCurrency(LocalizationUtil.LocPrint ("TXT_POPUP_PURCHASE_FINISH_UNIT_RESEARCH_TITLE"),
			                                                       LocalizationUtil.LocPrint ("TXT_POPUP_PURCHASE_FINISH_UNIT_RESEARCH_MSG"),
			                                                       bpCost,
			                                                       new EventDelegate(this, "PurchaseFinishResearch"));
		} else {
			mUiNavigator.ShowPopupInsufficientPremiumCurrency(null);
		}
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
		
	}
	
	/// <summary>
	/// Called by name through the EventDelegate in OnFinishButtonPressed, so renaming it breaks the
	/// confirmation button.
	/// </summary>
	public void PurchaseFinishResearch()
	{
		mResearchLab.CompleteResearch(true);
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIFinishConstruction);
	}
	
	//------------------------------------------------------------------------------
	//	RefreshPage()
	//------------------------------------------------------------------------------
	private void RefreshPage()
	{
		if (mIsCurrentlyResearching) {

			// The portrait and name use CurrentDefinition, and the level shown is that level plus
			// one.
			UnitDefinition currUnitDef = mResearchLab.ResearchInfo.CurrentDefinition;

			UnitPortrait.sprite2D = Resources.Load (UNIT_PORTRAIT_PATH + ASSET_ID_UNIT_PORTRAIT_PREFIX + currUnitDef.Name, typeof(Sprite)) as Sprite;
			TitleLabel.text = LocalizationUtil.LocPrint ("TXT_UNIT_RESEARCH_TITLE_2");
			UnitNameLabel.text = LocalizationUtil.LocPrint ("TXT_UNIT_RESEARCH_UNIT_NAME", 
				LocalizationUtil.LocPrint(currUnitDef.LocName + ASSET_ID_UNIT_NAME_SUFFIX), (currUnitDef.Level+1).ToString ());
			AdvisorContainer.gameObject.SetActive (false);
			CurrentUpgradeContainer.gameObject.SetActive (true);


		} else {
			TitleLabel.text = LocalizationUtil.LocPrint ("TXT_UNIT_RESEARCH_TITLE_1");
			AdvisorContainer.gameObject.SetActive (true);
			CurrentUpgradeContainer.gameObject.SetActive (false);
		}

		// Turn on and off the ScrollView so the position resets. Necessary to prevent a bug where the content sticks to the left side of the screen
		ScrollView.gameObject.SetActive (false);

		// Buttons are added while the scroll view is inactive, then it is turned back on before
		// Reposition and ResetPosition.
		int scrollViewSize = PopulateResearchMenuButtons ();

		ScrollView.gameObject.SetActive (true);

		ScrollViewGrid.Reposition ();

		ScrollViewWidget.width = scrollViewSize;

		ScrollView.ResetPosition ();
	}

	//------------------------------------------------------------------------------
	//	PopulateResearchMenuButtons()
	//------------------------------------------------------------------------------
	private int PopulateResearchMenuButtons()
	{
		// Initialize or Clean up the ResearchMenuButtonList
		if(mButtonInstanceList == null) {
			mButtonInstanceList = new List<GameObject>();
		} else {
			CleanUpResearchMenuButtons();
		}
		
		// Get the child list of the grid so we can add and reposition buttons to the list.
		List<Transform> gridChildList = ScrollViewGrid.GetChildList ();
		// Clears the grid's list, and only this list gets the new buttons, so the returned width
		// counts this pass's buttons only.
		gridChildList.Clear ();
		
		// Find the highest level graveyard.
		BuildingBase graveyard = World.Instance.BuildingList.FindHighestLevelBuildingWithName("Graveyard", ConstructionType.Type_None);

		// Without a Graveyard no buttons are made and the width is 0.
		if (graveyard != null) {

			int graveyardLevel = graveyard.Level;

			List<UnitTemplate> templateList = UnitTemplateModel.Instance().GetSortedTemplateList(EntityType.All, EntityType.None, true, EntityType.Graveyard);
			
			// Add units
			foreach (UnitTemplate currTemplate in templateList) {

				UnitTemplate thisTemplate = currTemplate;

				int curLevel = mResearchLab.GetUnitLevel(thisTemplate.Name);

								
				UnitDefinition currLevelDef = thisTemplate.FindDefinitionByLevel(curLevel);

				UnitDefinition displayDef;
				// At max level the current definition is shown; otherwise the next level, which
				// may be null and is then skipped.
				if(thisTemplate.GetHighestLevelDefinition().Level == curLevel) {
					displayDef = thisTemplate.FindDefinitionByLevel(curLevel);
				} else {
					displayDef = thisTemplate.FindDefinitionByLevel(curLevel + 1 );
				}

				if (displayDef != null && displayDef.IsResearchable) {
					
					bool hasEnoughParts = World.Instance.ResourceManager.GetStoredResources(false).GetResource(displayDef.ResearchCost.PrimaryResource).Amount >= displayDef.ResearchCost.PrimaryResourceCount;
					
					bool meetsMinimumLabLevel = mResearchLab.Level >= displayDef.LaboratoryLevel;
					
					// The barracks requirement is compared with the Graveyard level.
					bool meetsMinimumBarracksLevel = UiUtil.GetRequiredBarracksLevelForUnit(displayDef) <= graveyardLevel;
					
					GameObject ResearchMenuButtonObj = (GameObject)Object.Instantiate (UnitResearchMenuButtonPrefab, Vector3.zero, Quaternion.identity);
					UiUnitResearchMenuButton unitResearchMenuButton = (UiUnitResearchMenuButton)ResearchMenuButtonObj.GetComponent <UiUnitResearchMenuButton>();
					unitResearchMenuButton.Initialize (this, currLevelDef, displayDef, hasEnoughParts, meetsMinimumLabLevel, meetsMinimumBarracksLevel);
					
					gridChildList.Add (unitResearchMenuButton.transform);
					
					ResearchMenuButtonObj.transform.parent = ScrollViewGrid.transform;
					ResearchMenuButtonObj.transform.localScale = Vector3.one;
					
					mButtonInstanceList.Add(ResearchMenuButtonObj);
				}
			}
		}
		
		// Reposition the Grid
		ScrollViewGrid.Reposition ();

		// Get a width that corresponds to the number of columns in the scroll view grid.

		return Mathf.CeilToInt ((float)gridChildList.Count / (float)ScrollViewGrid.maxPerLine) * RESEARCH_MENU_BUTTON_WIDTH;
	}

	public void OnUnitResearchMenuButtonPressed(UnitDefinition currLevelDef, UnitDefinition nextLevelDef) {

		if (mResearchLab.Level < nextLevelDef.LaboratoryLevel) {
			mNonInteractiveMessaging.ShowMessage(LocalizationUtil.LocPrint("TXT_ALERT_RESEARCH_LAB_REQUIRED", nextLevelDef.LaboratoryLevel.ToString()),
			                                     UiNonInteractiveMessaging.MessageType.Alert);
		} else {
			// Store off the mResearchLab owner so we know what to show when we navigate back.
			ResearchBuilding thisResearchLab = mResearchLab;
			
			Hide ();
			mUiNavigator.ShowUnitUpgradeInfo(delegate() { mUiNavigator.ShowUnitResearchMenu(thisResearchLab); },
			                                 currLevelDef, false, thisResearchLab);
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
		}

	}

	//------------------------------------------------------------------------------
	//	CleanUpResearchMenuButtons()
	//------------------------------------------------------------------------------
	private void CleanUpResearchMenuButtons()
	{
		// Clear the grid for re-use
		ScrollViewGrid.GetChildList ().Clear ();
		
		// Clean up button instances
		foreach (GameObject currObject in mButtonInstanceList) {
			// Deactivated as well as destroyed because Destroy takes effect only at the end of the
			// frame, which would leave the old buttons visible for that frame.
			currObject.gameObject.SetActive (false);
			Object.Destroy (currObject);
		}

		mButtonInstanceList.Clear ();
	}

	//------------------------------------------------------------------------------
	//	IsCurrentlyResearching
	//------------------------------------------------------------------------------
	public bool IsCurrentlyResearching
	{
		get { return mIsCurrentlyResearching; }
	}

	//------------------------------------------------------------------------------
	//	CurrentResearch
	//------------------------------------------------------------------------------
	public UnitDefinition CurrentResearch
	{
		get { return mCurrentResearch; }
	}
}
