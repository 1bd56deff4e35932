using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
	/// <summary>
	/// UI unit training menu.  This screen is just a view -- all logic operations happen in the Barracks object.
	/// </summary>
	public class UiUnitTrainingMenu : UiScreenBase
	{
		/// <summary>
		/// Number of zombies buttons in the grid
		/// </summary>
		private const int NUM_ZOMBIE_GRID_BUTTONS = 14;
		
		/// <summary>
		/// Number of barrack queue tiles
		/// </summary>
		private const int NUM_VISIBLE_QUEUE_TILES = 5;
		
		/// <summary>
		/// Time interval between button pressing deploying zombies
		/// </summary>
		private const float kAutoDeployInterval = 0.13f;
		
		/// <summary>
		/// Time interval before displaying deploying zombies on button down
		/// </summary>
		private const float kAutoDeployInitialDelay = 0.5f;
		
		#region Fields - Inspector

		/// <summary>
		/// Zombie unit button grid
		/// </summary>
		public UIGrid ZombieUnitButtonGrid = null;

		/// <summary>
		/// Barrack training queue tile buttons grid
		/// </summary>
		public UIGrid TrainingQueueButtonGrid = null;

		/// <summary>
		/// Returns player to next building that trains troops
		/// </summary>
		public GameObject NextButton = null;

		/// <summary>
		/// Returns player to previous building that trains troops
		/// </summary>
		public GameObject PreviousButton = null;

		/// <summary>
		/// Unit Training Menu Button Prefab GameObject
		/// </summary>
		public GameObject UnitTrainingMenuButtonPrefab = null;

		/// <summary>
		/// Unit Training Queue Tile Prefab GameObject
		/// </summary>
		public GameObject UnitTrainingQueueTilePrefab = null;

		/// <summary>
		/// Unit Training Menu Coming Soon Button Prefab GameObject
		/// </summary>
		public GameObject UnitTrainingMenuComingSoonButtonPrefab = null;

		/// <summary>
		/// The troop capacity container
		/// </summary>
		public GameObject TroopCapacityContainer = null;

		/// <summary>
		/// The no vacancy container
		/// </summary>
		public GameObject NoVacancyContainer = null;

		/// <summary>
		/// The hero upgrade button
		/// </summary>
		public GameObject HeroUpgradeButton = null;
		
		/// <summary>
		/// The max level label for the hero
		/// </summary>
		public GameObject HeroMaxLevelLabel = null;

		/// <summary>
		/// Building's title label "Name (X/Y)"
		/// </summary>
		public UILabel TitleLabel = null;

		/// <summary>
		/// The troop capacity percentage label
		/// </summary>
		public UILabel TroopCapacityPercentageLabel = null;

		/// <summary>
		/// The queue time left
		/// </summary>
		public UILabel TimeForQueueLabel = null;

		/// <summary>
		/// The progress bar time left
		/// </summary>
		public UILabel TimeLabel = null;
		
		/// <summary>
		/// The finish training title label
		/// </summary>
		public UILabel FinishTrainingTitleLabel = null;
		
		/// <summary>
		/// The finish training currency label
		/// </summary>
		public UILabel FinishTrainingCurrencyLabel = null;

		/// <summary>
		/// The no vacancy hint label
		/// </summary>
		public UILabel NoVacancyHintLabel = null;
		
		/// <summary>
		/// Finish Training Button
		/// </summary>
		public UIButton FinishTrainingButton = null;
		
		/// <summary>
		/// Training Hint Label
		/// </summary>
		public UILabel TrainingHintLabel = null;
		
		/// <summary>
		/// Reference to the unit training progress bar
		/// </summary>
		public UiMeter ProgressBar = null;

		/// <summary>
		/// The unit training percentage label
		/// </summary>
		public UILabel ProgressBarLabel = null;

		/// <summary>
		/// Reference to the FinishTrainingBtn
		/// </summary>
		public UIWidget FinishTrainingButtonContainer = null;

		/// <summary>
		/// Reference to the btn bg grayscale switcher
		/// </summary>
		public UiSpriteGrayscaleSwitcher FinishTrainingBtnBGGrayscaleSwitcher = null;

		/// <summary>
		/// Reference to the btn currency icon grayScale switcher 
		/// </summary>
		public UiSpriteGrayscaleSwitcher FinishTrainingBtnCurrencyIconGrayScaleSwitcher = null;

		/// <summary>
		/// The hero  level label.
		/// </summary>
		public UILabel HeroLevelLabel = null;
		
		/// <summary>
		/// The hero upgrade cost label.
		/// </summary>
		public UILabel HeroUpgradeCostLabel = null;

		/// <summary>
		/// The ammo trader count label.
		/// </summary>
		public UILabel AmmoTraderCountLabel = null;

		/// <summary>
		/// The ammo trader level label.
		/// </summary>
		public UILabel AmmoTraderLevelLabel = null;

		/// <summary>
		/// The steel trader count label
		/// </summary>
		public UILabel SteelTraderCountLabel = null;

		/// <summary>
		/// The steel trader level label
		/// </summary>
		public UILabel SteelTraderLevelLabel = null;
		#endregion Fields - Inspector

		#region Fields - Private

		/// <summary>
		/// The world
		/// </summary>
		private World mWorld = null;
		
		/// <summary>
		/// The build mode
		/// </summary>
		private BuildMode mBuildMode = null;
		
		/// <summary>
		/// The UI non interaction messaging
		/// </summary>
		private UiNonInteractiveMessaging mNonInteractiveMessaging = null;

		/// <summary>
		/// List of training buttons
		/// </summary>
		private List<UiUnitTrainingMenuButton> mMenuButtonList = null;

		/// <summary>
		/// List of the "coming soon" buttons
		/// </summary>
		private List<GameObject> mComingSoonButtonGOList = null;

		/// <summary>
		/// List of the current barracks
		/// </summary>
		private List<Barracks> mBarracksList = null;
		
		/// <summary>
		/// The current barracks reference
		/// </summary>
		private Barracks mCurrentBarracks = null;

		/// <summary>
		/// Barrack training queue tile pool
		/// </summary>
		private List<GameObject> mTrainingQueueTilePool = null;
		
		/// <summary>
		/// The number of units that were training on the previous frame
		/// </summary>
		private int mLastFrameNumTrainingUnits = 0;
		
		/// <summary>
		/// The scrim manager controller
		/// </summary>
		private ScrimManagerController mScrimManager = null;
		
		/// <summary>
		/// The selected unit definition
		/// </summary>
		private UnitDefinition mSelectedUnitDefinition = null;

		/// <summary>
		/// The unit template selected for unqueueing
		/// </summary>
		private UnitTemplate mSelectedUnqueueTemplate = null;

		/// <summary>
		/// Whether currently auto deploying
		/// </summary>
		private bool mAutoDeploying = false;

		/// <summary>
		/// Number of zombies that have been deployed
		/// </summary>
		private int mAutoDeployCount = 0;

		/// <summary>
		/// timer to add zembies to queue
		/// </summary>
		private float mAutodeployTimer = 0f;

		/// <summary>
		/// Whether currently auto removing
		/// </summary>
		private bool mAutoRemoving = false;

		/// <summary>
		/// Number of zombies that have been removed
		/// </summary>
		private int mAutoRemovingCount = 0;

		/// <summary>
		/// timer to remove zembies to queue
		/// </summary>
		private float mAutoRemovingTimer = 0f;
		
		/// <summary>
		/// Current finish now cost.
		/// </summary>
		private int mCurrentFinishNowCost = 0;

		/// <summary>
		/// The number of open barracks
		/// </summary>
		private int mActiveBarracksCount = 0;

		/// <summary>
		/// dictionary to collect Unit Training Started telemetry data
		/// </summary>
		private Dictionary<string, int> mTelemetryTrainingStartedData = null;
		
		/// <summary>
		/// dictionary to collect Unit Training Canceled telemetry data
		/// </summary>
		private Dictionary<string, int> mTelemetryTrainingCanceledData = null;

		#endregion Fields - Private
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TorviVia.UiUnitTrainingMenu"/> class.
		/// </summary>
		public UiUnitTrainingMenu()
		{
			mTelemetryTrainingStartedData = new Dictionary<string, int>();
			mTelemetryTrainingCanceledData = new Dictionary<string, int>();
		}

		/// <summary>
		/// Show the specified barracksBuildings, selectedBarracks and buildMode
		/// </summary>
		/// <param name='barracksBuildings'>
		/// Barracks building that that were selected
		/// </param>
		/// <param name='selectedBarracks'>
		/// Selected barracks.
		/// </param>
		/// <param name='buildMode'>
		/// Build mode.
		/// </param>
		public void Show(List<Barracks> barracksBuildings, Barracks selectedBarracks, BuildMode buildMode)
		{
			GameObject uiContentManager = GameObject.Find("UIContentManager");
			mScrimManager = uiContentManager.GetComponent<UiContentManager>().GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
			mScrimManager.ShowScrim(ScrimType.Standard);
			
			mBuildMode = buildMode;
			this.ProgressBar.Initialize();
			
			// hide the progress bar until we need it
			this.ProgressBar.gameObject.SetActive(false);
			this.FinishTrainingButtonContainer.gameObject.SetActive(false);
			this.TimeForQueueLabel.gameObject.SetActive(false);
			this.TimeLabel.gameObject.SetActive(false);

			if (null == mWorld)
			{
				mWorld = World.GetInstance();

				UiContentManager uiContentManage = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
				mNonInteractiveMessaging = uiContentManage.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_NONINTERACTIVE_MESSAGING).GetComponent<UiNonInteractiveMessaging>();
			}
			
			//check if any building are not at max level if so show relavent hint label
			List<BuildingBase> trainingBuildings = mWorld.BuildingList.FilterBuildings(EntityType.Camp, EntityType.None);
			// The max-level hint is used only if at least one Camp exists and every Camp is at its
			// highest level. An empty or null list counts as not max level.
			bool isTrainingBuildingsMaxLevel = true;
			if (trainingBuildings != null && trainingBuildings.Count > 0)
			{
				foreach (var building in trainingBuildings)
				{
					if (building.Level < building.GetMaxLevelDefinition().Level)
					{
						isTrainingBuildingsMaxLevel = false;
						break;
					}
				}
			}
			else
			{
				isTrainingBuildingsMaxLevel = false;
			}
			
			if (isTrainingBuildingsMaxLevel)
			{
				NoVacancyHintLabel.text = LocalizationUtil.LocPrint("TXT_UNIT_TRAINING_NO_VACANCY_MAX_LEVEL_HINT");
			}
			else
			{
				NoVacancyHintLabel.text = LocalizationUtil.LocPrint("TXT_UNIT_TRAINING_NO_VACANCY_HINT");
			}

			// Removing the handler before adding it keeps repeated Show calls from subscribing
			// more than once. Hide removes it again.
			mBuildMode.UnitLeveledUp -= OnAvailableUnitsChanged;
			mBuildMode.UnitLeveledUp += OnAvailableUnitsChanged;
			
	        // The screen is rebuilt only when it opens or the barracks changes. When Show is
	        // called again for the already open barracks, only the hint and hero labels are
	        // updated.
	        if (false == this.gameObject.activeSelf || selectedBarracks != mCurrentBarracks)
	        {
	            //generate the object pool
	            if (null == mTrainingQueueTilePool)
	            {
	                mTrainingQueueTilePool = new List<GameObject>();
	            }

	            //set and populate the originally selected barracks.
	            mCurrentBarracks = selectedBarracks;
	            mBarracksList = barracksBuildings;

	            RefreshScreen();

	            this.gameObject.SetActive(true);

	            //reposition the menu buttons
	            this.ZombieUnitButtonGrid.Reposition();
	        }
			
			Hero hero = mWorld.LocalRaidHero;
			//Lookups should not be used in update
			this.HeroLevelLabel.text = LocalizationUtil.LocPrint("TXT_LEVEL_VALUE", hero.Stats.Level.ToString());
			HeroUpgradeCostLabel.text = hero.GetUpgradeResourceCount().PrimaryResourceCount.ToString();
			
			// The upgrade button is replaced by the max-level label once the hero's level reaches
			// the top definition's level.
			if (hero.GetMaxLevelDefinition().Level <= hero.Stats.Level)
			{
				HeroUpgradeButton.SetActive(false);
				HeroMaxLevelLabel.SetActive(true);
			}
			else
			{
				HeroUpgradeButton.SetActive(true);
				HeroMaxLevelLabel.SetActive(false);
			}
			  
			int ammoTraderCount = TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Count", hero.Stats.Level);
			AmmoTraderCountLabel.text = LocalizationUtil.LocPrint("TXT_TIMES_NUMBER", ammoTraderCount.ToString());
			int ammoTraderLevel = TuningVariables.Instance().GetIndexedVariableAsInt("Ammo Looter Levels", hero.Stats.Level);
			// A trader level of 1 or below shows nothing; only higher levels are displayed.
			AmmoTraderLevelLabel.text = (ammoTraderLevel > 1) ? ammoTraderLevel.ToString() : string.Empty;
			int steelTraderCount = TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Count", hero.Stats.Level);
			SteelTraderCountLabel.text = LocalizationUtil.LocPrint("TXT_TIMES_NUMBER", steelTraderCount.ToString());
			int steelTraderLevel = TuningVariables.Instance().GetIndexedVariableAsInt("Steel Looter Levels", hero.Stats.Level);
			SteelTraderLevelLabel.text = (steelTraderLevel > 1) ? steelTraderLevel.ToString() : string.Empty;

		}

		/// <summary>
		/// Hide screen
		/// </summary>
		public override void Hide()
		{
			mBuildMode.UnitLeveledUp -= OnAvailableUnitsChanged;
			this.gameObject.SetActive(false);
			mScrimManager.HideScrim(ScrimType.Standard);

			// cleanup the object pool
			if (null != mMenuButtonList || null != mComingSoonButtonGOList)
			{
				CleanUpMenuButtons();
			}

			// clear queue tiles
			if (null != mTrainingQueueTilePool)
			{
				CleanUpTrainingQueue();
			}
			
			// Telemetry is flushed before mCurrentBarracks is cleared, and Update does no
			// per-barracks work while it is null.
			SendTelemetryData();
			mCurrentBarracks = null;
			DispatchEscapePressed();
		}

		/// <summary>
		/// Handles the close button being pressed
		/// </summary>
		public void OnCloseButtonPressed()
		{
			Hide();
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
		}

		/// <summary>
		/// Handles logic to deactivate this screen when the escape button is pressed
		/// </summary>
		public override void HandleEscapePressed()
		{
			OnCloseButtonPressed();
		}

		/// <summary>
		/// Mid update
		/// </summary>
		public void Update()
		{
			if (null != mCurrentBarracks && !mCurrentBarracks.IsUnderNewConstruction && this.gameObject.activeSelf)
			{
				// Every button count is reset to zero each frame before the queue is walked again.
				// This way a unit type that has left the queue goes back to zero, since
				// SetUnitCount only touches types that are still present.
				ClearAllUnitCounts();
				//if there are more queue items than pooled tiles, create a new pooled tile
				if (mCurrentBarracks.BuildQueue.Count > mTrainingQueueTilePool.Count)
				{
					List<Transform> unitQueueButtonTransformList = TrainingQueueButtonGrid.GetChildList();
					while (mCurrentBarracks.BuildQueue.Count > mTrainingQueueTilePool.Count)
					{
						GameObject unitQueueTileGO = (GameObject)Instantiate(UnitTrainingQueueTilePrefab, Vector3.zero, Quaternion.identity);
						unitQueueButtonTransformList.Add(unitQueueTileGO.transform);
						unitQueueTileGO.transform.parent = TrainingQueueButtonGrid.transform;
						unitQueueTileGO.transform.localScale = Vector3.one;
						mTrainingQueueTilePool.Add(unitQueueTileGO);
					}
				}
				int queueBuildCount = mCurrentBarracks.BuildQueue.Count;
				for (int i = 0; i < queueBuildCount; i++)
                {
					GameObject trainingQueueGO = mTrainingQueueTilePool[i];
				    // The pool is filled in reverse, so the last group in BuildQueue goes into
				    // tile 0. Together with the hiding loop below, this means that with 7 groups,
				    // tiles 0 and 1 (the two last-queued groups) are hidden and the five earliest
				    // groups stay visible.
				    Barracks.TrainingGroup trainingGroup = mCurrentBarracks.BuildQueue[queueBuildCount - 1 - i];
                    UnitDefinition definition = trainingGroup.Template.FindDefinitionByLevel(mCurrentBarracks.GetUnitLevel(trainingGroup.Template));
					UiUnitTrainingQueueTile tile = trainingQueueGO.GetComponent<UiUnitTrainingQueueTile>();
					tile.Initialize(trainingGroup, definition, this);

					trainingQueueGO.SetActive(true);
					SetUnitCount(trainingGroup.Count, trainingGroup.Template.Name);
				}
                
                //if a zombie is finished training
				int currNumberOfQueuedUnits = GetNumQueuedUnits(mCurrentBarracks);
				// A drop in the total queued unit count is taken as a finished unit, and the
				// capacity labels are refreshed. The count also drops when units are cancelled or
				// hurried, so those cases trigger the same refresh.
				if (currNumberOfQueuedUnits < mLastFrameNumTrainingUnits)
				{
					OnUnitFinishedTraining();
				}
				// This must be saved after the comparison, so that each frame is compared with the
				// previous one.
				mLastFrameNumTrainingUnits = currNumberOfQueuedUnits;
				
				//if the build queue is not empty
				bool barracksQueueIsEmpty = mCurrentBarracks.BuildQueue.Count <= 0;
				if (barracksQueueIsEmpty == false)
				{
	                // update the progress bar
	                float percentageComplete = mCurrentBarracks.GetCurrentUnitBuildPercentageComplete();

					// A script variable of 0 means the Finish Training button is allowed; any
					// nonzero value hides its container.
					int finishTrainingContainerEnabled = mWorld.ScriptManager.GetScriptVariable("UI_DisableFinishTrainingButton");
				    this.FinishTrainingButtonContainer.gameObject.SetActive((0 == finishTrainingContainerEnabled));
				    this.TimeForQueueLabel.gameObject.SetActive(true);
				    this.TimeLabel.gameObject.SetActive(true);
	                this.ProgressBar.gameObject.SetActive(true);
	                this.ProgressBar.SetValue(percentageComplete);
				}
				else
				{
	                this.ProgressBar.gameObject.SetActive(false);
	                this.FinishTrainingButtonContainer.gameObject.SetActive(false);
	                this.TimeForQueueLabel.gameObject.SetActive(false);
	                this.TimeLabel.gameObject.SetActive(false);
				}
				
				//turn off queue tiles if there is no active queue for the tile.
				if (mCurrentBarracks.BuildQueue.Count < mTrainingQueueTilePool.Count)
				{
					for (int i = mCurrentBarracks.BuildQueue.Count; i < mTrainingQueueTilePool.Count; i++)
					{
						mTrainingQueueTilePool[i].SetActive(false);
					}
				}
				
				//only show 5 tiles for a scroll affect
				if (mCurrentBarracks.BuildQueue.Count > NUM_VISIBLE_QUEUE_TILES)
				{
					// The tiles hidden here are the lowest pool indices, which hold the most
					// recently queued groups because of the reversed mapping above. Tiles from
					// BuildQueue.Count upward were already switched off by the previous loop.
					for (int i = 0; i < mCurrentBarracks.BuildQueue.Count - NUM_VISIBLE_QUEUE_TILES; i++)
					{
						mTrainingQueueTilePool[i].SetActive(false);
					}
				}

				//update time for queue
				double timerLeftOnCurrentUnit = GetCurrentUnitSecondsRemaining(mCurrentBarracks);
				double timerSecondsLeftForAllPendingUnits = GetPendingUnitsSecondsRemaining(mCurrentBarracks);
				double totalTimeLeft = timerLeftOnCurrentUnit + timerSecondsLeftForAllPendingUnits;
	            string totalTimeString = FormatTimeFromSeconds(totalTimeLeft);
				TimeForQueueLabel.text = totalTimeString;
				
				if (mCurrentBarracks.IsPaused == true)
				{
					//show stopped text when paused
					ProgressBarLabel.text = LocalizationUtil.LocPrint("TXT_STOPPED");
				}
				else
				{
		            //update hurry time
					Barracks.TrainingHurryInfo trainingHurryInfo = mCurrentBarracks.GetTrainingHurryInfo();
					// The hurry cost is only recomputed while the barracks is not paused. When it
					// is paused, mCurrentFinishNowCost keeps its last value, and the label shows
					// "0" through the disabled branch.
					mCurrentFinishNowCost = mCurrentBarracks.GetHurryTrainingCost(trainingHurryInfo);
		            string timeString = FormatTimeFromSeconds(timerLeftOnCurrentUnit);
		            ProgressBarLabel.text = timeString;
				}
				
				
				// The Finish button is greyed out and disabled whenever training is paused, the
				// current unit does not fit in storage, or the no-vacancy panel is showing. In
				// this branch the title label's text color is left as it was, and only its outline
				// color changes.
				if (mCurrentBarracks.IsPaused || !mCurrentBarracks.DoesCurrentUnitFitInStorage || NoVacancyContainer.activeSelf)
				{
					//disable finish training button
					FinishTrainingTitleLabel.effectColor = UiUtil.Instance().ColorTextOutlineDisabled;
					FinishTrainingCurrencyLabel.text = "0";
					FinishTrainingCurrencyLabel.color = UiUtil.Instance().ColorTextDisabled;
					FinishTrainingCurrencyLabel.effectColor = UiUtil.Instance().ColorTextOutlineDisabled;
					FinishTrainingBtnBGGrayscaleSwitcher.SetGrayscale(true);
					FinishTrainingBtnCurrencyIconGrayScaleSwitcher.SetGrayscale(true);
					FinishTrainingButton.isEnabled = false;
				}
				else
				{
					//enable finish training button
					FinishTrainingTitleLabel.color = UiUtil.Instance().ColorTextStandard;
					FinishTrainingTitleLabel.effectColor = UiUtil.Instance().ColorTextOutlineStandard;
					FinishTrainingCurrencyLabel.text = mCurrentFinishNowCost.ToString();
					FinishTrainingCurrencyLabel.color = UiUtil.Instance().ColorTextStandard;
					FinishTrainingCurrencyLabel.effectColor = UiUtil.Instance().ColorTextOutlineStandard;
					FinishTrainingBtnBGGrayscaleSwitcher.SetGrayscale(false);
					FinishTrainingBtnCurrencyIconGrayScaleSwitcher.SetGrayscale(false);
					FinishTrainingButton.isEnabled = true;
				}

				this.TrainingQueueButtonGrid.Reposition();
				// The hint only appears when the queue is empty. queueBuildCount was read near the
				// top of this frame, so it does not reflect any change made during the frame.
				this.TrainingHintLabel.gameObject.SetActive(queueBuildCount <= 0);
			}
			
			UpdateAutoDeploy();
			
			UpdateAutoRemove();
		}
		
		/// <summary>
		/// Updates the auto deploy.
		/// </summary>
		private void UpdateAutoDeploy()
		{
			if (mAutoDeploying)
			{
				mAutodeployTimer -= World.DeltaTime;
				if (mAutodeployTimer <= 0)
				{
					mAutodeployTimer = kAutoDeployInterval;
					// This count lets the release handler know whether the hold already trained
					// something, so that a quick tap still trains exactly one unit.
					mAutoDeploying = TrainSelectedUnit();
				
					if (mAutoDeploying)
					{
						mAutoDeployCount++;
					}
				}
			}
		}
		
		/// <summary>
		/// Updates the auto removal.
		/// </summary>
		private void UpdateAutoRemove()
		{
			if (mAutoRemoving)
			{
				mAutoRemovingTimer -= World.DeltaTime;
				if (mAutoRemovingTimer <= 0)
				{
					mAutoRemovingTimer = kAutoDeployInterval;
					// This mirrors auto-deploy for removal, using the same initial delay and
					// interval. The cancel telemetry in UnqueueUnit counts every attempt,
					// including ones where nothing was removed.
					mAutoRemoving = UnqueueUnit();
				
					if (mAutoRemoving)
					{
						mAutoRemovingCount++;
					}
				}
			}
		}
		
		/// <summary>
		/// Gets the training menu button.
		/// </summary>
		/// <returns>The training menu button.</returns>
		/// <param name="unitName">Unit name.</param>
		public UiUnitTrainingMenuButton GetTrainingMenuButton(string unitName)
		{
			foreach (UiUnitTrainingMenuButton button in mMenuButtonList)
			{
				if (button.UnitDefinition.Name == unitName)
				{
					return button;
				}
			}
	
			return null;
		}

		/// <summary>
		/// Raises a unit finished training event
		/// </summary>
		private void OnUnitFinishedTraining()
		{
			//update building queue capacity
			this.UpdateBuildingQueueCapacity();

			//update troop capacity
			this.UpdateTrainedTroopCapacity();
		}

		/// <summary>
		/// Refreshs the screen.
		/// </summary>
		private void RefreshScreen()
		{	
			CleanUpMenuButtons();
			PopulateMenuButtons();
			CleanUpTrainingQueue();

			this.mActiveBarracksCount = 0;
			foreach (Barracks building in this.mBarracksList)
			{
				if (building.EntityState.ConstructionState == ConstructionState.State_Complete)
				{
					this.mActiveBarracksCount++;
				}
			}
			
			// The navigation buttons appear only when more than one barracks has finished
			// construction. Barracks still under construction are skipped when cycling.
			if (this.mActiveBarracksCount > 1)
			{
				this.NextButton.SetActive(true);
				this.PreviousButton.SetActive(true);
			}
			else
			{
				this.NextButton.SetActive(false);
				this.PreviousButton.SetActive(false);
			}
			
            // Reposition the camp buttons in the grid to make sure that the background is large enough
            ZombieUnitButtonGrid.Reposition();

            //Populate the left panel
            PopulateScreenInfo();
			
			//Send off telemetry data
			SendTelemetryData();
		}
		
		/// <summary>
		/// Clears the telemetry data.
		/// </summary>
		private void ClearTelemetryData()
		{
			mTelemetryTrainingStartedData.Clear();
			mTelemetryTrainingCanceledData.Clear();
		}
		
		/// <summary>
		/// Sends the telemetry data.
		/// </summary>
		private void SendTelemetryData()
		{
			//send unit trained events
			if (mTelemetryTrainingStartedData.Count > 0)
			{
				foreach (KeyValuePair<string, int> entry in mTelemetryTrainingStartedData)
				{
					Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
						SundownTelemetryFactory.CreateRaidUnitTrainingStartedEvent(entry.Key, entry.Value)
					);
				}
			}
			
			if (mTelemetryTrainingCanceledData.Count > 0)
			{
				foreach (KeyValuePair<string, int> entry in mTelemetryTrainingCanceledData)
				{
					Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
						SundownTelemetryFactory.CreateRaidUnitTrainingCanceledEvent(entry.Key, entry.Value)
					);
				}
			}
			
			ClearTelemetryData();
		}

		/// <summary>
		/// Updates the building queue capacity.
		/// </summary>
		private void UpdateBuildingQueueCapacity()
		{
			int currentBuildingQueue = GetUsedQueueCapacityForBuilding(mCurrentBarracks);
			int buildingQueueCapacity = GetQueueCapacityForBuilding(mCurrentBarracks);
			TitleLabel.text = LocalizationUtil.LocPrint("TXT_UNIT_TRAINING_TITLE", currentBuildingQueue.ToString(), buildingQueueCapacity.ToString());
		}

		/// <summary>
		/// Updates the trained troop capacity.
		/// </summary>
		private void UpdateTrainedTroopCapacity()
		{
			int trainedTroops = GetTotalUsedHousingSpaceAfterAllTraining(mWorld, mBarracksList);
			int troopCapacity = GetTotalHousingSpace(mWorld);
			TroopCapacityPercentageLabel.text = LocalizationUtil.LocPrint("TXT_FRACTION", trainedTroops.ToString(), troopCapacity.ToString());
		
			// The no-vacancy panel depends only on trained reserves filling the housing space;
			// units still in queues do not count here. The capacity fraction above, by contrast,
			// does include the queued housing space of every listed barracks.
			if (mWorld.CalculateAttackerReservesHousingSpace() >= troopCapacity)
			{
				NoVacancyContainer.SetActive(true);
				TroopCapacityContainer.SetActive(false);
			}
			else
			{
				NoVacancyContainer.SetActive(false);
				// The capacity panel is shown only while this barracks has something queued.
				TroopCapacityContainer.SetActive(mCurrentBarracks.BuildQueue.Count > 0);
			}
		}

		/// <summary>
		/// Updates the total time string.
		/// </summary>
		private void UpdateTotalTimeString()
		{
			double timerLeftOnCurrentUnit = GetCurrentUnitSecondsRemaining(mCurrentBarracks);
			double timerSecondsLeftForAllPendingUnits = GetPendingUnitsSecondsRemaining(mCurrentBarracks);
			double totalTimeLeft = timerLeftOnCurrentUnit + timerSecondsLeftForAllPendingUnits;
            string totalTimeString = FormatTimeFromSeconds(totalTimeLeft);
			TimeForQueueLabel.text = totalTimeString;
		}
		
		/// <summary>
		/// Populates the screen info.
		/// </summary>
		private void PopulateScreenInfo()
		{
			int currentBuildingQueue = GetUsedQueueCapacityForBuilding(mCurrentBarracks);
			int buildingQueueCapacity = GetQueueCapacityForBuilding(mCurrentBarracks);
			TitleLabel.text = LocalizationUtil.LocPrint("TXT_UNIT_TRAINING_TITLE", currentBuildingQueue.ToString(), buildingQueueCapacity.ToString());

			UpdateTrainedTroopCapacity();

			float percentageComplete = GetCurrentUnitBuildPercentageComplete(mCurrentBarracks);
		}

		/// <summary>
		/// Populates the buttons.
		/// </summary>
		private void PopulateMenuButtons()
		{
			if (null == mMenuButtonList)
			{
				mMenuButtonList = new List<UiUnitTrainingMenuButton>();
			}

			List<Transform> unitButtonTransformList = ZombieUnitButtonGrid.GetChildList();
			unitButtonTransformList.Clear();

			int index = 0;
			//populate the zombie button menu
			int totalLegitButtonsUsed = 0;
			List<UnitDefinition> sortedDefinitionList = GetSortedUnitDefinitionList();
			foreach (UnitDefinition currentDefinition in sortedDefinitionList)
			{
                ResourceCount buildCosts = currentDefinition.BuildCosts;
				int barracksLevelRequired = UiUtil.GetRequiredBarracksLevelForUnit(currentDefinition);
				GameObject unitButtonGO = (GameObject)Instantiate(UnitTrainingMenuButtonPrefab, Vector3.zero, Quaternion.identity);

				UiUnitTrainingMenuButton unitButton = unitButtonGO.GetComponent<UiUnitTrainingMenuButton>();
				unitButton.Initialize(index,
                                      currentDefinition,
                                      this,
                                      barracksLevelRequired <= mCurrentBarracks.Level,
                                      barracksLevelRequired);
				
				unitButtonTransformList.Add(unitButton.transform);

				unitButtonGO.transform.parent = ZombieUnitButtonGrid.transform;
				unitButtonGO.transform.localScale = Vector3.one;
				mMenuButtonList.Add(unitButton);

				totalLegitButtonsUsed++;
				index++;
			}
			
			if (null == mComingSoonButtonGOList)
			{
				mComingSoonButtonGOList = new List<GameObject>();
			}

			//use "Coming Soon" buttons to fill out menu
			int remainingComingSoonButtons = NUM_ZOMBIE_GRID_BUTTONS - totalLegitButtonsUsed;
			for (int i = 0; i < remainingComingSoonButtons; i++)
			{
				GameObject comingSoonButtonGO = (GameObject)Instantiate(UnitTrainingMenuComingSoonButtonPrefab, Vector3.zero, Quaternion.identity);
				unitButtonTransformList.Add(comingSoonButtonGO.transform);

				comingSoonButtonGO.transform.parent = ZombieUnitButtonGrid.transform;
				comingSoonButtonGO.transform.localScale = Vector3.one;
				mComingSoonButtonGOList.Add(comingSoonButtonGO);
			}

			ZombieUnitButtonGrid.Reposition();
		}
		
		/// <summary>
		/// Gets the sorted unit definition list.
		/// </summary>
		/// <returns>The sorted unit definition list.</returns>
		private List<UnitDefinition> GetSortedUnitDefinitionList()
		{
			// Each button shows the unit at the level this barracks reports for it, so switching
			// barracks can change the definitions shown.
			List<UnitTemplate> unitTemplateList = UnitTemplateModel.Instance().GetSortedTemplateList(EntityType.All, EntityType.None, true, EntityType.Graveyard);
			List<UnitDefinition> sortedDefProperties = new List<UnitDefinition>();

			foreach (UnitTemplate template in unitTemplateList)
			{
				sortedDefProperties.Add(template.FindDefinitionByLevel(mCurrentBarracks.GetUnitLevel(template)));
			}

			return sortedDefProperties;
		}

		/// <summary>
		/// Clears the queue of zombie counts 
		/// </summary>
		private void ClearAllUnitCounts()
		{
			foreach (UiUnitTrainingMenuButton button in mMenuButtonList)
			{
				button.SetNumUnitsQueued(0);
			}
		}
		
		/// <summary>
		/// Sets the unit count for the training queue
		/// </summary>
		/// <param name='count'>
		/// Count.
		/// </param>
		/// <param name='unitName'>
		/// Unit name.
		/// </param>
		private void SetUnitCount(int count, string unitName)
		{
			foreach (UiUnitTrainingMenuButton button in mMenuButtonList)
			{
				if (button.UnitDefinition.Name == unitName)
				{
					button.SetNumUnitsQueued(count);
					break;
				}
			}
		}

		/// <summary>
		/// Handles the event of the training unit button being pressed
		/// </summary>
		/// <param name="index">The index into the unit button list</param>
		public void OnTrainUnitButtonPressed(int index)
		{
			// index is the position assigned in PopulateMenuButtons, which matches this list's
			// order because both are built in the same loop.
			UiUnitTrainingMenuButton unitButton = mMenuButtonList[index];
			
			mSelectedUnitDefinition = unitButton.UnitDefinition;
						
			mAutodeployTimer = kAutoDeployInitialDelay;
			mAutoDeploying = true;
		}
		
		/// <summary>
		/// Raises the train unit button released event
		/// </summary>
		public void OnTrainUnitButtonReleased()
		{
			// A release before the 0.5 s delay counts as a tap and trains one unit. After a hold
			// that already trained units, nothing more is added.
			if (0 == mAutoDeployCount)
			{
				TrainSelectedUnit();
			}
			
			mSelectedUnitDefinition = null;
			
			mAutoDeploying = false;
			mAutoDeployCount = 0;
		}
		
		/// <summary>
		/// Handles the event of the unqueue unit button being pressed
		/// </summary>
		/// <param name="template">The unit template used to find which unit to remove from the queue</param>
		public void OnUnqueueUnitButtonPressed(UnitTemplate template)
		{
			mSelectedUnqueueTemplate = template;
			
			mAutoRemovingTimer = kAutoDeployInitialDelay;
			mAutoRemoving = true;
		}
		
		/// <summary>
		/// Handes the event of the unqueue unit button being released
		/// </summary>
		public void OnUnqueueUnitButtonReleased()
		{
			// A tap on a queue tile removes one unit; a hold that already removed units adds
			// nothing more on release.
			if (0 == mAutoRemovingCount)
			{				
				UnqueueUnit();
			}
			
			mSelectedUnqueueTemplate = null;
			
			mAutoRemoving = false;
			mAutoRemovingCount = 0;
		}

		/// <summary>
		/// Raises the train selected unit event
		/// </summary>
		private bool TrainSelectedUnit()
		{
			bool unitTrained = false;
			// Queue space is checked first, and a full queue fails silently with no message. After
			// that come the unit-level lock check and the primary-resource check, and each of
			// those shows an alert when it fails.
			if (null != mSelectedUnitDefinition && mCurrentBarracks.CanAddToQueue(mSelectedUnitDefinition.HousingSpace))
			{
				ResourceCount buildCosts = mSelectedUnitDefinition.BuildCosts;
				int barracksLevelRequired = UiUtil.GetRequiredBarracksLevelForUnit(mSelectedUnitDefinition);
				if (barracksLevelRequired <= mCurrentBarracks.Level)
				{
					if (World.Instance.ResourceManager.GetStoredResources(false).GetResource(buildCosts.PrimaryResource).Amount >= buildCosts.PrimaryResourceCount)
					{
						if (mCurrentBarracks.AddToQueue(UnitTemplateModel.Instance().GetTemplateByName(mSelectedUnitDefinition.Name)))
						{
							// Resources are spent only after AddToQueue succeeds, so a refused add
							// costs nothing. The labels and click sound below still run even when
							// the add is refused.
							World.Instance.ResourceManager.SpendResources(buildCosts.PrimaryResource, buildCosts.PrimaryResourceCount);
							
							// Training starts are counted per unit name and sent in batches by
							// SendTelemetryData, which runs on refresh, on hide, and before a
							// hurry.
							if (!mTelemetryTrainingStartedData.ContainsKey(mSelectedUnitDefinition.Name))
							{
								mTelemetryTrainingStartedData.Add(mSelectedUnitDefinition.Name, 1);
							}
							else
							{
								mTelemetryTrainingStartedData[mSelectedUnitDefinition.Name]++;
							}
							
							unitTrained = true;
						}
						
						UpdateBuildingQueueCapacity();
						UpdateTotalTimeString();
						UpdateTrainedTroopCapacity();
						SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
					}
					else
					{
						mNonInteractiveMessaging.ShowMessage(LocalizationUtil.LocPrint("TXT_POPUP_INSUF_AMMO_MSG"), UiNonInteractiveMessaging.MessageType.Alert);
					}
				}
				else
				{
					mNonInteractiveMessaging.ShowMessage(LocalizationUtil.LocPrint("TXT_NOTICE_UNIT_LOCKED"), UiNonInteractiveMessaging.MessageType.Alert);
				}
			}
			
			return unitTrained;
		}

		/// <summary>
		/// Handles the event of the unit info button being pressed
		/// </summary>
		/// <param name="index">The index into the unit button list</param>
		public void OnUnitInfoButtonPressed(int index)
		{
			UiUnitTrainingMenuButton unitButton = mMenuButtonList[index];
            UnitDefinition definition = unitButton.UnitDefinition;

			// callback
			GameObject uiNavigatorGO = GameObject.Find("UINavigator");
			UiNavigator navigator = uiNavigatorGO.GetComponent<UiNavigator>();
			Barracks barracksTemp = mCurrentBarracks;
			// barracksTemp is captured because Hide below sets mCurrentBarracks to null, which
			// would leave the callback without a barracks to reopen.
			navigator.ShowUnitUpgradeInfo(() => { navigator.ShowUnitTrainingMenu(barracksTemp); },
                                          definition,
                                          true,
                                          null);
			Hide();
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
		}
		
		/// <summary>
		/// Handles the event of unqueing a unit during training
		/// </summary>
		public bool UnqueueUnit()
		{
			// The cancel counter goes up even when RemoveFromQueue returns false, so the cancel
			// telemetry can be higher than the number of units actually removed.
			bool unitUnqueued = mCurrentBarracks.RemoveFromQueue(mSelectedUnqueueTemplate);

			if (!mTelemetryTrainingCanceledData.ContainsKey(mSelectedUnqueueTemplate.Name))
			{
				mTelemetryTrainingCanceledData.Add(mSelectedUnqueueTemplate.Name, 1);
			}
			else
			{
				mTelemetryTrainingCanceledData[mSelectedUnqueueTemplate.Name]++;
			}


			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
			return unitUnqueued;
		}

		/// <summary>
		/// Handles the next building button being pressed
		/// </summary>
		public void OnNextTrainingBuildingButtonPressed()
		{
            Barracks originalBarrack = mCurrentBarracks;

			int barrackListIndex = mBarracksList.IndexOf(mCurrentBarracks);
			int numTimesChecked = 0;

			do
			{
				// As in the previous-building handler, the counter limits the walk to 10 steps,
				// so the loop ends at a complete barracks or when the limit is reached.
				barrackListIndex = (barrackListIndex + 1) % mBarracksList.Count;
				numTimesChecked++;
			} while (numTimesChecked < 10 && mBarracksList[barrackListIndex].EntityState.ConstructionState != ConstructionState.State_Complete);
			
			mCurrentBarracks = mBarracksList[barrackListIndex];
			// Rebuilding the buttons and queue is costly, so it is skipped when the walk wraps
			// back to the same barracks, which happens when it is the only complete one.
			if (!originalBarrack.Equals(mCurrentBarracks))
			{
				RefreshScreen();
			}
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
		}
		
		/// <summary>
		/// Handles the previous building button being pressed
		/// </summary>
		public void OnPrevTrainingBuildingButtonPressed()
		{
			Barracks originalBarrack = mCurrentBarracks;
			int barrackListIndex = mBarracksList.IndexOf(mCurrentBarracks);
			int numTimesChecked = 0;
			// Walks backwards through the list with wraparound and stops at the first barracks
			// whose construction is complete. The counter limits the walk to 10 steps, so a list
			// with no complete barracks falls back to whatever index it reached. For example, with
			// 3 barracks and the current one at index 0, the first step lands on index 2.
			do
			{
				barrackListIndex--;
				if (barrackListIndex < 0)
				{
					barrackListIndex += mBarracksList.Count;
				}
				numTimesChecked++;
			} while (numTimesChecked < 10 && mBarracksList[barrackListIndex].EntityState.ConstructionState != ConstructionState.State_Complete);
			
			mCurrentBarracks = mBarracksList[barrackListIndex];
			if (!originalBarrack.Equals(mCurrentBarracks))
			{
				RefreshScreen();
			}
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
		}
		
		/// <summary>
		/// Raises the finish now button pressed event
		/// </summary>
		public void OnFinishNowButtonPressed()
        {
            // When the balance is too low, the insufficient-currency popup opens and this screen
            // closes. The finish sound plays in both cases.
            if (World.GetInstance().ResourceManager.PremiumCurrencyBalance >= mCurrentFinishNowCost)
            {
                OnFinishNowConfirmed();
            }
            else
            {
				mUiNavigator.ShowPopupInsufficientPremiumCurrency(null, null);
				OnCloseButtonPressed();
            }
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIFinishConstruction);
        }

		/// <summary>
		/// Opens Hero Upgrade Menu.
		/// </summary>
		public void OnHeroUpgradeButtonPressed()
		{
			OnCloseButtonPressed();
			GameObject uiNavigatorGO = GameObject.Find("UINavigator");
			UiNavigator uiNavigator = uiNavigatorGO.GetComponent<UiNavigator>();
			uiNavigator.ShowHeroUpgradeScreen(mWorld.LocalRaidHero);
		}

        /// <summary>
        /// Raises the finish now confirmed event
        /// </summary>
		private void OnFinishNowConfirmed()
        {
			//send off telemetry
			SendTelemetryData();
            // Telemetry is flushed before hurrying. The screen closes only when there is a single
            // active barracks; otherwise it stays open on the current one.
            mCurrentBarracks.HurryQueue();

            // if there is only one barracks, we don't know what to show next on the screen.
			if (this.mActiveBarracksCount == 1)
			{
	            Hide();
			}
        }

        /// <summary>
        /// Raises the available units changed event
        /// </summary>
        /// <param name="sender">Build mode that triggers the unit being lvl upgraded</param>
		/// <param name="unit">The unit that leveled up</param>
		private void OnAvailableUnitsChanged(BuildMode sender, EntityDefinition unit)
		{
			// A unit level-up changes the definitions and lock states, so the whole grid is
			// rebuilt.
			RefreshScreen();
		}

		/// <summary>
		/// Cleans up object pools
		/// </summary>
		private void CleanUpMenuButtons()
		{
			//clear zombie buttons
			List<Transform> unitButtonTransformList = ZombieUnitButtonGrid.GetChildList();
			// The grid's child list is cleared so the grid no longer refers to transforms that are
			// about to be destroyed.
			unitButtonTransformList.Clear();
			
			if (null != mMenuButtonList)
			{
				foreach (UiUnitTrainingMenuButton button in mMenuButtonList)
				{
					button.gameObject.SetActive(false);
					// Each object is deactivated before Destroy, because Destroy only takes effect
					// at the end of the frame and the grid would otherwise still count it during
					// Reposition.
					Destroy(button.gameObject);
				}
				mMenuButtonList.Clear();
			}
			
			if (null != mComingSoonButtonGOList)
			{
				foreach (GameObject button in mComingSoonButtonGOList)
				{
					button.SetActive(false);
					Destroy(button);
				}
				mComingSoonButtonGOList.Clear();
			}
		}
		
		/// <summary>
		/// Cleans up the training queue
		/// </summary>
		private void CleanUpTrainingQueue()
		{
			//clear queue tiles
			List<Transform> unitQueueButtonTransformList = TrainingQueueButtonGrid.GetChildList();
			unitQueueButtonTransformList.Clear();
			if (null != mTrainingQueueTilePool)
			{
				foreach (GameObject go in mTrainingQueueTilePool)
				{
					Destroy(go);
				}
				mTrainingQueueTilePool.Clear();
			}
		}

        /// <summary>
        /// Gets the queue capacity for barracks building
        /// </summary>
        /// <returns>The queue capacity for building.</returns>
        /// <param name="barracks">Barracks.</param>
		private static int GetQueueCapacityForBuilding(Barracks barracks)
        {
            return barracks.GetMaxCapacity();
        }

        /// <summary>
        /// Gets the used queue capacity for barracks building
        /// </summary>
        /// <returns>The used queue capacity for building.</returns>
        /// <param name="barracks">Barracks.</param>
		private static int GetUsedQueueCapacityForBuilding(Barracks barracks)
        {
            return barracks.GetCurrentQueueHousingSpace();
        }

        /// <summary>
        /// Gets the number of queued units for barracks building
        /// </summary>
        /// <returns>The number queued units.</returns>
        /// <param name="barracks">Barracks.</param>
		private static int GetNumQueuedUnits(Barracks barracks)
        {
            int count = 0;
            foreach (Barracks.TrainingGroup unit in barracks.BuildQueue)
            {
                count += unit.Count;
            }
            return count;
        }

        /// <summary>
        /// Gets the number of queued units for barracks building
        /// </summary>
        /// <returns>The number queued units.</returns>
        /// <param name="barracks">Barracks.</param>
        private static int GetNumQueuedUnitsByName(string unitName, Barracks barracks)
        {
            int count = 0;
            foreach (Barracks.TrainingGroup unit in barracks.BuildQueue)
            {
                if (unit.Template.Name == unitName)
                {
                    // This returns the count of the first matching group only, not a sum across
                    // groups.
                    count = unit.Count;
                    break;
                }
            }
            return count;
        }

        /// <summary>
        /// Gets the total used housing space after all training
        /// </summary>
        /// <returns>The total used housing space after all training.</returns>
        /// <param name="world">World.</param>
        /// <param name="barracksList">Barracks building list.</param>
        private static int GetTotalUsedHousingSpaceAfterAllTraining(World world, List<Barracks> barracksList)
		{
			int usedHousingSpace = world.CalculateAttackerReservesHousingSpace();
			foreach (Barracks barracks in barracksList)
			{
				usedHousingSpace += GetUsedQueueCapacityForBuilding(barracks);
			}
			
			return usedHousingSpace;
		}
		
		/// <summary>
		/// Gets the total housing space.
		/// </summary>
		/// <returns>The total housing space.</returns>
		/// <param name="world">World.</param>
		private static int GetTotalHousingSpace(World world)
		{
            return world.BuildingList.GetTotalHousingSpace();
		}

        /// <summary>
        /// Check whether barracks building has queued units
        /// </summary>
        /// <returns>Returns true if the barracks has queued building.</returns>
        /// <param name="barracks">Barracks.</param>
		private static bool HasQueuedUnits(Barracks barracks)
        {
            return (0 < barracks.BuildQueue.Count);
        }

		/// <summary>
		/// Gets the current unit build percentage complete.
		/// </summary>
		/// <returns>The current unit build percentage complete.</returns>
		/// <param name="barracks">Barracks.</param>
		private static float GetCurrentUnitBuildPercentageComplete(Barracks barracks)
		{
			return barracks.GetCurrentUnitBuildPercentageComplete();	
		}

		/// <summary>
		/// Gets the current unit seconds remaining.
		/// </summary>
		/// <returns>The current unit seconds remaining.</returns>
		/// <param name="barracks">Barracks.</param>
		private static double GetCurrentUnitSecondsRemaining(Barracks barracks)
		{
            // The barracks reports milliseconds for the current unit but seconds for pending
            // units, so this converts milliseconds to seconds. For example, 4500 ms becomes 4.5 s.
            return barracks.GetCurrentUnitTrainingMillisecondsRemaining()/1000.0;
		}

        /// <summary>
        /// Gets the pending units seconds remaining.
        /// </summary>
        /// <returns>The pending units seconds remaining.</returns>
        /// <param name="barracks">Barracks.</param>
		private static double GetPendingUnitsSecondsRemaining(Barracks barracks)
		{
			return barracks.GetPendingTrainingSecondsRemaining();
		}

        /// <summary>
        /// Formats the time from seconds.
        /// </summary>
        /// <returns>The formatted time string from seconds.</returns>
        /// <param name="seconds">Seconds to convert to string format.</param>
        private string FormatTimeFromSeconds(double seconds)
        {
            return LocalizationUtil.TimeToString(seconds);
        }
	}
}
