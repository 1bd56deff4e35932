/*
 * Raid-screen HUD components and two tutorial raid game modes. RaidResultsInfo derives resource
 * totals, a completion percentage and the win and shield-break flags from a resource storage and
 * zombie counts, and RaidTutorialMainMode reads those flags when it posts its raid report.
 * UIRaidTimer counts down from a duration and dispatches an expiry event through the scene's
 * UIEventProxy. RaidSelectionHud, MissionReplayHud and RaidReplayHud start and end those timers
 * while toggling buttons for browsing, raiding and replay. UIShieldHud and RaidReplayHud show the
 * remaining shield and swap to a cracked icon at zero, while RaiderPlacementArea highlights
 * terrain quadrants. The tutorial modes load a static world chosen by a tuning-variable key and
 * return to build mode if that load fails.
 */
using TorviVia;

using System;
using System.Collections.Generic;
using UnityEngine;





/// <summary>
/// Contains all information about the result of a raid.
/// </summary>
public class RaidResultsInfo {
    /// <summary>
    /// Every property below reads RaidResources or BonusResources on each access, so both must be
    /// assigned before any derived value is read.
    /// </summary>
    public RaidResultsInfo() {
    }



    /// <summary>
    /// Reports the ammo resource's Capacity, while AmmoObtained reports the same resource's
    /// AvailableCapacity.
    /// </summary>
    public int AmmoAvailable {
        get {
            return RaidResources.GetResource(ResourceType.Ammo).Capacity;
        }
    }

    public int AmmoObtained {
        get {
            return RaidResources.GetResource(ResourceType.Ammo).AvailableCapacity;
        }
    }

    public int SteelAvailable {
        get {
            return RaidResources.GetResource(ResourceType.Steel).Capacity;
        }
    }

    public int SteelObtained {
        get {
            return RaidResources.GetResource(ResourceType.Steel).AvailableCapacity;
        }
    }

    /// <summary>
    /// Indexes BonusResources by type. Nothing is cached, so a later change to BonusResources shows
    /// up on the next read.
    /// </summary>
    public int BonusAmmo {
        get {
            return BonusResources[ResourceType.Ammo];
        }
    }

    public int BonusSteel {
        get {
            return BonusResources[ResourceType.Steel];
        }
    }


    /// <summary>
    /// The shield counts as broken once the entered count reaches the maximum. For example, 5
    /// entered against a maximum of 5 gives true. A TownHallMaxZombies of 0 makes this true even
    /// when no zombies have entered.
    /// </summary>
    public bool IsShieldBroken {
        get {
            return ZombiesEnteredTownHall >= TownHallMaxZombies;
        }
    }

    /// <summary>
    /// Sums both resources before dividing, so ammo and steel weigh in by their raw amounts rather
    /// than by separate percentages.
    /// </summary>
    public float PercentComplete {
        get {
            int ammoAvailable = RaidResources.GetResource(ResourceType.Ammo).Capacity;
            int ammoObtained = RaidResources.GetResource(ResourceType.Ammo).AvailableCapacity;
            int steelAvailable = RaidResources.GetResource(ResourceType.Steel).Capacity;
            int steelObtained = RaidResources.GetResource(ResourceType.Steel).AvailableCapacity;

            int totalAvailable = ammoAvailable + steelAvailable;
            int totalObtained = ammoObtained + steelObtained;
            // Computes in double and floors to a whole percent. For example, capacities 1000 and
            // 1000 with 300 and 450 obtained give 750 * 100 / 2000 = 37.5, floored to 37. If both
            // capacities are 0, the double division does not throw: it yields NaN, or infinity
            // when something was obtained.
            float percentComplete = (float)Math.Floor((totalObtained * 100d / totalAvailable));
            return percentComplete;
        }
    }

    public bool DidRaiderWin {
        get {
            // Compares the floored percent against the "Min Win Percent" tuning value, which falls
            // back to 50. A floored 49 against 50 is a loss, and exactly 50 is a win.
            return PercentComplete >= TuningVariables.Instance().GetVariableAsFloat("Min Win Percent", 50);
        }
    }

    public string RaiderName { get; set; }
    public string RaideeName { get; set; }

    public int ZombiesEnteredTownHall { get; set; }
    public int TownHallMaxZombies { get; set; }

    public ResourceStorage RaidResources { get; set; }
    public ResourceCount BonusResources { get; set; }
}
/// <summary>
/// Stores and controls the state of the raid selection browse box.
/// Manages the spot, cancel, and search again buttons 
/// Manages the timers as well.
/// </summary>
public class RaidSelectionHud : MonoBehaviour 
{
	public UI2DSprite StartButton;
	public UI2DSprite CancelButton;

    public UIButton SearchAgainButton;
    public UILabel SearchAgainButtonTitleLabel;
    public UILabel SearchAgainButtonCostLabel;
    public UiSpriteGrayscaleSwitcher[] SearchAgainButtonGrayscaleSwitchers;


	public UIRaidTimer StartTimer;
	public UIRaidTimer RaidTimer;

	/// <summary>
	/// Assigned by StartRaidBrowsing from its arguments.
	/// </summary>
	DateTime mStartTime = new DateTime ();
	TimeSpan mTimerDuration = new TimeSpan ();

	

	/// <summary>
	/// Hides all three buttons until StartRaidBrowsing shows them.
	/// </summary>
	public void Start()
	{
		StartButton.gameObject.SetActive (false);
		CancelButton.gameObject.SetActive (false);
	    SearchAgainButton.gameObject.SetActive(false);
	}

    /// <summary>
    /// Shows the buttons and styles Search Again by affordability. It then starts StartTimer, which
    /// is separate from RaidTimer, which StartRaiding uses.
    /// </summary>
    public void StartRaidBrowsing(DateTime StartTime, TimeSpan timerDuration, int currentAmmo, int opponentSearchAmmoCost)
	{
		StartButton.gameObject.SetActive (true);
		CancelButton.gameObject.SetActive (true);
	    SearchAgainButton.gameObject.SetActive(true);

	    SearchAgainButtonCostLabel.text = opponentSearchAmmoCost.ToString();
	    // The button is disabled only when ammo is strictly below the cost. For example, 40 ammo
	    // against a cost of 50 disables it, while exactly 50 keeps it enabled.
	    if (currentAmmo < opponentSearchAmmoCost)
	    {
	        SearchAgainButtonCostLabel.color = UiUtil.Instance().ColorTextAlert;
	        SearchAgainButtonCostLabel.effectColor = UiUtil.Instance().ColorTextOutlineDisabled;
	        SearchAgainButtonTitleLabel.color = UiUtil.Instance().ColorTextDisabled;
	        SearchAgainButtonTitleLabel.effectColor = UiUtil.Instance().ColorTextOutlineDisabled;
            SearchAgainButton.isEnabled = false;
	        // Every grayscale switcher is set, so the button's sprites follow the same enabled or
	        // disabled state as its labels.
	        foreach (UiSpriteGrayscaleSwitcher switcher in SearchAgainButtonGrayscaleSwitchers)
	        {
	            switcher.SetGrayscale(true);
	        }
	    }
	    else
	    {
            SearchAgainButtonCostLabel.color = UiUtil.Instance().ColorTextStandard;
            SearchAgainButtonCostLabel.effectColor = UiUtil.Instance().ColorTextOutlineStandard;
            SearchAgainButtonTitleLabel.color = UiUtil.Instance().ColorTextStandard;
            SearchAgainButtonTitleLabel.effectColor = UiUtil.Instance().ColorTextOutlineStandard;
            SearchAgainButton.isEnabled = true;
            foreach (UiSpriteGrayscaleSwitcher switcher in SearchAgainButtonGrayscaleSwitchers)
            {
                switcher.SetGrayscale(false);
            }
        }

		mStartTime = StartTime;
		mTimerDuration = timerDuration;
	    
		// Only the browse countdown starts here. The raid countdown is left to StartRaiding.
		StartTimer.StartRaidTimer (timerDuration);
	}

	/// <summary>
	/// Leaves CancelButton visible, so the raid can still be cancelled after it starts. The
	/// StartTime argument is not stored here.
	/// </summary>
	public void StartRaiding(DateTime StartTime, TimeSpan timerDuration)
	{
		StartButton.gameObject.SetActive (false);
	    SearchAgainButton.gameObject.SetActive(false);
		RaidTimer.StartRaidTimer (timerDuration);
	}

	/// <summary>
	/// Hides every button and ends RaidTimer. RaidingEnded differs in that it leaves the timers
	/// untouched.
	/// </summary>
	public void CancelRaiding()
	{
		CancelButton.gameObject.SetActive (false);
		StartButton.gameObject.SetActive (false);
	    SearchAgainButton.gameObject.SetActive(false);
	    RaidTimer.EndRaidTimer ();
	}

	public void RaidingEnded()
	{
		CancelButton.gameObject.SetActive (false);
		StartButton.gameObject.SetActive (false);
	    SearchAgainButton.gameObject.SetActive(false);

	}
}
/// <summary>
/// Handles fading in/out and coloring of the "troop available square".
/// </summary>
public class RaiderPlacementArea : MonoBehaviour {
    public World World;

    public AnimateFadeIn AnimateFadeIn;
    public AnimateFadeOut AnimateFadeOut;

    public SpriteRenderer NorthEastSprite;
    public SpriteRenderer SouthEastSprite;
    public SpriteRenderer SouthWestSprite;
    public SpriteRenderer NorthWestSprite;

    /// <summary>
    /// Channel values are divided by 255 to convert 0–255 byte values into the 0–1 range that
    /// Unity's Color uses.
    /// </summary>
    private static readonly Color kPlacementValidColor = new Color(71 / 255.0f, 246 / 255.0f, 149 / 255.0f);

    /// <summary>
    /// Stays true during an animated Hide. Show recognises that case through
    /// AnimateFadeOut.IsAnimating, and only a non-animated Hide or OnDisable clears it.
    /// </summary>
    bool mIsShowing;

    /// <summary>
    /// Shows the area and immediately queues a fade out with a delay of 1, so the highlight appears
    /// and then fades by itself.
    /// </summary>
    public void Flash() {
        Show();
        AnimateOut(1);
    }


    /// <summary>
    /// Clears the flag so the next Show after the object is disabled replays the fade in instead of
    /// being skipped.
    /// </summary>
    protected void OnDisable() {
        mIsShowing = false;
    }

    /// <summary>
    /// The quadrant sprites are refreshed on every call, even when the area is already showing. The
    /// fade in only restarts after a hide or while a fade out is running.
    /// </summary>
    public void Show() {
        RefreshPlacementAreas();
        if (!mIsShowing || AnimateFadeOut.IsAnimating) {
            mIsShowing = true;

            // Stops a running fade out first so it does not compete with the fade in started
            // below.
            if (AnimateFadeOut.IsAnimating) {
                AnimateFadeOut.StopAnimation();
            }

            gameObject.SetActive(true);
            AnimateFadeIn.StartAnimation();
        }
    }

    /// <summary>
    /// An animated hide only starts the fade out and leaves mIsShowing true. The immediate path
    /// deactivates the object and clears the flag at once.
    /// </summary>
    public void Hide(bool animateOut = true) {

        if (animateOut) {
            AnimateFadeOut.StartAnimation();
        } else {
            gameObject.SetActive(false);
            mIsShowing = false;
        }
    }

    /// <summary>
    /// Sets the delay on the shared AnimateFadeOut component, so that delay stays in effect for
    /// later fade outs started through Hide.
    /// </summary>
    private void AnimateOut(float delay = 0) {
        AnimateFadeOut.Delay = delay;
        AnimateFadeOut.StartAnimation();
    }

    /// <summary>
    /// Turns all four sprites off first, so a quadrant that has lost its intersection since the
    /// last refresh is no longer shown.
    /// </summary>
    private void RefreshPlacementAreas() {
        NorthEastSprite.gameObject.SetActive(false);
        SouthEastSprite.gameObject.SetActive(false);
        SouthWestSprite.gameObject.SetActive(false);
        NorthWestSprite.gameObject.SetActive(false);

        // Only quadrants with an intersection are lit. Two quadrants that share a sector simply
        // activate the same sprite twice.
        foreach (Quadrant q in World.Terrain.Quadrants) {
            if (q.HasIntersection) {
                switch (q.Sector) {
                    case Quadrant.Location.NorthEast:
                        SetActive(NorthEastSprite);
                        break;

                    case Quadrant.Location.SouthEast:
                        SetActive(SouthEastSprite);
                        break;

                    case Quadrant.Location.SouthWest:
                        SetActive(SouthWestSprite);
                        break;

                    case Quadrant.Location.NorthWest:
                        SetActive(NorthWestSprite);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Re-applies the fixed color on every activation, overriding any tint left on the sprite.
    /// </summary>
    private void SetActive(SpriteRenderer sprite) {
        sprite.gameObject.SetActive(true);
        sprite.color = kPlacementValidColor;
    }

    public bool IsShowing {
        get { return mIsShowing; }
    }
}
/// <summary>
/// Controls the timer that is shown in the raid ui.
/// Can be paused.
/// </summary>
public class UIRaidTimer : MonoBehaviour {
    public UILabel RaidTimer;
    bool mShowTimer = false;
    bool mHasExpired = false;

    DateTime mPauseStartTime = new DateTime ();
    /// <summary>
    /// Duration in seconds, taken from TimeSpan.TotalSeconds in StartRaidTimer.
    /// </summary>
    double mTimerDuration = 0;
    bool mIsPaused = false;
    double mElapsedTime = 0;

	TorviVia.UiEventProxy mUiEventProxy;

    /// <summary>
    /// Finds the proxy by GameObject name. A scene without an object named "UIEventProxy" makes
    /// Find return null, and the GetComponent call then throws.
    /// </summary>
    public void Start()
    {
		GameObject uiEventProxyObj = GameObject.Find ("UIEventProxy");
		mUiEventProxy = uiEventProxyObj.GetComponent<TorviVia.UiEventProxy> ();
    }

    public void Update()
    {
        // Elapsed time accumulates on every frame before the flag checks, including frames where
        // the timer is hidden, expired or paused. StartRaidTimer resets it to 0.
        mElapsedTime += World.DeltaTime;
        if (mShowTimer && mHasExpired == false && mIsPaused == false)
        {
            
            double secondsLeft = mTimerDuration - mElapsedTime;
            // Flooring keeps the label updating through the final fractional second. With 180
            // seconds and 179.6 elapsed, 0.4 floors to 0 and is still shown. At 180.1 elapsed,
            // -0.1 floors to -1 and the timer expires.
            if (Mathf.FloorToInt((float)secondsLeft) >= 0)
            {
                RaidTimer.text = LocalizationUtil.TimeToString(secondsLeft);
            }
            else
			{
				// The expiry event fires once, because mHasExpired blocks this branch until
				// StartRaidTimer clears it.
				mUiEventProxy.Dispatch_RaidTimerExpired();
                RaidTimer.text = LocalizationUtil.TimeToString(0);
                mHasExpired = true;
            }
        }
    }

    /// <summary>
    /// Restarts from zero and clears expiry, so a timer can be reused for another countdown after
    /// ending or expiring.
    /// </summary>
    public void StartRaidTimer(TimeSpan timerDuration)
    {
        mShowTimer = true;
        mTimerDuration = timerDuration.TotalSeconds;
        RaidTimer.gameObject.SetActive(true);
        mHasExpired = false;
        mElapsedTime = 0;
    }

    /// <summary>
    /// While paused, Update skips both the label refresh and the expiry check.
    /// </summary>
    public void PauseRaidTimer()
    {
        mPauseStartTime = DateTime.UtcNow;
        mIsPaused = true;
    }

    public void UnPauseRaidTimer()
    {
        mIsPaused = false;
    }

    /// <summary>
    /// Stops label updates and hides the label, but does not clear mHasExpired or mElapsedTime.
    /// StartRaidTimer resets those.
    /// </summary>
    public void EndRaidTimer()
    {
        mShowTimer = false;
        RaidTimer.gameObject.SetActive(false);
    }
}
/// <summary>
/// Manages the ui hud items (meter and icon) during a raid.
/// Animates them when they change.
/// </summary>
public class UIShieldHud : MonoBehaviour 
{
    public UiMeter ProgressBar;
    public UI2DSprite BarLeftCap;
    public UI2DSprite BarRightCap;
    public UI2DSprite BarStretch;
    public UIWidget ZombieHand;
    public UI2DSpriteAnimation ZombieHandAnimation;
    public UI2DSprite ShieldRemainingIcon;
	public UILabel ShieldRemainingLabel;
	public UILabel ShieldBreakBonusLabel;
	public TweenScale ZombieHandScaleTween;
	public TweenPosition ShieldIconPositionTween;
	public TweenScale ShieldScaleTween;

    private bool mBonusLabelEnabled = false;
	/// <summary>
	/// Counts Update calls while the zombie hand animates. The animation stops when the count
	/// reaches 30.
	/// </summary>
	private float mElapsedAnimationFrames = 0;
	/// <summary>
	/// Divisor for the progress percentage. It starts at 1 and is replaced by Initialize.
	/// </summary>
	private int mMaxShieldValue = 1;
    private bool mZombieHandIsAnimating = false;


	/// <summary>
	/// Resets the meter to full, places the hand at the right end of the bar's foreground, restores
	/// the shield icon and the green bar colors, and starts the hand's scale tween and animation.
	/// </summary>
	public void Initialize(int maxShieldValue, bool bonusLabelEnabled)
	{
		mElapsedAnimationFrames = 0;

		mMaxShieldValue = maxShieldValue;
		ProgressBar.SetValue(1.0f);
	    mBonusLabelEnabled = bonusLabelEnabled;

		Vector3 currentPosition = ProgressBar.gameObject.transform.localPosition;
		currentPosition.x = currentPosition.x + ProgressBar.ForegroundWidth;
		ZombieHand.transform.localPosition = currentPosition;

        ShieldRemainingLabel.text = maxShieldValue.ToString();
        ShieldRemainingLabel.gameObject.SetActive(true);
		ShieldRemainingIcon.sprite2D = UISpriteManager.Instance.FindSprite ("ui_icon_shield");
	    ShieldBreakBonusLabel.gameObject.SetActive(false);

		BarLeftCap.color = Color.green;
		BarRightCap.color = Color.green;
		BarStretch.color = Color.green;

		// Resets the tween before the object is activated, so PlayForward runs from its start
		// state instead of continuing from where a previous raid left it.
		ZombieHandScaleTween.ResetToBeginning ();
        
		gameObject.SetActive (true);
		ZombieHandScaleTween.PlayForward ();
        ZombieHandAnimation.Play();
        ShieldIconPositionTween.enabled = true;
        mZombieHandIsAnimating = true;
		// Starting the count at 15 makes this first hand animation last 15 Update calls, since
		// Update stops it at 30.
		mElapsedAnimationFrames = 15f;
	}

	/// <summary>
	/// Ignored while the HUD object is inactive. Each call moves the hand and restarts its
	/// animation, but does not reset mElapsedAnimationFrames. A call during a running animation
	/// therefore only extends it to the frame count already in progress.
	/// </summary>
	public void UpdateShieldProgress(int currentRemainingShield)
	{
        if (gameObject.activeSelf)
		{
			// At zero or below the hand and count label are hidden, the icon becomes the cracked
			// shield, and the bonus label appears only if Initialize enabled it.
			if (currentRemainingShield > 0)
		    {
		        ShieldRemainingLabel.text = currentRemainingShield.ToString();
		    }
			else
			{
			    ZombieHand.gameObject.SetActive(false);
                ShieldRemainingLabel.gameObject.SetActive(false);
                ShieldRemainingIcon.sprite2D = UISpriteManager.Instance.FindSprite("ui_icon_cracked_shield");
                ShieldScaleTween.PlayForward();
			    if (mBonusLabelEnabled)
			    {
			        ShieldBreakBonusLabel.gameObject.SetActive(true);
			    }
			}

			// The percentage is clamped to at most 1 but not at 0. For example, a maximum of 10
			// with 4 remaining gives 0.4, and the bar tweens to 0.4 using a tween time of 30.
			float percent = (float)currentRemainingShield / (float)mMaxShieldValue;
			int tweenTime = 30;
			percent = Mathf.Min(percent, 1.0f);
			ProgressBar.SetValue(percent, tweenTime, 0);

			Vector3 currentPosition = ProgressBar.gameObject.transform.localPosition;
			// The hand sits at the bar's left position plus the same fraction of the foreground
			// width. With a width of 200 and 0.4, it lands 80 units right of the bar's position.
			currentPosition.x = currentPosition.x + (ProgressBar.ForegroundWidth * percent);
			ZombieHand.transform.localPosition = currentPosition;
            ZombieHandAnimation.Play();
		    ShieldIconPositionTween.enabled = true;
            mZombieHandIsAnimating = true;
		}
	}

	/// <summary>
	/// Advances the frame count by one per Update while animating. At 30 it pauses the hand
	/// animation, disables the icon position tween and resets the count to 0 for the next update.
	/// </summary>
	public void Update ()
	{
        if (mZombieHandIsAnimating)
        {
            if (mElapsedAnimationFrames >= 30f)
            {
                mZombieHandIsAnimating = false;
                mElapsedAnimationFrames = 0;
                ZombieHandAnimation.Pause();
                ShieldIconPositionTween.enabled = false;
            }
            else
            {
                ++mElapsedAnimationFrames;
            }
        }
	}
}
/// <summary>
/// Specialized raid mode that handles the raid tutorial intro sequence.
/// </summary>
public class RaidTutorialIntroMode : RaidTutorialMainMode {
	/// <summary>
	/// Overrides the mode type and string so this mode identifies itself separately from
	/// RaidTutorialMainMode.
	/// </summary>
	public override GameModeType GetGameModeType() { return GameModeType.RaidTutorialIntro; }
	public override string GetGameModeString() { return "RaidTutorialIntro"; }

    protected override void ShowTroopToolbar()
    {
        HeroStats savedRaidHero = mRaiderHeroStats;
        mRaiderHeroStats = null; // Setting this to null in effect disables hero deployment on the troop toolbar.
        base.ShowTroopToolbar();
    }

    protected override string GetStaticWorldKey()
    {
        // Uses the first tutorial world key, while RaidTutorialMainMode uses the second. Both fall
        // back to an empty string when the tuning variable is absent.
        return TuningVariables.Instance().GetVariableAsString("Raid Tutorial 01 Static World Id", string.Empty);
    }

    protected override void AddRaidHero(ArmyManifest manifest, int raidHeroLevel)
    {
        // In the raid tutorial intro mode the raid hero is not added until after the scripted hero walk in and hero place bubble.
    }

    /// <summary>
    /// With this empty override, OnActivated adds no ZombieMale units to the attacker reserves in
    /// this mode.
    /// </summary>
    protected override void AddTutorialTroops()
    {
        // In the raid tutorial intro mode the raid hero follows the troops so don't give the hero to the player until later.
    }
}
/// <summary>
/// Raid mode that loads a fixed static world chosen by a tuning variable instead of a live
/// opponent. It stocks the attacker reserves with tutorial troops on activation and disables
/// replays. Once the world loads it enters the browsing state with troop dropping allowed. On
/// completion it posts a raid report, or it returns to build mode with a popup if the world fails
/// to load.
/// </summary>
public class RaidTutorialMainMode : RaidModeBase {
	public override GameModeType GetGameModeType() { return GameModeType.RaidTutorialMain; }
	public override string GetGameModeString() { return "RaidTutorialMain"; }

    /// <summary>
    /// Passed as the last argument to SetUnits in AddTutorialTroops.
    /// </summary>
    protected static readonly int kTutorialUnitsAvailable = 20;
    
    protected override void Awake()
    {
        base.Awake();

        // Set after base.Awake, so any value the base class assigns during Awake is overridden.
        ReplayEnabled = false;
    }

    protected override void OnActivated()
    {
        // The tutorial troops are added before base.OnActivated runs, so the reserves are already
        // stocked during the base activation.
        AddTutorialTroops();

        base.OnActivated();

        mTransitionOverlay.Show(this, true);
        // Subscribes before the request is enqueued, so the WorldLoaded handler is in place before
        // the load can finish.
        World.WorldLoaded += OnWorldLoaded;
        string worldKey = GetStaticWorldKey();
        EternalRequestLoadStaticWorld request = new EternalRequestLoadStaticWorld(worldKey, EntityGroup.Raidee);
        ServerRequestManager.Instance.Enqueue(request);
        request.RequestFailed += LoadStaticWorld_RequestFailed;
    }

    /// <summary>
    /// Undoes the WorldLoaded subscription so a later load cannot trigger tutorial setup. It then
    /// returns to build mode, tells the player with a localized popup and reports a connectivity
    /// error through telemetry.
    /// </summary>
    protected void LoadStaticWorld_RequestFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        World.WorldLoaded -= OnWorldLoaded;
        CurrentGameMode.TransitionToBuildMode();
        mUINavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_POPUP_STATIC_WORLD_LOAD_FAILED_TITLE"),
                                        LocalizationUtil.LocPrint("TXT_POPUP_STATIC_WORLD_LOAD_FAILED_MESSAGE"), false);
        Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateConnectivityErrorEvent("Raid tutorial static world load failed"));
    }

    /// <summary>
    /// Runs the base world setup first, then permits troop drops, enters browsing and enables the
    /// toolbar buttons so the player can start placing units.
    /// </summary>
    protected override void OnWorldLoaded(object sender, EventArgs e)
    {
        base.OnWorldLoaded(sender, e);
        
        PlaceRaider.IsAllowedToDropTroops = true;
        State = RaidState.State_Browsing;
        mTroopToolbar.SetButtonsEnabled(true);
    }

    protected override void CompleteRaid()
    {
        base.CompleteRaid();

        // XP is awarded only when the shield broke. Otherwise it stays 0, and the tuning value
        // itself falls back to 0 when missing.
        int attackerXpEarned = 0;
        if(mRaidResultsInfo.IsShieldBroken)
        {
            attackerXpEarned = TuningVariables.Instance().GetVariableAsInt("XP For Raid", 0);
        }
        // Builds the army manifest sent in the report from the difference between the current
        // reserves and the reserves held at the start of the raid.
        ArmyManifest raidArmyManifest = mCurrentReserveTroops.GetDifferenceFrom(mStartingReserveTroops);
        EternalRequestPostRaidReport request = new EternalRequestPostRaidReport(World.ResourceManager,
                                                                                 mRaidResultsInfo.RaidResources,
                                                                                 World.GetOwnerId(),
                                                                                 string.Empty,
                                                                                 raidArmyManifest.Serialize(),
                                                                                 mCurrentReserveTroops.Serialize(),
                                                                                 mRaidResultsInfo.BonusResources,
                                                                                 mRaidResultsInfo.IsShieldBroken,
                                                                                 mRaidStartTime,
                                                                                 mRaidFinishTime,
                                                                                 attackerXpEarned,
                                                                                 mTriggeredTrapIds,
                                                                                 mRaidResultsInfo.DidRaiderWin,
                                                                                 false);
        ServerRequestManager.Instance.Enqueue(request);
    }

    /// <summary>
    /// Writes directly into World.AttackerReserves, passing 1 and kTutorialUnitsAvailable for the
    /// "ZombieMale" unit type.
    /// </summary>
    protected virtual void AddTutorialTroops()
    {
        ArmyManifest reserves = World.AttackerReserves;
        reserves.SetUnits("ZombieMale", 1, kTutorialUnitsAvailable);
    }

    protected virtual string GetStaticWorldKey()
    {
        return TuningVariables.Instance().GetVariableAsString("Raid Tutorial 02 Static World Id", string.Empty);
    }
}
/// <summary>
/// Hud for the Mission Replay (and related modes).
/// Handles displaying the replay mode timer, and other replay state.
/// </summary>
public class MissionReplayHud : MonoBehaviour
{
    public UIRaidTimer RaidTimer;
    public UI2DSprite PlayButtonIcon;

    /// <summary>
    /// Assigned by StartReplay from its arguments.
    /// </summary>
    DateTime mStartTime = new DateTime();
    TimeSpan mTimerDuration = new TimeSpan();

    bool mIsPaused = false;
    
    UiEventProxy mUiEventProxy;

    public void Start()
    {
        // Needs a scene object named "UIEventProxy". Otherwise Find returns null and this line
        // throws.
        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
    }


    /// <summary>
    /// Clears the paused flag along with starting the timer, so a new replay always begins in the
    /// playing state.
    /// </summary>
    public void StartReplay(DateTime StartTime, TimeSpan timerDuration)
    {
        mStartTime = StartTime;
        mTimerDuration = timerDuration;
        mIsPaused = false;

        RaidTimer.StartRaidTimer(timerDuration);
        gameObject.SetActive(true);
    }

    public void EndReplay()
    {
        RaidTimer.EndRaidTimer();
        gameObject.SetActive(false);
    }
    

    #region Event Handling
    public void OnReturnHomeButtonPressed()
    {
        mUiEventProxy.Dispatch_ReplayEndButtonPressed();
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }
    /// <summary>
    /// Toggles pause. The icon shows pause while playing and play while paused, and the new paused
    /// state is dispatched to listeners after the timer is updated.
    /// </summary>
    public void OnPlayButtonPressed()
    {
        if (mIsPaused)
        {
            PlayButtonIcon.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_pause");
            mIsPaused = false;
            RaidTimer.UnPauseRaidTimer();
        }
        else
        {
            PlayButtonIcon.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_play");
            mIsPaused = true;
            RaidTimer.PauseRaidTimer();
        }

        mUiEventProxy.Dispatch_ReplayPlayButtonPressed(mIsPaused);
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }
    #endregion
}
/// <summary>
/// Hud for raid replay or watching an opponent's base.
/// Should track the resource and expended units as the raid mode is performed.
/// </summary>
public class RaidReplayHud : MonoBehaviour 
{
    public UIRaidTimer RaidTimer;
    public UiResourceMeter UserAmmoMeter;
    public UiResourceMeter UserSteelMeter;
    public UILabel AvailableLootAmmoLabel;
    public UILabel AvailableLootSteelLabel;
    public UILabel DefenderNameLabel;
    public UILabel AttackerNameLabel;
    public UI2DSprite ShieldRemainingIcon;
    public UILabel ShieldRemainingLabel;
    public UILabel ShieldBreakBonusLabel;
    public UI2DSprite PlayButtonIcon;
    public UIGrid ExpendedUnitsGrid;
    public GameObject ExpendedUnitPrefab;

	DateTime mStartTime = new DateTime ();
	TimeSpan mTimerDuration = new TimeSpan ();

	/// <summary>
	/// Snapshot of the user's ammo amount and capacity taken at StartReplay. Meter values in
	/// UpdateExternal are computed from this baseline rather than from live totals.
	/// </summary>
	ResourceTotal mStartingUserAmmoResourceTotal;
	ResourceTotal mStartingUserSteelResourceTotal;
	int mStartingAvailableLootAmmo = 0;
	int mStartingAvailableLootSteel = 0;
	/// <summary>
	/// Last raided amount that was drawn. UpdateExternal redraws only when the newly computed
	/// amount differs from this.
	/// </summary>
	int mLastTotalLootAmmoRaided = 0;
	int mLastTotalLootSteelRaided = 0;
	/// <summary>
	/// StartReplay sets this to the maximum shield, so a first update with a still-full shield
	/// changes nothing.
	/// </summary>
	int mLastShieldRemaining = 0;

	bool mIsPaused = false;

	TorviVia.UiEventProxy mUiEventProxy;

    // Expended units
    Dictionary<string, UiExpendedUnit> mExpendedUnitsMap;


    public void Start()
    {
		GameObject uiEventProxyObj = GameObject.Find ("UIEventProxy");
		mUiEventProxy = uiEventProxyObj.GetComponent<TorviVia.UiEventProxy> ();
    }

	/// <summary>
	/// Updates the meters. 
	/// </summary>
	/// <param name="shieldRemaining">Shield remaining.</param>
	/// <param name="availableLootAmmo">Available loot ammo.</param>
	/// <param name="availableLootSteel">Available loot steel.</param>
    public void UpdateExternal(int shieldRemaining, int availableLootAmmo, int availableLootSteel)
    {
        if (gameObject.activeSelf)
		{
		    // The shield label and icon are rewritten only when the value changes. Any value at or
		    // below zero shows the cracked icon and the bonus label.
		    if (mLastShieldRemaining != shieldRemaining)
            {
                if (shieldRemaining > 0)
                {
                    ShieldRemainingLabel.text = shieldRemaining.ToString();
                    ShieldRemainingLabel.gameObject.SetActive(true);
                    ShieldRemainingIcon.sprite2D = UISpriteManager.Instance.FindSprite("ui_icon_shield");
                    ShieldBreakBonusLabel.gameObject.SetActive(false);
                }
                else
                {
                    ShieldRemainingLabel.gameObject.SetActive(false);
                    ShieldRemainingIcon.sprite2D = UISpriteManager.Instance.FindSprite("ui_icon_cracked_shield");
                    ShieldBreakBonusLabel.gameObject.SetActive(true);
                }
                mLastShieldRemaining = shieldRemaining;
            }

            // Raided loot is the drop in the defender's available loot since the start. For
            // example, a starting 1000 with 700 now available means 300 raided.
            int lootAmmoRaided = mStartingAvailableLootAmmo - availableLootAmmo;
            int lootSteelRaided = mStartingAvailableLootSteel - availableLootSteel;

            // The meter and label update only when the raided amount changed and the user's total
            // would fit in capacity. For example, 500 of 2000 plus 300 raided shows 800. With 1900
            // of 2000 plus 150, the total of 2050 is over capacity, so nothing is drawn and the
            // last value is kept.
            if (mLastTotalLootAmmoRaided != lootAmmoRaided
                && mStartingUserAmmoResourceTotal.Amount + lootAmmoRaided <= mStartingUserAmmoResourceTotal.Capacity)
            {
                AvailableLootAmmoLabel.text = LocalizationUtil.LocalizeNumber(availableLootAmmo);
                UserAmmoMeter.OnResourceUpdated(ResourceType.Ammo, mStartingUserAmmoResourceTotal.Amount + lootAmmoRaided, mStartingUserAmmoResourceTotal.Capacity);
                mLastTotalLootAmmoRaided = lootAmmoRaided;
            }

            if (mLastTotalLootSteelRaided != lootSteelRaided
                && mStartingUserSteelResourceTotal.Amount + lootSteelRaided <= mStartingUserSteelResourceTotal.Capacity)
            {
                AvailableLootSteelLabel.text = LocalizationUtil.LocalizeNumber(availableLootSteel);
                UserSteelMeter.OnResourceUpdated(ResourceType.Steel, mStartingUserSteelResourceTotal.Amount + lootSteelRaided, mStartingUserSteelResourceTotal.Capacity);
                mLastTotalLootSteelRaided = lootSteelRaided;
            }
        }


	}

    /// <summary>
    /// Types with no entry in the map are ignored. The map is created in PopulateExpendedUnits, so
    /// StartReplay must run before this is called.
    /// </summary>
    public void UpdateExpendedUnit(string unitType)
    {
        if (mExpendedUnitsMap.ContainsKey(unitType))
        {
            mExpendedUnitsMap[unitType].UpdateRemainingCount();
        }
    }

    /// <summary>
    /// Order matters here. The meters and labels are reset from the starting snapshots, and the
    /// expended units are built before the HUD is activated. The grid is then repositioned again
    /// once the HUD is active.
    /// </summary>
    public void StartReplay(string defenderName, string attackerName, ArmyManifest expendedUnits, DateTime StartTime, TimeSpan timerDuration, int maxShieldValue, ResourceTotal userStartingAmmoResourceTotal, ResourceTotal userStartingSteelResourceTotal, int startingAvailableLootAmmo, int startingAvailableLootSteel)
    {
		mStartingUserAmmoResourceTotal = userStartingAmmoResourceTotal;
		// Initialize is followed by OnResourceUpdated with the same values, so the meters are
		// drawn at the starting totals.
		UserAmmoMeter.Initialize(mStartingUserAmmoResourceTotal.Amount, mStartingUserAmmoResourceTotal.Capacity);
		UserAmmoMeter.OnResourceUpdated(ResourceType.Ammo, userStartingAmmoResourceTotal.Amount, userStartingAmmoResourceTotal.Capacity);

		mStartingUserSteelResourceTotal = userStartingSteelResourceTotal;
		UserSteelMeter.Initialize(mStartingUserSteelResourceTotal.Amount, mStartingUserSteelResourceTotal.Capacity);
		UserSteelMeter.OnResourceUpdated(ResourceType.Steel, userStartingSteelResourceTotal.Amount, userStartingSteelResourceTotal.Capacity);

		mStartingAvailableLootAmmo = startingAvailableLootAmmo;
        mLastTotalLootAmmoRaided = 0;
        AvailableLootAmmoLabel.text = LocalizationUtil.LocalizeNumber(mStartingAvailableLootAmmo);

        mStartingAvailableLootSteel = startingAvailableLootSteel;
        mLastTotalLootSteelRaided = 0;
        AvailableLootSteelLabel.text = LocalizationUtil.LocalizeNumber(mStartingAvailableLootSteel);

        DefenderNameLabel.text = defenderName;
        AttackerNameLabel.text = attackerName;

        // Sets the last-seen shield to the maximum so UpdateExternal treats a full shield as
        // unchanged.
        mLastShieldRemaining = maxShieldValue;
        ShieldRemainingLabel.text = maxShieldValue.ToString();

        ShieldRemainingLabel.gameObject.SetActive(true);
        ShieldRemainingIcon.sprite2D = UISpriteManager.Instance.FindSprite("ui_icon_shield");
        ShieldBreakBonusLabel.gameObject.SetActive(false);

        mStartTime = StartTime;
		mTimerDuration = timerDuration;
        mIsPaused = false;

        PopulateExpendedUnits(expendedUnits);

		RaidTimer.StartRaidTimer (timerDuration);
        gameObject.SetActive(true);
        ExpendedUnitsGrid.Reposition();
    }

	/// <summary>
	/// Cleanup runs after the HUD is hidden. Like UpdateExpendedUnit, it relies on the map created
	/// by StartReplay.
	/// </summary>
	public void EndReplay()
	{
		RaidTimer.EndRaidTimer ();
		gameObject.SetActive (false);
        CleanUpExpendedUnits();
    }


    #region Event Handling
    public void OnReturnHomeButtonPressed()
	{
        mUiEventProxy.Dispatch_ReplayEndButtonPressed();
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}

	/// <summary>
	/// Same toggle as MissionReplayHud.OnPlayButtonPressed: the icon shows pause while playing and
	/// play while paused, and the new state is dispatched.
	/// </summary>
	public void OnPlayButtonPressed()
	{
		if (mIsPaused == true) 
		{
            PlayButtonIcon.sprite2D = UISpriteManager.Instance.FindSprite("ui_icon_pause");

			mIsPaused = false;
			RaidTimer.UnPauseRaidTimer();
		} 
		else 
		{
            PlayButtonIcon.sprite2D = UISpriteManager.Instance.FindSprite("ui_icon_play");

			mIsPaused = true;
			RaidTimer.PauseRaidTimer();
		}

		mUiEventProxy.Dispatch_ReplayPlayButtonPressed (mIsPaused);
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }
    #endregion

    /// <summary>
    /// Creates one prefab instance per entry in the sorted unit list, parented under the grid at
    /// unit scale. Only units whose template and level definition are found get initialized, mapped
    /// by unit type and added to the grid's child list. Dictionary.Add throws if the list holds the
    /// same unit type twice.
    /// </summary>
    private void PopulateExpendedUnits(ArmyManifest expendedUnits)
    {
        if (mExpendedUnitsMap == null)
        {
            mExpendedUnitsMap = new Dictionary<string, UiExpendedUnit>();
        }
        
        List<Transform> expendedUnitTransformList = ExpendedUnitsGrid.GetChildList();
        foreach (UnitCount expendedUnit in expendedUnits.GetUnitCountListSortedByType(true))
        {
            GameObject expendedUnitInstance = (GameObject)Instantiate(ExpendedUnitPrefab, Vector3.zero, Quaternion.identity);
            expendedUnitInstance.transform.parent = ExpendedUnitsGrid.transform;
            // Resets the scale after re-parenting, since re-parenting keeps the instance's world
            // scale.
            expendedUnitInstance.transform.localScale = Vector3.one;

            UiExpendedUnit expendedUnitUI = expendedUnitInstance.GetComponent<UiExpendedUnit>();
            UnitTemplate expendedUnitTemplate = UnitTemplateModel.Instance().GetTemplateByName(expendedUnit.UnitType);
            if (expendedUnitTemplate != null)
            {
                UnitDefinition unitDefinition = expendedUnitTemplate.FindDefinitionByLevel(expendedUnit.Level);
                if (unitDefinition != null)
                {
                    expendedUnitUI.Initialize(unitDefinition.UiAssetId, expendedUnit.Count, expendedUnit.Level);
                    mExpendedUnitsMap.Add(expendedUnit.UnitType, expendedUnitUI);
                    expendedUnitTransformList.Add(expendedUnitInstance.transform);
                }
            }
        }

        ExpendedUnitsGrid.Reposition();
    }

    /// <summary>
    /// Clears the grid's child list, then deactivates and destroys each mapped unit. Deactivating
    /// first hides it at once, because Object.Destroy only takes effect at the end of the frame.
    /// </summary>
    private void CleanUpExpendedUnits()
    {
        ExpendedUnitsGrid.GetChildList().Clear();
        foreach (UiExpendedUnit expendedUnitUI in mExpendedUnitsMap.Values)
        {
            expendedUnitUI.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(expendedUnitUI.gameObject);
        }
        // Emptying the map lets the next StartReplay refill it without Add hitting existing keys.
        mExpendedUnitsMap.Clear();
    }
}
