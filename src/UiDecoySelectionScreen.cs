/*
 * Lets the player slot decoy defense spells before a rescue mission, then hands the chosen spells
 * to the spell manager. Show either finishes at once or activates the screen. Activation runs
 * OnEnable, which schedules RefreshPage two frames later through Update, and RefreshPage rebuilds
 * one button per decoy plus the slots the bunker level unlocks. Pressing a button fills the first
 * open slot, and pressing a slotted decoy shifts the later slots back. Starting the mission checks
 * the selection and cost, then calls the finish callback and hides. Grid child order, button index
 * and mDecoyList index stay equal throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

public class UiDecoySelectionScreen : UiScreenBase
{
    // ---------------------------------------
    // PUBLIC
    // ---------------------------------------
    public UiNavigator Navigator;

    public UILabel TitleLabel;

    public UI2DSprite SummaryImage;
    public UILabel SummarySubtitle;
    public UILabel SummaryDescription;

    public UIScrollView ScrollView;
    public UIPanel ScrollPanel;
    public UIGrid SelectionGrid;
    public UIGrid SlotBgGrid;

    public GameObject DecoySelectionContainer;
    public GameObject[] DecoySelectionButtonPool;
    public DecoySelectionSlot[] DecoySelectionSlotPool;

    public GameObject DecoySelectionButtonPrefab;
    public GameObject DecoySlotPrefab;

    public UIPanel SlottedButtonContainer;

    public UIButton FinishButton;
    public UiSpriteGrayscaleSwitcher FinishButtonGrayscaleSwitcher;
    public UILabel FinishButtonLabel;

    private static string ASSET_TYPE_BIG_SPELL_ICON = "bsi_";
    private static string LOC_PREFIX_DECOY_NAME = "TXT_DECOY_NAME_";
    private static string LOC_PREFIX_DECOY_DESC = "TXT_DECOY_DESC_";

    // ---------------------------------------
    // PRIVATE
    // ---------------------------------------
    private World mWorld;
    /// <summary>
    /// Index into mDecoyList of the decoy whose summary is shown; -1 means none, and Show sets it
    /// to 0.
    /// </summary>
    private int mHighlightedIndex = -1;
    private bool mShouldRefreshPage = false;
    private int mRefreshFrameCounter;
    private List<SpellAvailability> mDecoyList;
    /// <summary>
    /// Count of slots unlocked by the bunker level, set by PopulateSelectionSlots; it bounds the
    /// slot search and the shifting.
    /// </summary>
    private int mNumUnlockedSlots;

    /// <summary>
    /// Reusable selection buttons, holding the scene pool first and then any instantiated extras;
    /// entries are only ever added.
    /// </summary>
    private List<GameObject> mSelectionButtonCache;

    private SpellManager mSpellManager;
    private ResourceManager mResourceManager;

    private UISpriteManager mUiSpriteManager;

    private ScrimManagerController mScrimManager;
    private UiEventProxy mEventProxy;
    private MissionInfo mMissionInfo;

    private List<DecoySelectionButton> mActiveSelectionButtons;

    private Action<MissionInfo> mFinishCallback;


    public void OnEnable()
    {
        InitButtonCaches();


        mUiSpriteManager = UISpriteManager.Instance;

        mShouldRefreshPage = true;
        mRefreshFrameCounter = 2; // Needs 2 frames after it's activated because the UIGrid takes 2 frames to reposition itself.
    }

    public void Update()
    {
        // The first Update after OnEnable takes the counter from 2 to 1, and the second takes it
        // to 0 and runs RefreshPage once.
        if (mShouldRefreshPage)
        {
            mRefreshFrameCounter--;
            if (mRefreshFrameCounter <= 0)
            {
                mShouldRefreshPage = false;
                RefreshPage();
            }
        }
    }

    public void Show(MissionInfo missionInfo, Action<MissionInfo> doneCallback, World world, SpellManager spellManager)
    {
        mWorld = world;
        mResourceManager = mWorld.ResourceManager;
        mSpellManager = spellManager;
        mMissionInfo = missionInfo;

        mFinishCallback = doneCallback;
        mHighlightedIndex = 0;

        // Each entry's AreRequirementsMet is checked below and passed on to its button later.
        mDecoyList = mSpellManager.GetAllDefenseSpells(true);

        // Skip the screen if no decoy is available or no slot can be unlocked yet.
        bool atLeastOneDecoyAvailable = false;
        foreach (SpellAvailability decoyInfo in mDecoyList)
        {
            if (decoyInfo.AreRequirementsMet)
            {
                atLeastOneDecoyAvailable = true;
            }
        }

        // The tuning value is a comma-separated list of bunker levels, one per slot, and only its
        // first entry matters here. With "3,5,8" and bunker level 4, 3 <= 4, so the first slot can
        // be unlocked.
        string slotProgression = TuningVariables.Instance().GetVariableAsString("Slot Unlock Progression", string.Empty);
        int bunkerLevel = mWorld.Bunker.EntityDefinition.Level;
        bool slotCanBeUnlocked = (Convert.ToInt32(slotProgression.Split(',')[0]) <= bunkerLevel);

        if (!atLeastOneDecoyAvailable || !slotCanBeUnlocked)
        {
            // Skipping calls the finish callback directly and leaves the screen inactive, so no
            // input lock or scrim is applied.
            mFinishCallback(mMissionInfo);
            return;
        }

        // Enable the finish button
        FinishButtonGrayscaleSwitcher.SetGrayscale(false);
        FinishButtonGrayscaleSwitcher.Reset();

        // Activating runs OnEnable, which schedules the refresh that reads mDecoyList and
        // mHighlightedIndex, so both must be set above first.
        gameObject.SetActive(true);

        if (mEventProxy == null)
        {
            mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        }
        // Input is disabled while the screen is up; Hide sends the matching enabled event.
        mEventProxy.Dispatch_InputDisabledEvent();

        if (mScrimManager == null)
        {
            mScrimManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>().GetUiContent(
                UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
        }
        mScrimManager.ShowScrim(ScrimType.Standard);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
        // Clearing every slot here means selections do not carry over to the next Show.
        DeactivateAllButtons();

        if (mEventProxy == null)
        {
            mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        }
        mEventProxy.Dispatch_InputEnabledEvent();

        // The scrim manager is only looked up in Show, so this step is skipped if Show never
        // reached that point.
        if (mScrimManager != null)
        {
            mScrimManager.HideScrim(ScrimType.Standard);
        }

        base.DispatchEscapePressed();
    }

    public override void HandleEscapePressed()
    {
        Hide();
        // Unlike the back button, this returns to the rescue mission screen without passing the
        // mission id.
        Navigator.ShowRescueMissionScreen();
    }

    public bool IsDecoySelected(string decoyName)
    {
        // Matches by template name across the whole pool; every slot is cleared on refresh, so
        // only slots filled since then count.
        foreach (DecoySelectionSlot slot in DecoySelectionSlotPool)
        {
            if (slot.IsFilled && slot.SpellDefinition.Template.Name == decoyName)
            {
                return true;
            }
        }
        return false;
    }

    public DecoySelectionButton GetButtonForDecoy(string decoyName)
    {
        DecoySelectionButton found = null;
        // The list is null until the first RefreshPage, and then null is returned.
        if (mActiveSelectionButtons != null)
        {
            foreach (DecoySelectionButton button in mActiveSelectionButtons)
            {
                if (button.SpellDefinition.Template.Name == decoyName)
                {
                    found = button;
                    break;
                }
            }
        }
        return found;
    }

    public void OnCloseButtonPressed()
    {
        Hide();

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    public void OnBackButtonPressed()
    {
        Hide();

        Navigator.ShowRescueMissionScreen(mMissionInfo.Id);

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    public void OnStartMissionPressed()
    {
        // Checks run in order. Nothing slotted shows a minimum-selection popup, too little premium
        // currency shows a popup whose OK option still starts the mission, and otherwise the
        // mission starts now. With slot costs 5 and 10 and a balance of 12, the sum 15 exceeds 12,
        // so the popup appears.
        if (!AreAnyDecoysSlotted())
        {
            Navigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_DECOY_SELECT_MINIMUM_TITLE"),
                                       LocalizationUtil.LocPrint("TXT_POPUP_DECOY_SELECT_MINIMUM_MSG"),
                                       false,
                                       true);
        }
        else if (mWorld.ResourceManager.PremiumCurrencyBalance < GetSumOfCastCosts())
        {
            Navigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_DECOY_INSUF_PC_TITLE"),
                                       LocalizationUtil.LocPrint("TXT_POPUP_DECOY_INSUF_PC_MSG"),
                                       true,
                                       true,
                                       new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"),
                                                                           OnInsufPCPopupAccepted));
        }
        else
        {
            StartMission();
        }

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    private bool AreAnyDecoysSlotted()
    {
        foreach (DecoySelectionSlot slot in DecoySelectionSlotPool)
        {
            if (slot.IsFilled)
            {
                return true;
            }
        }
        return false;
    }

    private void OnInsufPCPopupAccepted(int popupButtonIndex)
    {
        StartMission();
    }

    private void StartMission()
    {
        // Populate defense spells list based on selection slots, then activate rescue mission.
        List<SpellDefinition> slottedDecoys = new List<SpellDefinition>();
        foreach (DecoySelectionSlot slot in DecoySelectionSlotPool)
        {
            // Contains skips a definition already collected, so the list handed on holds each
            // slotted definition once.
            if (slot.IsFilled && !slottedDecoys.Contains(slot.SpellDefinition))
            {
                slottedDecoys.Add(slot.SpellDefinition);
            }
        }
        mSpellManager.SetDefenseSpellsToBeSlotted(slottedDecoys);
        // The callback runs before Hide, so it sees the screen still active and input still
        // disabled.
        mFinishCallback(mMissionInfo);

        Hide();
    }

    public void OnSelectionButtonPressed(int selectionGridIndex)
    {
        DecoySelectionButton pressedButton = SelectionGrid.GetChild(selectionGridIndex).GetComponent<DecoySelectionButton>();
        // Moving the highlight unhighlights the previous button, found by its grid index, which
        // matches its decoy index.
        if (mHighlightedIndex != selectionGridIndex)
        {
            if (mHighlightedIndex != -1)
            {
                SelectionGrid.GetChild(mHighlightedIndex).GetComponent<DecoySelectionButton>().SetHighlighted(false);
            }
            pressedButton.SetHighlighted(true);
            ShowSummaryForDecoy(mDecoyList[selectionGridIndex].SpellDefinitionForCurrentLevel);
            mHighlightedIndex = selectionGridIndex;
        }

        int firstAvailableSlotIndex = GetAvailableSlotIndex();
        // A button that is already slotted or unavailable, or is pressed when every unlocked slot
        // is full, only updates the highlight and summary.
        if (!pressedButton.IsDepressed && pressedButton.IsAvailable && firstAvailableSlotIndex >= 0)
        {
            pressedButton.SetDepressed(true);

            // Decoys slotted from this screen pass false as the free flag to FillSlot.
            bool isFree = false;

            DecoySelectionSlot currentSlot = DecoySelectionSlotPool[firstAvailableSlotIndex];
            currentSlot.FillSlot(mDecoyList[selectionGridIndex].SpellDefinitionForCurrentLevel, mUiSpriteManager, selectionGridIndex,
                firstAvailableSlotIndex, isFree, this);

            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UISelectDecoy);
        }

        ShowSummaryForDecoy(mDecoyList[mHighlightedIndex].SpellDefinitionForCurrentLevel);
        UpdateFinishButton();
    }

    public void OnSlottedButtonPressed(int selectionGridIndex, int slotIndex)
    {
        // Copy forward data from each slot onto the previous slot.
        for (int i = slotIndex; i < mNumUnlockedSlots; i++)
        {
            // Each slot from the pressed one onward takes the next slot's decoy, button index and
            // boost flag, and the last unlocked slot is cleared. With A, B and C in three unlocked
            // slots and slot 0 pressed, the slots become B, C and empty.
            if (i == mNumUnlockedSlots - 1)
            {
                DecoySelectionSlotPool[i].ClearSlot();
            }
            else
            {
                DecoySelectionSlot nextSlotInfo = DecoySelectionSlotPool[i + 1];
                if (nextSlotInfo.IsFilled)
                {
                    DecoySelectionSlotPool[i].FillSlot(mDecoyList[nextSlotInfo.ButtonIndex].SpellDefinitionForCurrentLevel, mUiSpriteManager,
                                                       nextSlotInfo.ButtonIndex, i, nextSlotInfo.IsBoosted, this);
                }
                else
                {
                    DecoySelectionSlotPool[i].ClearSlot();
                }
            }
        }

        // The removed decoy's selection button is released so it can be slotted again.
        SelectionGrid.GetChild(selectionGridIndex).GetComponent<DecoySelectionButton>().SetDepressed(false);
        UpdateFinishButton();
    }

    private void ShowSummaryForDecoy(SpellDefinition decoyInfo)
    {
        string decoyUiAssetId = decoyInfo.Template.UiAssetId;
        string requiredBunker = decoyInfo.Template.RequiredBuildingName;

        // The sprite, name and description keys all come from the template's UiAssetId with fixed
        // prefixes.
        SummaryImage.sprite2D = mUiSpriteManager.FindSprite(ASSET_TYPE_BIG_SPELL_ICON + decoyUiAssetId);

        SummarySubtitle.text = Localization.Get(LOC_PREFIX_DECOY_NAME + decoyUiAssetId);
        SummaryDescription.text = LocalizationUtil.LocPrint(LOC_PREFIX_DECOY_DESC + decoyUiAssetId);
    }

    private void UpdateFinishButton()
    {
        // Only the look changes; the button can still be pressed, and OnStartMissionPressed
        // handles the empty case with a popup.
        if (AreAnyDecoysSlotted())
        {
            FinishButtonGrayscaleSwitcher.SetGrayscale(false);
            FinishButtonLabel.color = UiUtil.Instance().ColorTextStandard;
            FinishButtonLabel.effectColor = UiUtil.Instance().ColorTextOutlineStandard;
        }
        else
        {
            FinishButtonGrayscaleSwitcher.SetGrayscale(true);
            FinishButtonLabel.color = UiUtil.Instance().ColorTextDisabled;
            FinishButtonLabel.effectColor = UiUtil.Instance().ColorTextOutlineDisabled;
        }
    }

    /// <summary>
    /// Returns -1 if no open slots exist.
    /// </summary>
    private int GetAvailableSlotIndex()
    {
        // Stops at whichever is smaller, the pool length or the unlocked count. It relies on the
        // unlocked slots coming first, which holds when the progression levels never decrease.
        for (int i = 0; i < DecoySelectionSlotPool.Length && i < mNumUnlockedSlots; i++)
        {
            DecoySelectionSlot currentSlot = DecoySelectionSlotPool[i];
            if (!currentSlot.IsFilled)
            {
                return i;
            }
        }
        return -1;
    }


    private int GetSumOfCastCosts()
    {
        int sumOfCosts = 0;
        // Only filled slots count, and an empty selection sums to 0.
        foreach (DecoySelectionSlot slot in DecoySelectionSlotPool)
        {
            if (slot.IsFilled)
            {
                sumOfCosts += slot.SpellDefinition.CastCostPremiumCurrency;
            }
        }
        return sumOfCosts;
    }

    private void RefreshPage()
    {
        // The scroll view is reset both before rebuilding and again afterwards, once the grids
        // have repositioned their new children.
        ScrollView.ResetPosition();
        DeactivateAllButtons();

        InitializeSelectionGridSizeAndPosition();
        PopulateSelectionButtons();
        PopulateSelectionSlots();

        // The summary needs at least one button and a highlight, since it indexes mDecoyList by
        // mHighlightedIndex.
        if (mActiveSelectionButtons.Count > 0 && mHighlightedIndex >= 0)
        {
            ShowSummaryForDecoy(mDecoyList[mHighlightedIndex].SpellDefinitionForCurrentLevel);
        }

        ScrollView.ResetPosition();

        UpdateFinishButton();
    }

    private void InitializeSelectionGridSizeAndPosition()
    {
        Vector3 newLocalPosition = SelectionGrid.gameObject.transform.localPosition;
        // Only x changes, taken from the scroll panel's final clip region, while y and z are kept.
        newLocalPosition.x = ScrollPanel.finalClipRegion.x;
        SelectionGrid.gameObject.transform.localPosition = newLocalPosition;
    }

    private void PopulateSelectionButtons()
    {
        List<Transform> gridChildList = SelectionGrid.GetChildList();
        // Emptying and refilling the grid's child list in decoy order keeps each grid child index
        // equal to its decoy index, which the press handlers rely on.
        gridChildList.Clear();
        mActiveSelectionButtons = new List<DecoySelectionButton>();

        int numDecoysToDisplay = mDecoyList.Count;
        // Grows the cache to at least the decoy count, so MoveNext below succeeds for every decoy;
        // cached buttons beyond that stay inactive from DeactivateAllButtons.
        EnsureMinButtonCacheSize(mSelectionButtonCache, numDecoysToDisplay, DecoySelectionButtonPrefab);
        List<GameObject>.Enumerator cachedButtonEnumerator = mSelectionButtonCache.GetEnumerator();
        for (int i = 0; i < numDecoysToDisplay; i++)
        {
            SpellDefinition currentSpelllDef = mDecoyList[i].SpellDefinitionForCurrentLevel;
            if (cachedButtonEnumerator.MoveNext())
            {
                GameObject curButtonObj = cachedButtonEnumerator.Current;

                bool isAvailable = false;
                bool isSelected = (i == mHighlightedIndex);

                DecoySelectionButton buttonScript = curButtonObj.GetComponent<DecoySelectionButton>();
                buttonScript.Initialize(this, i, currentSpelllDef, mResourceManager, false, isAvailable, isSelected,
                    mDecoyList[i].AreRequirementsMet, mUiSpriteManager);
                mActiveSelectionButtons.Add(buttonScript);

                gridChildList.Add(curButtonObj.transform);
                curButtonObj.SetActive(true);
            }
        }
        cachedButtonEnumerator.Dispose();
        SelectionGrid.Reposition();
    }

    private void PopulateSelectionSlots()
    {
        // Each progression entry is the bunker level that unlocks the matching slot. With "3,5,8",
        // bunker level 5 and four pooled slots, the first two unlock, the third is locked showing
        // 8, and the fourth is hidden, leaving mNumUnlockedSlots at 2.
        string slotProgression = TuningVariables.Instance().GetVariableAsString("Slot Unlock Progression", string.Empty);
        string[] splitProgression = slotProgression.Split(',');

        List<Transform> slotBgGridChildList = SlotBgGrid.GetChildList();
        int bunkerLevel = mWorld.Bunker.EntityDefinition.Level;
        int currentSlotProgressionIndex = 0;
        mNumUnlockedSlots = 0;

        foreach (DecoySelectionSlot slot in DecoySelectionSlotPool)
        {
            // Every slot is emptied on refresh, including slots filled earlier.
            slot.ClearSlot();
            if (currentSlotProgressionIndex < splitProgression.Length)
            {
                int currentSlotLevel = Convert.ToInt32(splitProgression[currentSlotProgressionIndex]);
                if (bunkerLevel >= currentSlotLevel)
                {
                    slot.SetUnlocked();
                    mNumUnlockedSlots++;
                }
                else
                {
                    slot.SetLocked(currentSlotLevel);
                }
                // Only slots with a progression entry are shown and join the background grid.
                slot.gameObject.SetActive(true);
                slotBgGridChildList.Add(slot.gameObject.transform);
            }
            else
            {
                slot.gameObject.SetActive(false);
            }

            currentSlotProgressionIndex++;
        }

        SlotBgGrid.Reposition();
    }

    private void InitButtonCaches()
    {
        // Runs once, since later enables reuse the cache, so pool buttons are reparented and
        // linked to the scroll view only the first time.
        if (mSelectionButtonCache == null)
        {
            mSelectionButtonCache = new List<GameObject>();
            for (int i = 0; i < DecoySelectionButtonPool.Length; i++)
            {
                GameObject button = DecoySelectionButtonPool[i];
                button.transform.parent = DecoySelectionContainer.transform;
                button.GetComponent<UIDragScrollView>().scrollView = ScrollView;
                mSelectionButtonCache.Add(button);
            }
        }
    }

    private void EnsureMinButtonCacheSize(List<GameObject> cache, int minimum, GameObject prefab)
    {
        // A cache already at or above the minimum gives a count of 0 or less, and no buttons are
        // made; with 4 cached and 6 needed, two are made.
        int minbuttonCount = (minimum - cache.Count);

        for (int i = 0; i < minbuttonCount; i++)
        {
            GameObject newButton = (GameObject)Instantiate(prefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
            // New buttons start inactive at the container's origin with unit scale, and
            // PopulateSelectionButtons activates them when they are used.
            newButton.SetActive(false);
            newButton.transform.parent = DecoySelectionContainer.transform;
            newButton.transform.localScale = new Vector3(1f, 1f, 1f);
            newButton.transform.localPosition = new Vector3(0f, 0f, 0f);
            newButton.GetComponent<UIDragScrollView>().scrollView = ScrollView;
            cache.Add(newButton);
        }
    }

    private void DeactivateAllButtons()
    {
        // The null check covers calls made before OnEnable has built the cache.
        if (mSelectionButtonCache != null)
        {
            foreach (GameObject button in mSelectionButtonCache)
            {
                button.SetActive(false);
            }
        }

        foreach (DecoySelectionSlot slot in DecoySelectionSlotPool)
        {
            slot.ClearSlot();
        }
    }

}
