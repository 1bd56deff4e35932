/*
 * Models the entries a store page can offer. A plain option has a display-name key, an asset id
 * and a resource cost; it is always visible and never shows a 'new' badge. The building option
 * gets its cost, asset and name from the building definition found by name and level. It decides
 * visibility, the 'new item' badge and free placement by asking the build rules about the current
 * world. The premium currency option only holds the fields of a real-money offer given to its
 * constructor.
 */
using UnityEngine;


public class PurchaseOption
{
    public string LocName { get; set; }
    public string AssetId { get; set; }
    public ResourceCount CostResourceCount { get; set; }
    
    public virtual bool IsVisible { get { return true; } }
    public virtual bool ShowNewItemNotification { get { return false; } }
}


public class PurchaseOptionBuilding : PurchaseOption
{
    /// <summary>
    /// Set once by the constructor and null when the template or level lookup fails; every getter
    /// below that reads it needs a successful lookup.
    /// </summary>
    private BuildingDefinition mDefinition;


    #region Public Properties
    
    
    public PurchaseOptionBuilding( string buildingName, int buildingLevel, bool isPremiumRewardBuilding, bool firstFree )
    {
        BuildingTemplate template = BuildingTemplateModel.Instance().GetTemplateByName( buildingName );
        if( template != null )
        {
            mDefinition = template.FindDefinitionByLevel( buildingLevel );
            if( mDefinition != null )
            {
                CostResourceCount = mDefinition.BuildCosts;
                AssetId = mDefinition.UiAssetId;
                LocName = mDefinition.LocName;
                // Writes the premium flag onto the definition object itself, and IsVisible and
                // IsFree read it back from there.
                mDefinition.IsPremiumRewardBuilding = isPremiumRewardBuilding;
            }
            else
            {
                DebugLog.Instance.LogError( DebugLog.Category.System, string.Format( "PurchaseOptionBuilding : Building {0} was not able to find the defintion for level {1}", buildingName, buildingLevel ) );
            }
        }
        else
        {
            DebugLog.Instance.LogError( DebugLog.Category.System, string.Format( "PurchaseOptionBuilding : Store asked for building template {0}, but none found.", buildingName ) );
        }

        // These flags are set even when the lookup failed, so they start as not viewed and limit
        // not raised.
        FirstFree = firstFree;
        HasViewed = false;
        HasLimitRaised = false;
    }
    
    
    public int PopulationSupport { get { return mDefinition.PopulationSupport; } }
    public string BuildingName { get { return mDefinition.Name; } }
    public int BuildingLevel { get { return mDefinition.Level; } }
    public BuildingDefinition Definition { get { return mDefinition; } }

    public override bool IsVisible
    {
        get
        {
            // Ordinary buildings are always listed; a premium reward building is listed only while
            // the build rules allow another one in the current world.
            bool isVisible = !Definition.IsPremiumRewardBuilding || BuildModeVariables.Instance().CanConstructBuilding( Definition, World.Instance );
            return isVisible;
        }
    }
    
    
    public override bool ShowNewItemNotification
    {
        get
        {
            BuildModeVariables.BuildingPrerequisite buildingPrerequisite = BuildModeVariables.Instance().GetBuildingPrerequisite( Definition, World.Instance );

            // Worked case: with 2 allowed and 1 built, the badge shows only if HasLimitRaised is
            // set; with 1 allowed and 0 built, it shows without it. Both cases also need the
            // option unseen and visible, and the store-notification script variable equal to 1.
            bool showNewItemNotification = !HasViewed && IsVisible &&
                                            // show notification if building can be built
                                            ( ( buildingPrerequisite.currentAllowedBuildings > 0 && buildingPrerequisite.currentBuildings == 0 ) ||
                                            // or if the building has had it's limit increased
                                            ( HasLimitRaised && buildingPrerequisite.currentAllowedBuildings > buildingPrerequisite.currentBuildings ) ) &&
                                            // and if notifications are enabled
                                            World.Instance.ScriptManager.GetScriptVariable( "UI_EnableStoreNotification" ) == 1;

            return showNewItemNotification;
        }
    }
    

    public bool IsFree
    {
        get
        {
            // Premium reward buildings are free whatever FirstFree says.
            if( mDefinition.IsPremiumRewardBuilding )
            {
                return true;
            }
            else if( FirstFree )
            {
                BuildModeVariables.BuildingPrerequisite buildingPrerequisite = BuildModeVariables.Instance().GetBuildingPrerequisite( Definition, World.Instance );
                // Free only for the first copy: 1 allowed and 0 built gives true, but once one
                // exists currentBuildings is 1 and the normal cost applies.
                return buildingPrerequisite.currentAllowedBuildings > 0 && buildingPrerequisite.currentBuildings == 0;
            }
            
            return false;
        }
    }


    #endregion


    #region Public Flags
    
    
    public bool FirstFree   { get; set; }   // if true this is the first time this is being allowed for free
    public bool HasViewed   { get; set; }   // if true user has seen the store page with this building to be displayed in store
    public bool HasLimitRaised { get; set; } // if true the building has had it's limit raised to show it in the store

    #endregion
}


public class PurchaseOptionPremiumCurrency : PurchaseOption
{
    #region Fields


    private string mOfferId;
    private int mAmount;
    private string mGooglePlayId;
    private string miOSId;

    #endregion


    #region Public Properties


    public PurchaseOptionPremiumCurrency( string offerId, string locName, string assetId, int amount, string googlePlayId, string iOSId )
    {
        // common store parameters
        mOfferId = offerId;
        LocName = locName;
        AssetId = assetId;

        // premium currency parameters
        mAmount = amount;
        mGooglePlayId = googlePlayId;
        miOSId = iOSId;
    }


    public string OfferId { get { return mOfferId; } }
    public int Amount { get { return mAmount; } }
    /// <summary>
    /// Returns the Google Play product id, which the store screen checks against the purchase
    /// catalog before showing the offer.
    /// </summary>
    public string FirstPartyStoreId { get { return mGooglePlayId; } }
    
    
    #endregion
}
