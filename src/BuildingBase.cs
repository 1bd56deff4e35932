/*
 * Runs a town building on the navigation grid through construction, active and destroyed states
 * each frame. It also handles stacking one building on top of another, laying roads to its
 * entrance, upgrades, boosts and cancelling construction. Setup resets per-instance state and
 * builds the lists, and OnEntityStateSetup then fills the target and entrance lists from the grid
 * around the current cell. UpdateEntity calls UpdatePosition first, which also resolves stacking,
 * and then dispatches on mBuildingState. Roads are built in three calls, PreRefreshRoads,
 * RefreshRoads and PostRefreshRoads, each acting only when the terrain quadrant is dirty; the Road
 * objects placed are kept so ClearRoads and Destroy can remove them.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using TorviVia;
using Notification;
using Telemetry;


/// <summary>
/// Subclasses can override the Populate* methods, the per-state update methods and
/// StartUpgrade/CompleteUpgrade to change targeting, entrances and upgrade flow.
/// </summary>
public class BuildingBase : EntityBase {
	private const string CONSTRUCTION_TIMER_ID = "construction";

	/// <summary>
	/// Shared by every building because it is static, and overwritten from the tuning variables on
	/// each Setup with the current value as fallback. UpdateStack adds it once per floor of
	/// altitude, so a top on a 2-floor base gains 10 range at the default of 5.
	/// </summary>
	private static float StackedRangeIncrease = 5.0f;

	protected const long kBaseChildEntityId = 100000;

	/// <summary>
	/// Found by GameObject name in Setup, or in Start if Setup could not find it; the stacking,
	/// move and upgrade code reads its current selection.
	/// </summary>
	private SelectBuilding mSelectBuilding;

	private UiTimerBar mConstructionTimerBar;
	TextMesh mTextTimer;

	private bool mIsMoving;
	private StackType mStackType;
	/// <summary>
	/// Set on a stack top and paired with mStackTop on the base; UpdateStack sets both links
	/// together, and Unstack/OnUnstacked clear them.
	/// </summary>
	private BuildingBase mStackBase;
	private BuildingBase mStackTop;

	/// <summary>
	/// Taken from the world in Setup and used for grid lookups, stacking searches, free-location
	/// searches and building state changes.
	/// </summary>
	private BuildingList mBuildingList;

	/// <summary>
	/// Selects which of UpdateConstruction, UpdateActive or UpdateDestroyed runs each frame;
	/// UpdateBuildingVisuals and UpdateDestroyed switch it on death and revival.
	/// </summary>
	private BuildingState mBuildingState;
	/// <summary>
	/// Index into mEntranceRow. RefreshRoads sets it to 0, and PostRefreshRoads then starts from
	/// the other end of the row.
	/// </summary>
	private int mPrimaryRoadConnectorCell;

	public delegate void BuildingUnstockedEventHandler(EntityBase sender, EventArgs e);
	public event BuildingUnstockedEventHandler BuildingUnstocked;
	
	private bool mIsPositionLocked = false;

	/// <summary>
	/// Cell-centre offsets, relative to CurrentCell, of edge cells whose outside neighbour is
	/// passable; attackers spread across them in GetTargetCell and GetClosestTargetCell.
	/// </summary>
	private List<Vector2> mTargetOffsets;
	protected List<Vector2> mEntranceOffsets;
	/// <summary>
	/// Absolute grid cells outside the entrance side where entrance roads may go; never empty after
	/// PopulateEntranceRowList.
	/// </summary>
	private List<Vector2> mEntranceRow;
	/// <summary>
	/// Roads laid along the path to the network, plus the unsearchable exclusion or fallback road;
	/// removed in ClearRoads and Destroy.
	/// </summary>
	private List<Road> mRoads;
	/// <summary>
	/// Roads laid directly on the entrance row cells. LayoutRoad uses it to tell this building's
	/// own pieces from another building's road.
	/// </summary>
	private List<Road> mEntranceRoads;

	private ConstructionFence mConstructionFence;

	//----------------------------------
	// EntityBase public methods
	//----------------------------------

	public override void Setup(EntityDefinition definition, long id = 0) {
		base.Setup(definition, id);

		// Reads the tuning value on every Setup, falling back to the current static value if the
		// variable is absent.
		StackedRangeIncrease = TuningVariables.Instance().GetVariableAsFloat("Building Stacked Range Increase",
		                                                                      StackedRangeIncrease);

		// The child text mesh, if any, is placed 4.8 world units above the building's origin and
		// made visible.
		mTextTimer = GetComponentInChildren<TextMesh>();
		if (mTextTimer != null) {
			Vector3 basePos = new Vector3(transform.position.x, transform.position.y + 4.8f, 0);
			mTextTimer.transform.position = basePos;
			mTextTimer.renderer.enabled = true;
		}

		// Stacking and movement state is reset here; UpdateStack re-links a top to its base on
		// later frames when one is found under it.
		mIsMoving = false;
		mStackBase = null;
		mStackTop = null;
		mStackType = StackType.StackType_Unknown;
		IsPositionLocked = false;

		// The lookup can fail this early; Start tries again later.
		GameObject selectBuilding = GameObject.Find("SelectBuilding");
		if (selectBuilding) {
			mSelectBuilding = selectBuilding.GetComponent<SelectBuilding>();
		}

		mBuildingState = BuildingState.State_Construction;

		mTargetOffsets = new List<Vector2>();
		mEntranceOffsets = new List<Vector2>();
		mEntranceRow = new List<Vector2>();
		mRoads = new List<Road>();
		mEntranceRoads = new List<Road>();

		mBuildingList = mWorld.BuildingList;

		// Needs EntityDefinition, which base.Setup assigns, so this must stay after the base call.
		mStackType = GetStackType();

		Team = EntityTeam.Town;

		// Removing before adding keeps one subscription even if Setup runs twice on the same
		// entity state.
		EntityState.EntityDamageTaken -= OnDamageTaken;
		EntityState.EntityDamageTaken += OnDamageTaken;
	}

	/// <summary>
	/// Runs once the entity state exists: the offset lists read CurrentCell and the navigation
	/// grid, so they cannot be filled in Setup.
	/// </summary>
	public override void OnEntityStateSetup() {
		base.OnEntityStateSetup();

		PopulateTargetOffsetList(mTargetOffsets);
		PopulateEntranceOffsetList(mEntranceOffsets);
		PopulateEntranceRowList(mEntranceRow);

		if(World.Instance.IsLocalPlayer) {
			// Only the local player's buildings register to schedule a construction or upgrade
			// notification.
			NotificationManager.Instance.RegisterScheduleNotificationCallback(this, SchedulePushNotification);
		}
	}

	public virtual void Start() {
		if(mSelectBuilding == null)
		{
			GameObject sb = GameObject.Find("SelectBuilding");
			//This should have been found first thing in Setup(), but if it wasn't, the execution order of the code base
			//makes it so that Definition.Size.Width/Definition.Size.Height will try to get a resource that in this instance has not been set yet.
			//By doing it here our resources have (in most instances) been loaded.
			
			if(sb)
			{
				mSelectBuilding = sb.GetComponent<SelectBuilding>();
			}
		}
	}

	/// <summary>
	/// Walks the four edges of the footprint. For each edge cell it checks the cell just outside;
	/// if that neighbour has no bit from the impassable mask, the centre of the inner edge cell is
	/// added. For a 2x2 building it checks (0,-1),(1,-1),(0,2),(1,2),(-1,0),(-1,1),(2,0),(2,1), so
	/// up to 8 offsets are added, and corner cells can appear twice.
	/// </summary>
	protected virtual void PopulateTargetOffsetList(List<Vector2> targetOffsetList) {
		// OFFSETS ARE RELATIVE TO CurrentCell
		targetOffsetList.Clear();

		// Grass counts as blocking for attack targets here, though the entrance-row check below
		// leaves it out.
		EntityType impassableTerrainTypes = EntityType.Building | EntityType.Wall | EntityType.Gate | EntityType.Grass |
		                                    EntityType.LockedTerrain;
		Vector2 targetcell = new Vector2(0, 0);
		Vector2 offset = new Vector2(0, 0);

		// TOP AND BOTTOM TARGETS
		for (int targetIndex = 0; targetIndex < EntityDefinition.Width; ++targetIndex) {
			// BOTTOM
			targetcell = new Vector2(targetIndex, 0);
			offset = new Vector2(targetIndex, -1);
			if ((mBuildingList.NavigationGrid.EntityTypeGrid.GridValue(EntityState.CurrentCell + offset) &
			     impassableTerrainTypes) == 0) {
				targetOffsetList.Add(GridUtils.GetCellCenter(targetcell));
			}

			// TOP
			targetcell = new Vector2(targetIndex, EntityDefinition.Height - 1);
			offset = new Vector2(targetIndex, EntityDefinition.Height);
			if ((mBuildingList.NavigationGrid.EntityTypeGrid.GridValue(EntityState.CurrentCell + offset) &
			     impassableTerrainTypes) == 0) {
				targetOffsetList.Add(GridUtils.GetCellCenter(targetcell));
			}
		}

		// LEFT AND RIGHT TARGETS
		for (int targetIndex = 0; targetIndex < EntityDefinition.Height; ++targetIndex) {
			// LEFT
			targetcell = new Vector2(0, targetIndex);
			offset = new Vector2(-1, targetIndex);
			if ((mBuildingList.NavigationGrid.EntityTypeGrid.GridValue(EntityState.CurrentCell + offset) &
			     impassableTerrainTypes) == 0) {
				targetOffsetList.Add(GridUtils.GetCellCenter(targetcell));
			}

			// RIGHT
			targetcell = new Vector2(EntityDefinition.Width - 1, targetIndex);
			offset = new Vector2(EntityDefinition.Width, targetIndex);
			if ((mBuildingList.NavigationGrid.EntityTypeGrid.GridValue(EntityState.CurrentCell + offset) &
			     impassableTerrainTypes) == 0) {
				targetOffsetList.Add(GridUtils.GetCellCenter(targetcell));
			}
		}
	}

	/// <summary>
	/// Appends without clearing, so calling it twice would duplicate the entrance offset;
	/// OnEntityStateSetup calls it once.
	/// </summary>
	protected virtual void PopulateEntranceOffsetList(List<Vector2> entranceOffsetList) {
		entranceOffsetList.Add(EntityState.EntranceOffset);
	}

	/// <summary>
	/// Picks the row of cells below the building when EntranceOffset.x is zero or more, and
	/// otherwise the column of cells to its left. The cells stored are absolute grid cells, not
	/// offsets.
	/// </summary>
	protected virtual void PopulateEntranceRowList(List<Vector2> entranceRow) {
		entranceRow.Clear();

		EntityType impassableTerrainTypes = EntityType.Building | EntityType.Wall | EntityType.Gate |
		                                    EntityType.LockedTerrain;
		EntityType passableTerrainTypesForRoad = EntityType.RoadPlaceable;

		// TOP AND BOTTOM TARGETS
		if (EntityState.EntranceOffset.x >= 0) {
			for (int targetIndex = 0; targetIndex < EntityDefinition.Width; ++targetIndex) {
				Vector2 offset = new Vector2(targetIndex, -1);
				// A cell is accepted if it has no impassable bit, or if it carries every
				// RoadPlaceable bit even when it also has an impassable one.
				if ((mBuildingList.NavigationGrid.EntityTypeGrid.GridValue(EntityState.CurrentCell + offset) &
				     impassableTerrainTypes) == 0 ||
				    (mBuildingList.NavigationGrid.EntityTypeGrid.GridValue(EntityState.CurrentCell + offset) &
				     passableTerrainTypesForRoad) == passableTerrainTypesForRoad) {
					entranceRow.Add(EntityState.CurrentCell + offset);
				}
			}
		}
		// LEFT AND RIGHT TARGETS
		else {
			for (int targetIndex = 0; targetIndex < EntityDefinition.Height; ++targetIndex) {
				Vector2 offset = new Vector2(-1, targetIndex);
				if ((mBuildingList.NavigationGrid.EntityTypeGrid.GridValue(EntityState.CurrentCell + offset) &
				     impassableTerrainTypes) == 0 ||
				    (mBuildingList.NavigationGrid.EntityTypeGrid.GridValue(EntityState.CurrentCell + offset) &
				     passableTerrainTypesForRoad) == passableTerrainTypesForRoad) {
					entranceRow.Add(EntityState.CurrentCell + offset);
				}
			}
		}

		// Falls back to the entrance cell so the list is never empty; RefreshRoads and
		// PostRefreshRoads index it without a count check.
		if (entranceRow.Count == 0) {
			entranceRow.Add(EntityState.EntranceCell);
		}
	}

	/// <summary>
	/// Position and stacking are settled before the state handlers run, so those handlers see this
	/// frame's cell, altitude and ranges.
	/// </summary>
	public override void UpdateEntity() {
		base.UpdateEntity();

		UpdatePosition();

		switch (mBuildingState) {
			case BuildingState.State_Construction:
				UpdateConstruction();
				break;
			case BuildingState.State_Active:
				UpdateActive();
				break;
			case BuildingState.State_Destroyed:
				UpdateDestroyed();
				break;
			default:
				break;
		}

		// Aggro radius shrinks by the falloff each frame down to the minimum. With radius 12,
		// falloff 0.5 and minimum 8, it takes 8 frames to reach 8.
		EntityState.CurrentAggroRadius = Mathf.Max(EntityState.CurrentAggroRadius - EntityDefinition.AggroRadiusFalloff,
		                                                           EntityDefinition.MinAggroRadius);

		float updateTime = World.DeltaTime;
		EntityState.UpdateAgents(this, updateTime);
		UpdateAgentDebugInformation();

		// The health bar is skipped while hidden, which is the case for a dead building that was
		// stacked.
		if (mHidden == false) {
			UpdateHealthBar();
		}
	}

	/// <summary>
	/// Handles both new construction and upgrades in progress. It creates the fence once, promotes
	/// the building to Active when the state reports completion, and otherwise keeps a builder
	/// assigned and the meter updated.
	/// </summary>
	protected virtual void UpdateConstruction() {
		if (mConstructionFence == null) {
			// The fence is created lazily on the first construction frame and parented to this
			// building so it is destroyed along with it.
			BuildingFactory factory = GameObject.Find("BuildingFactory").GetComponent<BuildingFactory>();
			GameObject obj = Instantiate(factory.ConstructionFenceTemplate) as GameObject;
			mConstructionFence = obj.GetComponent<ConstructionFence>();
			mConstructionFence.gameObject.transform.parent = this.gameObject.transform;
			mConstructionFence.Setup(EntityDefinition.Width, EntityDefinition.Height);

			UpdateConstructionFencePosition();
		}

		if (EntityState.ConstructionState == ConstructionState.State_Complete) {
			mBuildingState = BuildingState.State_Active;

			// Tells the building list before the builder and timer are cleared, so it still sees
			// this building's construction fields.
			BuildingList.CompleteBuilding(this);

			EntityState.ConstructionBuilder = null;
			EntityState.ConstructionTimeRemaining = 0;

			if (EntityState.Active == false) {
				EntityState.Active = true;
			}

			SpriteState.SetAsset(EntityDefinition.SpritePrefix, EntityDefinition.SpriteLevel);
			SpriteState.Show(SpriteLayer.All);
			HideConstructionMeter();

			if (mConstructionFence != null) {
				Destroy(mConstructionFence.gameObject);
				mConstructionFence = null;
			}
		} else {
			// Assign builder to building if we don't have one already
			if (EntityState.ConstructionBuilder == null) {
				// Only one builder is assigned at a time; it is told to target this building, and
				// the link stays until completion clears it.
				BuildingBase builder = BuildingList.FindAvailableBuilder();
				if (builder != null) {
					builder.EntityState.TargetEntity = this;
					EntityState.ConstructionBuilder = builder;
				}
			}

			// Update construction meter if in progress
			if (EntityState.ConstructionState == ConstructionState.State_InProgress) {
				ShowConstructionMeter();
				// Passes the formatted remaining time, the raw seconds remaining and the total
				// length, in that order, to any listening timer bar.
				if (ConstructionMeterUpdated != null) {
					ConstructionMeterUpdated(LocalizationUtil.TimeToString(EntityState.ConstructionTimeRemaining),
					                         EntityState.ConstructionTimeRemaining, (int)EntityState.ConstructionLength);
				}
			} else {
				HideConstructionMeter();
			}

			// Runs even while under construction so a building killed mid-build still turns to
			// rubble.
			UpdateBuildingVisuals();
		}
	}

	protected virtual void UpdateActive() {
		if (EntityState.Active) {
			UpdateBuildingVisuals();
		}

		// Update target offsets if we have a recently saved nav grid change
		if (World.NavigationGrid.LastChangeInfo != null && World.NavigationGrid.LastChangeInfo.UpdateFrame == World.FrameCount - 1) {
			PopulateTargetOffsetList(mTargetOffsets);
		}
	}

	/// <summary>
	/// Shared by the construction and active states. If the building has died, it switches to
	/// Destroyed: it hides or swaps sprites, refreshes the nav grid as a deletion, clears effects
	/// and explodes. If alive, it updates effects, moves back to Construction when a build or
	/// upgrade is pending, and sets the storage fill level.
	/// </summary>
	private void UpdateBuildingVisuals() {
		if (EntityState.IsAlive == false) {
			EntityState.Active = false;

			// A dead stacked building is hidden entirely; a dead temporary one hides its sprites;
			// any other shows a rubble sprite.
			if (StackBase != null) {
				Hide();

				if (mConstructionFence) {
					mConstructionFence.gameObject.SetActive(false);
				}
			} else if (IsOfType(EntityType.Temporary)){
				SpriteState.Hide(SpriteLayer.All);
			} else {
				// The rubble variant is picked by footprint as Width*10+Height, so a 3x2 building
				// uses variant 32.
				SpriteState.SetAsset("rubble", EntityDefinition.Width * 10 + EntityDefinition.Height);
			}

			SpriteState.Hide(SpriteLayer.Turret | SpriteLayer.Anim);

			mBuildingState = BuildingState.State_Destroyed;

			if (mHealthBar) {
				mHealthBar.Hide();
			}

			mBuildingList.NavigationGrid.RequestRefresh(this, ChangeType.Deletion);

			EntityState.EntityEffectManager.ClearAllEffects();

			// Only unstacked buildings explode, so a stacked pair gives one explosion. The size is
			// half the larger side, 1.5 for a 3x2 footprint.
			if (StackBase == null) {
				float size = Mathf.Max(EntityDefinition.Width, EntityDefinition.Height) * 0.5f;

				Explosion e = mWorld.VFX.GetExplosion();
				e.transform.position = World.GridToWorldPosition(EntityState.CenterCell);
				e.Explode(size);
			}

			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.GameplayBuildingDestroyed, gameObject);
		}
		else {
			EntityState.EntityEffectManager.Update(World.DeltaTime);

			// An upgrade started on an active building sets the construction state, and this sends
			// the building back to the construction path the next frame.
			if (EntityState.ConstructionState != ConstructionState.State_Complete) {
				mBuildingState = BuildingState.State_Construction;

				SpriteState.Hide(SpriteLayer.Turret | SpriteLayer.Anim);
			}

			if (IsOfType(EntityType.Storage)) {
				float resCount = EntityState.PrimaryResourceCount;
				float resCap = PrimaryResourceCapacity;

				// The fill is the stock ratio scaled by the health ratio, so 500 of 1000 at full
				// health gives a fill of 0.5.
				SpriteState.SetBuildingSpriteFill(0.05f, resCount / resCap * (EntityState.CurrentHealth / EntityDefinition.MaxHealth));
			}
		}
	}

	/// <summary>
	/// Brings the building back once it is alive at full total health. It restores sprites,
	/// including the construction sprite for an unfinished new build, returns to Active, and adds
	/// it back to the navigation grid.
	/// </summary>
	protected virtual void UpdateDestroyed() {
		if (EntityState.IsAlive && EntityState.CurrentHealth >= EntityState.TotalMaxHealth) {
			SpriteState.SetAsset(EntityDefinition.SpritePrefix, EntityDefinition.SpriteLevel);
			if (Hidden) {
				Show();
			}

			SpriteState.Show(SpriteLayer.All);

			if(EntityState.ConstructionState != ConstructionState.State_Complete)
			{
				if(EntityState.ConstructionType == ConstructionType.Type_New)
				{
					// Same Width*10+Height variant scheme as the rubble sprite.
					SpriteState.SetAsset(CONSTRUCTION_TIMER_ID, EntityDefinition.Width * 10 + EntityDefinition.Height);
				}
				
				SpriteState.Hide(SpriteLayer.Turret | SpriteLayer.Anim);
			}

			// Goes to Active even when construction is unfinished; UpdateBuildingVisuals then
			// returns it to Construction on the next frame.
			mBuildingState = BuildingState.State_Active;

			if(mHealthBar)
			{
				mHealthBar.Hide();
			}

			mBuildingList.NavigationGrid.RequestRefresh(this, ChangeType.Addition);

			// Re-shows the fence hidden when a stacked building died during construction.
			if (mConstructionFence && mConstructionFence.gameObject.activeSelf == false) {
				mConstructionFence.gameObject.SetActive(true);
			}
		}
	}

	// Updates position AND depth only!
	public override void UpdatePosition() {
		// The render offset holds the base's stack anchor while stacked, so a top is drawn at that
		// anchor rather than its bare cell.
		Vector3 worldPos = mWorld.GridToWorldPosition(
			EntityState.CurrentCell.x + EntityState.RenderOffset.x,
			EntityState.CurrentCell.y + EntityState.RenderOffset.y);

		// Listeners such as the construction timer bar are told only when the transform actually
		// moves; depth and stacking are refreshed every frame either way.
		if (transform.position != worldPos) {
			transform.position = worldPos;
			UpdateDepth();
			UpdateStack();
			UpdatePositionListeners();
		}
		else {
			UpdateDepth();
			UpdateStack();
		}

		UpdateConstructionFencePosition();
	}

	protected void UpdateConstructionFencePosition() {
		if (mConstructionFence) {
			mConstructionFence.SetPosition(EntityState.CurrentCell, SpriteState.Depth);
			mConstructionFence.SetRenderOffset(EntityState.RenderOffset);
		}
	}

	/// <summary>
	/// Depth is x+y of the rendered cell plus the larger side, minus the base depth and altitude.
	/// For a 3x2 building at (10,4) with no offset, base depth 0 and altitude 0, that gives 17. A
	/// building being moved gets depth 0.
	/// </summary>
	protected virtual void UpdateDepth() {
		int max = Mathf.Max(EntityDefinition.Width, EntityDefinition.Height);

		if (IsMoving == false) {
			SpriteState.SetDepth(EntityState.CurrentCell.x + EntityState.RenderOffset.x + 
								EntityState.CurrentCell.y + EntityState.RenderOffset.y + max - 
								EntityDefinition.BaseDepth - EntityState.Altitude);
		}
		else {
			SpriteState.SetDepth(0);
		}
	}

	/// <summary>
	/// Applies only to stack bases and stack tops. An unattached top that is not moving resets to
	/// ground values and searches below itself for a free base; once found, it links both ways,
	/// takes the base's cell and floors as altitude, and sets ranges. A base keeps its top on its
	/// own cell and drags it along while moving.
	/// </summary>
	public void UpdateStack() {
		if (mStackType == StackType.StackType_Base || mStackType == StackType.StackType_Top) {
			EntityState.UpdateTotalMaxHealth();

			if (mStackType == StackType.StackType_Top) {
				// These ground-level defaults are reapplied every frame the top has no base, so
				// unstacking restores them without extra code.
				if (mStackBase == null) {
					EntityState.IsTargetable = true;
					EntityState.Altitude = 0;
					EntityState.CurrentExtraAggroRadius = 0;
					EntityState.MinRange = EntityDefinition.MinRange;
					EntityState.MaxRange = EntityDefinition.MaxRange;

					if (mIsMoving == false) {
						BuildingBase bottom = mBuildingList.GetStackBuilding(EntityState.CurrentCell, 
							EntityDefinition.StackWidth, EntityDefinition.StackHeight);

						// A base that is moving or still under new construction is not stacked
						// onto.
						if (bottom != null && bottom.IsMoving == false && bottom.IsUnderNewConstruction == false) {
							EntityState.CurrentCell = bottom.EntityState.CurrentCell;
							EntityState.Altitude = bottom.EntityDefinition.Floors;
							StackBase = bottom;
							bottom.StackTop = this;

							EntityState.CurrentCell = StackBase.EntityState.CurrentCell;
							// Min range grows per floor: with MinRange 4, 2 floors and an increase
							// of 5, it becomes 14.
							EntityState.MinRange = EntityDefinition.MinRange + EntityState.Altitude * StackedRangeIncrease;

							// A top on a bunker cannot be targeted and gets a fixed max range of
							// 1000; on any other base it stays targetable and gains the same
							// per-floor bonus to max range and aggro radius.
							if (bottom.IsOfType(EntityType.Bunker)) {
								EntityState.IsTargetable = false;
								EntityState.MaxRange = 1000.0f;
							}
							else {
								EntityState.IsTargetable = true;
								EntityState.MaxRange = EntityDefinition.MaxRange + EntityState.Altitude * StackedRangeIncrease;
								EntityState.CurrentExtraAggroRadius = StackedRangeIncrease;
							}

							// The base copies the top's ranges. A bunker base instead gets half
							// the perimeter wall width as its max range.
							StackBase.EntityState.MinRange = EntityState.MinRange;
							if (StackBase.IsOfType(EntityType.Bunker) == false) {
								StackBase.EntityState.MaxRange = EntityState.MaxRange;
							} else {
								StackBase.EntityState.MaxRange = World.PerimeterWall.Width/2f;
							}

							EntityState.RenderOffset = StackBase.EntityDefinition.StackAnchor1;

							// If the top was selected when it snapped onto a base, the selection
							// moves to the base and the stacking sound plays.
							if (SelectBuilding && SelectBuilding.CurrentSelection && SelectBuilding.CurrentSelection.ID == ID) {
								SelectBuilding.ClearSelection();
								SelectBuilding.SetSelection(StackBase);

								SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIStackBuilding, gameObject);
							}

							// Subscribed once on linking; OnUnstacked and Destroy remove this
							// handler.
							bottom.EntityState.EntityKilled += OnStackBaseKilled;
						}
					}
				}
				else {
					// Once stacked, the top's depth is set one below the base's depth, after
					// UpdateDepth has run.
					SpriteState.SetDepth(StackBase.SpriteState.Depth - 1.0f);
				}
			}
			else {
				EntityState.CurrentExtraAggroRadius = 0;

				if (mStackType == StackType.StackType_Base) {
					if (mStackTop != null) {
						// The top follows the base's cell every frame, and its position is
						// recomputed right away only while the base is being moved.
						StackTop.EntityState.CurrentCell = EntityState.CurrentCell;

						if (mIsMoving) {
							StackTop.UpdatePosition();
						}
					}
					else {
						// With no top, the base's ranges go back to its own definition values.
						EntityState.MinRange = EntityDefinition.MinRange;
						EntityState.MaxRange = EntityDefinition.MaxRange;
					}
				}
			}
		}
	}

	/// <summary>
	/// A stacked top is killed with the same effect source when its base dies.
	/// </summary>
	private void OnStackBaseKilled(EntityBase sender, EffectSource effectSource, bool suppressVFX, EventArgs e) {
		EntityState.Kill(effectSource);
	}

	/// <summary>
	/// Called when a move ends. A building still in placement starts construction using its
	/// definition's build time, then its position is refreshed.
	/// </summary>
	public void UpdateMoved() {
		IsMoving = false;
		if(EntityState.ConstructionState == ConstructionState.State_Placement){
			StartConstruction(EntityDefinition.BuildTime);
		}
		UpdatePosition();
	}

	/// <summary>
	/// Removes every road this building laid, but only when its terrain quadrant is marked dirty.
	/// </summary>
	public void ClearRoads() {
		Terrain terrain = mWorld.Terrain;
		if (terrain.GetQuadrant(EntityState.CurrentCell, false).IsDirty) {
			// Remove our road pieces
			foreach (Road road in mRoads) {
				terrain.RemoveRoad(road);
			}
			foreach (Road roadTop in mEntranceRoads) {
				terrain.RemoveRoad(roadTop);
			}
			mRoads.Clear();
			mEntranceRoads.Clear();
		}
	}

	/// <summary>
	/// Rebuilds the entrance row from the current grid before RefreshRoads reads it.
	/// </summary>
	public void PreRefreshRoads() {
		// Re-build our list of possible entrance tiles
		PopulateEntranceRowList(mEntranceRow);
	}

	/// <summary>
	/// Places a road on each entrance-row cell, then pathfinds from the first row cell, or the
	/// entrance itself if no entrance road could be placed, to the nearest road, and lays road
	/// along the path. On failure, ConnectedToRoads becomes false and only an unsearchable road at
	/// the entrance is left.
	/// </summary>
	public void RefreshRoads() {
		// Test if the road is within our search radius.
		if (mWorld.Terrain.GetQuadrant(EntityState.CurrentCell, false).IsDirty) {
			if (NeedsRoads) {
				foreach (Vector2 entrancecell in mEntranceRow)
				{
					Road road = mWorld.Terrain.AddRoad((int)entrancecell.x, (int)entrancecell.y, 1);
					if(road != null)
					{
						mEntranceRoads.Add(road);
					}
				}

				// Straight, unoptimised paths that ignore existing roads and grass, so the road is
				// laid cell by cell around buildings, walls and gates only.
				EntityState.PathFinder.EnablePathOptimizations = false;
				EntityState.PathFinder.EnableDiagonalSearch = false;
				EntityState.PathFinder.LoopsPerFrame = 200;
				EntityState.ImpassibleEntityTypes = EntityType.Building | EntityType.Wall | EntityType.Gate;
				EntityState.IgnoredEntityTypes = EntityType.MainRoad | EntityType.SecondaryRoad | EntityType.Grass |
				                                 EntityType.TertiaryRoad | EntityType.RoadPlaceable;

				Terrain terrain = mWorld.Terrain;

				Vector2 destination = GridUtils.GetCellCenter(EntityState.EntranceCell);
				mPrimaryRoadConnectorCell = 0;
				// Index 0 is always valid because PopulateEntranceRowList never leaves the row
				// empty.
				Vector2 primaryconnector = mEntranceRow[mPrimaryRoadConnectorCell];

				// When the first row cell is the entrance cell itself, the offset runs from the
				// last row cell's centre to the entrance; otherwise it runs from the entrance to
				// the first row cell. GetNearestRoad receives it together with the connector.
				Vector2 offset = (GridUtils.FloorCell(primaryconnector) == GridUtils.FloorCell(destination))
					? destination - GridUtils.GetCellCenter(mEntranceRow[mEntranceRow.Count - 1])
					: GridUtils.GetCellCenter(primaryconnector) - destination;

				Vector2 secondarydestination = GridUtils.GetCellCenter(terrain.GetNearestRoad(primaryconnector, offset));
				if (mEntranceRoads.Count == 0) {
					// Case where there's only one road in front that is the same as the entrance
					primaryconnector = destination;
				}

				// An unsearchable road is placed beside the entrance: above it for a bottom-row
				// entrance, and to its right for a left-column entrance. This keeps the solution
				// from using that cell.
				Vector2 cellToExcludeFromSolution = destination + new Vector2(1.0f, 0.0f);
				if (EntityState.EntranceOffset.x >= 0) {
					cellToExcludeFromSolution = destination + new Vector2(0.0f, 1.0f);
				}
					
				Road excludedRoad = terrain.AddRoad((int)cellToExcludeFromSolution.x, (int)cellToExcludeFromSolution.y, 1);
				if(excludedRoad != null)
				{
					excludedRoad.Searchable = false;
					mRoads.Add(excludedRoad);
				}

				// This will throw an expception if it can't find a solution to the
				// path to the source; we want to cancel all the work we've done, since this
				// means the road to this building is blocked
				try {
					EntityState.PathFinder.FindPath(primaryconnector, secondarydestination, null, true);
				} catch (Exception) {
					
					// Only this failure path clears ConnectedToRoads; LayoutRoad sets it when the
					// path meets another building's road.
					ConnectedToRoads = false;

					Road road = terrain.AddRoad((int)destination.x, (int)destination.y, 1);
					if(road != null)
					{
						road.Searchable = false;
						mRoads.Add(road);
					}

					// Road solution could not be found, have to reset
					return;
				}

				LayoutRoad(EntityState.PathFinder.Solution);
				EntityState.PathFinder.ShutDown();

				if (DebugLineManager.sWorld.RoadPathfinding) {
					DebugDrawRoadPath(Color.blue);
				}
			}
		}
	}
	
	/// <summary>
	/// Second pass from the other end of the entrance row, so a building can connect to roads in
	/// two directions. It does nothing when no entrance road was placed, and a failed path returns
	/// quietly without touching ConnectedToRoads.
	/// </summary>
	public virtual void PostRefreshRoads() {
		// Test if the road is within our search radius.
		if (mWorld.Terrain.GetQuadrant(EntityState.CurrentCell, false).IsDirty) {

			if (NeedsRoads) {

				if (mEntranceRoads.Count == 0) {
					return;
				}
				
				Vector2 destination = GridUtils.GetCellCenter(EntityState.EntranceCell);

				Terrain terrain = mWorld.Terrain;
				
				Vector2 primaryconnector = mEntranceRow[0];
				// RefreshRoads always leaves the index at 0, so this pass starts from the last row
				// cell.
				if (mPrimaryRoadConnectorCell == 0) {
					primaryconnector = mEntranceRow[mEntranceRow.Count - 1];
				}
				
				// With exactly two row cells, the start is pushed one more step past the last
				// cell; the row (5,3),(6,3) starts the path at (7,3).
				if (mEntranceRow.Count == 2) {
					primaryconnector += mEntranceRow[mEntranceRow.Count - 1] - mEntranceRow[0];
				}
				
				Vector2 offset = (GridUtils.FloorCell(primaryconnector) == GridUtils.FloorCell(destination))
					? destination - GridUtils.GetCellCenter(mEntranceRow[0])
						: GridUtils.GetCellCenter(primaryconnector) - destination;
				
				Vector2 secondarydestination = GridUtils.GetCellCenter(terrain.GetNearestRoad(primaryconnector, offset));

				// This will throw an expception if it can't find a solution to the
				// path to the source; we want to cancel all the work we've done, since this
				// means the road to this building is blocked
				try {
					EntityState.PathFinder.FindPath(primaryconnector, secondarydestination, null, true);
				} catch {
					return;
				}

				LayoutRoad(EntityState.PathFinder.Solution);
				EntityState.PathFinder.ShutDown();

				if (DebugLineManager.sWorld.RoadPathfinding) {
					DebugDrawRoadPath(Color.magenta);
				}
			}
		}
	}

	/// <summary>
	/// Walks the path in order, placing a size-1 road on each cell. It stops at the first in-bounds
	/// cell that still has no road after the add, or at an existing road not laid by this
	/// building's entrance pass, which marks the building connected. Cells outside the road array
	/// are stepped over.
	/// </summary>
	private void LayoutRoad(List<PathNode> solution) {
		Terrain terrain = mWorld.Terrain;
		
		foreach (PathNode node in solution) {
			Vector2 cell = node.GetCell();
			int cellX = (int)cell.x;
			int cellY = (int)cell.y;
			
			// Add a new road tile along the current path
			Road road = terrain.AddRoad(cellX, cellY, 1);

			// These checks just add a dummy road (for pathfinding) for the targets
			// that the various things are going after
			if (cellX >= 0 && cellX < terrain.Roads.GetLength(0) && cellY >= 0 && cellY < terrain.Roads.GetLength(1)) {
				// A road being present after AddRoad means either a new piece was placed or one
				// already existed; AddRoad returning null means the latter.
				if (terrain.Roads[cellX, cellY] != null) {
					// If we place a new road, then add it to the search set
					if (road != null) {
						mRoads.Add(road);
					}
					else {
						Road existingRoad = terrain.Roads[(int) cell.x, (int) cell.y];

						// Boost 2 tile roads up to 4 tile roads when they are used to connect entrance roads
						if (existingRoad.Size == 2) {
							// An existing road of size 2 on the path is re-added with the extra
							// flag set, and the piece returned is tracked for removal.
							Road newRoad = terrain.AddRoad((int)cell.x, (int)cell.y, 1, true);
							mRoads.Add(newRoad);
						}

						// If we hit an existing road piece that is NOT one of our entrance roads (which
						// indicates that this one is part of someone else), then cut it off
						if (mEntranceRoads.Contains(existingRoad) == false) {
							ConnectedToRoads = true;
							break;
						}
					}
				}
				else {
					break;
				}
			}
		}
	}

	/// <summary>
	/// Draws each path segment for 3.5 seconds. Segments are shifted and dimmed by 0.05*(ID%10), so
	/// ID 37 shifts both ends by -0.35 and lowers blue by 0.35, keeping different buildings' paths
	/// apart.
	/// </summary>
	private void DebugDrawRoadPath(Color color) {
		// Draw the road path
		for (int idx = 1; idx < EntityState.PathFinder.Solution.Count; idx++) {
			// Helps offset path so we actually see it
			Vector2 a = EntityState.PathFinder.Solution[idx - 1].GetCellCentre();
			Vector2 b = EntityState.PathFinder.Solution[idx].GetCellCentre();

			a.x += -0.05f * (ID % 10);
			a.y += -0.05f * (ID % 10);

			b.x += -0.05f * (ID % 10);
			b.y += -0.05f * (ID % 10);

			Color c = color;
			c.b -= 0.05f * (ID % 10);

			Vector3 tl = World.GetInstance().GridToWorldPosition(a);
			Vector3 br = World.GetInstance().GridToWorldPosition(b);

			Debug.DrawLine(tl, br, c, 3.5f, false);
		}
	}

	public virtual bool OnSelected() {
		return true;
	}

	public virtual void OnDeselected() {
	}

	/// <summary>
	/// Returns false at the maximum level or when the resources cannot be spent. Otherwise it takes
	/// the flat premium discount fee, spends the next level's costs reduced by the discount
	/// percentage, records the receipt, sends telemetry and starts the upgrade.
	/// </summary>
	public bool RequestUpgrade() {
		bool canUpgrade = false;

		ResourceCount resourceCost = GetUpgradeResourceCount();
		int costToUpgrade = GetUpgradeCost();
		ResourceType typeToUpgrade = GetUpgradeResource();

		int percentDiscount = 0;
		int pcCost = 0;

		// This check comes before any spending, so nothing is charged for a maxed building.
		if (Level >= GetMaxLevelDefinition().Level) {
			return false;
		}

		if (EntityState.ConstructionDiscountApplied) {
			pcCost = TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0);
			percentDiscount = TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage", 0);
		}

		if (World.Instance.ResourceManager.CanSpendResources(resourceCost, percentDiscount, true)) {
			World.Instance.ResourceManager.PremiumCurrencyBalance -= pcCost;

			// The receipt becomes ConstructionCosts; its premium-currency part, if any, is
			// reported separately from the discount fee.
			SpentResourcesReceipt receipt = World.Instance.ResourceManager.SpendResources(resourceCost, percentDiscount, true);

			if (EntityState.ConstructionDiscountApplied) {
				TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
					SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(pcCost, "UpgradeBuildingDiscount-" + EntityDefinition.Name));
			}

			if (receipt.SpentPremiumCurrency > 0) {
				TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
					SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(
						receipt.SpentPremiumCurrency, "UpgradeBuildingSupplement-" + EntityDefinition.Name));
			}

			EntityState.ConstructionCosts = receipt;

			StartUpgrade();
			canUpgrade = true;
		}

		return canUpgrade;
	}

	/// <summary>
	/// Acts only while construction is in progress. It marks construction complete first, then
	/// either removes a new building or cancels an upgrade, queues the matching server transaction
	/// and refunds resources.
	/// </summary>
	public void CancelConstruction() {
		if (EntityState.ConstructionState == ConstructionState.State_InProgress) {
			BuildingDefinition refundDef = null;

			float percentRefund = 1.0f;
			
			EntityState.ConstructionState = ConstructionState.State_Complete;
			if (EntityState.ConstructionType == ConstructionType.Type_New) {
				// For a new build, refunds use this building's own definition; for an upgrade,
				// they use the next level's.
				refundDef = EntityDefinition as BuildingDefinition;

				HideConstructionMeter();

				if (SelectBuilding.CurrentSelection.ID == ID) {
					SelectBuilding.ClearSelection();
				}
				mWorld.BuildingList.RemoveBuilding(this);

				// Both refund modifiers are clamped to 0..1, and a missing tuning value means no
				// resource refund.
				percentRefund = Mathf.Clamp(TuningVariables.Instance()
					.GetVariableAsFloat("Building Construction Refund Modifier", 0f), 0f, 1.0f);

				Transaction transaction = TransactionFactory.CreateBuildingCancelConstructionTransaction(this, percentRefund);
				World.GetInstance().ServerSync.EnqueueTransaction(transaction);
				
				TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
					SundownTelemetryFactory.CreateBuildingConstructionCanceledEvent(refundDef.Name));
			}
			else {
				BuildingTemplate template = BuildingTemplateModel.Instance().GetTemplateByName(EntityDefinition.Name);
				refundDef = template.FindDefinitionByLevel(EntityDefinition.Level + 1);

				percentRefund = Mathf.Clamp(TuningVariables.Instance()
					.GetVariableAsFloat("Building Upgrade Refund Modifier", 0f), 0f, 1.0f);

				Transaction transaction = TransactionFactory.CreateBuildingCancelUpgradeTransaction(this, refundDef, percentRefund);
				World.GetInstance().ServerSync.EnqueueTransaction(transaction);
				
				TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
					SundownTelemetryFactory.CreateBuildingUpgradeCanceledEvent(refundDef.Name, EntityDefinition.Level + 1));
			}

			if (refundDef != null) {
				// Return resources based on if the building was discounted before removal
				if (EntityState.ConstructionDiscountApplied) 
				{
					int discount = TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage", 0);

					foreach (ResourceType resType in ResourceTypeUtil.Values) {
						int currentCost = refundDef.BuildCosts[resType];
						// With a discount, each cost is reduced by the percentage before the
						// modifier is applied. A cost of 1000 with 20% off and a 0.5 modifier
						// refunds floor(800*0.5) = 400.
						int reducedCost = currentCost - Convert.ToInt32((float)currentCost * (float)discount * 0.01f);
						World.Instance.ResourceManager.StoreResources(resType, Mathf.FloorToInt(reducedCost * percentRefund));
					}

					// The flat premium discount fee is returned in full, whatever the refund
					// modifier.
					World.Instance.ResourceManager.PremiumCurrencyBalance += 
						TuningVariables.Instance().GetVariableAsInt("Discount PC Cost Amount", 0);
				}
				else 
				{
					foreach (ResourceType restype in ResourceTypeUtil.Values) {
						World.Instance.ResourceManager.StoreResources(restype, Mathf.FloorToInt(refundDef.BuildCosts[restype] * percentRefund));
					}
				}
			}
		}
	}

	/// <summary>
	/// Installs each agent from the brain definition in a fixed order; a null definition changes
	/// nothing.
	/// </summary>
	public void SetupAgents(BrainDefinition definition) {
		if (definition != null) {
			EntityState.ChangeAgent(definition.StrategyAgent);
			EntityState.ChangeAgent(definition.TargetAgent);
			EntityState.ChangeAgent(definition.DestinationAgent);
			EntityState.ChangeAgent(definition.NavigationAgent);
			EntityState.ChangeAgent(definition.MoveAgent);
			EntityState.ChangeAgent(definition.AttackAgent);
			EntityState.ChangeAgent(definition.ConstructionAgent);
		}
	}

	/// <summary>
	/// Swaps every agent slot for its null agent, then runs one agent update with the current frame
	/// delta.
	/// </summary>
	public void ShutdownAgents() 
	{
		// Under certain circumstances, all entity states will be cleared before Unity get's around to clearing agents,
		// so we need to check for a null EntityState and skip shutting down the agents if this is the case.
		if(EntityState != null)
		{
			EntityState.ChangeAgent(StrategyAgent.STRATEGY_NULL);
			EntityState.ChangeAgent(TargetAgent.TARGET_NULL);
			EntityState.ChangeAgent(DestinationAgent.DESTINATION_NULL);
			EntityState.ChangeAgent(NavigationAgent.NAVIGATION_NULL);
			EntityState.ChangeAgent(MoveAgent.MOVE_NULL);
			EntityState.ChangeAgent(AttackAgent.ATTACK_NULL);
			EntityState.ChangeAgent(ConstructionAgent.CONSTRUCTION_NULL);

			float updateTime = World.DeltaTime;
			EntityState.UpdateAgents(this, updateTime);
		}
	}

	//----------------------------------

	public bool IsStackable() {
		bool isStackable = false;
		if (mStackType == StackType.StackType_Top) {
			isStackable = true;
		}
		return isStackable;
	}

	/// <summary>
	/// True when this is an empty ground-level stack base whose stack area is at least the
	/// requested width and height and which is not under new construction.
	/// </summary>
	public bool IsStackBase(int width, int height) {
		bool result = false;

		if (mStackType == StackType.StackType_Base && width <= EntityDefinition.StackWidth 
					&& height <= EntityDefinition.StackHeight && EntityState.Altitude == 0 
					&& mStackTop == null && IsUnderNewConstruction == false) {
			result = true;
		}

		return result;
	}

	public bool IsCurrentlyStackedTop() {
		bool isStacked = false;
		if (mStackType == StackType.StackType_Top && mStackBase != null) {
			isStacked = true;
		}
		return isStacked;
	}

	public bool IsCurrentlyStackedBottom() {
		bool isStacked = false;
		if (mStackType == StackType.StackType_Base && mStackTop != null) {
			isStacked = true;
		}

		return isStacked;
	}

	/// <summary>
	/// Moves the stacked top to the nearest empty location found from its cell, drops it to ground
	/// level, detaches it, tells the building list how far it moved, and queues a server move with
	/// rounded coordinates.
	/// </summary>
	public void Unstack() {
		if (StackTop != null) {
			Vector2 potentialPos = BuildingList.FindEmptyBuildingLocation(
				StackTop.EntityState.CurrentCell, StackTop.EntityDefinition, null);

			Vector2 priorPos = StackTop.EntityState.CurrentCell;

			StackTop.EntityState.CurrentCell = potentialPos;
			StackTop.EntityState.Altitude = 0.0f;
			StackTop.OnUnstacked();
			StackTop.UpdatePosition();
			// The render offset is reset after UpdatePosition runs, so the reset first shows on
			// the next position update.
			StackTop.EntityState.RenderOffset = new Vector2(0.0f, 0.0f);

			BuildingList.OnBuildingMoved(StackTop, potentialPos - priorPos);

			//Send transaction to move unstacked top half to new position
			Transaction unstackTransaction = TransactionFactory.CreateBuildingMoveTransaction(StackTop.ID, 
				Mathf.RoundToInt(StackTop.EntityState.CurrentCell.x), Mathf.RoundToInt(StackTop.EntityState.CurrentCell.y));

			mWorld.ServerSync.EnqueueTransaction(unstackTransaction);

			StackTop = null;
		}
	}

	/// <summary>
	/// Detaches from the base's kill event, shows all layers, and keeps the turret and animation
	/// hidden for a dead or unfinished building.
	/// </summary>
	public void OnUnstacked() {
		if (StackBase != null) {
			StackBase.EntityState.EntityKilled -= OnStackBaseKilled;
			StackBase = null;
		}

		SpriteState.Show(SpriteLayer.All);
		if (EntityState.IsAlive == false
			|| EntityState.ConstructionState != ConstructionState.State_Complete) {
			SpriteState.Hide(SpriteLayer.Turret | SpriteLayer.Anim);
		}
	}

	/// <summary>
	/// Clamps the attacker's centre into the footprint span from CurrentCell to just below the far
	/// edge. For a building at x=10 and 3 wide, an attacker at x=20 gives 12.99, at x=5 gives 10,
	/// and at x=11.5 keeps 11.5.
	/// </summary>
	public override Vector2 GetClosestCell(EntityBase attackingEntity) {
		Vector2 entityPosition = attackingEntity.EntityState.CenterCell;
		Vector2 closestCell = new Vector2(entityPosition.x, entityPosition.y);

		if (entityPosition.x <= EntityState.CurrentCell.x) {
			closestCell.x = EntityState.CurrentCell.x;
		} else {
			float maxx = EntityState.CurrentCell.x + EntityDefinition.Width - 0.01f;
			if(entityPosition.x >= maxx)
			{
				closestCell.x = maxx;
			}
		}

		if (entityPosition.y <= EntityState.CurrentCell.y) {
			closestCell.y = EntityState.CurrentCell.y;
		} else {
			float maxy = EntityState.CurrentCell.y + EntityDefinition.Height - 0.01f;
			if(entityPosition.y >= maxy)
			{
				closestCell.y = maxy;
			}
		}
		
		return closestCell;
	}
	
	public override Vector2 GetClosestTargetCell(EntityBase attackingEntity) {
		return GetClosestTargetCell(attackingEntity.EntityState.CenterCell, attackingEntity.IsOfType(EntityType.Air));
	}

	/// <summary>
	/// A stacked top sends the request to its base, so both halves are attacked at the base's
	/// footprint.
	/// </summary>
	public override Vector2 GetClosestTargetCell(Vector2 attackingFromCell, bool attackerIsAirUnit = false) {		
		if (mStackBase != null) {
			return mStackBase.GetClosestTargetCell(attackingFromCell, attackerIsAirUnit);
		}
		
		// Air units get the attacker position clamped to the footprint inset by half a cell: x
		// between CurrentCell.x+0.5 and CurrentCell.x+Width-0.5.
		if (attackerIsAirUnit) {
			float cellx = Mathf.Min(EntityState.CurrentCell.x + EntityDefinition.Width - 0.5f, Mathf.Max(attackingFromCell.x, EntityState.CurrentCell.x + 0.5f));
			float celly = Mathf.Min(EntityState.CurrentCell.y + EntityDefinition.Height - 0.5f, Mathf.Max(attackingFromCell.y, EntityState.CurrentCell.y + 0.5f));
			return new Vector2(cellx, celly);
		}
		
		// Ground units start from CurrentCell and take the nearest target offset; with no offsets,
		// CurrentCell itself is returned.
		Vector2 closestCell = EntityState.CurrentCell;
		float closestCellSqrMagnitude = (closestCell - attackingFromCell).sqrMagnitude;
		
		foreach (Vector2 target in mTargetOffsets) {
			float sqrMag = (EntityState.CurrentCell + target - attackingFromCell).sqrMagnitude;
			
			if (sqrMag < closestCellSqrMagnitude) {
				closestCellSqrMagnitude = sqrMag;
				closestCell = EntityState.CurrentCell + target;
			}
		}

		return closestCell;
    }

	/// <summary>
	/// Air attackers aim at the centre, and a stacked top passes the request to its base. With no
	/// passable edge, attackers use the entrance cell; otherwise the attacker's ID picks an offset,
	/// so ID 12 with 5 offsets uses index 2.
	/// </summary>
	public override Vector2 GetTargetCell(EntityBase entity) { 
		if (entity.IsOfType(EntityType.Air)) {
			return EntityState.CenterCell;
		}
		
		if (mStackBase != null) {
			return mStackBase.GetTargetCell(entity);
		}
		
		if (mTargetOffsets.Count == 0) {
			return EntityState.EntranceCell;
		}
		
		int offsetIndex = (int)entity.ID % mTargetOffsets.Count;
		
		return EntityState.CurrentCell + mTargetOffsets[offsetIndex];
	}

	/// <summary>
	/// Beyond the base range test, the target must lie inside the perimeter wall unless this
	/// building sits on a bunker.
	/// </summary>
	public override bool CellInRange(Vector2 target) {
		return base.CellInRange(target) && (StackBase != null && StackBase.IsOfType(EntityType.Bunker) || World.PerimeterWall.IsPointInsideWall(target));
	}

	/// <summary>
	/// Spreads entities across entrance offsets by ID in the same way GetTargetCell does; with no
	/// offsets it uses the entrance cell.
	/// </summary>
	public override Vector2 GetEntranceCell(EntityBase entity) {
		if (mEntranceOffsets.Count > 0) {
			int offsetIndex = (int)entity.ID % mEntranceOffsets.Count;
			return EntityState.CurrentCell + mEntranceOffsets[offsetIndex];
		}
		
		return EntityState.EntranceCell;
	}

	/// <summary>
	/// Keeps a cell one cell inside the perimeter wall on each side, using the size of the building
	/// currently selected. With StartX 0, wall width 40 and a selection 3 wide, x ends up between 1
	/// and 36.
	/// </summary>
	public virtual Vector2 GetClampedPosition(Vector2 inCell) {
		Vector2 outCell = inCell;
		PerimeterWall perimeterWall = World.PerimeterWall;
		if (outCell.x <= perimeterWall.StartX) {
			outCell.x = perimeterWall.StartX + 1;
		}
		if (outCell.x >= (perimeterWall.StartX + perimeterWall.Width - mSelectBuilding.CurrentSelection.EntityDefinition.Width)) {
			outCell.x = perimeterWall.StartX + perimeterWall.Width - mSelectBuilding.CurrentSelection.EntityDefinition.Width - 1;
		}
		if (outCell.y <= perimeterWall.StartY) {
			outCell.y = perimeterWall.StartY + 1;
		}
		if (outCell.y >= (perimeterWall.StartY + perimeterWall.Height - mSelectBuilding.CurrentSelection.EntityDefinition.Height)) {
			outCell.y = perimeterWall.StartY + perimeterWall.Height - mSelectBuilding.CurrentSelection.EntityDefinition.Height - 1;
		}
		return outCell;
	}
	
	public bool Boostable {
		get {
			// Only buildings whose definition gives a multiplier above 1 and a positive duration,
			// and which have finished construction, can be boosted.
			return (EntityDefinition.BoostMultiplier > 1.0f && EntityDefinition.BoostDuration.TotalSeconds > 0)
				&& EntityState.ConstructionState == ConstructionState.State_Complete;
		}
	}

	public bool Boosted {
		get {
			// Active while the boost start plus its duration lies in the future by the server
			// clock.
			return Boostable && EntityState.BoostStartTime + EntityState.BoostDuration > ServerClock.Now;
		}
	}

	public virtual void BoostBuilding() {
		// A boost that is already running cannot be restarted; the premium cost is deducted
		// locally and then sent as a boost transaction.
		if (Boostable && !Boosted && World.Instance.ResourceManager.PremiumCurrencyBalance >= EntityDefinition.BoostPcCost) {
			EntityState.BoostStartTime = ServerClock.Now;
			EntityState.BoostDuration = EntityDefinition.BoostDuration;

			World.Instance.ResourceManager.PremiumCurrencyBalance -= EntityDefinition.BoostPcCost;
			
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIFuelIt, null);

			Transaction transaction = TransactionFactory.CreateBuildingBoostTransaction(this);
			World.ServerSync.EnqueueTransaction(transaction);
			
			TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
					SundownTelemetryFactory.CreateBuildingBoostedEvent(EntityDefinition.Name, Level));

			TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
					SundownTelemetryFactory.CreatePremiumCurrencySpendEvent(EntityDefinition.BoostPcCost, "BoostBuilding-" + EntityDefinition.Name));
		}
	}

	/// <summary>
	/// Returns the time saved by boosting since the latest of the last accumulation, the boost
	/// start and the action start, up to the earlier of now and the boost end. The saving is that
	/// span times (multiplier - 1): 30 boosted minutes at 2x save 30 minutes. No overlap gives
	/// zero.
	/// </summary>
	public TimeSpan CalculateBoostDiscount(DateTime discountedActionStartTime) {
		DateTime accumulatedBoostStartTime = EntityState.LastBoostAccumulationTime;
		if (EntityState.BoostStartTime > accumulatedBoostStartTime) {
			accumulatedBoostStartTime = EntityState.BoostStartTime;
		}
		if (discountedActionStartTime > accumulatedBoostStartTime) {
			accumulatedBoostStartTime = discountedActionStartTime;
		}

		DateTime boostEnd = (ServerClock.Now < EntityState.BoostEndTime) ? ServerClock.Now : EntityState.BoostEndTime;
		TimeSpan boostDuration = boostEnd - accumulatedBoostStartTime;
		if (boostDuration.Ticks > 0) {
			TimeSpan boostDiscount = new TimeSpan((long)(boostDuration.Ticks * (EntityDefinition.BoostMultiplier - 1.0f)));
			return boostDiscount;
		}
		return TimeSpan.Zero;
	}

	public void AccumulateBoostDiscount(TimeSpan boostDiscount) {
		EntityState.AccumulatedBoostDiscount += boostDiscount;
	}

	public void ResetAccumulatedBoostDiscount() {
		EntityState.AccumulatedBoostDiscount = TimeSpan.Zero;
	}

	/// <summary>
	/// Returns null when the template has no next level; the upgrade getters below rely on that.
	/// </summary>
	public BuildingDefinition GetUpgradeDefinition() {
		BuildingTemplate template = BuildingTemplateModel.Instance().GetTemplateByName(EntityDefinition.Name);
		BuildingDefinition bd = template.FindDefinitionByLevel(EntityDefinition.Level + 1);
		return bd;
	}

	public BuildingDefinition GetMaxLevelDefinition() {
		BuildingTemplate template = BuildingTemplateModel.Instance().GetTemplateByName(EntityDefinition.Name);
		BuildingDefinition bd = template.FindDefinitionForMaxLevel();
		return bd;
	}

	/// <summary>
	/// Returns -1 when there is no next level. Otherwise it is the next level's primary cost less
	/// the discount percentage, so 1000 with 15% off becomes 850.
	/// </summary>
	public int GetUpgradeCost() {
		int upgradeCost = -1;

		BuildingDefinition nextLevelDefinition = GetUpgradeDefinition();
		if (nextLevelDefinition != null) {
			upgradeCost = nextLevelDefinition.BuildCosts.PrimaryResourceCount;
			if(EntityState.ConstructionDiscountApplied)
			{
				upgradeCost -=  (Convert.ToInt32(upgradeCost * TuningVariables.Instance().GetVariableAsInt("Discount Reduction Percentage", 0) * 0.01));
			}
		}

		return upgradeCost;
	}

	public ResourceType GetUpgradeResource() {
		// Ammo is returned when there is no next level.
		ResourceType resourceType = ResourceType.Ammo;

		BuildingDefinition nextLevelDefinition = GetUpgradeDefinition();
		if (nextLevelDefinition != null) {
			resourceType = nextLevelDefinition.BuildCosts.PrimaryResource;
		}

		return resourceType;
	}

	public ResourceCount GetUpgradeResourceCount() {
		BuildingDefinition nextLevelDefinition = GetUpgradeDefinition();
		if (nextLevelDefinition != null) {
			return nextLevelDefinition.BuildCosts;
		}

		return null;
	}

	public bool GetUpgradeable() {
		bool isUpgradeable = false;

		// && binds tighter than ||: an Active building qualifies, and a Construction-state
		// building qualifies only once its construction is complete.
		if (mBuildingState == BuildingState.State_Active 
				|| mBuildingState == BuildingState.State_Construction 
					&& EntityState.ConstructionState == ConstructionState.State_Complete) {

			BuildingDefinition nextLevelDefinition = GetUpgradeDefinition();
			if (nextLevelDefinition != null) {
				isUpgradeable = true;
			}
		}

		return isUpgradeable;
	}

	/// <summary>
	/// Called back by the notification manager. It schedules a local notification at the remaining
	/// construction time only when time remains, naming the target level for upgrades.
	/// </summary>
	private void SchedulePushNotification() {
		if(EntityState.ConstructionTimeRemaining > 0) {
			string title = LocalizationUtil.LocPrint("TXT_PUSH_SUNDOWN_TITLE");
			string body = string.Empty;

			if(EntityState.ConstructionType == ConstructionType.Type_Upgrade) {
				int level = EntityDefinition.Level + 1;
				body = LocalizationUtil.LocPrint("TXT_PUSH_BUILDING_UPGRADE_COMPLETE", 
				                                 LocalizationUtil.LocPrint(EntityDefinition.LocName),
				                                 LocalizationUtil.LocalizeNumber(level));
			}
			else {
				body = LocalizationUtil.LocPrint("TXT_PUSH_BUILDING_CONSTRUCTION_COMPLETE",
											     LocalizationUtil.LocPrint(EntityDefinition.LocName));
			}

			NotificationManager.Instance.RegisterLocalNotification(
				EntityState.ConstructionTimeRemaining, title, body);
		}
	}

	/// <summary>
	/// Starts an upgrade toward the next level. It returns quietly if the template or next level is
	/// missing, sets the construction fields, queues the server transaction and raises the
	/// upgrade-started event.
	/// </summary>
	protected virtual void StartUpgrade() {
		BuildingTemplate buildingTemplate = BuildingTemplateModel.Instance().GetTemplateByName(EntityDefinition.Name);

		if (buildingTemplate == null) {
			return;
		}

		int upgradeLevel = EntityDefinition.Level + 1;
		BuildingDefinition buildingDef = buildingTemplate.FindDefinitionByLevel(upgradeLevel);

		if (buildingDef == null) {
			return;
		}
		
		int actionlength = buildingDef.BuildTime;
		// A building stacked on the world's bunker upgrades with zero length.
		if (ReferenceEquals(StackBase,  mWorld.Bunker)) {
			actionlength = 0;
		}
		
		EntityState.ActionTime = ServerClock.Now;
		EntityState.ConstructionState = ConstructionState.State_InProgress;
		EntityState.ConstructionTimeRemaining = actionlength;
		EntityState.ConstructionLength = actionlength;
		EntityState.ConstructionType = ConstructionType.Type_Upgrade;
		
		Transaction transaction = TransactionFactory.CreateBuildingUpgradeTransaction(ID, this, EntityState.ConstructionDiscountApplied);
		mWorld.ServerSync.EnqueueTransaction(transaction);
		
		TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
				SundownTelemetryFactory.CreateBuildingUpgradeStartedEvent(
					EntityDefinition.Name, upgradeLevel, EntityState.ConstructionDiscountApplied));

		OnEntityUpgradeStarted(buildingDef);
	}

	/// <summary>
	/// Replaces this building with a completed building of the next level, with the same ID and
	/// cell, created by the factory. It moves the new building if its footprint no longer fits,
	/// copies the entity state across, swaps it in the building list and moves the selection. It
	/// returns null if the template or next level is missing.
	/// </summary>
	protected virtual BuildingBase CompleteUpgrade() {
		BuildingFactory buildingFactory = GameObject.Find("BuildingFactory").GetComponent<BuildingFactory>();
		BuildingList buildingList = mWorld.BuildingList;
		
		BuildingTemplate buildingTemplate = BuildingTemplateModel.Instance().GetTemplateByName(EntityDefinition.Name);

		if (buildingTemplate == null) {
			return null;
		}
		
		int newLevel = EntityDefinition.Level + 1;
		BuildingDefinition buildingDef = buildingTemplate.FindDefinitionByLevel(newLevel);

		if (buildingDef == null) {
			return null;
		}
		
		BuildingBase newBuilding = buildingFactory.CreateCompletedBuilding(EntityDefinition.Name, newLevel, 
							EntityState.CurrentCell, EntityState.EntityGroup, ID);

		if (BuildingList.CanPlaceBuilding(newBuilding.EntityState.CurrentCell, newBuilding.EntityDefinition, this) == false) {
			// Clan buildings should not overlap but if they do then force a move so we have no overlapping buildings after the
			// upgrade is complete.
			if (buildingTemplate.Name != "Bunker" && StackBase == null) {
				newBuilding.EntityState.CurrentCell =
					mBuildingList.FindEmptyBuildingLocation(newBuilding.EntityState.CurrentCell, newBuilding.EntityDefinition, null);
				Transaction moveTransaction = TransactionFactory.CreateBuildingMoveTransaction(newBuilding.ID, 
					Mathf.RoundToInt(newBuilding.EntityState.CurrentCell.x), Mathf.RoundToInt(newBuilding.EntityState.CurrentCell.y));
				mWorld.ServerSync.EnqueueTransaction(moveTransaction);
			}
		}

		// The state transfer happens before the list swap, so the new building carries this
		// building's state when it is inserted.
		TransferEntityState(EntityState, newBuilding.EntityState);

		HideConstructionMeter();
		
		buildingList.RequestUpgrade(this, newBuilding);
		
		if (mSelectBuilding.CurrentSelection && mSelectBuilding.CurrentSelection.ID == ID) {
			newBuilding.UpdateDepth();
			mSelectBuilding.SetSelection(newBuilding);
		}

		OnUpgradeComplete(buildingDef);
		OnEntityUpgraded(newBuilding, EventArgs.Empty);

		return newBuilding;
	}

	protected virtual void OnUpgradeComplete(BuildingDefinition definition) {
		if (EntityState.ConstructionHurried == false) {
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIBuildingUpgraded, gameObject);
		}

		TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
				SundownTelemetryFactory.CreateBuildingUpgradeCompletedEvent(
					EntityDefinition.Name, definition.Level, EntityState.ConstructionHurried));
	}

	/// <summary>
	/// Finishes a new build or an upgrade. An upgrade completes through CompleteUpgrade and reports
	/// the new building's level and XP; a new build reports its own. It adds account XP, sends
	/// completion to the server for the local player, and resets the construction flags last.
	/// </summary>
	public override void OnConstructionComplete() {
		BuildingBase upgradeBuilding = null;
		int constructedLevel = 0;
		int xpToAdd = 0;

		//Upgrading
		int level = Level;
		constructedLevel = Level;

		if (EntityState.ConstructionType == ConstructionType.Type_Upgrade) {
			upgradeBuilding = CompleteUpgrade();
			constructedLevel = upgradeBuilding.Level;
		}
		else {
			constructedLevel = level;
		}

		// Get XP to add
		if (null != upgradeBuilding) {
			xpToAdd = upgradeBuilding.EntityDefinition.XP;
		} else {
			xpToAdd = EntityDefinition.XP;
		}

		// Add XP
		if (World.AccountProgressManager != null) {
			World.AccountProgressManager.AddExperience(xpToAdd);
		}

		if (World.IsLocalPlayer) {
			Transaction transaction = TransactionFactory.CreateBuildingCompleteTransaction(ID, constructedLevel);
			World.GetInstance().ServerSync.EnqueueTransaction(transaction);
		}
		
		if (EntityState.ConstructionType == ConstructionType.Type_New) {
			if (EntityState.ConstructionHurried == false) {
				SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIBuildingComplete, gameObject);
			}

			TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
					SundownTelemetryFactory.CreateBuildingConstructionCompletedEvent(
					EntityDefinition.Name, EntityState.ConstructionHurried));
		}

		// These resets apply to this instance even after an upgrade has replaced it with a new
		// building.
		EntityState.ConstructionHurried = false;
		EntityState.ConstructionState = ConstructionState.State_Complete;
		EntityState.ConstructionDiscountApplied = false;
		EntityState.ConstructionType = ConstructionType.Type_None;
	}

	/// <summary>
	/// Removes roads and unsubscribes from damage and notification callbacks when the object is
	/// destroyed.
	/// </summary>
	public override void OnDestroy() {
		base.OnDestroy();
		Destroy();
		EntityState.EntityDamageTaken -= OnDamageTaken;
		NotificationManager.Instance.UnregisterScheduleNotificationCallback(this, SchedulePushNotification);
	}

	/// <summary>
	/// Detaches from the base's kill event and removes every road this building laid, skipping null
	/// entries, whatever the quadrant's dirty flag.
	/// </summary>
	private void Destroy() {
		HideConstructionMeter();

		if (StackBase != null) {
			StackBase.EntityState.EntityKilled -= OnStackBaseKilled;
		}
		
		foreach (Road road in mRoads) {
			if (road != null) {
				mWorld.Terrain.RemoveRoad(road);
			}
		}

		foreach (Road road in mEntranceRoads) {
			if (road != null) {
				mWorld.Terrain.RemoveRoad(road);
			}
		}

		mRoads.Clear();
		mEntranceRoads.Clear();
	}

	/// <summary>
	/// Agents are switched to null agents whenever the component is disabled, not only on destroy.
	/// </summary>
	private void OnDisable() {
		ShutdownAgents();
	}

	//----------------------------------

	public virtual List<int[]> GetCollidableCells() {
		List<int[]> result = new List<int[]>();
		
		for(int y = 0; y < EntityDefinition.Height; ++y)
		{
			for(int x = 0; x < EntityDefinition.Width; ++x)
			{
				int[] point = new int[2];
				point[0] = x;
				point[1] = y;
				result.Add(point);
		    }
		}

		return result;
	}

	public bool IsMoving {
		get {
			return mIsMoving;
		}
		set {
			mIsMoving = value;
		}
	}

	public BuildingBase StackBase {
		get {
			return mStackBase;
		}
		set {
			mStackBase = value;
		}
	}

	public BuildingBase StackTop {
		get {
			return mStackTop;
		}
		set {
			mStackTop = value;
		}
	}

	public BuildingList BuildingList {
		get {
			return mBuildingList;
		}
		set {
			mBuildingList = value;
		}
	}

	public SelectBuilding SelectBuilding {
		get {
			return mSelectBuilding;
		}
		set {
			mSelectBuilding = value;
		}
	}

	//----------------------------------

	public StackType GetStackType() {
		// The table index is the enum value: "None" is 0, "Stack Base" 1, "Stack Top" 2. A
		// definition string that matches none of them gives StackType_Unknown.
		string[] lookupTable = new string[] {"None", "Stack Base", "Stack Top"};
		
		StackType type = StackType.StackType_Unknown;
		for (int idx = 0; idx < (int)StackType.Num_StackTypes; ++idx) {
			
			if (EntityDefinition.StackType == lookupTable[idx]) {
				type = (StackType)idx;
				break;
			}
		}
		
		return type;
	}

	//----------------------------------

	public virtual void StartConstruction(double actionlength) {
		SpriteState.SetAsset(CONSTRUCTION_TIMER_ID, EntityDefinition.Width * 10 + EntityDefinition.Height);
		SpriteState.Hide(SpriteLayer.Turret | SpriteLayer.Anim);

		EntityState.ActionTime = ServerClock.Now;
		EntityState.ConstructionLength = actionlength;
		EntityState.ConstructionType = ConstructionType.Type_New;
		
		Transaction constructTransaction = TransactionFactory.CreateBuildingConstructTransaction(
			ID, this, Mathf.RoundToInt(EntityState.CurrentCell.x), Mathf.RoundToInt(EntityState.CurrentCell.y),
			EntityState.ConstructionDiscountApplied
		);
		World.GetInstance().ServerSync.EnqueueTransaction(constructTransaction);
		
		TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(
				SundownTelemetryFactory.CreateBuildingConstructionStartedEvent(
					EntityDefinition.Name, EntityState.ConstructionDiscountApplied));

		if (actionlength > 0) {
			EntityState.ConstructionState = ConstructionState.State_InProgress;
		} else {
			OnConstructionComplete();
		}
	}

	//----------------------------------

	public void FinishConstruction(bool supressSfx = false) {
		EntityState.ConstructionHurried = true;
		if (supressSfx == false) {
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIFinishConstruction, gameObject);
		}
	}

	//----------------------------------

	private void ShowConstructionMeter() {
		// The timer bar is registered once; later calls only show it. Handlers are removed before
		// they are added so they are never subscribed twice.
		if (mConstructionTimerBar == null) {
			mConstructionTimerBar =
				GameObject.Find("UiFaceplateManager").GetComponent<UiFaceplateManager>()
							.RegisterForTimerBar(this, CONSTRUCTION_TIMER_ID);
			
			mConstructionTimerBar.Initialize(this, "ui_bar_solid_orange", "ui_bar_bg_black",
				true, false, 0f, 0f, 0f, false, null);
			mConstructionTimerBar.Show();

			ConstructionMeterUpdated -= mConstructionTimerBar.UpdateDisplay;
			BuildingMoved -= mConstructionTimerBar.UpdatePosition;

			ConstructionMeterUpdated += mConstructionTimerBar.UpdateDisplay;
			BuildingMoved += mConstructionTimerBar.UpdatePosition;
		} else {
			mConstructionTimerBar.Show();
		}
	}

	//----------------------------------

	private void HideConstructionMeter() {
		if (mConstructionTimerBar != null) {

			ConstructionMeterUpdated -= mConstructionTimerBar.UpdateDisplay;
			BuildingMoved -= mConstructionTimerBar.UpdatePosition;

			GameObject go = GameObject.Find("UiFaceplateManager");
			if(go != null) {
				go.GetComponent<UiFaceplateManager>()
					.UnregisterForTimerBar(this, CONSTRUCTION_TIMER_ID);
			}

			mConstructionTimerBar = null;
		}
	}

	//----------------------------------
	// Tints a colors modulates with building sprites. Applied to both normal and uses a weaker
	// modulation on the "active" parts (used for preview of sell income)
	public virtual void Tint(Color color) {
		SpriteState.SetTint(SpriteLayer.All, color);
	}

	//----------------------------------

	public event UiConstructionMeterProgressHandler ConstructionMeterUpdated;
	public event UiWorldPositionHandler BuildingMoved;

	/// <summary>
	/// Sends the new world x and y to listeners such as the construction timer bar.
	/// </summary>
	private void UpdatePositionListeners() {
		if (BuildingMoved != null) {
			BuildingMoved(transform.position.x, transform.position.y);
		}
	}

	//-----------------------------

	private void OnDamageTaken(EntityBase entity, EffectSource source, float appliedDamage, float mitigatedDamage) {
		if (IsOfType(EntityType.Storage) || IsOfType(EntityType.Factory)) {
			if (EntityState.GetCurrentResources(ResourceType.Ammo) > 0) {
				GameObject steal = World.VFX.CreateRaidCollectAmmoVFX();
				steal.transform.position = World.GetInstance().GridToWorldPosition(EntityState.CenterCell);
			}

			if (EntityState.GetCurrentResources(ResourceType.Steel) > 0) {
				GameObject steal = World.VFX.CreateRaidCollectSteelVFX();
				steal.transform.position = World.GetInstance().GridToWorldPosition(EntityState.CenterCell);
			}
		}
	}

	/// <summary>
	/// Raises BuildingUnstocked with this building as sender.
	/// </summary>
	public void OnBuildingUnstocked() {
		if (BuildingUnstocked != null) {
			BuildingUnstocked(this, EventArgs.Empty);
		}
	}

	//-----------------------------

	public BuildingState BuildingState {
		get {
			return mBuildingState;
		}
		set {
			mBuildingState = value;
		}
	}

	//-----------------------------

	public override bool IsDamageable {
		// A stacked top on a bunker is alive but not targetable, so it cannot be damaged.
		get {
			return EntityState.IsAlive && EntityState.IsTargetable;
		}
	}

	/// <summary>
	/// While a stackable building is being moved over a free stack base, no roads are needed.
	/// Otherwise roads are needed for an unstacked building with roads enabled that is not of the
	/// Bunker, Decoration or Roadless types.
	/// </summary>
	public bool NeedsRoads {
		get {
			if (mIsMoving && IsStackable()) {
				// The stack search uses the selected building's cell and stack size, not this
				// building's.
				BuildingBase bottom = mBuildingList.GetStackBuilding(mSelectBuilding.CurrentSelection.EntityState.CurrentCell,
						mSelectBuilding.CurrentSelection.EntityDefinition.StackWidth, mSelectBuilding.CurrentSelection.EntityDefinition.StackHeight);

				if (bottom != null) {
					return false;
				}
			}
			
			return IsOfType(EntityType.Building) && !IsOfType(EntityType.Bunker | EntityType.Decoration | EntityType.Roadless) && EntityState.AreRoadsEnabled && StackBase == null;
		}
	}

	//-----------------------------

	public int Level {
		get { return EntityDefinition.Level; }
	}

	/// <summary>
	/// True only while in the Construction state with an upgrade pending.
	/// </summary>
	public bool IsUnderUpgradeConstruction {
		get {
			return mBuildingState == BuildingState.State_Construction
					&& EntityState.ConstructionType == ConstructionType.Type_Upgrade;
		}
	}

	//-----------------------------

	public bool IsUnderNewConstruction {
		get {
			return mBuildingState == BuildingState.State_Construction
					&& EntityState.ConstructionType == ConstructionType.Type_New;
		}
	}

	//-----------------------------

	public bool IsPositionLocked {
		get {
			return mIsPositionLocked;
		}
		set {
			mIsPositionLocked = value;
		}
	}

	/// <summary>
	/// Set by RefreshRoads on failure and by LayoutRoad on reaching another road; otherwise it
	/// keeps its last value.
	/// </summary>
	public bool ConnectedToRoads {
		get; private set;
	}

	//-----------------------------

	public enum StackType {
		/// <summary>
		/// Returned by GetStackType when the definition string matches no table entry.
		/// </summary>
		StackType_Unknown = -1,
		StackType_None = 0,
		StackType_Base = 1,
		StackType_Top = 2,
		/// <summary>
		/// Sets the loop bound in GetStackType, so it must match the table length there.
		/// </summary>
		Num_StackTypes = 3,
	}
}
