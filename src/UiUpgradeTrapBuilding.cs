/*
 * Fills the upgrade and info popup for trap buildings. Its unlock row is built like the town hall
 * one, but the unlocks are looked up by the next level together with the next building's name. The
 * stat bars come from the base PopulateUpgradeInfo, and only the description label is added here,
 * on the info screen. Unlock items live in mUnlockItemCache; Hide destroys them and the portrait
 * calls toggle them, only while the unlock container is active.
 */
using UnityEngine;
using System.Collections.Generic;

public class UiUpgradeTrapBuilding : UiUpgradeBuildingBase
{
    // must match Inspector for each prefab instance
    private const float UNLOCK_ITEM_WIDTH = 240f;
    private const float UNLOCK_ITEM_GAP = 10f;
    /// <summary>
    /// Item pitch is 240 + 10 = 250 units, and the first item starts at x = 120.
    /// </summary>
    private const float UNLOCK_ITEM_WIDTH_WITH_GAP = UNLOCK_ITEM_WIDTH + UNLOCK_ITEM_GAP;
    private const float UNLOCK_ITEM_LEFT_OFFSET = 120f;
    
    public UILabel UnlockInfoTitleLabel;
    public UIScrollView ScrollView;
    public UIPanel ScrollViewPanel;
    public UIWidget ScrollViewWidget;
    public GameObject UnlockInfoContainer;
    public GameObject UnlockItemPrefab;
    /// <summary>
    /// Null until the first upgrade-screen Show builds it.
    /// </summary>
    private List<GameObject> mUnlockItemCache;
    
    public override void  Show (BuildingBase building, bool isDisplayingInfoScreen)
    {
        // populates mCurrBuildingDef, mNextBuildingDef, mMaxBuildingDef
        base.Show(building, isDisplayingInfoScreen);
        
       // Info mode builds no unlock items and leaves the container inactive, so Hide skips
       // cleanup.
       if (mIsDisplayingInfoScreen)
        {
            UnlockInfoContainer.SetActive(false);
        }
        else
        {           
            UnlockInfoTitleLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_UNLOCK_INFO_TITLE", mNextBuildingDef.Level.ToString());
            UnlockInfoContainer.SetActive(true);
            
            // Built before ResetPosition so the scroll view resets against the resized widget.
            PopulateUnlockItems();
            
            ScrollView.ResetPosition();
        }
        
        PopulateUpgradeInfo();
        
        gameObject.SetActive(true);
        PropertyGrid.Reposition();
    }
    
    protected override void PopulateUpgradeInfo()
    {    
        // The base bars are added first, so the description lands after them in the grid.
        base.PopulateUpgradeInfo();
        
        List<Transform> bars = PropertyGrid.GetChildList();
        
         // recalculate grid positioning
        if (mIsDisplayingInfoScreen)
        {
            bars.Add(DescriptionLabel.transform);
            DescriptionLabel.transform.parent = PropertyGrid.transform;
            DescriptionLabel.transform.localScale = Vector3.one;
        }
        
        PropertyGrid.Reposition();
    }
    
    public override void Hide()
    {
        base.Hide();
        
        // activeSelf reads the container's own flag, so cleanup still runs after base.Hide has
        // deactivated a parent.
        if (UnlockInfoContainer.activeSelf)
        {
            CleanUpUnlockItems();
        }
    }
    
    public override void ShowPortraits()
    {        
        // SCENE_GAME & SCENE_GAME_AR
        base.ShowPortraits();
        
        // SCENE_GAME_AR
        if (UnlockInfoContainer.activeSelf)
        {
            // Re-enables every cached item, including any item whose template was missing.
            foreach(GameObject itemInCache in mUnlockItemCache)
            {
                itemInCache.gameObject.SetActive(true);
            }
        }
    }
    
    public override void HidePortraits()
    {        
        // SCENE_GAME & SCENE_GAME_AR
        base.HidePortraits();
        
        // SCENE_GAME_AR
        if (UnlockInfoContainer.activeSelf)
        {
            foreach(GameObject itemInCache in mUnlockItemCache)
            {
                // Disables the cached items without destroying them.
                itemInCache.gameObject.SetActive(false);
            }
        }
    }
    
    
    private void PopulateUnlockItems()
    {
        BuildModeVariables buildingSettings = BuildModeVariables.Instance();
        
        if(mUnlockItemCache == null)
            mUnlockItemCache = new List<GameObject>();
        
        // The lookup uses both the next level and the next building's name, so different gating
        // buildings can unlock different sets.
        Dictionary<string, int> unlockList = buildingSettings.GetUnlockedBuildingsAtGatingBuildingLevel(mNextBuildingDef.Level, mNextBuildingDef.Name);
        
        int itemsDisplayed = 0;
        foreach(string key in unlockList.Keys)
        {
            // Created at the origin, then parented and placed at x = 120 + n * 250 in the widget's
            // local space.
            GameObject unlockItem = (GameObject)GameObject.Instantiate(UnlockItemPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            unlockItem.transform.parent = ScrollViewWidget.transform;
            unlockItem.transform.localScale = new Vector3(1, 1, 1);
            unlockItem.transform.localPosition = new Vector3
                (UNLOCK_ITEM_LEFT_OFFSET + (itemsDisplayed * UNLOCK_ITEM_WIDTH_WITH_GAP), 0);
            
            // Cached before the template check, so skipped items are still destroyed later but do
            // not advance itemsDisplayed.
            mUnlockItemCache.Add(unlockItem);
            UiUnlockItem ui = unlockItem.GetComponent<UiUnlockItem>();

            BuildingTemplate template = BuildingTemplateModel.Instance().GetTemplateByName(key);
            if(template == null)
                continue;
        
            // was block created at exactly requirement level?
            BuildingDefinition buildingDef = template.FindDefinitionByLevel(1);
            // An item is marked "NEW" when its minimum gating level for this building is at or
            // above the next level. Otherwise the label shows the count from unlockList.
            if(buildingSettings.GetMinGatingLevel(key, mNextBuildingDef.Name) >= mNextBuildingDef.Level)
            {
                // "NEW"
                ui.Initialize(buildingDef, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_NEW"), ScrollView);
            }
            else
            {
                // "x MORE"
                ui.Initialize(buildingDef, LocalizationUtil.LocPrint("TXT_ADDITIVE_VALUE", unlockList[key].ToString()), ScrollView);
            }
                
            ++itemsDisplayed;
            unlockItem.SetActive(true);
        }
        
        // resize scrollable area
        int totalWidth = (int)((itemsDisplayed * UNLOCK_ITEM_WIDTH) + 
                     ((itemsDisplayed-1) * UNLOCK_ITEM_GAP) + UNLOCK_ITEM_LEFT_OFFSET);      
        // Width is n * 240 + (n - 1) * 10 + 120. Two items give 480 + 10 + 120 = 610, with the
        // collider centred at 305.
        BoxCollider collider = ScrollViewWidget.GetComponent<BoxCollider>();
        collider.size = new Vector3(totalWidth, collider.size.y);
        collider.center = new Vector3(totalWidth/2, collider.center.y);
        
        ScrollViewWidget.width = totalWidth;
    }
    
    private void CleanUpUnlockItems()
    {
        // Destroys the cached items and empties the list for the next Show.
        foreach(GameObject itemInCache in mUnlockItemCache)
        {
            Destroy(itemInCache);
        }
        mUnlockItemCache.Clear();
    }
}
