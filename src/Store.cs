using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class Store : UiScreenBase
{
    #region Constants


    /// <summary>
    /// This is public because other classes open the store directly on the premium currency page.
    /// </summary>
    public const string  CATEGORY_ID_PC      = "PC";
    private const string CATEGORY_ID_RESOURCE = "RES";
    private const string CATEGORY_ID_SUPPORT  = "POP";
    private const string CATEGORY_ID_ARMY     = "ARMY";
    private const string CATEGORY_ID_DEFENSE  = "DEF";
    private const string CATEGORY_ID_DECORATIONS = "DECO";


    public float CATEGORY_BUTTON_WIDTH = 670;
    public float CATEGORY_BUTTON_GAP = 30;
    public float PURCHASE_BUTTON_WIDTH = 564;
    public float PURCHASE_BUTTON_GAP = 30;
    public int SCROLLVIEW_WIDTH_DELTA = 48;


    #endregion


    #region Enums


    public enum StorePage
    {
        PAGE_HOME,
        PAGE_PC,
        PAGE_RES,
    }


    #endregion


    #region Fields


    public StorePCTransactionManager StorePCTransactionManager;
    public UiNavigator               Navigator;

    public UI2DSprite   Backing;
    public UI2DSprite   BackButton;
    public UILabel      TitleLabel;
    public UIScrollView ScrollView;
    public UIPanel      ScrollViewPanel;
    public UIWidget     ScrollViewWidget;
    public GameObject   ButtonContainer;

    public GameObject[] CategoryButtonPool;
    public GameObject   CategoryButtonPrefab;

    public GameObject[] BuildingButtonPool;
    public GameObject   BuildingButtonPrefab;
            
    public GameObject[] PcButtonPool;
    public GameObject   PcButtonPrefab;

    public UIGrid CategoryButtonGridTop;
    public UIGrid CategoryButtonGridBottom;
    public UiTimeDelayedActionManager TimeDelayedActionManager;

    public TweenAlpha AlphaTween;
    public TweenPosition ScrollViewPositionTween;

    private bool mIsShowingStoreHome = true;

    private List<StoreCategory> mCategories;
    private int mCategoryIndex;

    public bool IsShowingStoreHome { get { return mIsShowingStoreHome; } }

    /// <summary>
    /// Page refreshes wait this many Update calls after Show, which gives sprites time to update
    /// before the buttons are laid out.
    /// </summary>
    private static int mInitialRefreshFrameDelay = 2;
    private bool mShouldRefreshPage;
    private int mRefreshFrameCounter = 0;

    private AddBuilding mAddBuildingScript;
    private UiScaleController mScaleController;

    private List<GameObject> mCategoryButtonCache;
    private List<GameObject> mBuildingButtonCache;
    private List<GameObject> mPcButtonCache;

    /// <summary>
    /// Cached in OnEnable from the two public fields. If those fields are changed at runtime, the
    /// cache keeps the old sum until the component is enabled again.
    /// </summary>
    float PURCHASE_BUTTON_WIDTHWITHGAP;


    private ResourceManager mResourceManager;
    

    private UiEventProxy mEventProxy;


    #endregion


    #region Overrides & Event Methods


    public void Start()
    {
        World.Instance.BuildingList.BuildingUpgraded += OnBuildingUpgraded;
    }
    
    
    /// <summary>
    /// Upgrading a gating building can unlock other buildings. For each unlocked building, the
    /// persistent flags are reset so the next store visit shows it as new with a raised limit.
    /// </summary>
    public void OnBuildingUpgraded( BuildingList buildingList, BuildingBase upgradedBuilding )
    {
        // Check to see if upgrading this building has unlocked new building at this level.
        Dictionary<string, int> newlyUnlockedBuildings = BuildModeVariables.Instance().GetUnlockedBuildingsAtGatingBuildingLevel( upgradedBuilding.Level, upgradedBuilding.EntityDefinition.Name );

        if( newlyUnlockedBuildings != null )
        {
            foreach( string buildingName in newlyUnlockedBuildings.Keys )
            {
                // Remove spaces because this string will be used as a script variable
                string key = buildingName.Replace( " ", string.Empty );

                // The key must match the one UpdateNewItemNotificationIcons writes: the building
                // name with spaces removed.
                World.Instance.ScriptManager.SetPersistentScriptVariable( "Store_Viewed_" + key, 0 );
                World.Instance.ScriptManager.SetPersistentScriptVariable( "Store_LimitRaised_" + key, 1 );
            }            

            // The updated persistent variables are pushed into the store definitions so the option
            // flags reflect them on the next refresh.
            StoreDefinitionsModel.Instance().UpdateScriptVariables( World.Instance.ScriptManager.ScriptPersistentVariables );
            
            // The store page must be refreshed
            mShouldRefreshPage = true;
        }
    }


    /// <summary>
    /// Called when the component is enabled.
    /// </summary>
    public void OnEnable()
    {
        // init cached values
        PURCHASE_BUTTON_WIDTHWITHGAP = PURCHASE_BUTTON_WIDTH + PURCHASE_BUTTON_GAP;
        
        // init button caches
        InitButtonCaches();
        
        // store the add building window
		GameObject addBuildingWindow = GameObject.Find( "AddBuildingDialog" );
		if( addBuildingWindow != null )
		{
			mAddBuildingScript = addBuildingWindow.GetComponent< AddBuilding >();
		}
       
        // handle edge widths
        AdjustScrollViewSizeToScreenSize();

        // This must be set before any purchase or page build, because HandlePurchaseBuilding and
        // the building buttons both use it.
        mResourceManager = World.GetInstance().ResourceManager;
        
        // set title text
        TitleLabel.text = Localization.Get("TXT_BTN_STORE_OPEN");

        // initialize the PC Transaction Manager
        StorePCTransactionManager.Initialize( this );
    }
    
    
    private void OnPremiumCurrencyModifierChanged()
    {
        if( IsShowingCategory( CATEGORY_ID_PC ) )
        {
            mShouldRefreshPage = true;
        }
    }
    

    private void OnPCTransactionSucceeded()
    {
    }


    private void OnPCTransactionFailed()
    {
    }


    /// <summary>
    /// Delays a number of frames before refreshing the page.
    /// </summary>
    public void Update()
    {
        if( mShouldRefreshPage )
        {
            // ShowCategory and other triggers set the flag without resetting the counter. When the
            // counter is already at or below zero, the refresh happens on the very next Update.
            mRefreshFrameCounter--;
            if( mRefreshFrameCounter <= 0 )
            {
                mShouldRefreshPage = false;
                
                DebugLog.Instance.Log( DebugLog.Category.System, string.Format( "Store.Update() : Refreshing Page after {0} frame delay", mInitialRefreshFrameDelay ) );
                RefreshPage();
            }
        }
    }


	/// <summary>
	/// Opens the Store menu on the given page.
	/// </summary>
	public void Show( StorePage initialPage )
	{
        // set event handlers
        ScrollView.onStoppedMoving += ScrollView_UpdateNewItemNotifications;
        // Show adds these handlers and Hide removes them. Calling Show twice without a Hide in
        // between subscribes them twice.
        ScrollView.onMomentumMove  += ScrollView_UpdateNewItemNotifications;


        // store the event handler
        if( mEventProxy == null )
        {
            mEventProxy = GameObject.Find( "UIEventProxy" ).GetComponent< UiEventProxy >();
        }
        
        
        // if currently hidden update
        if( AnimationState == UiAnimationStateBasic.HIDDEN )
        {
            // This subscription and the input disable happen only on a transition from HIDDEN, so
            // repeated Show calls do not stack them.
            StoreRewardManager.Instance.PremiumCurrencyModifierChanged += OnPremiumCurrencyModifierChanged;

            // disable game interaction
            mEventProxy.Dispatch_InputDisabledEvent();
        }


        // get the list of categories from the definitions
        mCategories = StoreDefinitionsModel.Instance().GetCategories();


        // check to see if we are showing the store home or a particular category
        if( initialPage == StorePage.PAGE_HOME )
        {
            // set alpha to 0, will be faded in after positions are reset
            AlphaTween.ResetToBeginning();
            
            BackButton.gameObject.SetActive( false );
            mIsShowingStoreHome = true;
        }
        else if( initialPage == StorePage.PAGE_PC )
        {
            // Restoring purchases before opening the premium currency page lets restored items
            // appear when it is populated.
            SundownNimbleMTXManager.Instance.RestorePurchasedTransactions( true );

            ShowCategory( CATEGORY_ID_PC );
        }
        else if( initialPage == StorePage.PAGE_RES )
        {
            ShowCategory( CATEGORY_ID_RESOURCE );
        }


        // adjust for current ui scale
        AdjustForUiScale();


        // play the menu sound
        SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );


        // tell the refresh after a set number of frames to give time for foowd sprites to update
        mShouldRefreshPage = true;
        // The counter is set after ShowCategory, which only raised the flag, so every Show waits
        // the full frame delay.
        mRefreshFrameCounter = mInitialRefreshFrameDelay;


        // tween the store in
        AlphaTween.ResetToBeginning();

        
        // turn on the store
        gameObject.SetActive( true );
        
        
        // dispatch an event marking that we have fully shown this screen
        AnimationState = UiAnimationStateBasic.SHOWN;
        DispatchAnimationState();
    }


    public override void Hide()
    {
        // Teardown runs after base.Hide. The pooled buttons are deactivated after the GameObject
        // is turned off.
        base.Hide();


        // clear delayed callbacks
        TimeDelayedActionManager.ClearDelayedAction();


        // unsubscribe from events
        StoreRewardManager.Instance.PremiumCurrencyModifierChanged -= OnPremiumCurrencyModifierChanged;


        // unsubscribe from events
        ScrollView.onStoppedMoving -= ScrollView_UpdateNewItemNotifications;
        ScrollView.onMomentumMove  -= ScrollView_UpdateNewItemNotifications;
        
        
        // hide the store
        gameObject.SetActive( false );
        
        
        // deactivate all buttons
        DeactivateAllButtons();


        // find the event proxy if needed
        if( mEventProxy == null )
        {
            // The proxy is looked up again in case Hide runs before any Show has set it.
            mEventProxy = GameObject.Find( "UIEventProxy" ).GetComponent< UiEventProxy >();
        }
        
        
        // re-enable game interaction
        mEventProxy.Dispatch_InputEnabledEvent();


        AnimationState = UiAnimationStateBasic.HIDDEN;
        DispatchAnimationState();


        // Signal the navigator that the menu has been hidden
        DispatchEscapePressed();
    }


    public override void HandleEscapePressed()
    {
        if( IsShowingStoreHome )
        {
            OnCloseButtonPressed();
        }
        else
        {
            OnBackButtonPressed();
        }
    }
#endregion

#region Events

    public void OnCloseButtonPressed()
    {
        Hide();

		SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );
    }


    public void OnBackButtonPressed()
    {
        if( !mIsShowingStoreHome )
        {
            mIsShowingStoreHome = true;
            RefreshPage();

		    SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );
        }
    }


    /// <summary>
    /// An unknown category logs an error and falls back to the home page. In both cases the refresh
    /// is deferred to Update.
    /// </summary>
    public void ShowCategory( string categoryName )
    {
        bool isCategoryFound = false;

        BackButton.gameObject.SetActive( true );
        mIsShowingStoreHome = false;

        for( int i = 0; i < mCategories.Count; ++i )
        {
            if( string.Equals( mCategories[ i ].ID, categoryName ) )
            {
                mCategoryIndex = i;
                isCategoryFound = true;

                break;
            }
        }

        if( !isCategoryFound )
        {
            DebugLog.Instance.LogError( DebugLog.Category.System, string.Format( "Store::ShowCategory : Attempted to show category {0}, but none was found in definitions.", categoryName ) );

            BackButton.gameObject.SetActive( false );
            mIsShowingStoreHome = true;
        }

        mShouldRefreshPage = true;
        return;
    }

#region Button Handlers


    /// <summary>
    /// On the home page, index is a category index. Inside a category, it is an index into that
    /// category's Contents, hidden options included, matching the i passed to the buttons.
    /// </summary>
    public void OnStoreButtonPressed( int index, bool requestDiscount = false )
    {
        if( mIsShowingStoreHome )
        {
            if( mCategories[index].ID == CATEGORY_ID_PC )
            {
                SundownNimbleMTXManager.Instance.RestorePurchasedTransactions( true );
            }

            mIsShowingStoreHome = false;
            mCategoryIndex = index;
            RefreshPage();
        }
        else
        {
            PurchaseOption option = mCategories[ mCategoryIndex ].Contents[ index ];
            if( option is PurchaseOptionBuilding )
            {
                // The store is hidden before the building purchase is handled, so any popup below
                // appears over the game view rather than the store.
                Hide();
                
                // cast to building option and handle purchase
                PurchaseOptionBuilding buildingOption = ( PurchaseOptionBuilding )option;
                HandlePurchaseBuilding( buildingOption, requestDiscount );
            }
            else if( option is PurchaseOptionPremiumCurrency )
            {
                StorePCTransactionManager.AttemptPremiumCurrencyPurchase( option as PurchaseOptionPremiumCurrency, OnPCTransactionSucceeded, OnPCTransactionFailed );
            }
        }

        SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );
    }
    
    
    public void OnPurchasePremiumCurrencyButtonPressed()
    {
        ShowCategory( CATEGORY_ID_PC );
    }
    

    private void HandlePurchaseBuilding( PurchaseOptionBuilding buildingOption, bool requestDiscount )
    {
        bool isFree = buildingOption.IsFree;
        int discountPercentage = 0;
        if( requestDiscount )
        {
            // The tuning value is a percentage, for example 25 means a quarter off. It is passed
            // only to the resource check, while the add-building dialog receives just the request
            // flag.
            discountPercentage = TuningVariables.Instance().GetVariableAsInt( "Discount Reduction Percentage", 0 );
        }

        World world = World.GetInstance();
        if( !BuildModeVariables.Instance().CanConstructBuilding( buildingOption.Definition, world) )
        {
            Navigator.ShowPopupGeneric( LocalizationUtil.LocPrint("TXT_POPUP_MAX_BUILDING_INSTANCE_TITLE"),
                LocalizationUtil.LocPrint("TXT_POPUP_MAX_BUILDING_INSTANCE_MESSAGE"), false, true );
        }
        else if( buildingOption.Definition.PremiumCurrencyBuildCost > 0 && mResourceManager.PremiumCurrencyBalance < buildingOption.Definition.PremiumCurrencyBuildCost )
        {
            Navigator.ShowPopupInsufficientPremiumCurrency();
        }
        else if( !isFree && !mResourceManager.CanSpendResources( buildingOption.CostResourceCount, discountPercentage, true ) )
        {
            Navigator.ShowPopupInsufficientPremiumCurrency();
        }
        else
        {
            mAddBuildingScript.TryToBuyBuilding( buildingOption.BuildingName, buildingOption.BuildingLevel, requestDiscount, isFree );
        }
    }


#endregion


#endregion

#region Methods


    /// <summary>
    /// Rebuilds the current page from the pools. The home page shows categories in two centred
    /// rows, and a category page shows one left-pivoted row of purchase buttons.
    /// </summary>
    private void RefreshPage()
    {
        // reset scroll view position
        ScrollView.ResetPosition();

        // deactivate all pooled buttons
        DeactivateAllButtons();


        // initialize the categories of items to display
        float containerWidth;
        if( mIsShowingStoreHome )
        {
            // initialize the categories
            containerWidth = PopulateCategoryButtons();
            
            // set BackButton visibility
            BackButton.gameObject.SetActive( false );

            // set scroll view pivot mode
            ScrollView.contentPivot = UIWidget.Pivot.Center;

            // set the slide tween
            ScrollViewPositionTween.SetEndToCurrentValue();
        }
        else
        {
            // initialize the items to display
            containerWidth = PopulatePurchaseButtons();
            
            // set BackButton visibility
            BackButton.gameObject.SetActive( true );

            // set scroll view pivot mode
            ScrollView.contentPivot = UIWidget.Pivot.Left;


            // check for an empty PC page.
            CheckForEmptyPCPage();
        }

        // set the width of the container, this is used for snapping of scrolling
        ButtonContainer.GetComponent< UIWidget >().width = ( int )containerWidth;
        
        // set the widget width, this determines how much of the scroll menu is actually visible onscreen
        ScrollViewWidget.width = ( int )( containerWidth );


        // reset scrollview position
        ScrollView.ResetPosition();
        
        
        // reposition items
        if( mIsShowingStoreHome )
        {
            CategoryButtonGridTop.Reposition();
            CategoryButtonGridBottom.Reposition();
        }
        else
        {
            // Notification icons are updated after a delay, once the layout and scale are in
            // place.
            TimeDelayedActionManager.AddDelayedAction( UpdateNewItemNotificationIcons, 0.3f );
        }

        // play the intro animation
        PlayAnimationIn();
    }


    /// <summary>
    /// A premium currency page with no active buttons, for example when the catalog is missing,
    /// shows a popup and switches to home on the next Update.
    /// </summary>
    private void CheckForEmptyPCPage()
    {
        // if there are no IAP offers in this category, close the store
        if( IsShowingCategory( CATEGORY_ID_PC ) )
        {
            bool hasValidPCOption = false;
            foreach( GameObject val in mPcButtonCache )
            {
                if( val.activeSelf )
                {
                    hasValidPCOption = true;
                    break;
                }
            }

            if( !hasValidPCOption )
            {
                // no valid offers, send a message for user
                mUiNavigator.ShowPopupGeneric( LocalizationUtil.LocPrint("TXT_POPUP_NO_PC_OPTIONS_TITLE"),
                    LocalizationUtil.LocPrint("TXT_POPUP_NO_PC_OPTIONS_MESSAGE"), false, true );

                // hide back button
                BackButton.gameObject.SetActive( false );

                // set store home to show
                mIsShowingStoreHome = true;

                // refetch the page on the next update tick
                mShouldRefreshPage = true;
            }
        }
    }


    // Plays the animation for moving into this store page, called after refreshing page. The building shops will scroll in horizontally
    public void PlayAnimationIn()
    {
        AlphaTween.PlayForward();

        // The slide-in runs only for category pages wide enough to scroll.
        if( !mIsShowingStoreHome && ScrollView.shouldMoveHorizontally )
        {
            ScrollViewPositionTween.ResetToBeginning();
            ScrollViewPositionTween.PlayForward();
        }
    }


    private float PopulateCategoryButtons()
    {
        // make sure we have enough buttons in the cache
        EnsureMinButtonCacheSize( mCategoryButtonCache, mCategories.Count, CategoryButtonPrefab );

        // split the number of buttons between 2 rows
        int numCategories = mCategories.Count;
        // The division is integer, so the bottom row gets the extra button. For example, 5
        // categories give a top row of 2 and a bottom row of 3.
        int numButtonsTopRow = Mathf.FloorToInt( numCategories / 2 );
        int numButtonsBottomRow = numCategories - numButtonsTopRow;

        // calculate expected width of each row
        float containerWidth = ( numButtonsBottomRow * CATEGORY_BUTTON_WIDTH ) + ( (numButtonsBottomRow - 1) * CATEGORY_BUTTON_GAP );

        // init references
        List<Transform> childListTop = CategoryButtonGridTop.GetChildList();
        List<Transform> childListBottom = CategoryButtonGridBottom.GetChildList();
        
        // set the cell size
        CategoryButtonGridTop.cellWidth = CategoryButtonGridBottom.cellWidth = CATEGORY_BUTTON_WIDTH + CATEGORY_BUTTON_GAP;
        
        // clear child lists
        childListTop.Clear();
        childListBottom.Clear();
        


        // add the categories, deciding which row they should go in
        var categoryButtonCacheEnumerator = mCategoryButtonCache.GetEnumerator();
        for( int i = 0; i < mCategories.Count; ++i )
        {
            StoreCategory category = mCategories[ i ];
            
            if( categoryButtonCacheEnumerator.MoveNext() )
            {
                GameObject button = categoryButtonCacheEnumerator.Current;
                
                // set text and values for store button
                button.GetComponent< StoreCategoryButton >().Initialize( this, i, category );

                // activate
                button.SetActive( true );


                // update the name of this gameobject in the hierarchy -- helpful for debugging
                button.name = "StoreCategoryButton_" + category.ID;
    
    
                // determine which row
                if( i < numButtonsTopRow )
                {
                    // add to the top row
                    button.transform.parent = CategoryButtonGridTop.transform;
                    childListTop.Add( button.transform );
                }
                else
                {
                    // add to the bottom row
                    button.transform.parent = CategoryButtonGridBottom.transform;
                    childListBottom.Add( button.transform );
                }
            }
            else
            {
                DebugLog.Instance.LogError( DebugLog.Category.System, "Store::PopulateCategoryButtons - Attempted to create category button, but out of buttons." );
            }
        }
        // we're done enumerating
        categoryButtonCacheEnumerator.Dispose();
        

        // calculate offset amount to center the rows
        float startingPositionOffset = containerWidth / 2.0f;


        Vector3 gridTopPosition = CategoryButtonGridTop.transform.localPosition;
        gridTopPosition.x = startingPositionOffset;
        CategoryButtonGridTop.transform.localPosition = gridTopPosition;

        Vector3 gridBottomPosition = CategoryButtonGridBottom.transform.localPosition;
        gridBottomPosition.x = startingPositionOffset;
        CategoryButtonGridBottom.transform.localPosition = gridBottomPosition;


        // reposition the grid to update all child state with new values
        CategoryButtonGridTop.Reposition();
        CategoryButtonGridBottom.Reposition();

        return containerWidth;
    }


    private float PopulatePurchaseButtons()
    {
        // get the category
        StoreCategory category = mCategories[ mCategoryIndex ];
        
        
        // walk the category to get the number of each type
        int numBuildings = 0;
        int numPremiumCurrency = 0;
        foreach( PurchaseOption option in category.Contents )
        {
            // ignore this option if it's downstream effects are not visible
            if( !option.IsVisible )
            {
                continue;
            }

            if( option is PurchaseOptionBuilding )
            {
                ++numBuildings;
            }
            else if( option is PurchaseOptionPremiumCurrency )
            {
                ++numPremiumCurrency;
            }
        }


        // make sure we have enough buttons in the cache
        EnsureMinButtonCacheSize( mBuildingButtonCache, numBuildings, BuildingButtonPrefab );
        EnsureMinButtonCacheSize( mPcButtonCache, numPremiumCurrency, PcButtonPrefab );


        // calculate the size of the container we will need to best fit the buttons
        int totalNumButtons = numBuildings + numPremiumCurrency;
        // The width counts every visible premium currency option, including ones later skipped for
        // not being in the catalog. For example, 4 buttons give 4*564 + 3*30 = 2346. With zero
        // buttons the result is -30.
        float containerWidth = ( totalNumButtons * PURCHASE_BUTTON_WIDTH ) + ( (totalNumButtons - 1) * PURCHASE_BUTTON_GAP );


        // handle centering when less than 3 buttons are shown
        float startX = PURCHASE_BUTTON_WIDTH / 2.0f;
        float currentX = 0;


        // enumerate and add the buttons to the row one cell width apart
        var buildingEnumerator = mBuildingButtonCache.GetEnumerator();
        var pcEnumerator = mPcButtonCache.GetEnumerator();
        for( int i = 0; i < category.Contents.Count; ++i )
        {
            PurchaseOption option = category.Contents[ i ];

            // ignore this option if it's downstream effects are not visible
            if( !option.IsVisible )
            {
                continue;
            }


            // display this options based on type
            if( option is PurchaseOptionBuilding )
            {
                if( buildingEnumerator.MoveNext() )
                {
                    GameObject buttonObj = buildingEnumerator.Current;
                    StoreBuildingButton button = buttonObj.GetComponent< StoreBuildingButton >();
                    
                    // set values for store building button
                    button.Initialize( this, category.AssetId, i, ( PurchaseOptionBuilding )option, mResourceManager );

                    // store button as the current transform
                    buttonObj.transform.localPosition = new Vector3( currentX + startX, 0 );
                    
                    // activate
                    buttonObj.SetActive( true );
                }
                else
                {
                    DebugLog.Instance.LogError( DebugLog.Category.System, "Store::PopulatePurchaseButtons - Attempted to create purchase button, but out of buildings buttons." );
                }
            }
            else if( option is PurchaseOptionPremiumCurrency )
            {
                // Offers missing from the platform catalog are skipped, but currentX still
                // advances, so they leave a gap in the row.
                if( !SundownNimbleMTXManager.Instance.HasCatalog ||
                    !SundownNimbleMTXManager.Instance.CatalogContainsItem( ( option as PurchaseOptionPremiumCurrency ).FirstPartyStoreId ) )
                {
                    // the item was never added to the store manager -- it's neither on Google Play or iTunes.
                }
                else if( pcEnumerator.MoveNext() )
                {
                    GameObject buttonObj = pcEnumerator.Current;
                    StorePremiumCurrencyButton button = buttonObj.GetComponent< StorePremiumCurrencyButton >();

                    // set values for store purchase button
                    button.Initialize( this, i, ( PurchaseOptionPremiumCurrency )option );

                    // store button as the current transform
                    buttonObj.transform.localPosition = new Vector3( currentX + startX, 0 );
                    
                    // activate
                    buttonObj.SetActive( true );
                }
                else
                {
                    DebugLog.Instance.LogError( DebugLog.Category.System, "Store::PopulatePurchaseButtons - Attempted to create purchase button, but out of PC buttons." );
                }
            }
            else
            {
                DebugLog.Instance.LogError( DebugLog.Category.System, "Store::PopulatePurchaseButtons - Attempted to create purchase button, but no button prefab for this category." );
            }

            // transit to the next cell position
            currentX += PURCHASE_BUTTON_WIDTHWITHGAP;
        }
        // we're done enumerating
        buildingEnumerator.Dispose();
        pcEnumerator.Dispose();


        return containerWidth;
    }

    
    /// <summary>
    /// The scene pools are adopted only once per cache. Later enables reuse the same lists and any
    /// extra buttons created since.
    /// </summary>
    private void InitButtonCaches()
    {
        if( mCategoryButtonCache == null )
        {
            mCategoryButtonCache = new List< GameObject >();
            for( int i = 0; i < CategoryButtonPool.Length; ++i )
            {
                GameObject button = CategoryButtonPool[ i ];

                // add to the appropriate scroll view
                button.transform.parent = ButtonContainer.transform;

                // set the scroll view drag scrollers to the store scroll view
                button.GetComponent< UIDragScrollView >().scrollView = ScrollView;

                mCategoryButtonCache.Add( button );
            }
        }

        if( mBuildingButtonCache == null )
        {
            mBuildingButtonCache = new List< GameObject >();
            for( int i = 0; i < BuildingButtonPool.Length; ++i )
            {
                GameObject button = BuildingButtonPool[ i ];

                // add to the appropriate scroll view
                button.transform.parent = ButtonContainer.transform;

                // set the scroll view drag scrollers to the store scroll view
                StoreBuildingButton buildingButton = button.GetComponent<StoreBuildingButton>();
                if( buildingButton != null )       
                {
                    foreach( UIDragScrollView scrollViewDragger in buildingButton.ScrollViewDraggers )
                    {
                        scrollViewDragger.scrollView = ScrollView;
                    }
                }

                mBuildingButtonCache.Add( button );
            }
        }

        if( mPcButtonCache == null )
        {
            mPcButtonCache = new List< GameObject >();
            for( int i = 0; i < PcButtonPool.Length; ++i )
            {
                GameObject button = PcButtonPool[ i ];

                // add to the appropriate scroll view
                button.transform.parent = ButtonContainer.transform;

                // set the scroll view drag scrollers to the store scroll view
                button.GetComponent< UIDragScrollView >().scrollView = ScrollView;

                mPcButtonCache.Add( button );
            }
        }
    }


    /// <summary>
    /// Grows the pool until it holds at least the requested minimum. Pools never shrink, and each
    /// new button logs a warning.
    /// </summary>
    private void EnsureMinButtonCacheSize( List< GameObject > cache, int minimum, GameObject prefab )
    {
        int numAdditional = minimum - cache.Count;
        for( int i = 0; i < numAdditional; ++i )
        {
            GameObject newObject = ( GameObject )GameObject.Instantiate( prefab, new Vector3( 0, 0 ), Quaternion.identity );
            newObject.SetActive( false );
            // parent under container, uigrids will set to scrollview if under new parent -- not sure why
            newObject.transform.parent = ButtonContainer.transform;
            newObject.transform.localScale = new Vector3( 1, 1, 1 );

            // set the scroll view drag scrollers to the store scroll view
            newObject.GetComponent<UIDragScrollView>().scrollView = ScrollView;
            
            cache.Add( newObject );
            DebugLog.Instance.LogWarning( DebugLog.Category.System, "Store::EnsureMinButtonCacheSize - UI pool expanded to fit " + prefab.name + " " + cache.Count.ToString() );
        }
    }


    private void DeactivateAllButtons()
    {
        foreach( GameObject btn in mCategoryButtonCache )
        {
            btn.SetActive( false );
        }
        foreach( GameObject btn in mBuildingButtonCache )
        {
            btn.SetActive( false );
        }
        foreach( GameObject btn in mPcButtonCache )
        {
            btn.SetActive( false );
        }
    }


    /// <summary>
    /// The scroll view is narrower than the backing by SCROLLVIEW_WIDTH_DELTA. For example, a 1000
    /// wide backing gives 952.
    /// </summary>
    private void AdjustScrollViewSizeToScreenSize()
    {
        int scrollViewWidth = Backing.width - SCROLLVIEW_WIDTH_DELTA;
        ScrollViewWidget.width = scrollViewWidth;

        // reset scrollview position
        ScrollView.ResetPosition();
    }


    private void AdjustForUiScale()
    {
        if( mScaleController == null )
        {
            mScaleController = UiScaleController.Instance;
        }

        float scale = mScaleController.GetCurrentScaleFactor();

        Vector3 scaler = ButtonContainer.transform.localScale;
        scaler.x = scale;
        scaler.y = scale;

        ButtonContainer.transform.localScale = scaler;
    }


    #endregion


    #region Notification Icon Handling


    private void ScrollView_UpdateNewItemNotifications()
    {
        UpdateNewItemNotificationIcons();
    }

    /// <summary>
    /// Updates which buildings have their 'NEW!' shield shown based on if it has been previously viewed or not.
    /// Uses a specific methodology (accomodating for scaling and such) to look at the scroll view contents to determine which buildings have been viewed
    /// </summary>
    private void UpdateNewItemNotificationIcons()
    {
        // Only refresh the shields for the currently viewed building type.
        if( !mIsShowingStoreHome )
        {            
            // Get the dimensions of the scroll view area.
            Vector4 scrollFinalClipRegion = ScrollViewPanel.finalClipRegion;
            
            // The clip region stores its centre in x and its width in z. The left edge is the
            // centre minus half the width.
            float scrollViewXMinPosition = scrollFinalClipRegion.x - ( scrollFinalClipRegion.z * 0.5f );
            float scrollViewXMaxPosition = scrollViewXMinPosition + scrollFinalClipRegion.z;
        
            List<PurchaseOption> currentPurchaseOptions = mCategories[mCategoryIndex].Contents;
            int purchaseOptionCount = currentPurchaseOptions.Count;
            
            for( int i = 0; i < purchaseOptionCount; i++ )
            {                
                PurchaseOption purchaseOption = currentPurchaseOptions[i];
                if( purchaseOption is PurchaseOptionBuilding )
                {
                    PurchaseOptionBuilding buildingPurchaseOption = (PurchaseOptionBuilding)purchaseOption;

                    if( buildingPurchaseOption.ShowNewItemNotification )
                    {
                        // GetBuildingButton can return null, and it is dereferenced without a
                        // check.
                        StoreBuildingButton buildingButton = GetBuildingButton( buildingPurchaseOption.BuildingName );
                        // The local position is scaled to compare against the panel's clip region,
                        // because ButtonContainer is scaled by this factor in AdjustForUiScale.
                        Vector3 buildingPositionFromViewableArea = ( buildingButton.gameObject.transform.localPosition * UiScaleController.Instance.GetCurrentScaleFactor() );
                        float buttonWidth = buildingButton.gameObject.GetComponent< UIWidget >().width;

                        // Calculate the left side of the building button.
                        float buildingButtonXMinPosition = buildingPositionFromViewableArea.x - ( buttonWidth * 0.5f );

                        // Is the building visible?
                        if( buildingButtonXMinPosition >= scrollViewXMinPosition && 
                            buildingButtonXMinPosition + buttonWidth <= scrollViewXMaxPosition )
                        {
                            // Remove spaces because this string will be used as a script variable
                            string key = buildingPurchaseOption.BuildingName.Replace( " ", string.Empty );

                            World.Instance.ScriptManager.SetPersistentScriptVariable( "Store_Viewed_" + key, 1 );
                            World.Instance.ScriptManager.SetPersistentScriptVariable( "Store_LimitRaised_" + key, 0 );

                            // Establish in memory that the player has viewed this item
                            buildingPurchaseOption.HasViewed = true;
                        }                        
                    }
                }                
            }
        }
    }


#endregion
#region Accessors


    public GameObject GetCategoryButton( string categoryId )
    {
        for( int i = 0; i < mCategories.Count; ++i )
        {
            StoreCategory category = mCategories[ i ];
            if( category.ID == categoryId )
            {
                // This assumes the category button cache order matches the category order, which
                // holds because PopulateCategoryButtons assigns them in sequence.
                return mCategoryButtonCache[ i ];
            }
        }
        return null;
    }


    /// <summary>
    /// The cache index counts only visible buildings, matching the order PopulatePurchaseButtons
    /// fills buttons in. If visibility changes between populate and lookup, the two fall out of
    /// step.
    /// </summary>
    public StoreBuildingButton GetBuildingButton( string buildingName )
    {
        int currentButtonCacheIndex = 0;

        for( int i = 0; i < mCategories[ mCategoryIndex ].Contents.Count; i++ )
        {
            PurchaseOptionBuilding purchaseOption = mCategories[ mCategoryIndex ].Contents[ i ] as PurchaseOptionBuilding;

            // Only non-hidden buildings are stored in the building button cache
            if( purchaseOption != null && purchaseOption.IsVisible )
            {
                // Is this the same building we are checking for?
                if( purchaseOption.BuildingName == buildingName )
                {                   
                    return mBuildingButtonCache[ currentButtonCacheIndex ].GetComponent< StoreBuildingButton >();
                }

                // If this purchase option is a building, add 1 to the iterator
                currentButtonCacheIndex++;
            }
        }

        // Something failed
        return null;
    }


    public GameObject GetBuildingCostButton( string buildingName )
    {
        int currentButtonCacheIndex = 0;

        for( int i = 0; i < mCategories[ mCategoryIndex ].Contents.Count; i++ )
        {
            PurchaseOptionBuilding purchaseOption = mCategories[ mCategoryIndex ].Contents[ i ] as PurchaseOptionBuilding;

            // Only non-hidden buildings are stored in the building button cache.
            if( purchaseOption != null && purchaseOption.IsVisible )
            {
                
                // Is this the same building we are checking for?
                if( purchaseOption.BuildingName == buildingName )
                {                   
                    return mBuildingButtonCache[ currentButtonCacheIndex ].GetComponent< StoreBuildingButton >().ButtonReference.gameObject;
                }

                // If this purchase option is a building, add 1 to the iterator.
                currentButtonCacheIndex++;
            }
        }

        // Something failed
        return null;
    }

    /// <summary>
    /// A category counts as shown only when it is the selected one and the store is off the home
    /// page. Only the first category with a matching ID is considered.
    /// </summary>
    private bool IsShowingCategory( string categoryName )
    {
        bool result = false;
        
        if( !mIsShowingStoreHome )
        {
            int categoriesCount = mCategories.Count;
            for( int i = 0; i < categoriesCount; ++i )
            {
                if( mCategories[i].ID == categoryName )
                {
                    result = ( mCategoryIndex == i );
                    break;
                }
            }
        }

        return result;
    }

#endregion
}
