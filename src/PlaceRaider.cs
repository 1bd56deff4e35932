/*
 * Turns the player's taps and held presses on the raid map into troop placements. Input arrives
 * through UI proxy events subscribed in OnActivated. A click sets a flag that Update acts on in
 * the next frame, while a held press counts down a timer in Update that keeps calling
 * TryToPlaceTroop and turns camera panning off once a troop lands. TryToPlaceTroop checks the grid
 * cell under the pointer against the world, the terrain quadrant and the perimeter wall, then
 * builds a hero or unit. It places that unit at once, or, while the raid is still browsing, starts
 * the raid and holds the unit as pending until RaidMode reports raiding.
 */
using UnityEngine;
using System;

public class PlaceRaider : ActivatedBehavior
{
	/// <summary>
	/// Unit built while the raid was browsing; it waits here until RaidMode.State is raiding, and
	/// then Update or the next TryToPlaceTroop places it at mPendingCell.
	/// </summary>
	private UnitBase    mPendingUnit;
	private Vector2     mPendingCell = Vector2.zero;

	public HumanTroops	Reserves;
	public World		World;
	public PerimeterWall PerimeterWall;
	public CameraClickAndDrag CameraClickAndDrag;
	public HumanTroops	AttackerTroops;
	public ZombieHorde	Horde;
	public RaidModeBase RaidMode;

	/// <summary>
	/// Starts false and only turns true when the event proxy raises InputEnabled, so every press,
	/// click and drag is ignored until then.
	/// </summary>
	private bool mInputEnabled = false;
	private TorviVia.UiEventProxy        mUiEventProxy = null;
	private TorviVia.UiInputProxy		   mUiInputProxy = null;
	bool mIsFingerHeldDown = false;
	/// <summary>
	/// Set once auto-deploy has placed a troop during the current press, so OnClick on release
	/// doesn't add one more troop.
	/// </summary>
	bool mHasDeployedDuringThisPress = false;
	/// <summary>
	/// Set by OnClick and acted on at the start of the next Update, so clicks never place troops
	/// directly inside the input callback.
	/// </summary>
	bool mTryToPlaceTroopNextUpdate = false;
	/// <summary>
	/// Seconds of holding: the first auto-deploy comes after 0.4s, then one every 0.18s while
	/// placements succeed, e.g. a 0.8s hold places troops at about 0.4s, 0.58s and 0.76s.
	/// </summary>
	float mAutodeployDelayInitial = 0.4f;
	float mAutodeployDelayInterval = 0.18f;
	float mAutodeployTimer;
	/// <summary>
	/// True only while this component has disabled camera panning; every path that re-enables
	/// panning checks and clears it, so Enable is only called after this component's own Disable.
	/// </summary>
	bool mIsCameraPanDisabled;
	bool mIsAllowedToDropTroops;

	private UiNonInteractiveMessaging mNonInteractiveMessaging = null;

	protected override void OnActivated()
	{
		// These subscriptions are undone in OnDeactivated; if the two drift apart, handlers would
		// keep firing on an inactive component.
		mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<TorviVia.UiEventProxy>();

		if(mUiEventProxy != null)
		{
			mUiEventProxy.InputDisabled += OnUiInputDisabled;
			mUiEventProxy.InputEnabled += OnUiInputEnabled;

		}

		mUiInputProxy = GameObject.Find("UIInputProxy").GetComponent<TorviVia.UiInputProxy>();
		if (mUiInputProxy != null)
		{
			mUiInputProxy.OnClickEvent += OnClick;
			mUiInputProxy.OnPressEvent += OnPress;
			mUiInputProxy.OnDragEvent += OnDrag;
		} 

		TorviVia.UiContentManager uiContentManager = GameObject.Find("UIContentManager").GetComponent<TorviVia.UiContentManager>();
		// Target for every placement alert shown by TryToPlaceTroop.
		mNonInteractiveMessaging = uiContentManager.GetUiContent(TorviVia.UiContentManager.UiContentId.CONTENT_HUD_NONINTERACTIVE_MESSAGING).GetComponent<UiNonInteractiveMessaging>();
	}
	
	
	protected override void OnDeactivated()
	{
		if(mUiEventProxy != null)
		{
			mUiEventProxy.InputDisabled -= OnUiInputDisabled;
			mUiEventProxy.InputEnabled -= OnUiInputEnabled;
		}

		if (mUiInputProxy != null)
		{
			mUiInputProxy.OnClickEvent -= OnClick;
			mUiInputProxy.OnPressEvent -= OnPress;
			mUiInputProxy.OnDragEvent -= OnDrag;
		}

		// Restores panning if deactivation comes mid-press after an auto-deploy disabled it.
		if (mIsCameraPanDisabled)
		{
			CameraClickAndDrag.Enable();
			mIsCameraPanDisabled = false;
		}

		mNonInteractiveMessaging = null;
	}

	public void OnPress(bool isDown)
	{
		// Any input while disabled or not allowed ends the hold and restores panning, so a press
		// begun earlier can't keep auto-deploying.
		if (!mInputEnabled || !mIsAllowedToDropTroops)
		{
			WhenInputDisabled();
			return;
		}

		if (isDown)
		{
			// Only the first down of a press resets the timer and the deploy flag; repeated down
			// events while held leave them alone.
			if (!mIsFingerHeldDown)
			{
				mAutodeployTimer = mAutodeployDelayInitial;
				mHasDeployedDuringThisPress = false;
			}
		}
		else
		{
			// Releasing the finger gives back the camera panning that auto-deploy in Update may
			// have turned off.
			if (mIsCameraPanDisabled)
			{
				CameraClickAndDrag.Enable();
				mIsCameraPanDisabled = false;
			}
		}
		mIsFingerHeldDown = isDown;
	}

	public void OnClick()
	{
		if (!mInputEnabled || !mIsAllowedToDropTroops)
		{
			WhenInputDisabled();
			return;
		}
		// A click is ignored if auto-deploy already placed troops in this press; otherwise
		// placement waits for Update.
		if (!mHasDeployedDuringThisPress)
		{
			mTryToPlaceTroopNextUpdate = true;
		}
	}

	public void OnDrag(Vector2 delta)
	{
		if (!mInputEnabled || !mIsAllowedToDropTroops)
		{
			WhenInputDisabled();
			return;
		}

		// Dragging before any auto-deploy, while panning is still on, ends the hold so the gesture
		// pans the camera; after an auto-deploy, panning is off and the hold goes on, placing
		// troops wherever the finger moves.
		if(mIsFingerHeldDown && !mIsCameraPanDisabled)
		{
			mIsFingerHeldDown = false;		// Treat this as a drag, don't try to continue deploying, even though we started by pressing on a location we want to deploy at
		}
	}

	void WhenInputDisabled()
	{
		mIsFingerHeldDown = false;		// Treat this as a drag, don't try to continue deploying, even though we started by pressing on a location we want to deploy at
		if (mIsCameraPanDisabled)
		{
			CameraClickAndDrag.Enable();
			mIsCameraPanDisabled = false;
		}
	}


	public void Update()
	{
		if (mTryToPlaceTroopNextUpdate)
		{
			TryToPlaceTroop();
			mTryToPlaceTroopNextUpdate = false;
		}

		// The else means the auto-deploy timer doesn't tick in the frame that places a pending
		// unit.
		if ((mPendingUnit != null) && RaidMode.State == RaidState.State_Raiding)
		{
			PlaceTroop(mPendingUnit, mPendingCell);
			mPendingUnit = null;
		}
		else if(mIsFingerHeldDown)
		{
			mAutodeployTimer -= World.DeltaTime;
			if(mAutodeployTimer <= 0.0f)
			{
				// A failed attempt leaves the timer at or below zero, so it retries every frame
				// while held; success waits the shorter interval.
				bool autodeployed = TryToPlaceTroop();
				if(autodeployed)
				{
					mAutodeployTimer = mAutodeployDelayInterval;
					if (!mIsCameraPanDisabled)
					{
						CameraClickAndDrag.Disable();
						mIsCameraPanDisabled = true;
					}
					mHasDeployedDuringThisPress = true;
				}
			}
		}
	}

	bool TryToPlaceTroop()
	{
		// Uses the current pointer position, so held presses place troops under the finger as it
		// moves.
		Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);

		if(!IsAllowedToDropTroops)
		{
			return false;
		}

		// A pending unit blocks building a new one: this returns false until raiding, then places
		// the pending unit instead.
		if(mPendingUnit != null)
		{
			if(RaidMode.State != RaidState.State_Raiding)
			{
				return false;
			}
			PlaceTroop(mPendingUnit, mPendingCell);
			mPendingUnit = null;
			return true;
		}
		else if(mPendingUnit == null)
		{
			if(RaidMode.State == RaidState.State_Browsing || RaidMode.State == RaidState.State_Raiding)
			{
				Vector2 gridCell = World.WorldToGridPosition(worldPoint);
				// With no troops of the selected type left, the call returns false with no alert.
				if(RaidMode.SelectedTroopCount.Count > 0)
				{
					// The cell must lie inside the world on a quadrant that exists and has an
					// intersection; otherwise the placement area flashes with an alert.
					Quadrant quad = World.Terrain.GetQuadrant(gridCell, true);
					bool hasIntersection = quad != null && quad.HasIntersection;
					if(World.IsPointInsideWorld(gridCell) && hasIntersection)
					{
						bool pointInsideWall = false;
						bool isHero = RaidMode.IsHeroSelected();
						string unitName = RaidMode.SelectedTroopCount.UnitType;

						// Heroes always count as outside-wall units; other units use the
						// inside-wall rule only when their template is an infiltrator.
						if(!isHero)
						{
							pointInsideWall = IsUnitInfiltrator(unitName);
						}

						// Regular units must be outside the perimeter wall and infiltrators inside
						// it; a mismatch shows the alert for that unit kind below.
						if((!pointInsideWall && PerimeterWall.IsPointOutsideWall(gridCell)) 
						   || (pointInsideWall && PerimeterWall.IsPointInsideWall(gridCell)))
						{
							if(!pointInsideWall)
							{
								gridCell = PerimeterWall.ClampPointOutsideWall(gridCell);
							}
							UnitBase unit = null;
							if(isHero)
							{
								unit = World.UnitFactory.CreateHero(Hero.HeroType.Raider, RaidMode.GetRaidHeroStats(), gridCell, EntityGroup.Raider);
							}
							else
							{
								// A missing template or missing definition at the selected level
								// leaves the unit null, which shows the invalid-region alert.
								var template = UnitTemplateModel.Instance().GetTemplateByName(unitName);
								if(template != null)
								{
									var def = template.FindDefinitionByLevel(RaidMode.SelectedTroopCount.Level);
									if(def != null)
									{
										unit = World.UnitFactory.CreateUnit(def, gridCell, EntityGroup.Raider, 0L);
									}
								}
							}

							if(unit != null)
							{
								// The first placement while browsing starts the raid and holds the
								// unit as pending; it still returns true, so auto-deploy counts it
								// as a success.
								if(RaidMode.State == RaidState.State_Browsing)
								{
									RaidMode.StartRaid();
									mPendingUnit = unit;
									mPendingCell = gridCell;
								}
								else
								{
									PlaceTroop(unit, gridCell);
								}
								return true;
							}
							else
							{
								mNonInteractiveMessaging.ShowMessage(Localization.Get("TXT_ALERT_RAIDER_PLACEMENT_INVALID_REGION"), UiNonInteractiveMessaging.MessageType.Alert);
							}
						}
						else if(pointInsideWall)
						{
							mNonInteractiveMessaging.ShowMessage(Localization.Get("TXT_ALERT_INFILTRATOR_PLACEMENT"), UiNonInteractiveMessaging.MessageType.Alert);
						}
						else
						{
							mNonInteractiveMessaging.ShowMessage(Localization.Get("TXT_ALERT_RAIDER_PLACEMENT"), UiNonInteractiveMessaging.MessageType.Alert);
						}
					}
					else
					{
						RaidMode.RaiderPlacementArea.Flash();
						mNonInteractiveMessaging.ShowMessage(Localization.Get("TXT_ALERT_RAIDER_PLACEMENT_INVALID_REGION"), UiNonInteractiveMessaging.MessageType.Alert);
					}
				}
			}
		}

		return false;
	}

	void PlaceTroop(UnitBase unit, Vector2 inputCell)
	{
		// This rounding operation solves an issue with desyncs happening in our replay system
		// the replay code serializes the cell data as floats into a JSON format
		// unfortunately this causes a rounding issue when the positions are later deserialized back into floats
		// its possible there is an issue with our serialization, but for now rounding to 2 decimals solves this problem
		Vector2 cell = new Vector2((float)Math.Round(inputCell.x, 2), (float)Math.Round(inputCell.y, 2));

		// The same rounded cell goes to setup and to the replay record, so ReplayPlaceUnit later
		// gets exactly the position used here, e.g. 12.3456 becomes 12.35.
		SetupUnit(unit, cell);
		RaidMode.PlaceTroop(unit);
		if(RaidMode.ReplayEnabled)
		{
			RaidMode.World.RaidReplay.RecordUnitPlacement(unit, cell);
		}
	}

	/// <summary>
	/// Infiltrators start at the edge of the cell's quadrant and head for the nearest open
	/// position; other units spawn on the cell. Zombie-type units join the horde, hostile to town
	/// and raiders, with the bunker as home; all others join the attacker troops, hostile to town
	/// and horde.
	/// </summary>
	void SetupUnit(UnitBase unit, Vector2 cell)
	{
		if(unit.IsOfType(EntityType.Infiltrator))
		{
			unit.EntityState.CurrentCell = World.GetEdgePosition(World.GetQuadrant(cell));
			unit.EntityState.CurrentDestinationCell = World.GetNearestOpenPosition(cell);
		}
		else
		{
			unit.EntityState.CurrentCell = cell;
		}

		if(unit.IsOfType(EntityType.Zombie))
		{
			Horde.AddUnit(unit, UnitSpawnOptions.PlaySpawnSfx);
			unit.TeamsAggressiveAgainst = TorviVia.EntityTeam.Town | TorviVia.EntityTeam.Raider;
			unit.EntityState.Home = World.Bunker;
		}
		else
		{
			AttackerTroops.AddUnit(unit, UnitSpawnOptions.PlaySpawnSfx);
			unit.TeamsAggressiveAgainst = TorviVia.EntityTeam.Town | TorviVia.EntityTeam.Horde;
		}

		CreatePlacementReticle(cell);
	}

	/// <summary>
	/// Replay path: the recorded cell is used as is, with no rounding and no new replay record.
	/// </summary>
	public void ReplayPlaceUnit(UnitBase unit, Vector2 cell)
	{
		SetupUnit(unit, cell);
		RaidMode.PlaceTroop(unit);
	}

	private void CreatePlacementReticle(Vector2 cell)
	{
		var reticleObj = World.VFX.CreatePlaceUnitReticle();
		if (reticleObj != null)
			reticleObj.transform.position = World.GetInstance().GridToWorldPosition(cell);
	}

	/// <summary>
	/// Judged by the template's highest-level definition, not the selected level; an unknown name
	/// counts as not an infiltrator.
	/// </summary>
	private bool IsUnitInfiltrator(string unitName)
	{
		var template = UnitTemplateModel.Instance().GetTemplateByName(unitName);
		if(template != null)
		{
			return template.GetHighestLevelDefinition().IsOfType(EntityType.Infiltrator);
		}
		return false;
	}

	/// <summary>
	/// A UI-wide input disable also ends any hold in progress.
	/// </summary>
	private void OnUiInputDisabled()
	{
		mInputEnabled = false;
		WhenInputDisabled();
	}

	private void OnUiInputEnabled()
	{
		mInputEnabled = true;
	}

	/// <summary>
	/// False until set, and checked by all three input handlers and by TryToPlaceTroop, so no troop
	/// can be dropped before this is turned on.
	/// </summary>
	public bool IsAllowedToDropTroops
	{
		get{return mIsAllowedToDropTroops;}
		set{mIsAllowedToDropTroops = value;}
	}

}
