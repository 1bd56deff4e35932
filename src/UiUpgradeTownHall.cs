/*
 * Fills the town hall upgrade and info popup. Before base.Show it works out whether objectives
 * gate the upgrade. After base.Show, on the upgrade screen, it fills the population and objective
 * requirement rows and builds a horizontal scrolling row of items unlocked at the next level. On
 * every screen it adds an HP bar to the property grid. Unlock items are created on each
 * upgrade-screen Show and kept in mUnlockItemCache. Hide destroys them, and the portrait calls
 * toggle them, only while the unlock container is active. HasMetAllRequirements reads the flags
 * that Show computed, so Show must run first.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class UiUpgradeTownHall : UiUpgradeBuildingBase
{    
    // must match Inspector for each prefab instance
    private const float UNLOCK_ITEM_WIDTH = 240f;
    /// <summary>
    /// Each item starts 240 + 10 = 250 units after the previous one.
    /// </summary>
    private const float UNLOCK_ITEM_GAP = 10f;
    private const float UNLOCK_ITEM_WIDTH_WITH_GAP = UNLOCK_ITEM_WIDTH + UNLOCK_ITEM_GAP;
    /// <summary>
    /// X of the first unlock item. The second sits at 120 + 250 = 370.
    /// </summary>
    private const float UNLOCK_ITEM_LEFT_OFFSET = 120f;

    // asset ids
    private const string ASSET_ID_CHECKMARK =   "icon_check_mark";
    /// <summary>
    /// Both ids go to UISpriteManager.FindSprite to mark a requirement row as met or not met.
    /// </summary>
    private const string ASSET_ID_XMARK =       "icon_x_mark";

    public UILabel UnlockInfoTitleLabel;
    public UILabel PopReqLabel;
    public UI2DSprite PopReqCheckmark;
    public UILabel ObjectiveReqLabel;
    public UI2DSprite ObjectiveReqCheckmark;
    public UI2DSprite ObjectiveReqIcon;
    public UIScrollView ScrollView;
    public UIPanel ScrollViewPanel;
    public UIWidget ScrollViewWidget;
    public GameObject TownHallReqInfoContainer;
    public GameObject UnlockInfoContainer;
    public GameObject UnlockItemPrefab;
    
    /// <summary>
    /// Created lazily by PopulateUnlockItems and emptied by CleanUpUnlockItems. It stays null until
    /// an upgrade screen has been shown, and the portrait methods iterate it only when the unlock
    /// container is active.
    /// </summary>
    private List<GameObject> mUnlockItemCache;

    // requirements other than population
    private bool mRequiresObjectives = false;
    /// <summary>
    /// Both flags are recomputed only on an upgrade-screen Show. On the info screen they keep their
    /// earlier values, and HasMetAllRequirements still reads them.
    /// </summary>
    private bool mHasRequiredObjectives = false;

    public override void  Show (BuildingBase building, bool isDisplayingInfoScreen)
    {        
        // base.Show has not yet set mIsDisplayingInfoScreen, so this branch reads the requested
        // mode from the parameter.
        if (!isDisplayingInfoScreen)
        {
            // check objective requirements
            mRequiresObjectives = true;
            // Starts out true; any counted incomplete objective below sets it to false.
            mHasRequiredObjectives = true;
            if(building.EntityDefinition.Level > 3)
            {
                // don't require any objectives at Townhall 4
                mRequiresObjectives = false;
            }
            else
            {
                // Checks every objective. A single incomplete objective whose key lacks
                // "UpgradeTownHall" fails the requirement. If the only incomplete objective is a
                // town hall upgrade objective, the flag stays true.
                ObjectiveManager objMgr = World.GetInstance().ObjectiveManager;
                foreach(Objective obj in objMgr.ObjectiveList)
                {
                    if(!obj.IsCurrentLevelComplete)
                    {
                        // HQ objectives do not count towards unlock criteria
                        if(!obj.Key.Contains("UpgradeTownHall"))
                        {
                            mHasRequiredObjectives = false;
                        }
                    }
                }                       
            }
        }        
            
        // populates mCurrBuildingDef, mNextBuildingDef, mMaxBuildingDef
        base.Show(building, isDisplayingInfoScreen);
        
            
        // From here on the mode comes from the field that base.Show has just set.
        if (!mIsDisplayingInfoScreen)
        {                      
            // populate unlock items
            UnlockInfoTitleLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_UNLOCK_INFO_TITLE", mNextBuildingDef.Level.ToString());
            UnlockInfoContainer.SetActive(true);
            
            // populate pop requirement
            PopReqLabel.text = LocalizationUtil.LocPrint("TXT_POPUP_TOWNHALL_UPGRADE_REQUIRED_POP", mNextBuildingDef.MinPopulation.ToString());
            // mHasMinPop comes from the base class. True gives the sufficient colour and a
            // checkmark; false gives the insufficient colour and the X mark.
            if(mHasMinPop)
            {
                PopReqLabel.color = UiUpgradeBuildingBase.COLOUR_TEXT_SUFFICIENT_RESOURCE;
                PopReqCheckmark.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ID_CHECKMARK);
            }
            else
            {
                PopReqLabel.color = UiUpgradeBuildingBase.COLOUR_TEXT_INSUFFICIENT_RESOURCE;
                PopReqCheckmark.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ID_XMARK);
            }      
            
            // populate objectives requirement
            ObjectiveReqCheckmark.gameObject.SetActive(mRequiresObjectives);
            // The label, checkmark and icon are hidden together when no objectives are required,
            // for example at level 4 and above.
            ObjectiveReqLabel.gameObject.SetActive(mRequiresObjectives);
            ObjectiveReqIcon.gameObject.SetActive(mRequiresObjectives);
            if(mRequiresObjectives)
            {
                ObjectiveReqLabel.text = LocalizationUtil.LocPrint("TXT_UPGRADE_OBJECTIVES_REQUIRED");
                // Same colour and sprite rule as the population row, driven by the result of the
                // objective scan in Show.
                if(mHasRequiredObjectives)
                {
                    ObjectiveReqLabel.color = UiUpgradeBuildingBase.COLOUR_TEXT_SUFFICIENT_RESOURCE;
                    ObjectiveReqCheckmark.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ID_CHECKMARK);
                }
                else
                {
                    ObjectiveReqLabel.color = UiUpgradeBuildingBase.COLOUR_TEXT_INSUFFICIENT_RESOURCE;
                    ObjectiveReqCheckmark.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_ID_XMARK);
                }
            }
            
            // show container
            TownHallReqInfoContainer.SetActive(true);
            
            // Items are built and the widget is resized before ResetPosition, so the scroll view
            // resets against the new width.
            PopulateUnlockItems();
            
            ScrollView.ResetPosition();
            UnlockInfoContainer.SetActive(true);
        }
        else
        {
            // No unlock items are built in info mode. With the container inactive, Hide then skips
            // cleanup.
            UnlockInfoContainer.SetActive(false); 
            TownHallReqInfoContainer.SetActive(false); 
            UnlockInfoContainer.SetActive(false);
        }
        
        // The property bars are filled after the containers are set, and the grid is repositioned
        // once the popup is active.
        PopulateUpgradeInfo();
        
        gameObject.SetActive(true);
        PropertyGrid.Reposition();
    }
    
    public override void  Hide ()
    {
        // activeSelf reads the container's own flag, so it still reports true after base.Hide has
        // deactivated a parent. That lets the cached items be destroyed.
        base.Hide ();
        
        if (UnlockInfoContainer.activeSelf)
        {
            CleanUpUnlockItems();
        }
    }
    
    /// <summary>
    /// Claimable objectives are claimed only when the base upgrade succeeds; the base result is
    /// returned unchanged.
    /// </summary>
    protected override bool TryToUpgradeBuilding ()
    {
        bool success = base.TryToUpgradeBuilding ();
        
        if (success)
        {
            World.GetInstance().ObjectiveManager.ClaimAllClaimableObjectives();
        }
        
        return success;
    }
    
    public override void ShowPortraits()
    {        
        // SCENE_GAME & SCENE_GAME_AR
        base.ShowPortraits();
        
        // SCENE_GAME_AR
        if (UnlockInfoContainer.activeSelf)
        {
            // Re-enables every cached unlock item along with the base portraits.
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
                // Disables the cached items but keeps them; only Hide destroys them.
                itemInCache.gameObject.SetActive(false);
            }
        }
    }
    
    protected override bool HasMetAllRequirements ()
    {
        // When objectives are not required, only the base checks count. Otherwise, for example
        // with a level 2 town hall and one incomplete non-town-hall objective, the result is
        // false.
        return base.HasMetAllRequirements() && (!mRequiresObjectives || mHasRequiredObjectives);
    }
    
    protected override void PopulateUpgradeInfo()
    {    
        // Created lazily; the base class owns the use of this list.
        if(mPropertyBarList == null)
           mPropertyBarList = new List<GameObject>();
        
        List<Transform> bars = PropertyGrid.GetChildList();
        
        if (!mIsDisplayingInfoScreen) 
        {
            // lvl1Hp holds the current level's value, not level 1's. Each value is a tuning
            // variable named "Failure Zombie Count Level" plus the level, for example "Failure
            // Zombie Count Level2", and defaults to 0 when missing.
            int lvl1Hp = TuningVariables.Instance().GetVariableAsInt(
                        "Failure Zombie Count Level" + mCurrBuildingDef.Level.ToString(), 0);
            int nextHp = TuningVariables.Instance().GetVariableAsInt(
                        "Failure Zombie Count Level" + mNextBuildingDef.Level.ToString(), 0);	
            int maxHp = TuningVariables.Instance().GetVariableAsInt(
                        "Failure Zombie Count Level" + mMaxBuildingDef.Level.ToString(), 0);			
            
            PopulatePropertyBar(bars, LocalizationUtil.LocPrint("TXT_STAT_HP_ABBREVIATED"), lvl1Hp, nextHp,
                                                         maxHp, "ui_icon_shield", false, 124);
        } 
        else 
        {            
            int currentHp = TuningVariables.Instance().GetVariableAsInt(
                        "Failure Zombie Count Level" + mCurrBuildingDef.Level.ToString(), 0);  
            // The info screen passes -1 as the next value, as every info-screen bar here does, and
            // uses the current value as the maximum too.
            PopulatePropertyBar (bars, LocalizationUtil.LocPrint ("TXT_STAT_HP_ABBREVIATED"), currentHp, -1,
                                                         currentHp, "ui_icon_shield", true, 124);

            // recalculate grid positioning
            bars.Add(DescriptionLabel.transform);
            // Reparenting puts the description under the grid, so Reposition lays it out after the
            // HP bar.
            DescriptionLabel.transform.parent = PropertyGrid.transform;
            DescriptionLabel.transform.localScale = Vector3.one;
        }        
        PropertyGrid.Reposition();
    }
    
    
    private void PopulateUnlockItems()
    {
        BuildModeVariables buildingSettings = BuildModeVariables.Instance();
        
        if(mUnlockItemCache == null)
            mUnlockItemCache = new List<GameObject>();
        
        // Maps each building name unlocked at the next level to a count, which is used for the "x
        // MORE" text.
        Dictionary<string, int> unlockList = buildingSettings.GetUnlockedBuildingsAtBunkerLevel(mNextBuildingDef.Level);
        
        int itemsDisplayed = 0;
        foreach(string key in unlockList.Keys)
        {
            // The item is created at the origin and then parented. Local scale and position are
            // set after parenting so they are relative to the scroll widget.
            GameObject unlockItem = (GameObject)GameObject.Instantiate(UnlockItemPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            unlockItem.transform.parent = ScrollViewWidget.transform;
            unlockItem.transform.localScale = new Vector3(1, 1, 1);
            // x = 120 + n * 250, so the third shown item (n = 2) sits at 620.
            unlockItem.transform.localPosition = new Vector3
                (UNLOCK_ITEM_LEFT_OFFSET + (itemsDisplayed * UNLOCK_ITEM_WIDTH_WITH_GAP), 0);
            
            // The item joins the cache before the template check, so CleanUpUnlockItems also
            // destroys skipped items. A skipped item does not advance itemsDisplayed.
            mUnlockItemCache.Add(unlockItem);
            UiUnlockItem ui = unlockItem.GetComponent<UiUnlockItem>();

            BuildingTemplate template = BuildingTemplateModel.Instance().GetTemplateByName(key);
            if(template == null)
                continue;
            
            // The level 1 definition supplies the item's display data and the minimum bunker level
            // lookup.
            BuildingDefinition buildingDef = template.FindDefinitionByLevel(1);
    
            // was block created at exactly requirement level?
            if(buildingSettings.GetMinBunkerLevel(buildingDef) >= mNextBuildingDef.Level)
            {
                // "NEW"
                ui.Initialize(buildingDef, LocalizationUtil.LocPrint("TXT_POPUP_BUILDING_UPGRADE_NEW"), ScrollView);
            }
            else
            {
                // "x MORE"
                ui.Initialize(buildingDef, LocalizationUtil.LocPrint("TXT_ADDITIVE_VALUE", unlockList[key].ToString()), ScrollView);
            }
                
            // Only items that get a template count toward the x position and the scroll width.
            ++itemsDisplayed;
            unlockItem.SetActive(true);
        }
        
        // resize scrollable area
        int totalWidth = (int)((itemsDisplayed * UNLOCK_ITEM_WIDTH) + 
                     ((itemsDisplayed-1) * UNLOCK_ITEM_GAP) + UNLOCK_ITEM_LEFT_OFFSET);      
        // Width is n * 240 + (n - 1) * 10 + 120. Three items give 720 + 20 + 120 = 860, and the
        // collider centre becomes 430 by integer division.
        BoxCollider collider = ScrollViewWidget.GetComponent<BoxCollider>();
        collider.size = new Vector3(totalWidth, collider.size.y);
        collider.center = new Vector3(totalWidth/2, collider.center.y);
        
        // Matching the widget width to the collider width keeps the drag area and the visible
        // content aligned.
        ScrollViewWidget.width = totalWidth;
    }
    
    private void CleanUpUnlockItems()
    {
        // Destroys every cached item and clears the list, so the next Show starts with an empty
        // row.
        foreach(GameObject itemInCache in mUnlockItemCache)
        {
            Destroy(itemInCache);
        }
        mUnlockItemCache.Clear();
    }
    
}
