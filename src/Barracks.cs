/*
 * Runs a unit-training building: a queue of per-template groups is trained one unit at a time
 * against the server clock, and each finished unit moves into the world's attacker reserves. The
 * queue changes through AddToQueue, RemoveFromQueue and HurryQueue. UpdateEntity polls each frame
 * to finish units, pause when housing is full, and drive the timer bar, floating icon, glow and
 * sprites. Every change to the queue is mirrored to the server by enqueuing a transaction. The
 * head unit's progress lives in mCurrentUnitStartTime plus mCurrentUnitTrainingTime
 * (milliseconds), and the remaining-time, percentage, hurry and notification maths all read those
 * two fields.
 */
using System;
using System.Collections.Generic;
using TorviVia;
using MiniJSON;
using Notification;
using UnityEngine;

public class Barracks : BuildingBase
{
	/// <summary>
	/// One queue entry: a unit template and how many of it are still to train. AddToQueue keeps at
	/// most one group per template.
	/// </summary>
	public class TrainingGroup
	{
		private UnitTemplate mTemplate;
		private int mCount;

		public UnitTemplate Template
		{
			get
			{
				return this.mTemplate;
			}
			set
			{
				this.mTemplate = value;
			}
		}

		public int Count
		{
			get
			{
				return this.mCount;
			}
			set
			{
				this.mCount = value;
			}
		}

		public TrainingGroup()
		{
		}

		/// <summary>
		/// Reads only the first entry of the dictionary, as {templateName: count}, which is the
		/// shape Serialize writes. An empty dictionary yields null.
		/// </summary>
		public static Barracks.TrainingGroup CreateFromSerializedData(Dictionary<string, object> jsonData)
		{
			Barracks.TrainingGroup trainingGroup = null;
			if (jsonData.Count > 0)
			{
				Dictionary<string, object>.Enumerator enumerator = jsonData.GetEnumerator();
				enumerator.MoveNext();
				string key = enumerator.Current.Key;
				int count = Convert.ToInt32(enumerator.Current.Value);
				UnitTemplate templateByName = UnitTemplateModel.Instance().GetTemplateByName(key);
				trainingGroup = new Barracks.TrainingGroup();
				trainingGroup.Template = templateByName;
				trainingGroup.Count = count;
			}
			return trainingGroup;
		}

		public Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add(this.mTemplate.Name, this.mCount);
			return dictionary;
		}

		/// <summary>
		/// Two groups are equal when their templates share a name, regardless of count. GetHashCode
		/// matches this, so groups for the same unit collide as keys.
		/// </summary>
		public override bool Equals(object obj)
		{
			return ((Barracks.TrainingGroup)obj).mTemplate.Name == this.mTemplate.Name;
		}

		public override int GetHashCode()
		{
			return this.mTemplate.Name.GetHashCode();
		}
	}

	/// <summary>
	/// Result of splitting the queue into units that fit in free housing now and units that must
	/// stay queued, plus the seconds those fitting units would still need.
	/// </summary>
	public class TrainingHurryInfo
	{
		public List<Barracks.TrainingGroup> HurryableQueue;

		public List<Barracks.TrainingGroup> RemainingQueue;

		public int TotalHurryableSeconds;

		public TrainingHurryInfo()
		{
			this.HurryableQueue = new List<Barracks.TrainingGroup>();
			this.RemainingQueue = new List<Barracks.TrainingGroup>();
			this.TotalHurryableSeconds = 0;
		}
	}

	private const string ASSET_ID_TRAINING_BAR_COLOUR = "ui_bar_solid_teal";

	private const string ASSET_ID_TRAINING_BAR_BG_COLOUR = "ui_bar_bg_black";

	private const string ASSET_ID_TRAINING_BAR_DEFAULT_ICON = "ui_icon_unit_100";

	private const string ASSET_ID_TRAINING_BAR_ICON_PREFIX = "ui_icon_unit_";

	private const string UNIT_TRAINING_TIMER_BAR_ID = "unitTraining";

	public GameObject GraveyardGlow;

	private UiTimerBar mUnitTrainingTimerBar;

	private List<Barracks.TrainingGroup> mBuildQueue;

	/// <summary>
	/// Server-clock time the head unit began. StartProcessingQueue chains it forward, so it can lie
	/// in the past by more than one unit's build time.
	/// </summary>
	private DateTime mCurrentUnitStartTime;

	/// <summary>
	/// Build time of the head unit in milliseconds. UpdateEntity refreshes it every frame from the
	/// current unit level.
	/// </summary>
	private int mCurrentUnitTrainingTime;

	private bool mIsPaused;

	private bool mDoesCurrentUnitFitInStorage;

	/// <summary>
	/// Compared by reference in UpdateEntity to refresh the timer-bar icon only when the head group
	/// object changes.
	/// </summary>
	private Barracks.TrainingGroup mLastTrainingGroup;

	private UiFloatingIconManager mFloatingIconManager;

	private UiFloatingSpeechBubble mFloatingIcon;

	private UiFloatingIconId mLastFloatingIconId;

	private Animator mTrainingAnimator;

	/// <summary>
	/// Cache from an animator frame to its level- and night-adjusted replacement, filled lazily by
	/// LateUpdateEntity.
	/// </summary>
	private Dictionary<Sprite, Sprite> mSpriteSwapMap;

	private Sprite mTrainingSprite;

	private Sprite mIdleSprite;

	public List<Barracks.TrainingGroup> BuildQueue
	{
		get
		{
			return this.mBuildQueue;
		}
		set
		{
			this.mBuildQueue = value;
		}
	}

	public DateTime CurrentUnitStartTime
	{
		get
		{
			return this.mCurrentUnitStartTime;
		}
		set
		{
			this.mCurrentUnitStartTime = value;
		}
	}
	public bool IsPaused
	{
		get
		{
			return this.mIsPaused;
		}
	}

	public bool DoesCurrentUnitFitInStorage
	{
		get
		{
			return this.mDoesCurrentUnitFitInStorage;
		}
	}

	public bool FloatingIconsEnabled { get; set; }

	public Barracks()
	{

		this.FloatingIconsEnabled = true;
	}

	/// <summary>
	/// The queue is reset on every Setup. The timer bar is registered only while the field is still
	/// null, so repeated Setup calls don't add a second bar or a second BuildingMoved handler.
	/// </summary>
	public override void Setup(EntityDefinition definition, long id = 0L)
	{
		base.Setup(definition, id);
		this.mBuildQueue = new List<Barracks.TrainingGroup>();
		this.mCurrentUnitTrainingTime = 0;
        if(mUnitTrainingTimerBar == null)
        {
		    this.mUnitTrainingTimerBar = GameObject.Find("UiFaceplateManager").GetComponent<UiFaceplateManager>().RegisterForTimerBar(this, "unitTraining");
		    this.mUnitTrainingTimerBar.Initialize(this, "ui_bar_solid_teal", "ui_bar_bg_black", true, false, 0f, 80f, 280f, true, "ui_icon_unit_100");
		    this.BuildingMoved += new UiWorldPositionHandler(this.mUnitTrainingTimerBar.UpdatePosition);
        }
		this.mFloatingIconManager = GameObject.Find("FloatingIconManager").GetComponent<UiFloatingIconManager>();

		this.mTrainingAnimator = this.SpriteState.Anim.GetComponent<Animator>();
		this.mSpriteSwapMap = new Dictionary<Sprite, Sprite>();

		this.SpriteState.SetAsset(definition.SpritePrefix, definition.SpriteLevel, false);

		// Strips the suffix to get the base sprite name. At night the base sprite is the training
		// look and the inverted one is idle; by day the roles swap.
		string unitSpriteName = this.SpriteState.SpriteRenderer.sprite.name.Replace("_inverted", string.Empty);

		if (SpriteManager.Instance.IsNightManager)
		{
			this.mTrainingSprite = SpriteManager.Instance.GetSprite(unitSpriteName);
			this.mIdleSprite = SpriteManager.Instance.GetSprite(unitSpriteName + "_inverted");
		}
		else
		{
			this.mTrainingSprite = SpriteManager.Instance.GetSprite(unitSpriteName + "_inverted");
			this.mIdleSprite = SpriteManager.Instance.GetSprite(unitSpriteName);
		}

		// Places the glow at the definition's first stack anchor. UpdateEntity toggles it on while
		// training runs.
		this.GraveyardGlow.transform.position = World.Instance.GridToWorldOffset(definition.StackAnchor1.x, definition.StackAnchor1.y);
	}

    public override void OnEntityStateSetup()
    {
        base.OnEntityStateSetup();
		// Only the local player's barracks schedules the army-ready push notification.
		if (World.IsLocalPlayer)
		{
	        NotificationManager.Instance.RegisterScheduleNotificationCallback(this, SchedulePushNotification);
		}
   	}

	public override void OnDestroy()
    {
       	base.OnDestroy();
		if (this.mUnitTrainingTimerBar != null)
		{
			// Removal works with a fresh delegate because C# delegates compare by target and
			// method.
			this.BuildingMoved -= new UiWorldPositionHandler(this.mUnitTrainingTimerBar.UpdatePosition);
            // The faceplate manager may already be gone during teardown, so it is looked up and
            // null-checked rather than assumed.
            GameObject uiFaceplateManager = GameObject.Find("UiFaceplateManager");
            if(uiFaceplateManager != null)
            {
				uiFaceplateManager.GetComponent<UiFaceplateManager>().UnregisterForTimerBar(this, "unitTraining");
            }
			this.mUnitTrainingTimerBar = null;
		}
        if(this.mFloatingIcon != null)
        {
            this.mFloatingIconManager.UnregisterForIcon(this);
            this.mFloatingIcon = null;
        }
        this.mFloatingIconManager = null;
	    NotificationManager.Instance.UnregisterScheduleNotificationCallback(this, SchedulePushNotification);
    }

    public override void UpdateEntity()
	{
		base.UpdateEntity();
		// Training advances only with a non-empty queue and while the building isn't under new
		// construction. Otherwise the else branch shows the idle state.
		if (this.mBuildQueue.Count > 0 && !this.IsUnderNewConstruction)
		{
			Barracks.TrainingGroup trainingGroup = this.mBuildQueue[0];
			UnitDefinition unitDefinition = trainingGroup.Template.FindDefinitionByLevel(this.GetUnitLevel(trainingGroup.Template));
			this.mCurrentUnitTrainingTime = unitDefinition.BuildTime * 1000;
			int currentUnitTrainingMillisecondsRemaining = this.GetCurrentUnitTrainingMillisecondsRemaining();
			int reservesHousingSpace = this.mWorld.CalculateAttackerReservesHousingSpace();
			int totalHousingSpace = this.BuildingList.GetTotalHousingSpace();
			// The head unit fits when housing already used by reserves plus its own housing space
			// stays within total housing. For example, 38 used + 3 against 40 total does not fit.
			this.mDoesCurrentUnitFitInStorage = (reservesHousingSpace + unitDefinition.HousingSpace <= totalHousingSpace);
			// Paused means the unit has finished its timer but has nowhere to go. A full store
			// alone doesn't pause a unit that is still training.
			this.mIsPaused = (!this.mDoesCurrentUnitFitInStorage && currentUnitTrainingMillisecondsRemaining == 0);

			if (this.EntityState.EntityGroup == EntityGroup.Build && currentUnitTrainingMillisecondsRemaining == 0)
			{
				if (this.mDoesCurrentUnitFitInStorage)
				{
					// Completing one unit decrements its group and drops the group at zero.
					// StartProcessingQueue then chains the next start time, and the transaction is
					// built after these steps so it carries the updated queue and start time.
					trainingGroup.Count--;
					this.mWorld.AttackerReserves.AddUnits(unitDefinition.Name, 1, this.GetUnitLevel(trainingGroup.Template));
					if (trainingGroup.Count <= 0)
					{
						this.mBuildQueue.RemoveAt(0);
					}
					this.StartProcessingQueue();
					UnitTrainCompleteTransaction xact = new UnitTrainCompleteTransaction(this.ID, unitDefinition, this.mCurrentUnitStartTime, this.mBuildQueue, this.mWorld.AttackerReserves);
					World.GetInstance().ServerSync.EnqueueTransaction(xact);
					Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaidUnitTrainingCompleteEvent(unitDefinition.Name, 1));
				}
				else
				{
					// While blocked, the start time is dragged forward so the unit stays exactly
					// finished. Example: 30 s unit started at T and blocked until T+50 has start
					// T+20. When space frees, the next unit starts at T+20+30 = T+50 instead of
					// having progressed during the block.
					DateTime t = ServerClock.Now - TimeSpan.FromMilliseconds((double)this.mCurrentUnitTrainingTime);
					if (t > this.mCurrentUnitStartTime)
					{
						this.mCurrentUnitStartTime = t;
					}
				}
			}
			else
			{
				// The bar shows remaining time against the full build time while the unit is still
				// counting down.
				this.mUnitTrainingTimerBar.UpdateDisplay(LocalizationUtil.TimeSpanToString(TimeSpan.FromMilliseconds((double)currentUnitTrainingMillisecondsRemaining)), currentUnitTrainingMillisecondsRemaining, this.mCurrentUnitTrainingTime);
			}

			if (this.FloatingIconsEnabled && !this.mIsPaused)
			{
				this.mUnitTrainingTimerBar.Show();
			}
			else
			{
				this.mUnitTrainingTimerBar.Hide();
			}

			// A head group replaced by a different object (for example after HurryQueue rebuilds
			// the queue) also refreshes the icon.
			if (trainingGroup != this.mLastTrainingGroup)
			{
				Sprite sprite = UISpriteManager.Instance.FindSprite("ui_icon_unit_" + unitDefinition.UiAssetId);
				// The sprite manager's lookup result is checked by the name "missing", and the
				// default unit icon is used in that case.
				if (sprite.name != "missing")
				{
					this.mUnitTrainingTimerBar.Icon.sprite2D = sprite;
				}
				else
				{
					this.mUnitTrainingTimerBar.Icon.sprite2D = UISpriteManager.Instance.FindSprite("ui_icon_unit_100");
				}
				this.mLastTrainingGroup = trainingGroup;
			}

			// Paused and fully built: a selected barracks hides its bubble. Otherwise the stopped
			// icon is registered when no icon exists or a different kind is showing, and re-shown
			// if it already is the stopped icon.
			if (this.FloatingIconsEnabled && this.mIsPaused && this.EntityState.ConstructionState == ConstructionState.State_Complete)
			{
				if (this.SelectBuilding != null && this.SelectBuilding.CurrentSelection == this)
				{
					if (this.mFloatingIcon != null)
					{
						this.mFloatingIcon.Hide();
					}
				}
				else if (this.mFloatingIcon == null || this.mLastFloatingIconId != UiFloatingIconId.STOPPED_CONSTRUCTION)
				{
					this.mFloatingIcon = this.mFloatingIconManager.RegisterForIcon(this, UiFloatingIconId.STOPPED_CONSTRUCTION).GetComponent<UiFloatingSpeechBubble>();
					this.mLastFloatingIconId = UiFloatingIconId.STOPPED_CONSTRUCTION;
				}
				else
				{
					this.mFloatingIcon.Show();
				}
			}
			else if (this.mFloatingIcon != null)
			{
				this.mFloatingIconManager.UnregisterForIcon(this);
				this.mFloatingIcon = null;
			}

			if (this.mIsPaused)
			{
				if (this.GraveyardGlow.activeSelf)
				{
					this.GraveyardGlow.SetActive(false);
				}
				this.mTrainingAnimator.SetBool("training", false);
				// The sprite is swapped, and materials rebuilt, only on change to avoid redoing
				// the setup every frame.
				if (this.SpriteState.SpriteRenderer.sprite != this.mIdleSprite)
				{
					this.SpriteState.SpriteRenderer.sprite = this.mIdleSprite;
					SpriteManager.Instance.SetupCombineMaterials(this.SpriteState.SpriteRenderer);
				}
			}
			else
			{
				if (!this.GraveyardGlow.activeSelf)
				{
					this.GraveyardGlow.SetActive(true);
				}
				this.mTrainingAnimator.SetBool("training", true);
				if (this.SpriteState.SpriteRenderer.sprite != this.mTrainingSprite)
				{
					this.SpriteState.SpriteRenderer.sprite = this.mTrainingSprite;
					SpriteManager.Instance.SetupCombineMaterials(this.SpriteState.SpriteRenderer);
				}
			}
		}
		else
		{
			this.mDoesCurrentUnitFitInStorage = false;
			if (this.GraveyardGlow.activeSelf)
			{
				this.GraveyardGlow.SetActive(false);
			}
			this.mTrainingAnimator.SetBool("training", false);

			if (this.SpriteState.SpriteRenderer.sprite != this.mIdleSprite)
			{
				this.SpriteState.SpriteRenderer.sprite = this.mIdleSprite;
				SpriteManager.Instance.SetupCombineMaterials(this.SpriteState.SpriteRenderer);
			}
			this.mUnitTrainingTimerBar.Hide();

			// An idle, fully built barracks offers the RAISE bubble under the same
			// selected/registered/re-show rules as the paused case.
			if (this.FloatingIconsEnabled && this.EntityState.ConstructionState == ConstructionState.State_Complete)
			{
				if (this.SelectBuilding != null && this.SelectBuilding.CurrentSelection == this)
				{
					if (this.mFloatingIcon != null)
					{
						this.mFloatingIcon.Hide();
					}
				}
				else if (this.mFloatingIcon == null || this.mLastFloatingIconId != UiFloatingIconId.RAISE)
				{
					this.mFloatingIcon = this.mFloatingIconManager.RegisterForIcon(this, UiFloatingIconId.RAISE).GetComponent<UiFloatingSpeechBubble>();
					this.mLastFloatingIconId = UiFloatingIconId.RAISE;
				}
				else
				{
					this.mFloatingIcon.Show();
				}
			}
			else if (this.mFloatingIcon != null)
			{
				this.mFloatingIconManager.UnregisterForIcon(this);
				this.mFloatingIcon = null;
			}
		}
	}

	/// <summary>
	/// Runs after animation so it overrides the frame the animator just set. Frames named for level
	/// 1 are replaced with this building's sprite level. Example: level 3 turns "x_lvl01_y" into
	/// "x_lvl03_y", or "x_lvl03_night_y" at night.
	/// </summary>
	public override void LateUpdateEntity()
	{
		base.LateUpdateEntity();
		if (this.SpriteState.Anim.sprite != null)
		{
			// A cached frame is reused so each replacement is looked up only once.
			if (this.mSpriteSwapMap.ContainsKey(this.SpriteState.Anim.sprite))
			{
				this.SpriteState.Anim.sprite = this.mSpriteSwapMap[this.SpriteState.Anim.sprite];
			}
			else if (this.SpriteState.Anim.sprite.name.Contains("lvl01"))
			{
				string text = this.SpriteState.Anim.sprite.name;
				text = text.Replace("lvl01", "lvl" + this.EntityDefinition.SpriteLevel.ToString("D2"));

				if (SpriteManager.Instance.IsNightManager)
				{
					text = text.Replace("lvl" + this.EntityDefinition.SpriteLevel.ToString("D2"), "lvl" + this.EntityDefinition.SpriteLevel.ToString("D2") + "_night");
				}

				this.mSpriteSwapMap[this.SpriteState.Anim.sprite] = SpriteManager.Instance.GetSprite(text);
				this.SpriteState.Anim.sprite = this.mSpriteSwapMap[this.SpriteState.Anim.sprite];
			}
			SpriteManager.Instance.SetupCombineMaterials(this.SpriteState.Anim);
		}
	}

	private void SchedulePushNotification()
	{
		// Total wait is the head unit's remaining time plus every queued unit after it. The sum is
		// truncated to whole seconds, and nothing is scheduled when it is zero.
		double currentUnitSeconds = this.GetCurrentUnitTrainingMillisecondsRemaining() / 1000.0;
		double pendingSeconds = (double)this.GetPendingTrainingSecondsRemaining();
		double totalSeconds = currentUnitSeconds + pendingSeconds;

		if (totalSeconds > 0.0)
		{
			string title = LocalizationUtil.LocPrint ("TXT_PUSH_SUNDOWN_TITLE");
			string name = LocalizationUtil.LocPrint ("TXT_PUSH_ARMY_READY");
			NotificationManager.Instance.RegisterLocalNotification ((int)totalSeconds, title, name, null, null, null, null, false);
		}
	}

	/// <summary>
	/// Called right after a unit completes: the next start is the previous start plus the finished
	/// unit's time. This lets several units complete on successive frames when the clock has moved
	/// far ahead, and does nothing on an empty queue.
	/// </summary>
	private void StartProcessingQueue()
	{
		if (this.mBuildQueue.Count > 0)
		{
			UnitTemplate template = this.mBuildQueue[0].Template;
			UnitDefinition unitDefinition = template.FindDefinitionByLevel(this.GetUnitLevel(template));
			this.mCurrentUnitStartTime = this.mCurrentUnitStartTime.AddMilliseconds((double)this.mCurrentUnitTrainingTime);
			this.mCurrentUnitTrainingTime = unitDefinition.BuildTime * 1000;
		}
	}

	/// <summary>
	/// Used when the head unit is discarded rather than finished: the new head restarts from now,
	/// so earlier progress is not carried over.
	/// </summary>
	private void ResumeProcessingQueueAfterRemoveCurrentUnit()
	{
		if (this.mBuildQueue.Count > 0)
		{
			UnitTemplate template = this.mBuildQueue[0].Template;
			UnitDefinition unitDefinition = template.FindDefinitionByLevel(this.GetUnitLevel(template));
			this.mCurrentUnitStartTime = ServerClock.Now;
			this.mCurrentUnitTrainingTime = unitDefinition.BuildTime * 1000;
		}
	}

	/// <summary>
	/// Moves training state to the new parent Barracks. The queue list is passed by reference, so
	/// both objects share the same list.
	/// </summary>
	protected override void TransferEntityState(EntityState currentEntity, EntityState newEntity)
	{
		base.TransferEntityState(currentEntity, newEntity);
		if (newEntity.Parent is Barracks)
		{
			Barracks barracks = newEntity.Parent as Barracks;
			barracks.BuildQueue = this.BuildQueue;
			barracks.CurrentUnitStartTime = this.CurrentUnitStartTime;
			barracks.mCurrentUnitTrainingTime = this.mCurrentUnitTrainingTime;
		}
	}

	/// <summary>
	/// Clamped at zero, so finished or paused units report 0. Example: 30000 ms unit, 12500 ms
	/// elapsed gives 17500.
	/// </summary>
	public int GetCurrentUnitTrainingMillisecondsRemaining()
	{
		DateTime now = ServerClock.Now;
		double totalMilliseconds = (now - this.mCurrentUnitStartTime).TotalMilliseconds;
		return Mathf.Max((int)((double)this.mCurrentUnitTrainingTime - totalMilliseconds), 0);
	}

	/// <summary>
	/// Returns 0 both for an empty queue and for a finished unit, since the fraction is computed
	/// only while time remains. Example: 17500 of 30000 left gives 0.4167.
	/// </summary>
	public float GetCurrentUnitBuildPercentageComplete()
	{
		if (this.mBuildQueue.Count > 0)
		{
			int currentUnitTrainingMillisecondsRemaining = this.GetCurrentUnitTrainingMillisecondsRemaining();
			if (currentUnitTrainingMillisecondsRemaining > 0)
			{
				return 1f - (float)currentUnitTrainingMillisecondsRemaining / (float)this.mCurrentUnitTrainingTime;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Sums build seconds for all queued units except the one in progress, which
	/// SchedulePushNotification counts from the timer instead. Example: [A×3 at 20 s, B×2 at 45 s]
	/// gives 2·20 + 2·45 = 130.
	/// </summary>
	public int GetPendingTrainingSecondsRemaining()
	{
		int totalSeconds = 0;
		foreach (Barracks.TrainingGroup current in this.mBuildQueue)
		{
			int unitCount = (current.Equals(this.mBuildQueue[0])) ? (current.Count - 1) : current.Count;
			UnitDefinition unitDefinition = current.Template.FindDefinitionByLevel(this.GetUnitLevel(current.Template));
			totalSeconds += unitCount * unitDefinition.BuildTime;
		}
		return totalSeconds;
	}

	/// <summary>
	/// Walks the queue in order and greedily assigns each unit to free housing. A later, smaller
	/// unit can still fit after a larger one did not. The first unit that fits is charged the head
	/// timer's remaining whole seconds, and each later one its full build time.
	/// </summary>
	public Barracks.TrainingHurryInfo GetTrainingHurryInfo()
	{
		Barracks.TrainingHurryInfo trainingHurryInfo = new Barracks.TrainingHurryInfo();
		if (this.mBuildQueue.Count > 0)
		{
			// Free housing is total housing minus what reserves already occupy. Example: free 10,
			// A (housing 4)×3, then B (housing 1)×2 gives hurryable A×2, B×2 and remaining A×1.
			int freeHousingSpace = this.mWorld.BuildingList.GetTotalHousingSpace() - this.mWorld.CalculateAttackerReservesHousingSpace();
			bool isFirstHurryable = true;
			foreach (Barracks.TrainingGroup current in this.mBuildQueue)
			{
				Barracks.TrainingGroup hurryableGroup = new Barracks.TrainingGroup();
				hurryableGroup.Template = current.Template;
				Barracks.TrainingGroup remainingGroup = new Barracks.TrainingGroup();
				remainingGroup.Template = current.Template;
				UnitDefinition unitDefinition = current.Template.FindDefinitionByLevel(this.GetUnitLevel(current.Template));
				for (int i = 0; i < current.Count; i++)
				{
					if (freeHousingSpace >= unitDefinition.HousingSpace)
					{
						freeHousingSpace -= unitDefinition.HousingSpace;
						hurryableGroup.Count++;
						int hurrySeconds;
						if (isFirstHurryable)
						{
							// Floors the remaining milliseconds, so 12700 ms counts as 12 s.
							hurrySeconds = Mathf.FloorToInt((float)this.GetCurrentUnitTrainingMillisecondsRemaining() / 1000f);
							isFirstHurryable = false;
						}
						else
						{
							hurrySeconds = unitDefinition.BuildTime;
						}
						trainingHurryInfo.TotalHurryableSeconds += hurrySeconds;
					}
					else
					{
						remainingGroup.Count++;
					}
				}
				if (hurryableGroup.Count > 0)
				{
					trainingHurryInfo.HurryableQueue.Add(hurryableGroup);
				}
				if (remainingGroup.Count > 0)
				{
					trainingHurryInfo.RemainingQueue.Add(remainingGroup);
				}
			}
		}
		return trainingHurryInfo;
	}

	/// <summary>
	/// The capacity check counts housing of everything queued against the building's UnitCapacity.
	/// Starting the timer only when the queue was empty keeps an in-progress unit's clock intact.
	/// </summary>
	public bool AddToQueue(UnitTemplate template)
	{
		UnitDefinition unitDefinition = template.FindDefinitionByLevel(this.GetUnitLevel(template));
		if (this.CanAddToQueue(unitDefinition.HousingSpace))
		{
			if (this.mBuildQueue.Count == 0)
			{
				this.mCurrentUnitStartTime = ServerClock.Now;
				this.mCurrentUnitTrainingTime = unitDefinition.BuildTime * 1000;
			}
			int countInQueue = this.UnitCountInQueue(template);
			if (countInQueue == 0)
			{
				Barracks.TrainingGroup trainingGroup = new Barracks.TrainingGroup();
				trainingGroup.Template = template;
				trainingGroup.Count = 1;
				this.mBuildQueue.Add(trainingGroup);
			}
			else
			{
				Barracks.TrainingGroup trainingGroupFromQueue = this.GetTrainingGroupFromQueue(template);
				trainingGroupFromQueue.Count++;
			}
			// The transaction records a delta of +1 unit with modifier 1 after the queue has been
			// updated.
			UnitTrainModifiedTransaction xact = new UnitTrainModifiedTransaction(this.ID, unitDefinition, this.CurrentUnitStartTime, this.mBuildQueue, 1, 1f);
			World.GetInstance().ServerSync.EnqueueTransaction(xact);
			return true;
		}
		return false;
	}

	public bool RemoveFromQueue(UnitTemplate template)
	{
		UnitDefinition definition = template.FindDefinitionByLevel(this.GetUnitLevel(template));
		return this.RemoveFromQueue(template, definition);
	}

	public bool RemoveFromQueue(UnitDefinition definition)
	{
		UnitTemplate templateByName = UnitTemplateModel.Instance().GetTemplateByName(definition.Name);
		return this.RemoveFromQueue(templateByName, definition);
	}

	/// <summary>
	/// Returns true whenever the queue is non-empty, including when the template has no group in
	/// it. A refund and a transaction happen only when a unit is actually removed.
	/// </summary>
	private bool RemoveFromQueue(UnitTemplate template, UnitDefinition definition)
	{
		bool result = false;
		if (this.mBuildQueue.Count > 0)
		{
			Barracks.TrainingGroup trainingGroupFromQueue = this.GetTrainingGroupFromQueue(template);
			if (trainingGroupFromQueue != null)
			{
				if (trainingGroupFromQueue.Count > 0)
				{
					trainingGroupFromQueue.Count--;
					// Refund is floor(primary cost × modifier), with the tuning value clamped to
					// 0–1. Example: cost 100 at 0.33 refunds 33.
					float refundModifier = Mathf.Clamp(TuningVariables.Instance().GetVariableAsFloat("Unit Construction Refund Modifier", 0f), 0f, 1f);
					ResourceCount buildCosts = definition.BuildCosts;
					World.Instance.ResourceManager.StoreResources(buildCosts.PrimaryResource, Mathf.FloorToInt((float)buildCosts.PrimaryResourceCount * refundModifier));
					UnitTrainModifiedTransaction xact = new UnitTrainModifiedTransaction(this.ID, definition, this.CurrentUnitStartTime, this.mBuildQueue, -1, refundModifier);
					World.GetInstance().ServerSync.EnqueueTransaction(xact);
				}
				// Recorded before removal because the index is gone afterward. Only emptying the
				// head group restarts the timer for the next group.
				bool wasHeadGroup = this.mBuildQueue.IndexOf(trainingGroupFromQueue) == 0;
				if (trainingGroupFromQueue.Count <= 0)
				{
					this.mBuildQueue.Remove(trainingGroupFromQueue);
					if (wasHeadGroup)
					{
						this.ResumeProcessingQueueAfterRemoveCurrentUnit();
					}
				}
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Acts only when some unit fits and the premium balance covers the cost. Fitting units go
	/// straight to reserves, and the queue becomes the leftover copies with the new head starting
	/// from now.
	/// </summary>
	public void HurryQueue()
	{
		Barracks.TrainingHurryInfo trainingHurryInfo = this.GetTrainingHurryInfo();
		if (this.HasSpaceToHurryQueue(trainingHurryInfo))
		{
			int hurryTrainingCost = this.GetHurryTrainingCost(trainingHurryInfo);
			if (this.World.ResourceManager.PremiumCurrencyBalance >= hurryTrainingCost)
			{
				foreach (Barracks.TrainingGroup current in trainingHurryInfo.HurryableQueue)
				{
					this.mWorld.AttackerReserves.AddUnits(current.Template.Name, current.Count, this.GetUnitLevel(current.Template));
					Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaidUnitTrainingCompleteEvent(current.Template.Name, current.Count));
				}
				// RemainingQueue holds new group objects, so the old group references are no
				// longer in the queue.
				this.mBuildQueue = trainingHurryInfo.RemainingQueue;
				this.ResumeProcessingQueueAfterRemoveCurrentUnit();
				UnitTrainHurriedTransaction xact = new UnitTrainHurriedTransaction(this.ID, trainingHurryInfo.HurryableQueue, trainingHurryInfo.RemainingQueue, this.mCurrentUnitStartTime, this.mWorld.AttackerReserves, hurryTrainingCost);
				World.GetInstance().ServerSync.EnqueueTransaction(xact);
				this.World.ResourceManager.PremiumCurrencyBalance -= hurryTrainingCost;
				Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateRaidCompleteAllTrainingEvent());
				Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(hurryTrainingCost, "TrainAll"));
			}
		}
	}

	public bool HasSpaceToHurryQueue(Barracks.TrainingHurryInfo hurryInfo)
	{
		return hurryInfo.TotalHurryableSeconds > 0;
	}

	public int GetHurryTrainingCost(Barracks.TrainingHurryInfo hurryInfo)
	{
		// Cost is priced per started minute. Example: 130 s rounds up to 3 minutes.
		return PricingVariables.Instance().GetPrice(PricingVariables.Category.Units, Mathf.CeilToInt((float)hurryInfo.TotalHurryableSeconds / 60f));
	}

	public int UnitCountInQueue(string unitName)
	{
		UnitTemplate templateByName = UnitTemplateModel.Instance().GetTemplateByName(unitName);
		if (templateByName != null)
		{
			Barracks.TrainingGroup trainingGroupFromQueue = this.GetTrainingGroupFromQueue(templateByName);
			if (trainingGroupFromQueue != null)
			{
				return trainingGroupFromQueue.Count;
			}
		}
		return 0;
	}

	public int UnitCountInQueue(UnitTemplate template)
	{
		Barracks.TrainingGroup trainingGroupFromQueue = this.GetTrainingGroupFromQueue(template);
		if (trainingGroupFromQueue != null)
		{
			return trainingGroupFromQueue.Count;
		}
		return 0;
	}
	/// <summary>
	/// Template matching uses UnitTemplate.Equals, and the first match is returned.
	/// </summary>
	private Barracks.TrainingGroup GetTrainingGroupFromQueue(UnitTemplate template)
	{
		foreach (Barracks.TrainingGroup current in this.mBuildQueue)
		{
			if (current.Template.Equals(template))
			{
				return current;
			}
		}
		return null;
	}
	public int GetMaxCapacity()
	{
		return this.EntityDefinition.UnitCapacity;
	}

	public int GetCurrentQueueHousingSpace()
	{
		int housingSpace = 0;
		foreach (Barracks.TrainingGroup current in this.mBuildQueue)
		{
			UnitDefinition unitDefinition = current.Template.FindDefinitionByLevel(this.GetUnitLevel(current.Template));
			housingSpace += current.Count * unitDefinition.HousingSpace;
		}
		return housingSpace;
	}

	/// <summary>
	/// Same sum as GetCurrentQueueHousingSpace: the total housing of everything queued, including
	/// the unit in training.
	/// </summary>
	public int GetCurrentCapacity()
	{
		int capacity = 0;
		foreach (Barracks.TrainingGroup current in this.mBuildQueue)
		{
			UnitDefinition unitDefinition = current.Template.FindDefinitionByLevel(this.GetUnitLevel(current.Template));
			capacity += current.Count * unitDefinition.HousingSpace;
		}
		return capacity;
	}

	public bool CanAddToQueue(int spaceCost)
	{
		return this.GetCurrentCapacity() + spaceCost <= this.GetMaxCapacity();
	}

	public int GetUnitLevel(UnitTemplate template)
	{
		return this.GetUnitLevel(template.Name);
	}

	/// <summary>
	/// Defaults to level 1 when there is no research lab; otherwise the lab decides the level.
	/// </summary>
	private int GetUnitLevel(string unitName)
	{
		int result = 1;
		ResearchBuilding researchBuilding = this.BuildingList.FindResearchLab();
		if (researchBuilding != null)
		{
			result = researchBuilding.GetUnitLevel(unitName);
		}
		return result;
	}
}
