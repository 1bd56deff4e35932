/*
 * Handles clicks on buildings in the world view. A click becomes a grid cell, GetFuzzySelection
 * searches that cell and its eight neighbours, and SetSelection stores the hit, opens the context
 * menu and building UI, shows the range indicators that fit the building and passes it to
 * MoveBuilding. Clicks and drags are only received between OnActivated and OnDeactivated, and they
 * are ignored while the UI event proxy has disabled input. While a building is selected, Apply
 * pulses its tint from grey toward white using the animation Progress. ClearSelection reverses all
 * of these steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

public class SelectBuilding : AnimateBase
{
    private SelectionContextMenu mSelectionContextMenu;
    /// <summary>
    /// The building currently selected, or null; the range indicators, the tint pulse and both
    /// menus all follow it.
    /// </summary>
    private BuildingBase mCurrentSelection = null;
    private BuildingList mBuildingList;
    private World mWorld;
    private UiEventProxy mUiEventProxy;
    private UiInputProxy mUiInputProxy;
    /// <summary>
    /// Set to false by the UI event proxy's InputDisabled event; while it is false, OnClick and
    /// OnDrag return at once.
    /// </summary>
    private bool mInputEnabled = true;
    private BuildingSelectionUiManager mBuildingSelectionUiManager;

    /// <summary>
    /// SetSelection and OnDrag call these three indicators without null checks, so all three must
    /// be assigned; ClearSelection and OnDeactivated do check them.
    /// </summary>
    public RangeIndicator MinRangeIndicator;
    public RangeIndicator MaxRangeIndicator;
    public RangeIndicatorQuarter MaxRangeQuarterIndicator;
    public MoveBuilding MoveBuilding;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        mCurrentSelection = null;
        mBuildingList = World.GetInstance().BuildingList;
        mWorld = World.GetInstance();

        // Input enable and disable events are hooked here for the component's whole life and
        // removed in OnDestroy, so mInputEnabled stays current even while the component is
        // deactivated.
        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        if (mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled += OnUiInputDisabled;
            mUiEventProxy.InputEnabled += OnUiInputEnabled;
        }

        UiContentManager uiContentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();

		// Both UI panels come from the content manager; ShowContextMenu and HideContextMenu skip
		// whichever reference is missing.
		mBuildingSelectionUiManager =
			uiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_WORLD_BUILDING_SELECTION_UI).GetComponent<BuildingSelectionUiManager>();

		mSelectionContextMenu =
			uiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SELECTION_CONTEXT_MENU).GetComponent<SelectionContextMenu>();
    }

    void OnDestroy()
    {
        if (mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled -= OnUiInputDisabled;
            mUiEventProxy.InputEnabled -= OnUiInputEnabled;
        }
    }
    #region IManagedComponent interface
    protected override void OnActivated()
    {
        base.OnActivated();

        // Click and drag handlers are attached only while the component is active; OnDeactivated
        // detaches the same two handlers.
        mUiInputProxy = GameObject.Find("UIInputProxy").GetComponent<UiInputProxy>();
        if (mUiInputProxy != null)
        {
            mUiInputProxy.OnClickEvent += OnClick;
            mUiInputProxy.OnDragEvent += OnDrag;
        }

        if (null != mBuildingSelectionUiManager)
        {
            mBuildingSelectionUiManager.gameObject.SetActive(true);
        }
    }

    protected override void OnDeactivated()
    {
        base.OnDeactivated();

        if (mUiInputProxy != null)
        {
            mUiInputProxy.OnClickEvent -= OnClick;
            mUiInputProxy.OnDragEvent -= OnDrag;
        }

        if (MaxRangeIndicator != null)
        {
            MaxRangeIndicator.Hide();
        }

        if (MaxRangeQuarterIndicator != null)
        {
            MaxRangeQuarterIndicator.Hide();
        }

        if (MinRangeIndicator != null)
        {
            MinRangeIndicator.Hide();
        }

        // Besides hiding the indicators again, ClearSelection deselects and untints the building,
        // resets MoveBuilding and hides both menus.
        ClearSelection();

        if (null != mBuildingSelectionUiManager)
        {
            mBuildingSelectionUiManager.gameObject.SetActive(false);
        }
    }
    #endregion

    #region AnimateBase implementation
    protected override void Update()
    {
        base.Update();

        // A script variable of 0 enables the context menu and any other value hides it; this is
        // checked every frame, and the active state is written only when it differs.
        bool enabled = 0 == mWorld.ScriptManager.GetScriptVariable("UI_DisableContextMenu");
        if (SelectionContextMenu.gameObject.activeSelf != enabled)
        {
            SelectionContextMenu.gameObject.SetActive(enabled);
        }
    }

    public override void Apply()
    {
        // Skipped while the building is moving. Each colour channel goes from 0.7 at Progress 0 to
        // 1.0 at Progress 1; at Progress 0.5 the tint is 0.85 grey.
        if (mCurrentSelection != null && !mCurrentSelection.IsMoving)
        {
            Color tint = Color.white;
            tint.r = (0.7f) + (Progress * 0.3f);
            tint.g = (0.7f) + (Progress * 0.3f);
            tint.b = (0.7f) + (Progress * 0.3f);
            mCurrentSelection.Tint(tint);
        }
    }
    #endregion

    public void OnClick()
    {
        if (!mInputEnabled)
        {
            return;
        }
        //do a fuzzy index into the building grid
        Vector3 mouseWorldPosition3 = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // The mouse position is projected to world space, converted to grid coordinates and
        // snapped to a cell, which GetFuzzySelection then widens to a 3x3 area.
        Vector2 gridPosition = mWorld.SnapPositionToGrid(mWorld.WorldToGridPosition(mouseWorldPosition3));

        //If there is UI handling the input, don't use the clicked cell (a handler has set the value to the UI object)
        if (GUIUtility.hotControl == 0)
        {
            //Deselect on current selection
            if (mCurrentSelection != null)
            {
                // Deselecting a gate resets every Armed building to white, and also the base under
                // it when it is stacked.
                if (mCurrentSelection.IsOfType(EntityType.Gate))
                {
                    List<BuildingBase> list = mBuildingList.FilterBuildings(EntityType.Armed, EntityType.None);

                    foreach (BuildingBase b in list)
                    {
                        b.Tint(Color.white);

                        BuildingBase b2 = b.StackBase;
                        if (b2 != null)
                        {
                            b2.Tint(Color.white);
                        }
                    }
                }

                // The old selection is dropped before the new lookup, so a click that finds no
                // building just deselects.
                ClearSelection();
            }

            BuildingBase newSelection = GetFuzzySelection(gridPosition);

            // A building can refuse selection by returning false from OnSelected; then the menus
            // are hidden and nothing is selected. The tick sound plays only when selection
            // succeeds.
            if (newSelection != null && newSelection.OnSelected())
            {
                SetSelection(newSelection);
				SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIGenericTick, mCurrentSelection.gameObject);
            }
            else
            {
                HideContextMenu();
            }
        }
    }

    public void OnDrag(Vector2 delta)
    {
        if (!mInputEnabled)
        {
            return;
        }
        //Move the range indicator if it is visible
        if (MaxRangeIndicator.IsVisible())
        {
            // Visible indicators are re-centred on every drag event so they stay on the
            // selection's centre cell.
            UpdateRangeIndicatorPosition(MaxRangeIndicator);
        }

        if (MaxRangeQuarterIndicator.IsVisible())
        {
            UpdateRangeIndicatorPosition(MaxRangeQuarterIndicator);
        }

        if (MinRangeIndicator.IsVisible())
        {
            UpdateRangeIndicatorPosition(MinRangeIndicator);
        }
    }

    public void SetSelection(BuildingBase building)
    {
        // Clearing first deselects and untints any previous building and resets MoveBuilding
        // before the new one is stored.
        ClearSelection();
        mCurrentSelection = building;

        // The context menu opens only when UI_DisableContextMenu is 0; this runs before the null
        // check, so a null building still reaches ShowContextMenu.
        if (mWorld.ScriptManager.GetScriptVariable("UI_DisableContextMenu") == 0)
        {
            ShowContextMenu();
        }

        if (mCurrentSelection != null)
        {
            // Bunkers, and buildings stacked on a bunker, never show a maximum range ring; the
            // minimum range check below still runs for them.
            if (mCurrentSelection.IsOfType(EntityType.Bunker) ||
                (mCurrentSelection.StackBase != null && mCurrentSelection.StackBase.IsOfType(EntityType.Bunker)))
            {
                MaxRangeIndicator.Hide();
                MaxRangeQuarterIndicator.Hide();
            }
            else if (mCurrentSelection.EntityState.MaxRange > 0)
            {
                // Corner wall pieces that are stack bases use the quarter indicator, turned
                // according to the definition name; any other name leaves the quarter's direction
                // as it was.
                if (mCurrentSelection.IsOfType(EntityType.Wall) && mCurrentSelection.IsOfType(EntityType.StackBase))
                {
                    MaxRangeIndicator.Hide();
                    MaxRangeQuarterIndicator.Show();
                    UpdateRangeIndicatorPosition(MaxRangeQuarterIndicator);
                    MaxRangeQuarterIndicator.SetRadius(mCurrentSelection.EntityState.MaxRange, 1);

                    switch (mCurrentSelection.EntityDefinition.Name)
                    {
                        case "WallNECorner":
                            MaxRangeQuarterIndicator.SetDirectionDown();
                            break;

                        case "WallNWCorner":
                            MaxRangeQuarterIndicator.SetDirectionRight();
                            break;

                        case "WallSWCorner":
                            MaxRangeQuarterIndicator.SetDirectionUp();
                            break;

                        case "WallSECorner":
                            MaxRangeQuarterIndicator.SetDirectionLeft();
                            break;
                    }
                }
                else
                {
                    MaxRangeIndicator.Show();
                    UpdateRangeIndicatorPosition(MaxRangeIndicator);
                    MaxRangeIndicator.SetRadius(mCurrentSelection.EntityState.MaxRange, 1);
                    MaxRangeQuarterIndicator.Hide();
                }
            }
            else if (mCurrentSelection.EntityDefinition.MaxAggroRadius > 0 &&
                mCurrentSelection.EntityDefinition.MaxAggroRadius == mCurrentSelection.EntityDefinition.MinAggroRadius)
            {
                // With no weapon range, a fixed aggro radius (max equal to min and above 0) is
                // drawn with the full ring instead.
                MaxRangeIndicator.Show();
                UpdateRangeIndicatorPosition(MaxRangeIndicator);
                MaxRangeIndicator.SetRadius(mCurrentSelection.EntityDefinition.MaxAggroRadius, 1);
                MaxRangeQuarterIndicator.Hide();
            }
            else
            {
                MaxRangeIndicator.Hide();
                MaxRangeQuarterIndicator.Hide();
            }

            // Minimum range is handled separately, so a min ring can appear together with either
            // max ring.
            if (mCurrentSelection.EntityState.MinRange > 0)
            {
                MinRangeIndicator.Show();
                UpdateRangeIndicatorPosition(MinRangeIndicator);
                MinRangeIndicator.SetRadius(mCurrentSelection.EntityState.MinRange, 1);
            }
            else
            {
                MinRangeIndicator.Hide();
            }
        }
        else
        {
            MaxRangeIndicator.Hide();
            MaxRangeQuarterIndicator.Hide();
            MinRangeIndicator.Hide();
        }

        // MoveBuilding receives the same building, including null.
        this.MoveBuilding.SetSelection(building);
    }

    void UpdateRangeIndicatorPosition(RangeIndicator indicator)
    {
        if (mCurrentSelection != null)
        {

            Vector3 position;
            // A building stacked on top takes its stack base's centre cell, so its rings are drawn
            // around the base.
            if (mCurrentSelection.IsCurrentlyStackedTop())
            {
                position = World.Instance.GridToWorldPosition(mCurrentSelection.StackBase.EntityState.CenterCell);
            }
            else
            {
                position = World.GetInstance().GridToWorldPosition(mCurrentSelection.EntityState.CenterCell);
            }

            indicator.transform.localPosition = position;
        }
    }

    /// <summary>
    /// Works with nothing selected: the indicators are null-checked and hidden, and both menus are
    /// hidden either way.
    /// </summary>
    public void ClearSelection()
    {
        this.MoveBuilding.ClearSelection();

        if (mCurrentSelection != null)
        {
            mCurrentSelection.OnDeselected();
            mCurrentSelection.Tint(Color.white);
        }

        mCurrentSelection = null;

        if (MaxRangeIndicator != null)
        {
            MaxRangeIndicator.Hide();
        }

        if (MaxRangeQuarterIndicator != null)
        {
            MaxRangeQuarterIndicator.Hide();
        }

        if (MinRangeIndicator != null)
        {
            MinRangeIndicator.Hide();
        }

        HideContextMenu();
    }

    /// <summary>
    /// Tries the clicked cell first, then its eight neighbours in a fixed order, and returns from
    /// the first cell that holds any building. Within that cell the current selection wins; a lone
    /// building is returned; with several, the first is taken if it has a StackTop, otherwise the
    /// second. If all nine cells are empty, the terrain quadrant's intersection building is tried,
    /// and on a hit its movement clamps are set from the cell. Returns null otherwise.
    /// </summary>
    public BuildingBase GetFuzzySelection(Vector2 cell)
    {
        //build list of cells to search
        Vector2[] cells = new Vector2[9];

        cells[0] = cell;
        cells[1] = new Vector2(cell.x - 1, cell.y - 1);
        cells[2] = new Vector2(cell.x, cell.y - 1);
        cells[3] = new Vector2(cell.x - 1, cell.y);
        cells[4] = new Vector2(cell.x + 1, cell.y - 1);
        cells[5] = new Vector2(cell.x - 1, cell.y + 1);
        cells[6] = new Vector2(cell.x + 1, cell.y);
        cells[7] = new Vector2(cell.x, cell.y + 1);
        cells[8] = new Vector2(cell.x + 1, cell.y + 1);

        //for each cell, look for buildings
        for (int i = 0; i < 9; i++)
        {
            List<BuildingBase> buildingList = mBuildingList.FindBuildings(cells[i], EntityType.All, EntityType.None);

            //if we find the current selection, return it back to make it easy to click through stacks
            foreach (BuildingBase building in buildingList)
            {
                if (mCurrentSelection == building)
                {
                    return mCurrentSelection;
                }
            }

            if (buildingList.Count == 1)
            {
                return buildingList[0];
            }
            else if (buildingList.Count > 1)
            {
                if (buildingList[0].StackTop != null)
                {
                    return buildingList[0];
                }
                else
                {
                    return buildingList[1];
                }
            }
        }

        //and if nothing else hit, look for an intersection building
        Quadrant quadrant = mWorld.Terrain.GetQuadrant(cell, false);

        if (quadrant != null && quadrant.IntersectionBuilding != null)
        {
            if (quadrant.IntersectionBuilding.GetFuzzySelection(cell))
            {
                quadrant.IntersectionBuilding.SetMovementClamps(cell);
                return quadrant.IntersectionBuilding;
            }
        }

        return null;
    }

    public BuildingBase CurrentSelection
    {
        get
        {
            return mCurrentSelection;
        }
    }

    /// <summary>
    /// Passes the current selection, possibly null, to both panels; each panel is skipped when its
    /// reference evaluates false under Unity's object test.
    /// </summary>
    public void ShowContextMenu()
    {
        if (mSelectionContextMenu)
        {
            mSelectionContextMenu.ShowMenu(mWorld, mCurrentSelection);
        }

        if(mBuildingSelectionUiManager)
        {
            mBuildingSelectionUiManager.Show(mCurrentSelection);
        }
    }

    public void HideContextMenu()
    {
        if (mSelectionContextMenu)
        {
            mSelectionContextMenu.HideMenu();
        }

        if (mBuildingSelectionUiManager)
        {
            mBuildingSelectionUiManager.Hide();
        }
    }

    // EVENT HANDLERS
    private void OnUiInputDisabled()
    {
        mInputEnabled = false;
    }

    private void OnUiInputEnabled()
    {
        mInputEnabled = true;
    }


    // DEBUG
    public void DBG_DisableInput()
    {
        // Debug hooks that toggle input the same way the UI proxy events do.
        OnUiInputDisabled();	
    }

    public void DBG_EnableInput()
    {
        OnUiInputEnabled();
    }

    public SelectionContextMenu SelectionContextMenu
    {
        get { return mSelectionContextMenu; }
    }
}
