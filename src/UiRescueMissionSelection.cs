/*
 * Presents a horizontally scrolling row of rescue mission posters with a stamina meter, and runs
 * the short countdown from choosing a mission to dispatching it. Show disables global input and
 * stores the mission sources. It then either waits for fresh mission info or schedules a page
 * refresh a couple of frames later. RefreshPage lays out pooled poster buttons, redraws stamina,
 * and plays queued unlock animations or scrolls to a requested mission. Pressing an affordable
 * mission animates the stamina drop and a heartbeat, and Update dispatches the mission after two
 * seconds; Hide undoes the subscriptions and re-enables input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TorviVia;

public class UiRescueMissionSelection : UiScreenBase {
	public const float MISSION_BUTTON_WIDTH = 714f;
	public const float MISSION_BUTTON_GAP = 30f;
	
	/// <summary>
	/// Set in OnEnable to 744, the poster width of 714 plus the 30 gap, and used as the step
	/// between poster positions.
	/// </summary>
	private static float MISSION_BUTTON_WIDTHWITHGAP;
	
	/// <summary>
	/// Number of Update calls to wait after a refresh is requested before RefreshPage runs.
	/// </summary>
	private const int INITIAL_REFRESH_FRAME_DELAY = 2;
	private const int SCROLLVIEW_CONTENT_BUFFER_LEFT = 120;
	/// <summary>
	/// MEDIUM_PULSE and SLOW_PULSE are fractions of max stamina that choose the heartbeat speed in
	/// OnMissionButtonPressed.
	/// </summary>
	private const float MEDIUM_PULSE = 0.25f;
	private const float SLOW_PULSE = 0.5f;
	
	// Reference Vars
	private World mWorld;
	private UiScaleController mScaleController;
	private MissionManager mMissionManager;
	private ActiveMission mActiveMission;
	private UiEventProxy mEventProxy;
	private UiNavigator mNavigator;
	
	// State Vars
	private bool mShouldRefreshPage = false;
	private int mRefreshFrameCounter = 0;
	private bool mIsWaitingForMissionInfo = false;
	private bool mBigPortraitShown = false;
	private bool mIsStatic = false;
	private bool mIsDragging = false;
	
	private bool mRefreshComplete = false;
	
	private int mSelectedMissionIndex = 0;
	private int mInitialFocusedMissionId = -1;
	private bool mIsStartingMission = false;
	private float mStartMissionDelayTime = 0;
	
	/// <summary>
	/// Holds every poster button, the scene pool first and then any instantiated extras; the list
	/// only grows.
	/// </summary>
	private List<GameObject> mMissionButtonCache;
	
	/// <summary>
	/// Newly unlocked posters found during a refresh, played back one at a time by
	/// ShowNextUnlockAnimation.
	/// </summary>
	private Queue<RescueMissionButton> mNewMissionUnlocks;
	
	// NGUI Vars
	public UI2DSprite Backing;
	public UiMeter StaminaMeter;
	public AnimTextCount StaminaValueLabel;
	public UILabel StaminaMaxValueLabel;
	public UILabel StaminaNextPointLabel;
	public UIButton AddStaminaButton;
	public UILabel TitleLabel;
	public UIScrollView ScrollView;
	public UIPanel ScrollViewPanel;
	public UIWidget ScrollViewWidget;
	public UIWidget UnlockCollider;
	public UICenterOnChild CenterOnChild;
	public RescueMissionButton BigPortrait;
	public TweenScale BigPortraitScaleTween;
	public TweenScale FastHeartBeatScaleTween;
	public TweenScale MediumHeartBeatScaleTween;
	public TweenScale SlowHeartBeatScaleTween;
	public TweenAlpha FastWhiteHeartAlphaTween;
	public TweenAlpha MediumWhiteHeartAlphaTween;
	public TweenAlpha SlowWhiteHeartAlphaTween;
	public GameObject Scrim;
	public GameObject ButtonContainer;
	public GameObject[] MissionButtonPool;
	public GameObject MissionButtonPrefab;
	
	
	public List<GameObject> MissionButtonCache {
		get { return mMissionButtonCache; }
	}
	
	// NGUI Methods
	public void OnEnable() {
		MISSION_BUTTON_WIDTHWITHGAP = 744f;

		// The cache is built only on the first enable; later enables reuse it.
		InitButtonCaches();
		if (null == mNewMissionUnlocks) {
			mNewMissionUnlocks = new Queue<RescueMissionButton>();
		}
		
		TitleLabel.text = Localization.Get("TXT_TITLE_RESCUE_MISSION_SELECTION");
		
		StaminaMeter.Initialize();
		// All heartbeat tweens rewind so that a previous selection's pulse does not carry over.
		FastHeartBeatScaleTween.ResetToBeginning();
		MediumHeartBeatScaleTween.ResetToBeginning();
		SlowHeartBeatScaleTween.ResetToBeginning();
		FastWhiteHeartAlphaTween.ResetToBeginning();
		MediumWhiteHeartAlphaTween.ResetToBeginning();
		SlowWhiteHeartAlphaTween.ResetToBeginning();
	}
	
	public void Update() {
		if (mShouldRefreshPage) {
			// With the counter set to 2, the first Update leaves 1 and the second reaches 0 and
			// refreshes.
			mRefreshFrameCounter--;
			if (mRefreshFrameCounter <= 0) {
				mShouldRefreshPage = false;
				RefreshPage();
			}
		}
		if (mIsStartingMission) {
			// After a mission is chosen, the delay counts down by frame time; once it reaches zero
			// the screen hides and the selected mission is dispatched.
			if (mStartMissionDelayTime <= 0f) {
				Hide();
				if (mSelectedMissionIndex >= 0) {
					MissionInfo missionInfo = mMissionManager.Missions[mSelectedMissionIndex];
					OnStartMission(missionInfo);
				}
			}
			else {
				mStartMissionDelayTime -= Time.deltaTime;
			}
		}
		
		Hero hero = mWorld.LocalHero;
		HeroStats heroStats = hero.Stats;
		int stamina = heroStats.Stamina;
		int maxStamina = heroStats.MaxStamina;
		// The countdown label needs refreshing each frame only while the hero is below max
		// stamina.
		if (stamina < maxStamina) {
			// Update next point countdown.
			UpdateStaminaDisplay();
		}
	}

	// Public Methods

	public void Show(World world, MissionManager missionManager, ActiveMission activeMission, int initialFocusedMissionId = -1) {
		if (null == mEventProxy) {
			mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
		}
		// Global input stays disabled until Hide dispatches the matching enabled event.
		mEventProxy.Dispatch_InputDisabledEvent();
		
		mWorld = world;
		if (null == mNavigator) {
			mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
		}
		mMissionManager = missionManager;
		mActiveMission = activeMission;
		mInitialFocusedMissionId = initialFocusedMissionId;
		
		AdjustForUiScale();
		
		mRefreshComplete = false;
		AddStaminaButton.enabled = true;

		// When mission info is stale, the page stays inactive until
		// MissionManager_MissionInfoUpdated reports new data; otherwise the refresh is scheduled
		// and the object is activated now.
		if ((null != mMissionManager) && mMissionManager.InfoRequiresUpdate()) {
			mIsWaitingForMissionInfo = true;
			mMissionManager.MissionInfoUpdated += MissionManager_MissionInfoUpdated;
			mMissionManager.UpdateMissionInfo();
		} else {
			mShouldRefreshPage = true;
			mRefreshFrameCounter = INITIAL_REFRESH_FRAME_DELAY;
			gameObject.SetActive(true);
		}
		SetStatic(true);
		// These handlers are added here and removed in Hide.
		ScrollView.onDragFinished += OnDragFinished;
		ScrollView.onDragStarted += OnDragStarted;
		// -1 means no mission is chosen, so neither Update nor the close button dispatches
		// anything.
		mSelectedMissionIndex = -1;
		mIsStartingMission = false;
		
		AnimationState = UiAnimationStateBasic.SHOWN;
		DispatchAnimationState();
	}
	
	public override void Hide() {
		base.Hide();
		
		// Unsubscribes only if the mission info reply never arrived, which keeps subscriptions
		// balanced with Show.
		if (mIsWaitingForMissionInfo) {
			mIsWaitingForMissionInfo = false;
			mMissionManager.MissionInfoUpdated -= MissionManager_MissionInfoUpdated;
		}
		gameObject.SetActive(false);
		// Posters are deactivated rather than destroyed, so the cache is reused on the next Show.
		DeactivateAllButtons();
		if (null == mEventProxy) {
			mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
		}
		mEventProxy.Dispatch_InputEnabledEvent();
		ScrollView.onDragFinished -= OnDragFinished;
		ScrollView.onDragStarted -= OnDragStarted;
		mIsStartingMission = false;
		
		mUiNavigator.ScreenStackPushed -= OnUiScreenStackPushed;

		AnimationState = UiAnimationStateBasic.HIDDEN;
		DispatchAnimationState();
		DispatchEscapePressed();
		UISpriteManager.Instance.ReleaseAllWWWResources();
	}
	
	public void OnPurchasePremiumCurrencyButtonPressed() {
		mNavigator.ShowStorePC();
	}
	
	public override void HandleEscapePressed() {
		// Escape is ignored during the start countdown; otherwise the screen closes and the
		// play-now screen is shown.
		if (!mIsStartingMission) {
			OnCloseButtonPressed();
			if (null != mNavigator) {
				mNavigator.ShowPlayNowScreen();
			}
		}
	}
	
	public override void HandleEnteredTopUiScreenStack() {
		// Once the screen is back on top, it no longer needs to watch for pushed screens.
		mUiNavigator.ScreenStackPushed -= OnUiScreenStackPushed;
		if (!gameObject.activeSelf ) {
			gameObject.SetActive(true);
		}
	}
	
	public override void HandleLeftTopUiScreenStack() {
		// Removing before adding keeps at most one subscription when this screen leaves the top
		// more than once.
		mUiNavigator.ScreenStackPushed -= OnUiScreenStackPushed;
		mUiNavigator.ScreenStackPushed += OnUiScreenStackPushed;
	}
	
	// Event Handlers
	private void OnUiScreenStackPushed(UiScreenBase pushedScreen) {
		// A store opened over this screen deactivates it; HandleEnteredTopUiScreenStack
		// reactivates it.
		if (pushedScreen is Store) {
			gameObject.SetActive(false);
		}
	}
	
	// Private Methods
	
	private void AdjustForUiScale() {
		if (null == mScaleController) {
			mScaleController = UiScaleController.Instance;
		}
		float scale = mScaleController.GetCurrentScaleFactor();
		Vector3 scaleVector = ButtonContainer.transform.localScale;
		// Only x and y take the UI scale; z is kept.
		scaleVector.x = scale;
		scaleVector.y = scale;
		ButtonContainer.transform.localScale = scaleVector;
	}

	private void MissionManager_MissionInfoUpdated(MissionManager sender, System.EventArgs e) {
		// The flag ignores a late or repeated notification after Hide has already unsubscribed.
		if (mIsWaitingForMissionInfo) {
			mIsWaitingForMissionInfo = false;
			mMissionManager.MissionInfoUpdated -= MissionManager_MissionInfoUpdated;
			
			mShouldRefreshPage = true;
			mRefreshFrameCounter = INITIAL_REFRESH_FRAME_DELAY;
			gameObject.SetActive(true);
	    }
	}	
	
	public void OnCloseButtonPressed() {
		// Closing during the countdown dispatches the chosen mission at once instead of waiting
		// for Update.
		if (mIsStartingMission) {
			if (mSelectedMissionIndex >= 0) {
				MissionInfo missionInfo = mMissionManager.Missions[mSelectedMissionIndex];
				OnStartMission(missionInfo);
			}
		}
		Hide();
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}
	
	// True if we started starting mission
	public bool OnMissionButtonPressed(int index) {
		bool retVal = false;
		if (mIsStartingMission) { 
			return retVal;
		}
		
		// Here the stamina cost only appears as deducted on the meter and label; OnStartMission
		// checks stamina again before dispatching.
		if (mWorld.LocalHero.Stats.Stamina >= mMissionManager.Missions[index].StaminaCost) {
			AddStaminaButton.enabled = false;
			mSelectedMissionIndex = index;
			int newStamina = mWorld.LocalHero.Stats.Stamina - mMissionManager.Missions[index].StaminaCost;
			StaminaMeter.SetValueWithOffset(newStamina, mWorld.LocalHero.Stats.MaxStamina, 0.12f, 20, -1);
			StaminaMeter.SetSecondaryValueWithOffset(newStamina, mWorld.LocalHero.Stats.MaxStamina, 0.12f, 15, 25);
			StaminaValueLabel.Play(mWorld.LocalHero.Stats.Stamina, newStamina, "D");
			mIsStartingMission = true;
			mStartMissionDelayTime = 2f;
			
			// The remaining fraction picks the pulse. With a max of 100, 60 left gives 0.6 and the
			// slow beat, 30 gives 0.3 and the medium beat, and 10 gives 0.1 and the fast beat.
			float stamina = (float)newStamina / (float)mWorld.LocalHero.Stats.MaxStamina;
			if (stamina >= SLOW_PULSE) {
				SlowHeartBeatScaleTween.PlayForward();
				SlowWhiteHeartAlphaTween.PlayForward();
			} else if ((stamina >= MEDIUM_PULSE) && (stamina < SLOW_PULSE)) {
				MediumHeartBeatScaleTween.PlayForward();
				MediumWhiteHeartAlphaTween.PlayForward();
			} else {
				FastHeartBeatScaleTween.PlayForward();
				FastWhiteHeartAlphaTween.PlayForward();
			}
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIMissionPosterMarquee);
			
			retVal = true;
			
		} else {
			// With too little stamina, a paid refill is offered instead and false is returned.
			ShowRefillStaminaPopup();
			retVal = false;
		}
		return retVal;
	}
	
	public void OnStartMission(MissionInfo missionInfo) {
		// The mission is dispatched only if the hero can still pay its cost at this moment.
		if (mWorld.LocalHero.Stats.Stamina >= missionInfo.StaminaCost) {
			mActiveMission.DispatchMission(missionInfo);
		}
	}
	
	public void OnStaminaRefillButtonPressed() {
		ShowRefillStaminaPopup();

		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
	}
	
	private void ShowRefillStaminaPopup() {
		// The confirm callback is found by method name, so RefillStaminaCallback must keep its
		// name and stay public.
		mNavigator.ShowConfirmationPopupSpendPremiumCurrency(
			LocalizationUtil.LocPrint("TXT_POPUP_REFILL_STAMINA_TITLE"),
			LocalizationUtil.LocPrint("TXT_POPUP_REFILL_STAMINA_MSG"),
			TuningVariables.Instance().GetVariableAsInt("Hero XP Refill Cost", 0),	// should be stamina, but no stamina tuning!
			new EventDelegate(this, "RefillStaminaCallback"),
			null
		);
	}
	
	public void RefillStaminaCallback() {
		// The label and meters are redrawn after the refill attempt whatever its result.
		mWorld.LocalHero.Stats.TryPaidRefillStamina();
		
		// Update stamina display.
		RefreshStaminaDisplay();	
	}
	
	public void OnPortraitPressed(MissionInfo missionInfo, string portraitId, int buttonIndex) {
		// The first press shows the scrim and the enlarged poster, growing it from zero scale; a
		// press while it is shown plays the tween back.
		if (!mBigPortraitShown) {
			SetStatic(false);
			BigPortrait.gameObject.SetActive(true);
			Scrim.SetActive(true);
			BigPortrait.Initialize(this, buttonIndex, mWorld, missionInfo, ScrollView, true);
			BigPortrait.transform.localScale = new Vector3(0f,0f);
			BigPortraitScaleTween.PlayForward();
		} else {
			BigPortraitScaleTween.PlayReverse();
		}
	}
	
	public void OnBigPortraitAnimateFinished() {
		// The flag flips on every call, so it stays correct only if each forward and reverse play
		// ends with exactly one call.
		mBigPortraitShown = !mBigPortraitShown;
		if (!mBigPortraitShown) {
			BigPortrait.gameObject.SetActive(false);
			Scrim.SetActive(false);
		}
	}
	
	public void OnDragFinished() {
		mIsDragging = false;
	}
	
	public void OnDragStarted() {
		// Starting a drag ends any centering in progress by running its finish handler.
		if (CenterOnChild.enabled) {
			OnScrollViewCenterFinished();
		}
		mIsDragging = true;
		SetStatic(true);
	}
	
	public void ShowNextUnlockAnimation() {
		// Each call dequeues one unlocked poster and centers on it, and
		// OnScrollViewCenterUnlockFinished then plays its unlock animation. When the queue is
		// empty, the blocking collider is hidden and scrolling returns.
		if (mNewMissionUnlocks.Count > 0) {
			SetStatic(false);
			UnlockCollider.gameObject.SetActive(true);
			UnlockCollider.width = ScrollViewWidget.width;
			RescueMissionButton unlockedButton = mNewMissionUnlocks.Dequeue();
			 
			CenterOnChild.enabled = true;
			// Removing first keeps a single subscription across repeated calls.
			CenterOnChild.onFinished -= OnScrollViewCenterUnlockFinished;
			CenterOnChild.onFinished += OnScrollViewCenterUnlockFinished;
			CenterOnChild.CenterOn(unlockedButton.transform);
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIMissionUnlock);
		} else { 
			UnlockCollider.gameObject.SetActive(false);
			ScrollView.enabled = true;
			SetStatic(true);
		}
	}

	// Private Methods	
	private void RefreshPage() {
		// The scroll position is reset both before and after resizing, so the view starts at the
		// left edge of the new content.
		ScrollView.ResetPosition();
		DeactivateAllButtons();
		float containerWidth = PopulateMissionButtons();
		ButtonContainer.GetComponent<UIWidget>().width = (int)containerWidth;
		ScrollViewWidget.width = (int)containerWidth;
		ScrollView.ResetPosition();
		
		RefreshStaminaDisplay();
		
		mRefreshComplete = true;
		// Unlock playback locks scrolling and takes priority over scrolling to the requested
		// mission.
		if (mNewMissionUnlocks.Count > 0) {
			ScrollView.enabled = false;
			ShowNextUnlockAnimation();
		}
		 else if (mInitialFocusedMissionId != -1) {
			ScrollToMission(mInitialFocusedMissionId);
		}
	}
	
	
	private void UpdateStaminaDisplay() {
		Hero hero = mWorld.LocalHero;
		HeroStats heroStats = hero.Stats;
		int stamina = heroStats.Stamina;
		int maxStamina = heroStats.MaxStamina;
		float stamPCT = 1f;
		// Below max stamina the add button and countdown are shown; at max both are hidden.
		if (hero.Stats.Stamina < hero.Stats.MaxStamina) {
			if (!AddStaminaButton.gameObject.activeSelf) {
				AddStaminaButton.gameObject.SetActive(true);
			}
			
			// Update stamina fill meter
			float secondsForStaminaRecovery = heroStats.SecondsForFullStaminaRecovery;
			if (secondsForStaminaRecovery > 0f) {
				stamPCT = Mathf.Clamp(1f - (heroStats.TimeUntilStaminaFull/secondsForStaminaRecovery), 0f, 1f);
			}
			
			if (!StaminaNextPointLabel.gameObject.activeSelf) {
				StaminaNextPointLabel.gameObject.SetActive(true);
			}
			// The label shows the time left until stamina is full.
			StaminaNextPointLabel.text = LocalizationUtil.TimeToString(heroStats.TimeUntilStaminaFull);
		} else {
			AddStaminaButton.gameObject.SetActive(false);
			StaminaNextPointLabel.gameObject.SetActive(false);
		}
	}
	
	private void RefreshStaminaDisplay() {
		Hero hero = mWorld.LocalHero;
		HeroStats heroStats = hero.Stats;
		int stamina = heroStats.Stamina;
		int maxStamina = heroStats.MaxStamina;
		
		StaminaValueLabel.Label.text = stamina.ToString();
		StaminaMaxValueLabel.text = Localization.Get("TXT_MAX") + ": " + maxStamina.ToString();
		StaminaMeter.SetValueWithOffset(stamina, maxStamina, 0.12f, -1, -1);
		StaminaMeter.SetSecondaryValueWithOffset(stamina, maxStamina, 0.12f, -1, -1);
		// Finishes by setting the visibility of the add button and countdown.
		UpdateStaminaDisplay();
	}
	
	private float PopulateMissionButtons() {
		List<MissionInfo> missions = mMissionManager.Missions;
		int numMissions = missions.Count;
		// Grows the cache so that every mission has a poster, which lets MoveNext below succeed
		// for each one.
		EnsureMinButtonCacheSize(mMissionButtonCache, numMissions, MissionButtonPrefab);
		
		mNewMissionUnlocks.Clear();
		// With 3 missions the content is 3*714 + 2*30 + 120 = 2322 wide; with none it is -30 + 120
		// = 90.
		float containerWidth = (numMissions * MISSION_BUTTON_WIDTH) + ((numMissions - 1) * MISSION_BUTTON_GAP) + SCROLLVIEW_CONTENT_BUFFER_LEFT;
		float scrollViewStartPos = 357;

		List<GameObject>.Enumerator cacheEnum = mMissionButtonCache.GetEnumerator();
		for (int i = 0; i < numMissions; ++i) {
			MissionInfo missionInfo = missions[i];
			if (cacheEnum.MoveNext()) {
				GameObject obj = cacheEnum.Current;
				RescueMissionButton button = obj.GetComponent<RescueMissionButton>();
				button.Initialize(this, i, mWorld, missionInfo, ScrollView, false);
				if (button.IsNewUnlock) {
					mNewMissionUnlocks.Enqueue(button);
				}
				// Posters step by 744 from an offset of 357 + 120, so mission 0 sits at x 477 and
				// mission 1 at 1221.
				obj.transform.localPosition = new Vector3((i * MISSION_BUTTON_WIDTHWITHGAP) + scrollViewStartPos + SCROLLVIEW_CONTENT_BUFFER_LEFT, 0f);
				obj.SetActive(true);
			}
		}
		cacheEnum.Dispose();
		
		return containerWidth;
	}
		
	private void InitButtonCaches() {
		// The scene pool is reparented under the container and bound to the scroll view once, on
		// the first enable.
		if (null == mMissionButtonCache) {
			mMissionButtonCache = new List<GameObject>();
			for (int i = 0; i < MissionButtonPool.Length; ++i) {
				GameObject obj = MissionButtonPool[i];
				obj.transform.parent = ButtonContainer.transform;
				obj.GetComponent<UIDragScrollView>().scrollView = ScrollView;
				mMissionButtonCache.Add(obj);
			}
		}
	}
	
	private void EnsureMinButtonCacheSize(List<GameObject> cache, int minimum, GameObject prefab) {
		// A minimum at or below the cache size gives a count of zero or less, so nothing is built.
		int numButtonsToBuild = minimum - cache.Count;
		for (int i = 0; i < numButtonsToBuild; ++i) {
			GameObject obj = (GameObject)GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			// New buttons start inactive and stay hidden until PopulateMissionButtons positions
			// and activates them.
			obj.SetActive(false);
			obj.transform.parent = ButtonContainer.transform;
			obj.transform.localScale = Vector3.one;
			obj.GetComponent<UIDragScrollView>().scrollView = ScrollView;
			cache.Add(obj);
		}
	}	

	
	private void DeactivateAllButtons() {
		foreach (GameObject obj in mMissionButtonCache) {
			obj.SetActive(false);
		}
	}
	
	public void SetStatic(bool isStatic) {
		// While the script indicator has a target, the panel is never made static.
		if (World.Instance.ScriptManager.ScriptIndicator.TargetObject != null) {
			isStatic = false;
		}

		// The panel is changed and marked dirty only when the value actually changes.
		if (mIsStatic != isStatic) {
			mIsStatic = isStatic;
			ScrollViewPanel.widgetsAreStatic = isStatic;
			ScrollViewPanel.SetDirty();
		}
	}
	
	public void ScrollToMission(int missionId) {
		RescueMissionButton button = null;
		foreach (GameObject obj in MissionButtonCache) {
			button = obj.GetComponent<RescueMissionButton>();
			if (button.MissionId == missionId) {
				break;
			}
		}
		CenterOnChild.enabled = true;
		// OnScrollViewCenterFinished removes this handler and turns centering off when it
		// completes.
		CenterOnChild.onFinished += OnScrollViewCenterFinished;
		CenterOnChild.CenterOn(button.transform);
	}
	
	private void OnScrollViewCenterFinished() {
		CenterOnChild.onFinished -= OnScrollViewCenterFinished;
		CenterOnChild.enabled = false;
	}
	
	private void OnScrollViewCenterUnlockFinished() {
		// The centered object is the unlocked poster that ShowNextUnlockAnimation centered on.
		RescueMissionButton button = CenterOnChild.centeredObject.GetComponent<RescueMissionButton>();
		CenterOnChild.onFinished -= OnScrollViewCenterUnlockFinished;
		CenterOnChild.enabled = false;
		button.ShowUnlockAnimation();
	}

	public bool IsStatic {
		get { return mIsStatic; }
		set { mIsStatic = value; }
	}
	
	public bool IsDragging {
		get { return mIsDragging; }
		set { mIsDragging = value; }
	}
	
	public bool RefreshComplete {
		get { return mRefreshComplete; }
	}
}
