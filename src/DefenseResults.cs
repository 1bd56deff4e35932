/*
 * Runs the end-of-defense results screen. Show fills a results grid with survivor rows and, unless
 * nothing died, a grid of killed-unit counts, then loads the mission poster portrait and starts
 * the intro tweens. Reward items then play one at a time from a queue: Update's countdown and
 * OnAnimateResultListItemComplete move each item through HIDDEN, ANIMATING_IN, SHOWN and
 * ANIMATING_OUT. When the queue is empty, the prepared results grid and the buttons fade in. Hide
 * destroys the spawned rows, releases the poster sprite using the stored asset id and reports that
 * the defense has finished.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using TorviVia;

//-------------------------------------------------------------------------------------------------
// Shows special trader name and reward, and animates in results from defense.
//-------------------------------------------------------------------------------------------------
public class DefenseResults : UiScreenBase
{
    //-------------------------------------------------------------------------------------------------
    // PRIVATE DATA MEMBERS
    //-------------------------------------------------------------------------------------------------
    private const string ASSET_CIVILIANS_ICON = "ui_icon_population";
    private const string ASSET_AMMO_TRADER_ICON = "ui_icon_ammo_trader";
    private const string ASSET_STEEL_TRADER_ICON = "ui_icon_steel_trader";
    private const string ASSET_OIL_BARON_ICON = "ui_icon_oil_baron";
    private const string ASSET_SNIPER_ICON = "ui_icon_sniper";
    private const string ASSET_CIVILIANS_UNIT_PORTRAIT = "ui_unit_portrait_small_round_5";
    private const string ASSET_AMMO_TRADER_UNIT_PORTRAIT = "ui_unit_portrait_small_round_1";
    private const string ASSET_STEEL_TRADER_UNIT_PORTRAIT = "ui_unit_portrait_small_round_2";
    private const string ASSET_OIL_BARON_UNIT_PORTRAIT = "ui_unit_portrait_small_round_3";
    private const string ASSET_SNIPER_UNIT_PORTRAIT = "ui_unit_portrait_small_round_4";
    /// <summary>
    /// Seconds a reward item stays in SHOWN before Update reverses its tweens; the countdown
    /// subtracts World.SecondsPerGameFrame each frame.
    /// </summary>
    private const float ANIMATED_RESULT_ITEM_SHOWN_DELAY = 1.5f;
    /// <summary>
    /// Seconds Update waits after Show before the first queued reward item plays.
    /// </summary>
    private const float ANIMATION_STARTUP_DELAY = 1f;
    /// <summary>
    /// Prefix joined with the mission poster asset id to form the resource key; the same key is
    /// used to load, retry and release the portrait.
    /// </summary>
    private const string ASSET_TYPE_RESCUE_MISSION_PATH = "ui/art/missionportraits/";

    public GameObject AnimatedResultItemContainer = null;
    public GameObject ResultsListContainer = null;

    public GameObject PosterContainer = null;

    public GameObject FinishButton = null;

    public GameObject ResultsListItemPrefab = null;
    public GameObject KilledUnitItemPrefab = null;
    public GameObject RIPIcon = null;
    public GameObject PerfectLabel = null;
    public UI2DSprite PosterPortrait = null;
    public UIGrid ResultsList = null;
    public UIGrid KilledUnitsList = null;
    public UI2DSprite AnimatedResultItemIcon = null;
    public UILabel AnimatedResultItemLabel = null;
    public UiPosterLights PosterLightBulbs = null;
    public UIButton PlayAgainButton = null;
    public UIGrid ButtonGrid = null;
    public TweenScale DefenseResultsScaleTween = null;
    public TweenAlpha DefenseResultsAlphaTween = null;
    public TweenScale AnimatedResultItemScaleTween = null;
    public TweenAlpha AnimatedResultItemAlphaTween = null;
    public TweenRotation BloomRotationTween = null;
    public TweenAlpha BloomAlphaTween = null;
    public TweenAlpha FinishButtonAlphaTween = null;
    public TweenAlpha PlayButtonAlphaTween = null;
    public TweenScale PosterScaleTween = null;
    public TweenRotation PosterRotationTween = null;
    public TweenAlpha ResultsListAlphaTween = null;
    public TweenScale ResultsListScaleTween = null;
    /// <summary>
    /// Spawned results rows, kept so CleanUpGrid can destroy them; the list is created on the first
    /// populate and reused after that.
    /// </summary>
    private List<GameObject> mResultsListItems = null;
    /// <summary>
    /// Spawned killed-unit portraits; the RIP icon is not in this list, so cleanup never destroys
    /// it.
    /// </summary>
    private List<GameObject> mKilledUnitsListItems = null;
    /// <summary>
    /// Reward items waiting to play, in population, ammo, steel, fuel, sniper order; only entries
    /// with an amount above zero are queued.
    /// </summary>
    private Queue<AnimatedResultItemInfo> mAnimatedResultItemInfoQueue = null;
    /// <summary>
    /// Phase of the single reward item on screen; it changes only in AnimateResultListItems,
    /// OnAnimateResultListItemComplete and StartResultItemAnimation.
    /// </summary>
    private UiAnimationStateBasic mAnimatedResultItemAnimState = UiAnimationStateBasic.HIDDEN;
    /// <summary>
    /// Countdown in seconds, shared by the startup delay and the SHOWN hold time.
    /// </summary>
    private float mAnimatedResultItemTimer = 0f;
    /// <summary>
    /// True from StartResultItemAnimation until the first countdown expires, so Update ticks the
    /// timer while the state is still HIDDEN.
    /// </summary>
    private bool mDelayAnimStartup = false;
    /// <summary>
    /// Remembered so Update can retry the portrait load and Hide can release the same resource.
    /// </summary>
    private string mMissionPosterAssetId = null;

    //-------------------------------------------------------------------------------------------------
    // INTERNAL TYPES
    //-------------------------------------------------------------------------------------------------
    private class AnimatedResultItemInfo
    {
        public string IconAssetName = null;
        public string LabelText = null;
        public SundownAudioManager.SoundEffect SoundEffect = SundownAudioManager.SoundEffect.Null;

        public AnimatedResultItemInfo(string assetName, string labelText, SundownAudioManager.SoundEffect sfx)
        {
            IconAssetName = assetName;
            LabelText = labelText;
            SoundEffect = sfx;
        }
    };

    //-------------------------------------------------------------------------------------------------
    // PUBLIC METHODS
    //-------------------------------------------------------------------------------------------------
    public void Show(DefenseStats stats, string missionPosterAssetId, bool shouldShowPlayAgainButton)
    {
        // Unpacks the live defense stats into the full overload, passing the poster id through
        // unchanged.
        Show(stats.PopulationGain, stats.AmmoTradersSurvived, stats.AmmoTradersKilled, stats.SteelTradersSurvived, stats.SteelTradersKilled, stats.OilBaronsSurvived, stats.OilBaronsKilled, stats.SnipersSurvived, stats.SnipersKilled, stats.CiviliansKilled, stats.AmmoEarned, stats.SteelEarned, stats.PremiumCurrencyEarned, missionPosterAssetId, shouldShowPlayAgainButton);
    }

    /// <summary>
    /// Replays a logged mission entry through the same path as a live result, taking the poster id
    /// from the log entry.
    /// </summary>
    public void Show(TorviVia.MissionLogEntry summary, bool shouldShowPlayAgainButton)
    {
        Show(summary.PopulationGain, summary.AmmoTradersSurvived, summary.AmmoTradersKilled, summary.SteelTradersSurvived, summary.SteelTradersKilled, summary.OilBaronsSurvived, summary.OilBaronsKilled, summary.SnipersSurvived, summary.SnipersKilled, summary.CiviliansKilled, summary.AmmoEarned, summary.SteelEarned, summary.PremiumCurrencyEarned, summary.PosterAssetId, shouldShowPlayAgainButton);
    }

    /// <summary>
    /// Steps run in this order: the grids are filled first, the tweens are rewound before the
    /// object is activated and played, and the reward queue starts last. Update's startup countdown
    /// therefore runs on a fully built screen. Calling Show again rebuilds the results grid and
    /// restarts the queue.
    /// </summary>
    public void Show(int populationGain, int ammoTradersSurvived, int ammoTradersKilled, int steelTradersSurvived, int steelTradersKilled, int oilBaronsSurvived, int oilBaronsKilled, int snipersSurvived, int snipersKilled, int civiliansKilled, int ammoEarned, int steelEarned, int premiumCurrencyEarned, string missionPosterAssetId, bool shouldShowPlayAgainButton)
    {
        PopulateResultsList(populationGain, ammoTradersSurvived, steelTradersSurvived, oilBaronsSurvived, snipersSurvived, ammoEarned, steelEarned, premiumCurrencyEarned);

        // The perfect denfense label is shown or the killed unit Grid is initialized.
        if (civiliansKilled + ammoTradersKilled + steelTradersKilled + oilBaronsKilled + snipersKilled > 0)
        {
            // Example: 0 civilians and 1 sniper killed give a sum of 1, so the killed-units grid
            // is shown instead of the perfect label.
            PerfectLabel.SetActive(false);
            KilledUnitsList.gameObject.SetActive(true);

            PopulateKilledUnitsList(civiliansKilled, ammoTradersKilled, steelTradersKilled, oilBaronsKilled, snipersKilled);
        }
        else
        {
            PerfectLabel.SetActive(true);
            KilledUnitsList.gameObject.SetActive(false);
        }

        // Rewinding before activation makes each Show replay the intro tweens from their start
        // values, not from where an earlier showing stopped.
        DefenseResultsAlphaTween.ResetToBeginning();
        DefenseResultsScaleTween.ResetToBeginning();
        BloomAlphaTween.ResetToBeginning();

        this.gameObject.SetActive(true);
        DefenseResultsAlphaTween.PlayForward();
        DefenseResultsScaleTween.PlayForward();
        PosterLightBulbs.Initialize();

        // The portrait that matches the current mission is loaded.
        PosterPortrait.sprite2D = UISpriteManager.Instance.GetSpriteFromWWWResource(ASSET_TYPE_RESCUE_MISSION_PATH + missionPosterAssetId);
        // Stored after the load attempt so Update can retry while the sprite is null and Hide
        // releases the same key.
        mMissionPosterAssetId = missionPosterAssetId;

        ResultsList.Reposition();
        KilledUnitsList.Reposition();

        // Button visibility is set before the grid repositions so the layout sees the final set of
        // buttons; the whole ButtonGrid stays hidden until the reward queue finishes.
        PlayAgainButton.gameObject.SetActive(shouldShowPlayAgainButton);
        ButtonGrid.Reposition();
        // Hides the results grid and the buttons and queues the reward items; nothing plays until
        // Update's startup countdown expires.
        StartResultItemAnimation(populationGain, ammoEarned, steelEarned, premiumCurrencyEarned, snipersSurvived);
        StartPosterAnimation();
    }

    public override void Hide()
    {
        // Deactivating first also stops Unity from calling Update, which halts the reward
        // countdown.
        this.gameObject.SetActive(false);

        // Destroys the spawned rows; the RIP icon is only removed from the killed grid's child
        // list, because it is not tracked for destruction.
        CleanUpGrid(ResultsList, mResultsListItems);
        CleanUpGrid(KilledUnitsList, mKilledUnitsListItems);
        // Releases the poster under the id stored by Show; ReleaseAllWWWResources at the end then
        // drops any WWW resources still held.
        UISpriteManager.Instance.ReleaseSpriteFromWWWResource(ASSET_TYPE_RESCUE_MISSION_PATH + mMissionPosterAssetId);
        PosterLightBulbs.Hide();

        // Tells the UiEventProxy that the defense has finished.
        UiEventProxy uiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        // Dispatch is skipped when the found object has no UiEventProxy component.
        if (uiEventProxy != null)
        {
            uiEventProxy.Dispatch_DefenseFinished();
        }
        DispatchEscapePressed();
        UISpriteManager.Instance.ReleaseAllWWWResources();
    }

    /// <summary>
    /// Escape takes the same path as the finish button, including its click sound.
    /// </summary>
    public override void HandleEscapePressed()
    {
        OnFinishPressed();
    }

    public void OnFinishPressed()
    {
        Hide();
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    //-------------------------------------------------------------------------------------------------
    // MESSAGE HANDLERS
    //-------------------------------------------------------------------------------------------------
    public void Update()
    {
        // The countdown runs only during the startup delay or while an item is SHOWN. During
        // ANIMATING_IN and ANIMATING_OUT, the tween-completion handler drives progress instead.
        // Example: startup arms 1 s, so at 0.02 s per game frame the first item is dequeued after
        // roughly 50 frames, and that step resets the timer to 1.5 s.
        if (mDelayAnimStartup || mAnimatedResultItemAnimState == UiAnimationStateBasic.SHOWN)
        {
            mAnimatedResultItemTimer -= World.SecondsPerGameFrame;
            if (mAnimatedResultItemTimer <= 0)
            {
                // Once the flag is cleared, a HIDDEN state no longer keeps the countdown running,
                // so further progress waits on the state machine.
                mDelayAnimStartup = false;
                AnimateResultListItems();
            }
        }

        // Retries the portrait lookup every frame while the sprite is null, so a portrait the
        // sprite manager could not supply during Show appears once it can.
        if (PosterPortrait.sprite2D == null)
        {
            PosterPortrait.sprite2D = UISpriteManager.Instance.GetSpriteFromWWWResource(ASSET_TYPE_RESCUE_MISSION_PATH + mMissionPosterAssetId);
        }
    }

    /// <summary>
    /// When called after a reward item tween ends, a finished forward play marks the item SHOWN so
    /// Update starts its hold countdown. A finished reverse play marks it HIDDEN and advances
    /// straight to the next item. Calls in any other state change nothing.
    /// </summary>
    public void OnAnimateResultListItemComplete()
    {
        if (mAnimatedResultItemAnimState == UiAnimationStateBasic.ANIMATING_IN)
        {
            mAnimatedResultItemAnimState = UiAnimationStateBasic.SHOWN;   // Ready to move to next step in animation
        }
        else if (mAnimatedResultItemAnimState == UiAnimationStateBasic.ANIMATING_OUT)
        {
            mAnimatedResultItemAnimState = UiAnimationStateBasic.HIDDEN;
            AnimateResultListItems();                               // Kick off animation again, now that the UI is in state to display the next item
        }
    }

    //-------------------------------------------------------------------------------------------------
    // PRIVATE METHODS
    //-------------------------------------------------------------------------------------------------
    private void AnimateResultListItems()
    {
        // HIDDEN means the slot is free: the next queued item is shown or, once the queue is
        // empty, the final results grid and buttons are revealed.
        if (mAnimatedResultItemAnimState == UiAnimationStateBasic.HIDDEN)
        {
            AnimatedResultItemContainer.SetActive(false);
            if (mAnimatedResultItemInfoQueue.Count > 0)
            {
                AnimatedResultItemInfo itemInfo = mAnimatedResultItemInfoQueue.Dequeue();
                AnimatedResultItemIcon.sprite2D = UISpriteManager.Instance.FindSprite(itemInfo.IconAssetName);
                AnimatedResultItemLabel.text = itemInfo.LabelText;
                // Alpha starts at 0 so the item is not drawn fully opaque before the alpha tween
                // runs.
                AnimatedResultItemContainer.GetComponent<UIWidget>().alpha = 0f;

                // Hold time for SHOWN; Update does not count it down until the forward tweens
                // report completion.
                mAnimatedResultItemTimer = ANIMATED_RESULT_ITEM_SHOWN_DELAY;
                mAnimatedResultItemAnimState = UiAnimationStateBasic.ANIMATING_IN;

                AnimatedResultItemContainer.SetActive(true);
                AnimatedResultItemScaleTween.PlayForward();
                AnimatedResultItemAlphaTween.PlayForward();
                BloomAlphaTween.PlayForward();
                BloomRotationTween.PlayForward();

                SundownAudioManager.Instance.PlaySfx(itemInfo.SoundEffect);
            }
            else
            {
                // The container starts at two-thirds scale and fully transparent before its scale
                // and alpha tweens play, so it is not first seen at full size.
                ResultsListContainer.transform.localScale = new Vector3(0.6666f, 0.6666f);
                ResultsListContainer.GetComponent<UIWidget>().alpha = 0f; 
                ResultsListContainer.SetActive(true);
                ResultsListScaleTween.PlayForward();
                ResultsListAlphaTween.PlayForward();
                // The buttons were hidden by StartResultItemAnimation and return only here, so
                // Finish becomes visible after every reward item has played.
                ButtonGrid.gameObject.SetActive(true);
                FinishButtonAlphaTween.PlayForward();
                PlayButtonAlphaTween.PlayForward();
            }
        }
        else if (mAnimatedResultItemAnimState == UiAnimationStateBasic.SHOWN)
        {
            // Reached from Update when the SHOWN hold expires; reverse play hides the item, and
            // its completion returns the state to HIDDEN.
            mAnimatedResultItemAnimState = UiAnimationStateBasic.ANIMATING_OUT;
            AnimatedResultItemScaleTween.PlayReverse();
            AnimatedResultItemAlphaTween.PlayReverse();
        }
    }

    private void PopulateResultsList(int populationGain, int ammoTradersSurvived, int steelTradersSurvived, int oilBaronsSurvived, int snipersSurvived, int ammoEarned, int steelEarned, int premiumCurrencyEarned)
    {
        // The first call allocates the tracking list; later calls destroy rows left from an
        // earlier Show.
        if (mResultsListItems == null)
        {
            mResultsListItems = new List<GameObject>();
        }
        else
        {
            CleanUpGrid(ResultsList, mResultsListItems);
        }

        ResultsList.GetChildList().Clear();

        // Rows appear only for counts above zero. Example: populationGain 3 gives the label "3 "
        // plus the TXT_CIVILIAN_NAME_PLURAL text and the reward "+3 " plus the TXT_DEF_RESULTS_POP
        // text; a gain of 1 uses the _SINGULAR key instead.
        AddResultsListItem(populationGain, "TXT_CIVILIAN_NAME", ASSET_CIVILIANS_ICON, populationGain, "+", "TXT_DEF_RESULTS_POP", true);
        // Trader rows depend on survivors, not on earnings: 40 ammo earned with 0 ammo traders
        // surviving adds no row.
        AddResultsListItem(ammoTradersSurvived, "TXT_AMMOGUY_NAME", ASSET_AMMO_TRADER_ICON, ammoEarned, "+", "TXT_NAME_RESOURCE_AMMO");
        AddResultsListItem(steelTradersSurvived, "TXT_STEELGUY_NAME", ASSET_STEEL_TRADER_ICON, steelEarned, "+", "TXT_NAME_RESOURCE_STEEL");
        AddResultsListItem(oilBaronsSurvived, "TXT_FUELGUY_NAME", ASSET_OIL_BARON_ICON, premiumCurrencyEarned, "+", "TXT_NAME_RESOURCE_FUEL");
        // The sniper reward key is plural only above 1, matching the _SINGULAR suffix
        // AddResultsListItem picks for exactly 1.
        AddResultsListItem(snipersSurvived, "TXT_SNIPER_NAME", ASSET_SNIPER_ICON, snipersSurvived, "+", snipersSurvived > 1 ? "TXT_SNIPER_NAME_PLURAL" : "TXT_SNIPER_NAME_SINGULAR", true);

        ResultsList.Reposition();
    }

    private void PopulateKilledUnitsList(int civiliansKilled, int ammoTradersKilled, int steelTradersKilled, int oilBaronsKilled, int snipersKilled)
    {
        if (mKilledUnitsListItems == null)
        {
            mKilledUnitsListItems = new List<GameObject>();
        }
        else
        {
            CleanUpGrid(KilledUnitsList, mKilledUnitsListItems);
        }

        // The RIP icon enters the child list first, so it leads the row of killed-unit portraits.
        KilledUnitsList.GetChildList().Add(RIPIcon.transform);

        AddKilledUnitsListItem(civiliansKilled, ASSET_CIVILIANS_UNIT_PORTRAIT);
        AddKilledUnitsListItem(ammoTradersKilled, ASSET_AMMO_TRADER_UNIT_PORTRAIT);
        AddKilledUnitsListItem(steelTradersKilled, ASSET_STEEL_TRADER_UNIT_PORTRAIT);
        AddKilledUnitsListItem(oilBaronsKilled, ASSET_OIL_BARON_UNIT_PORTRAIT);
        AddKilledUnitsListItem(snipersKilled, ASSET_SNIPER_UNIT_PORTRAIT);

        KilledUnitsList.Reposition();
    }

    /// <summary>
    /// Empties the grid's child list before destroying, so the grid holds no references to
    /// destroyed objects; a null items list only clears the grid.
    /// </summary>
    private void CleanUpGrid(UIGrid grid, List<GameObject> items)
    {
        grid.GetChildList().Clear();
        if (items != null)
        {
            foreach (GameObject item in items)
            {
                GameObject.Destroy(item);
            }
            items.Clear();
        }
    }

    /// <summary>
    /// Builds the two label strings for one row. The item label takes the amount (when
    /// addItemAmountInDescription is set) and a name chosen by count: ignorePlural uses the bare
    /// key, exactly 1 appends _SINGULAR, and anything else appends _PLURAL. The reward label is the
    /// symbol and the amount, followed by a space and the localized reward text when a key is
    /// given.
    /// </summary>
    private void AddResultsListItem(int itemAmount, string itemNameLocKey, string assetName, int rewardAmount, string symbolBeforeAmount = "", string rewardLocKey = null, bool addItemAmountInDescription = true, bool ignorePlural = false)
    {
        // Zero or negative amounts add nothing, which keeps empty categories out of the grid.
        if (itemAmount > 0)
        {
            GameObject resultsItem = (GameObject)GameObject.Instantiate(ResultsListItemPrefab, Vector3.zero, Quaternion.identity);
            UiRescueResultsListItem item = resultsItem.GetComponent<UiRescueResultsListItem>();
            StringBuilder itemLabelText = new StringBuilder();
            if (addItemAmountInDescription) 
            {
                itemLabelText.Append(itemAmount + " ");
            }

            if (ignorePlural)
            {
                itemLabelText.Append(LocalizationUtil.LocPrint(itemNameLocKey));
            }
            else if (itemAmount == 1)
            {
                itemLabelText.Append(LocalizationUtil.LocPrint(itemNameLocKey + "_SINGULAR"));
            }
            else
            {
                itemLabelText.Append(LocalizationUtil.LocPrint(itemNameLocKey + "_PLURAL"));
            }

            StringBuilder rewardLabelText = new StringBuilder();
            rewardLabelText.Append(symbolBeforeAmount);
            rewardLabelText.Append(rewardAmount);
            if (rewardLocKey != null)
            {
                rewardLabelText.Append(" " + LocalizationUtil.LocPrint(rewardLocKey));
            }

            item.Initialize(itemLabelText.ToString(), assetName, rewardLabelText.ToString());

            ResultsList.GetChildList().Add(item.transform);
            // Setting transform.parent keeps the world scale, so the local scale is reset to one
            // to give the prefab's own size under the grid.
            resultsItem.transform.parent = ResultsList.transform;
            resultsItem.transform.localScale = Vector3.one;
            // Tracked so CleanUpGrid can destroy it on the next populate or on Hide.
            mResultsListItems.Add(resultsItem);
        }
    }

    private void AddKilledUnitsListItem(int itemAmount, string assetName)
    {
        if (itemAmount > 0)
        {
            GameObject killedUnitItem = (GameObject)GameObject.Instantiate(KilledUnitItemPrefab, Vector3.zero, Quaternion.identity);
            // Activated explicitly, since an instance copies the prefab's active state.
            killedUnitItem.SetActive(true);
            UILabel label = killedUnitItem.GetComponentInChildren<UILabel>();
            UI2DSprite icon = killedUnitItem.GetComponent<UI2DSprite>();
            // The count fills the single argument of TXT_TIMES_NUMBER; for example, 2 killed
            // snipers passes "2".
            label.text = LocalizationUtil.LocPrint("TXT_TIMES_NUMBER", new string[] { itemAmount.ToString() });
            icon.sprite2D = UISpriteManager.Instance.FindSprite(assetName);

            KilledUnitsList.GetChildList().Add(killedUnitItem.transform);
            killedUnitItem.transform.parent = KilledUnitsList.transform;
            killedUnitItem.transform.localScale = Vector3.one;
            mKilledUnitsListItems.Add(killedUnitItem);
        }
    }

    /// <summary>
    /// Resets the item state machine to HIDDEN with mDelayAnimStartup set, refills the queue and
    /// arms the 1 s startup countdown that Update runs. If every amount is zero, the queue stays
    /// empty and the results grid and buttons appear as soon as that countdown ends.
    /// </summary>
    private void StartResultItemAnimation(int populationGain, int ammoEarned, int steelEarned, int premiumCurrencyEarned, int snipersSurvived)
    {
        ResultsListContainer.SetActive(false);
        ButtonGrid.gameObject.SetActive(false);
        mAnimatedResultItemAnimState = UiAnimationStateBasic.HIDDEN;
        mDelayAnimStartup = true;
        if (mAnimatedResultItemInfoQueue == null)
        {
            mAnimatedResultItemInfoQueue = new Queue<AnimatedResultItemInfo>();
        }
        else
        {
            mAnimatedResultItemInfoQueue.Clear();
        }
        AddAnimatedResultItemInfo(ASSET_CIVILIANS_ICON, populationGain, "TXT_DEF_RESULTS_POP", SundownAudioManager.SoundEffect.UIMissionResultsPopulation, "+");
        AddAnimatedResultItemInfo(ASSET_AMMO_TRADER_ICON, ammoEarned, "TXT_NAME_RESOURCE_AMMO", SundownAudioManager.SoundEffect.UIMissionResultsAmmo);
        AddAnimatedResultItemInfo(ASSET_STEEL_TRADER_ICON, steelEarned, "TXT_NAME_RESOURCE_STEEL", SundownAudioManager.SoundEffect.UIMissionResultsSteel);
        AddAnimatedResultItemInfo(ASSET_OIL_BARON_ICON, premiumCurrencyEarned, "TXT_NAME_RESOURCE_FUEL", SundownAudioManager.SoundEffect.UIMissionResultsFuel);
        // The sniper item uses the plural key only above 1 and plays the population sound.
        AddAnimatedResultItemInfo(ASSET_SNIPER_ICON, snipersSurvived, snipersSurvived > 1 ? "TXT_SNIPER_NAME_PLURAL" : "TXT_SNIPER_NAME_SINGULAR", SundownAudioManager.SoundEffect.UIMissionResultsPopulation, "+");
        mAnimatedResultItemTimer = ANIMATION_STARTUP_DELAY;
    }

    private void AddAnimatedResultItemInfo(string iconAssetName, int itemAmount, string itemNameLocKey, SundownAudioManager.SoundEffect sfx, string symbolBeforeAmount = "")
    {
        // Label example: 12 ammo with no symbol gives "12 [02DC01]" followed by the localized ammo
        // name; population passes "+" and so reads "+12 ...".
        if (itemAmount > 0)
        {
            mAnimatedResultItemInfoQueue.Enqueue(new AnimatedResultItemInfo(iconAssetName, symbolBeforeAmount + itemAmount + " [02DC01]" + LocalizationUtil.LocPrint(itemNameLocKey), sfx));
        }
    }

    /// <summary>
    /// Only activates the poster container; no tweens start here.
    /// </summary>
    private void StartPosterAnimation()
    {
        PosterContainer.SetActive(true);
    }
}
