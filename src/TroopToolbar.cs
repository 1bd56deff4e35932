/*
 * Builds a horizontally scrolling bar of TroopToolButtons for an ArmyManifest and keeps it in step
 * with the army while shown. Show subscribes to the manifest's count updates and to the proxy's
 * selection event, then builds one button per unit type with a positive count, pads the bar with
 * empty slots and selects the first type. Hide must run while the same manifest is still set, to
 * undo those subscriptions and destroy the buttons. Non-empty buttons are keyed by unit type so
 * count updates and selection changes can find them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using TorviVia;

public class TroopToolbar : MonoBehaviour 
{
    public UIGrid ButtonGrid;
    public UIScrollView ScrollView;
    public UIWidget ScrollContainer;
    public GameObject TroopToolButtonPrefab;

    private ArmyManifest mArmy;
    private string mSelectedTroopName;

    /// <summary>
    /// The bar always has at least this many slots, so 3 unit types give 3 filled buttons and 8
    /// empty ones.
    /// </summary>
    private static int MIN_VISIBLE_SLOTS = 11;

    private TorviVia.UiEventProxy mEventProxy;

    /// <summary>
    /// Used to track non-empty buttons
    /// </summary>
    private Dictionary<string, GameObject> mNonEmptyButtonInstanceMap;

    /// <summary>
    /// Used to track empty buttons
    /// </summary>
    private List<GameObject> mEmptyButtonInstanceList;

	public void Show(ArmyManifest armyManifest) 
    {
        mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();

        // The collections are made on the first Show only, and later Shows destroy the previous
        // buttons instead. Each Show adds a handler to the manifest and to the proxy that only
        // Hide removes.
        if (null == mNonEmptyButtonInstanceMap)
        {
            mNonEmptyButtonInstanceMap = new Dictionary<string, GameObject>();
            mEmptyButtonInstanceList = new List<GameObject>();
        }
        else
        {
            CleanUpButtons();
        }
        mArmy = armyManifest;
        mArmy.OnUnitCountUpdated += OnReserveUnitCountChanged;
        PopulateButtons();

		if (mEventProxy != null) {
			mEventProxy.RaidModeTroopToolButtonSelected += OnUiTroopToolButtonSelected;
		}

        gameObject.SetActive(true);
        ButtonGrid.Reposition();
	}

	public void Hide() 
    {
		if (mEventProxy != null) {
			mEventProxy.RaidModeTroopToolButtonSelected -= OnUiTroopToolButtonSelected;
		}

        mArmy.OnUnitCountUpdated -= OnReserveUnitCountChanged;

        CleanUpButtons();
        gameObject.SetActive(false);
	}

    void OnReserveUnitCountChanged( UnitCount newCount )
    {
        // The current selection is kept while the count is updated. Types with no button, such as
        // those at zero when Show ran, are ignored by UpdateButton.
        UpdateButton(newCount.UnitType, newCount.Count, newCount.UnitType == mSelectedTroopName);
    }

    void PopulateButtons()
    {
        // Passing false leaves out types with a count of zero or less, so depleted types get no
        // button.
        List<UnitCount> counts = mArmy.GetUnitCountListSortedByType(false);

        int numArmyUnitTypes = counts.Count;

        if (numArmyUnitTypes > 0)
        {
            // The first type in template order starts selected, and its name is dispatched through
            // the proxy.
            mSelectedTroopName = counts[0].UnitType;
			mEventProxy.Dispatch_RaidTroopToolButtonSelected(mSelectedTroopName);
        }
        else
        {
            mSelectedTroopName = string.Empty;
        }

        List<Transform> childList = ButtonGrid.GetChildList();
        childList.Clear();

        ScrollView.ResetPosition();

        float width = 0.0f;

        int numButtonSlots = System.Math.Max(numArmyUnitTypes, MIN_VISIBLE_SLOTS);
        for (int idx = 0; idx < numButtonSlots; ++idx)
        {
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(TroopToolButtonPrefab, Vector3.zero, Quaternion.identity);
            TroopToolButton button = go.GetComponent<TroopToolButton>();

            if (idx < numArmyUnitTypes)
            {
                UnitCount unitCount = counts[idx];

                // The portrait uses the highest-level definition's asset, whatever level the unit
                // is at.
                string assetId = UnitTemplateModel.Instance().GetTemplateByName(unitCount.UnitType).GetHighestLevelDefinition().UiAssetId;
                if (assetId == "0")
                {
                    assetId = "1";
                }

                // Every button starts disabled, with isEnabled false, until SetButtonsEnabled
                // runs. The selected backing is still applied, because Initialize sets the sprite
                // directly.
                button.Initialize(unitCount.UnitType, unitCount.Count, assetId, false, false, unitCount.UnitType == mSelectedTroopName);
                mNonEmptyButtonInstanceMap.Add(unitCount.UnitType, go);
            }
            else 
            {
                string assetId = string.Empty;
                button.Initialize(string.Empty, 0, assetId, true, false, false);
                mEmptyButtonInstanceList.Add(go);
            }

            // Linking each button's drag component to the scroll view lets a drag that starts on a
            // button scroll the bar.
            button.DragScrollView.scrollView = ScrollView;

            childList.Add(button.transform);
            go.transform.parent = ButtonGrid.transform;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);

            width += ButtonGrid.cellWidth;
        }

        // The container is as wide as the slots together, so 11 slots with a cell width of 100
        // give 1100.
        ScrollContainer.width = (int)width;
        ButtonGrid.Reposition();

        ScrollView.ResetPosition();
    }

    public void SetButtonsEnabled( bool enabled )
    {
        SetButtonsEnabled(enabled, null);
    }

    /// <summary>
    /// Names in ignoreList get the opposite state, so SetButtonsEnabled(true, ["Archer"]) enables
    /// every other button and disables Archer. Each SetEnabled also reports through the proxy.
    /// RefreshButtons then reapplies the counts, which disables any type now at zero.
    /// </summary>
    public void SetButtonsEnabled(bool enabled, List<string> ignoreList)
    {
        foreach (KeyValuePair<string, GameObject> kvp in mNonEmptyButtonInstanceMap)
        {
            GameObject go = kvp.Value;
            TroopToolButton button = go.GetComponent<TroopToolButton>();

            bool shouldDisable = false;
            if (ignoreList != null)
            {
                foreach (string troopName in ignoreList)
                {
                    if (button.TroopName == troopName)
                    {
                        shouldDisable = true;
                        break;
                    }
                }
            }

            button.SetEnabled(shouldDisable ? !enabled : enabled);
        }

        RefreshButtons();
    }

    void RefreshButtons()
    {
        foreach (KeyValuePair<string, UnitCount> kvp in mArmy.UnitCounts)
        {
            UpdateButton(kvp.Key, kvp.Value.Count, kvp.Key == mSelectedTroopName);
        }
    }

    public TroopToolButton GetButtonForTroop(string unitName)
    {
        foreach (KeyValuePair<string, GameObject> kvp in mNonEmptyButtonInstanceMap)
        {
            GameObject go = kvp.Value;
            TroopToolButton button = go.GetComponent<TroopToolButton>();

            // Only non-empty buttons are searched, so empty slots and unknown names give null.
            if (button.TroopName == unitName)
            {
                return button;
            }
        }

        return null;
    }

    void CleanUpButtons()
    {
        ButtonGrid.GetChildList().Clear();

        foreach (GameObject go in mNonEmptyButtonInstanceMap.Values)
        {
            // Object.Destroy takes effect at the end of the frame, so the old buttons still exist
            // until then.
            UnityEngine.Object.Destroy(go);
        }
        mNonEmptyButtonInstanceMap.Clear();

        foreach (GameObject go in mEmptyButtonInstanceList)
        {
            UnityEngine.Object.Destroy(go);
        }
        mEmptyButtonInstanceList.Clear();
    }

    void OnUiTroopToolButtonSelected( string selectedName )
    {
        if (mSelectedTroopName != selectedName)
        {
            // Both mSelectedTroopName and selectedName must be keys of mNonEmptyButtonInstanceMap,
            // since the indexer throws KeyNotFoundException for a missing key. That holds after an
            // empty army too, where mSelectedTroopName is string.Empty.
            TroopToolButton previousSelectedTroopTool = mNonEmptyButtonInstanceMap[mSelectedTroopName].GetComponent<TroopToolButton>();
            previousSelectedTroopTool.SetSelected(false);

            TroopToolButton selectedTroopTool = mNonEmptyButtonInstanceMap[selectedName].GetComponent<TroopToolButton>();
            selectedTroopTool.SetSelected(true);

            mSelectedTroopName = selectedName;
        }
    }

    void UpdateButton(string name, int count, bool isSelected)
    {
        GameObject go;

        // TryGetValue skips names without a button instead of throwing.
        if (mNonEmptyButtonInstanceMap.TryGetValue(name, out go))
        {
            TroopToolButton button = go.GetComponent<TroopToolButton>();
            button.SetSelected(isSelected);
            button.SetCount(count);
        }
    }
}
