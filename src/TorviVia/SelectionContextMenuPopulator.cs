/*
 * Chooses which context-menu buttons to show for a selected entity and returns them in display
 * order. Buttons come from the supplied pool. For buildings, the choice depends on construction
 * state, stacking, stock level and building kind; gates get none, and every other entity gets only
 * the info button. Each chosen button can optionally be initialized with the entity and have its
 * GameObject activated. Passing false for both flags returns just the list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorviVia
{
  public class SelectionContextMenuPopulator
  {
    
    #region "public"
    /// <summary>
    /// Capacity 5 is only a starting hint; a building can collect more buttons than that, and the
    /// List grows as needed.
    /// </summary>
    public virtual List<SelectionContextMenuButtonBase> Initialize(World world, EntityBase entity, SelectBuilding selectBuilding, SelectionContextMenuButtonPool buttonPool,
                                                                   bool shouldSetActive = true, bool shouldInitialize = true)
    {
      List<SelectionContextMenuButtonBase> buttons = new List<SelectionContextMenuButtonBase>(5);


      #region "BUILDINGS"
      // The cast throws InvalidCastException if an entity matching these flags is not a
      // BuildingBase.
      if (entity.IsOfType(EntityType.Building | EntityType.Wall | EntityType.Barricade))
      {
        BuildingBase building = (BuildingBase)entity;
        
        // info button
        if (entity.EntityState.ConstructionState != ConstructionState.State_Placement)
        {
          // Info and boost appear in every state except placement, and boost also requires
          // Boostable.
          GameObject infoButton = buttonPool.InfoButton;
          if (shouldInitialize)
          {
            infoButton.GetComponent<ScmInfoButton>().Initialize(entity); // info button 
          }
          buttons.Add(infoButton.GetComponent<SelectionContextMenuButtonBase>());   
          
          // Boost
          if (building.Boostable)
          {
            GameObject boostButton = buttonPool.BoostButton;
            if (shouldInitialize)
            {
              boostButton.GetComponent<ScmBoostButton>().Initialize(building);
            }
            buttons.Add(boostButton.GetComponent<SelectionContextMenuButtonBase>());   
          }
        }
        
        
        // only display if construction is complete
        if (!building.IsUnderNewConstruction)
        {
          // barracks
          if (building is Barracks)
          {
            // Train and research depend on IsUnderNewConstruction rather than ConstructionState,
            // so they are decided separately from the completion check below.
            GameObject trainButton = buttonPool.TrainButton;
            if (shouldInitialize)
            {
              trainButton.GetComponent<ScmTrainButton>().Initialize(building);
            }
            buttons.Add(trainButton.GetComponent<SelectionContextMenuButtonBase>());   
          }
          // research lab
          if (building is ResearchBuilding)
          {
            GameObject researchButton = buttonPool.ResearchButton;
            if (shouldInitialize)
            {
              researchButton.GetComponent<ScmResearchButton>().Initialize(building);
            }
            buttons.Add(researchButton.GetComponent<SelectionContextMenuButtonBase>());   
          }
        }
        
        
        // only display if construction is complete
        if (entity.EntityState.ConstructionState == ConstructionState.State_Complete)
        {
          // upgrade
          if (building.EntityDefinition.UserBuildable && building.GetUpgradeable())
          {
            // Upgrade needs a complete building whose definition has UserBuildable set and which
            // reports GetUpgradeable.
            GameObject upgradeButton = buttonPool.UpgradeButton;
            if (shouldInitialize)
            {
              upgradeButton.GetComponent<ScmUpgradeButton>().Initialize(building);
            }
            buttons.Add(upgradeButton.GetComponent<SelectionContextMenuButtonBase>());   
          }
          
            // restock
          bool displayRestockButton = !building.EntityState.IsStocked && building.EntityDefinition.IsStockable && building.EntityState.ConstructionState == ConstructionState.State_Complete;
          // Restock shows only for a stockable, complete building that is not yet stocked.
          if (displayRestockButton)
          {
            GameObject restockButton = buttonPool.RestockButton;
            if (shouldInitialize)
            {
              restockButton.GetComponent<ScmRestockButton>().Initialize(building);
            }
            buttons.Add(restockButton.GetComponent<SelectionContextMenuButtonBase>());   
          }

          // restock all
          List<BuildingBase> restockableBuildings = world.BuildingList.FindRestockableBuildings();
          // Because && binds tighter than ||, there are two cases. If this building needs
          // restocking, a list count of 1 hides restock-all and a count of 2 shows it. If it is
          // stockable but already stocked, any non-empty list shows it. A non-stockable building
          // never gets it.
          bool displayRestockAll = displayRestockButton && restockableBuildings.Count > 1 || // display if restock and there are other restockable buildings 
                                   !displayRestockButton && restockableBuildings.Count > 0 && building.EntityDefinition.IsStockable; // building is already stocked, display if there are buildings to restock 
          if (displayRestockAll)
          {
            GameObject restockAll = buttonPool.RestockAllButton;
            if (shouldInitialize)
            {
              // The same list that decided visibility is passed in, so the label total covers
              // exactly those buildings.
              restockAll.GetComponent<ScmRestockAllButton>().Initialize(restockableBuildings);
            }
            buttons.Add(restockAll.GetComponent<SelectionContextMenuButtonBase>());   
          }
        }
              // construction in progress
        else if (building.EntityState.ConstructionState == ConstructionState.State_InProgress)
        {
          // finish construction
          GameObject finishConstructionButton = buttonPool.FinishConstructionButton;
          // Finish appears only while construction is in progress.
          if (shouldInitialize)
          {
            finishConstructionButton.GetComponent<ScmFinishButton>().Initialize(building);
          }
          buttons.Add(finishConstructionButton.GetComponent<SelectionContextMenuButtonBase>());   
          
          // Cancel is limited to builds where Debug.isDebugBuild is true, such as development
          // builds and the editor.
          if (Debug.isDebugBuild)
          {
            GameObject cancelConstructionButton = buttonPool.CancelConstructionButton;
            if (shouldInitialize)
            {
              cancelConstructionButton.GetComponent<ScmCancelButton>().Initialize(building);
            }
            buttons.Add(cancelConstructionButton.GetComponent<SelectionContextMenuButtonBase>());   
          }
        }

        
        // Stack navigation is offered outside placement. Unstack appears when the building sits on
        // something other than the world's bunker. The switch-up button appears when a top exists
        // whose definition name is not exactly SniperChair.
        if (entity.EntityState.ConstructionState != ConstructionState.State_Placement)
        {
          // unstack
          if (building.StackBase != null && building.StackBase != World.Instance.Bunker)
          {
            GameObject unstackButton = buttonPool.UnstackButton;
            if (shouldInitialize)
            {
              unstackButton.GetComponent<ScmUnstackButton>().Initialize(building, selectBuilding);
            }
            buttons.Add(unstackButton.GetComponent<SelectionContextMenuButtonBase>());   
          }
          
          // stack go to stack
          if (building.StackTop != null && building.StackTop.EntityDefinition.Name != "SniperChair")
          {
            GameObject switchToBuildingButton = buttonPool.SwitchToStackedBuildingButton;
            if (shouldInitialize)
            {
              switchToBuildingButton.GetComponent<ScmSwitchToStackedBuildingButton>().Initialize(building, selectBuilding);
            }
            buttons.Add(switchToBuildingButton.GetComponent<SelectionContextMenuButtonBase>()); 
          }

        }

      }
      #endregion
      
      #region "GATES"
      else if (entity.IsOfType(EntityType.Gate))
      {
        // no buttons
      }
      #endregion
      
      #region "DECORATION/7 DWALVES"
      else
      {
        // No type or state checks apply here: decorations and any other non-building, non-gate
        // entity get the info button alone.
        GameObject infoButton = buttonPool.InfoButton;
        if (shouldInitialize)
        {
          infoButton.GetComponent<ScmInfoButton>().Initialize(entity); // info button
        }
        buttons.Add(infoButton.GetComponent<SelectionContextMenuButtonBase>());   
      }
      #endregion
      
      
      if (shouldSetActive)
      {  
        // now enable all the game objects so they refresh themselves next frame
        foreach (SelectionContextMenuButtonBase button in buttons)
        {
          // Activation lets Unity call Start on each button's first activation, where several
          // buttons look up UINavigator, before their first Update.
          button.gameObject.SetActive(true);
        }
      }
      
      // List order is insertion order: info, boost, train, research, upgrade, restock and
      // restock-all (or finish and cancel), then unstack and switch to stacked building.
      return buttons;
    }

    /// <summary>
    /// Empty virtual hook; this class holds no state of its own to release.
    /// </summary>
    public virtual void Dispose() {}
    #endregion
  }
}
