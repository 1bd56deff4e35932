/*
 * Lets the player drag the currently selected building across the grid with mouse or touch and
 * drop it. A press on the selected building starts a move. Each drag then shifts its cell and
 * notifies the building list and move feedback. A release or a selection change calls
 * DropSelectedBuilding, which settles on a valid cell, sends a move transaction and lifts the
 * blocks set during dragging. While a move is active, road rebuilding, path finding and camera
 * dragging are paused, and all input is ignored while the UI proxy reports input disabled.
 */
using UnityEngine;
using TorviVia;

public class MoveBuilding : ActivatedBehavior
{
    BuildingList mBuildingList;
    World mWorld;
    
    /// <summary>
    /// World-space offset from the mouse to the building's position, taken at press time. Adding it
    /// back during drags keeps the building where it was relative to the pointer instead of jumping
    /// its cell under the cursor.
    /// </summary>
    Vector3 mMouseOffset;
    /// <summary>
    /// Cell the building returns to when a drop fails. It is updated only when a press finds the
    /// building in a placeable spot, so otherwise it keeps its previous value.
    /// </summary>
    Vector2 mInitialCell;

    private SelectBuilding mSelectBuilding;
    /// <summary>
    /// Set by a press that hits the selected building and cleared by every DropSelectedBuilding
    /// call or by a release on an invalid cell. OnDrag moves nothing unless it is set.
    /// </summary>
    private bool mMovementActive = false;
    private bool mInputEnabled = true;

    private UiEventProxy mUiEventProxy;
    private UiInputProxy mUiInputProxy;
    
    /// <summary>
    /// Optional snap target set through SetSnapLocation. The snap applies only while this same
    /// building, matched by ID, is being dragged, and a null value turns snapping off.
    /// </summary>
    private BuildingBase mSnapTargetBuilding;
    private Vector2 mSnapTargetCell;
    private Vector2 mSnapTolerance;

	public MoveFeedback MoveFeedback;
    
    #region overrides
    /// <summary>
    /// Looks up the shared world, the selection and the UI proxies, then subscribes to input
    /// events. OnDeactivated removes the same handlers, so subscriptions don't pile up across
    /// activations.
    /// </summary>
    protected override void OnActivated()
    {
        mBuildingList = World.GetInstance().BuildingList;
        mWorld = World.GetInstance();
        mSelectBuilding = GameObject.Find("SelectBuilding").GetComponent<SelectBuilding>(); 

        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        if (mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled += OnUiInputDisabled;
            mUiEventProxy.InputEnabled += OnUiInputEnabled;
        }
            
        mUiInputProxy = GameObject.Find("UIInputProxy").GetComponent<UiInputProxy>();
        if (mUiInputProxy != null)
        {
            mUiInputProxy.OnPressEvent += OnPress;
            mUiInputProxy.OnDragEvent += OnDrag;
        }
    }

    protected override void OnDeactivated()
    {
        if (mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled -= OnUiInputDisabled;
            mUiEventProxy.InputEnabled -= OnUiInputEnabled;
        }

        if(mUiInputProxy != null)
        {
            mUiInputProxy.OnPressEvent -= OnPress;
            mUiInputProxy.OnDragEvent -= OnDrag;
        }
    }
    #endregion overrides

    #region mouse/touch events
    public void OnPress(bool isDown)
	{
        if (!mInputEnabled)
        {
            return;
        }

        if (isDown)
        {
            // A move can start only on a moveable building that is not the top of a stack, and
            // only when fuzzy selection at the pressed cell resolves to that same selected
            // building.
            if (mSelectBuilding.CurrentSelection != null && mSelectBuilding.CurrentSelection.EntityDefinition.Moveable && !mSelectBuilding.CurrentSelection.IsCurrentlyStackedTop())
            { 
                Vector3 mousePoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                Vector2 mouseCell = mWorld.SnapPositionToGrid(mWorld.WorldToGridPosition(mousePoint));
                BuildingBase buildingAtMouse = mSelectBuilding.GetFuzzySelection(mouseCell);
                if (buildingAtMouse != null && buildingAtMouse == mSelectBuilding.CurrentSelection)
                {
                    Vector3 selectionPosition = mWorld.GridToWorldPosition(mSelectBuilding.CurrentSelection.EntityState.CurrentCell);
                    mMouseOffset = selectionPosition - mousePoint;
                    
                    // Placement is checked for the current cell before anything moves, so a
                    // building already sitting in an invalid spot keeps the older return cell.
                    mMovementActive = true;
                    if (CanPlaceBuilding())
                    {
                        mInitialCell = mSelectBuilding.CurrentSelection.EntityState.CurrentCell;
                    }
                    mSelectBuilding.CurrentSelection.IsMoving = true;
                    // Camera dragging is disabled so the same drag does not also pan the view.
                    // DropSelectedBuilding or an invalid release turns it back on.
                    mWorld.CameraContainer.GetComponent<CameraClickAndDrag>().Disable();
                }
            }
            
        }
        else
        {
            if (mSelectBuilding.CurrentSelection != null)
            {
                // On release the building is dropped only if its current cell is valid. Otherwise
                // movement stops and the building stays where it is with its own IsMoving still
                // set, while Update keeps tinting it red.
                if (CanPlaceBuilding())
                {
                    DropSelectedBuilding(mInitialCell);
                }
                else
                {
                    mWorld.CameraContainer.GetComponent<CameraClickAndDrag>().Enable();
					mMovementActive = false;
                }
            }
        }
    }
    
    /// <summary>
    /// Refreshes the green or red tint every frame while something is selected, since placement
    /// validity can change without any drag event.
    /// </summary>
    public void Update()
    {
        // keep the update going in case we have to update when we don't get a mouse over/stationary.
		if (mSelectBuilding.CurrentSelection != null)
        {   
            UpdateSpriteColor();
        }
    }

    /// <summary>
    /// Drags the selected building to the grid cell under the mouse.
    /// </summary>
    /// <param name="delta">screen pixel drag delta</param>
    public void OnDrag(Vector2 delta)
    {
        if (!mInputEnabled)
        {
            return;
        }

        if (mSelectBuilding.CurrentSelection != null && mSelectBuilding.CurrentSelection.IsMoving && mMovementActive)
        {
            // Road rebuilding and path finding stay blocked for the whole drag and are released
            // only in DropSelectedBuilding.
            mWorld.Terrain.RoadNavigationMap.IsRebuildBlocked = true;
            mWorld.NavigationGrid.PathFindingScheduler.Pause = true;            

            Vector3 mousePoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector2 selectionPosition = mWorld.SnapPositionToGrid(mWorld.WorldToGridPosition(mousePoint));

            if (mSelectBuilding.CurrentSelection != null)
            {
                // With the left button held, the target cell comes from the mouse point plus the
                // press offset. Otherwise the building keeps its current cell, and only the snap
                // and clamp below can change it.
                if (Input.GetMouseButton(0) && mInputEnabled)
                {
                    Vector3 adjustedPosition = mousePoint + mMouseOffset;
                    selectionPosition = mWorld.SnapPositionToGrid(mWorld.WorldToGridPosition(adjustedPosition));      
                }
                else
                {
                    selectionPosition = mSelectBuilding.CurrentSelection.EntityState.CurrentCell;
                }

                // To make it easier to drag a shorter stocking tank back onto it's parent, we snap
                // the drop location to the parent if the dragged building is the one that is close
                // enough the current target.
                if (null != mSnapTargetBuilding
                    && mSelectBuilding.CurrentSelection.ID == mSnapTargetBuilding.ID)
                {
                    Vector2 dist = mSnapTargetCell - selectionPosition;
                    
                    // Example: a target of (10,10), a dragged cell of (11,10) and a tolerance of
                    // (2,0) give a squared distance of 1 against 4, so the building snaps to
                    // (10,10).
                    if (dist.sqrMagnitude < mSnapTolerance.sqrMagnitude)
                    {
                        selectionPosition = mSnapTargetCell;
                    }
                }
                
                selectionPosition = mSelectBuilding.CurrentSelection.GetClampedPosition(selectionPosition);
                
                // The cell and its side effects change only when the final cell differs, so
                // repeated drags inside one cell send no move notice, sound or menu change. The
                // building list gets the step delta; for example, (5,3) to (6,3) reports (1,0).
                if (selectionPosition != mSelectBuilding.CurrentSelection.EntityState.CurrentCell)
                {
                    Vector2 oldGridPosition = mSelectBuilding.CurrentSelection.EntityState.CurrentCell;
                    mSelectBuilding.CurrentSelection.EntityState.CurrentCell = selectionPosition;
                    mBuildingList.OnBuildingMoved(mSelectBuilding.CurrentSelection, (selectionPosition - oldGridPosition));
                    MoveFeedback.UpdateBuilding(mSelectBuilding.CurrentSelection, true);
                    mSelectBuilding.HideContextMenu();
                    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIBuildingMove, mSelectBuilding.CurrentSelection.gameObject);
                }
            }
        }
    }

    #endregion //mouse/touch events
    
    public void SetSelection(BuildingBase newSelection)
    {
        
        // Only a moveable building that is not resting on a stack base shows move feedback.
        // Anything else goes through ClearSelection.
        if (newSelection.EntityDefinition.Moveable && newSelection.StackBase == null)
        {
            MoveFeedback.SetActive(true);
            MoveFeedback.UpdateBuilding(newSelection, false);
        }  
        else
        {
            ClearSelection();
        }
    }
    
    /// <summary>
    /// Hides the feedback and attempts a drop to the stored return cell. The drop itself does
    /// nothing unless the selection is mid-move.
    /// </summary>
    public void ClearSelection()
    {
        MoveFeedback.SetActive(false);
        DropSelectedBuilding(mInitialCell);
    }

    /// <summary>
    /// The cell counts as valid when the building list accepts the current cell for this building,
    /// or when a stackable building sits over a stack base there; in both cases roads must also be
    /// valid. It reads CurrentSelection without a null check, so callers must have a selection.
    /// </summary>
    public bool CanPlaceBuilding()
    {
        bool inValidLocation = false;

        if (mBuildingList.CanPlaceBuilding(mSelectBuilding.CurrentSelection.EntityState.CurrentCell, mSelectBuilding.CurrentSelection.EntityDefinition, mSelectBuilding.CurrentSelection))
        {
            inValidLocation = true;
        }
        else if (mSelectBuilding.CurrentSelection.IsStackable())
        {
            BuildingBase stackedBuilding = mBuildingList.GetStackBuilding(mSelectBuilding.CurrentSelection.EntityState.CurrentCell, mSelectBuilding.CurrentSelection.EntityDefinition.StackWidth, mSelectBuilding.CurrentSelection.EntityDefinition.StackHeight );
            if(stackedBuilding != null)
            {
                inValidLocation = true;
            }
        }

        inValidLocation = inValidLocation && mBuildingList.AreRoadsValid();

        return inValidLocation;
    }

    private void UpdateSpriteColor()
    {
        if (CanPlaceBuilding())
        {
			MoveFeedback.SetTint(Color.green);
        }
        else
        {
            MoveFeedback.SetTint(Color.red);
        }
    }

    /// <summary>
    /// Settles a building that is mid-move. It keeps the dragged cell if valid; otherwise it
    /// returns to initialCell or moves onto a stack base found at the dragged cell. If the return
    /// cell is itself blocked, it falls back to an empty location near the dragged cell.
    /// </summary>
    public void DropSelectedBuilding(Vector2 initialCell)
    {
        if (mSelectBuilding.CurrentSelection != null && mSelectBuilding.CurrentSelection.IsMoving)
        {
            Vector2 newGridPosition = mSelectBuilding.CurrentSelection.EntityState.CurrentCell;
            if (mBuildingList.CanPlaceBuilding(newGridPosition, mSelectBuilding.CurrentSelection.EntityDefinition, mSelectBuilding.CurrentSelection) && mBuildingList.AreRoadsValid())
            {
                mSelectBuilding.CurrentSelection.EntityState.CurrentCell = newGridPosition;
                mSelectBuilding.CurrentSelection.EntityState.Altitude = 0;
            }
            else
            {
                mSelectBuilding.CurrentSelection.EntityState.CurrentCell = initialCell;
                if (mSelectBuilding.CurrentSelection.IsStackable())
                {
                    BuildingBase stackedBuilding = mBuildingList.GetStackBuilding(newGridPosition, mSelectBuilding.CurrentSelection.EntityDefinition.StackWidth, mSelectBuilding.CurrentSelection.EntityDefinition.StackHeight );
                    if(stackedBuilding != null)
                    {
                        mSelectBuilding.CurrentSelection.EntityState.CurrentCell = stackedBuilding.EntityState.CurrentCell;
                    }
                }
                
                // Runs only when the building ended up back at initialCell and that cell is no
                // longer placeable, for example because another building now occupies it.
                if (mSelectBuilding.CurrentSelection.EntityState.CurrentCell == initialCell && !mBuildingList.CanPlaceBuilding(initialCell, mSelectBuilding.CurrentSelection.EntityDefinition, mSelectBuilding.CurrentSelection))
                {
                    mSelectBuilding.CurrentSelection.EntityState.CurrentCell = mBuildingList.FindEmptyBuildingLocation(newGridPosition, mSelectBuilding.CurrentSelection.EntityDefinition, null);
                }
            }
            mSelectBuilding.CurrentSelection.UpdateMoved();
            mSelectBuilding.ShowContextMenu();
                
            // Delta reported below is measured from the cell the building was dragged to, since
            // OnDrag already reported the moves up to that cell.
            Vector2 canceledOldCell = newGridPosition;
            
            // don't record when snapping to original cell because of failed drop
            if(mSelectBuilding.CurrentSelection.EntityState.CurrentCell != initialCell)
            {
                // Cell coordinates are rounded to whole numbers for the transaction.
                Transaction transaction = TransactionFactory.CreateBuildingMoveTransaction(mSelectBuilding.CurrentSelection.ID, Mathf.RoundToInt(mSelectBuilding.CurrentSelection.EntityState.CurrentCell.x), Mathf.RoundToInt(mSelectBuilding.CurrentSelection.EntityState.CurrentCell.y));
                mWorld.ServerSync.EnqueueTransaction(transaction);

                // A building carrying a stack top also sends a move for that top at the top's
                // current cell.
                if (mSelectBuilding.CurrentSelection.StackTop)
                {
                    BuildingBase stackTop = mSelectBuilding.CurrentSelection.StackTop;
                    Transaction stackTopTransaction = TransactionFactory.CreateBuildingMoveTransaction(stackTop.ID, Mathf.RoundToInt(stackTop.EntityState.CurrentCell.x), Mathf.RoundToInt(stackTop.EntityState.CurrentCell.y));
                    mWorld.ServerSync.EnqueueTransaction(stackTopTransaction);
                }
            }
            mBuildingList.OnBuildingMoved(mSelectBuilding.CurrentSelection, (mSelectBuilding.CurrentSelection.EntityState.CurrentCell - canceledOldCell));

            MoveFeedback.DropBuilding(mSelectBuilding.CurrentSelection);

            mWorld.Terrain.RoadNavigationMap.IsRebuildBlocked = false;
            mWorld.NavigationGrid.PathFindingScheduler.Pause = false;            

            mWorld.CameraContainer.GetComponent<CameraClickAndDrag>().Enable();
        }
        
        // Cleared even when no move was in progress, so any drop call ends the movement flag.
        mMovementActive = false;
    }
    
    public void SetSnapLocation(BuildingBase snapTargetBuilding, Vector2 snapTargetCell, Vector2 snapTolerance)
    {
        mSnapTargetBuilding = snapTargetBuilding;
        mSnapTargetCell = snapTargetCell;
        mSnapTolerance = snapTolerance;
    }
    
    /// <summary>
    /// Only the building is cleared. With it null, the snap check in OnDrag is skipped, so the
    /// stored cell and tolerance have no effect.
    /// </summary>
    public void ClearSnapLocation()
    {
        mSnapTargetBuilding = null;
    }

    private void OnUiInputDisabled()
    {
        mInputEnabled = false;
    }
        
    private void OnUiInputEnabled()
    {
        mInputEnabled = true;
    }
    
    //////////////////////////////////////////////////////////////
    // Properties
    //////////////////////////////////////////////////////////////
    
    public bool IsMoving
    {
        // Reports this component's movement flag, which can be false while the building's own
        // IsMoving is still true after a release on an invalid cell.
        get { return mMovementActive; }
    }
}
