using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using TorviVia;

/// <summary>
/// Batches gameplay transactions and posts them on a frame interval or as soon as a critical one is
/// queued. Also runs a heartbeat and forces a timeout after inactivity.
/// </summary>
public class ServerSync : MonoBehaviour
{
	public delegate void ServerSyncCallback();
    
	public bool NullServerMode = false; // Used for debugging, allows everything to work, but does not use the server, everything is authed etc..
	
    private int mPostTransactionCounter = 0;
    /// <summary>
    /// Counted in frames: 60 × 30 × 5 = 9000, about 2.5 minutes at 60 fps.
    /// </summary>
    private int mPostTransactionInterval = 60 * 30 * 5;
	private int mHearbeatTransactionCounter = 0;
    
    // Used to test app first for a period of inactivity before posting transactions. If the app
    // isn't idle then there's no reason to check the server state because presumably the player
    // is acting in the world.
    private readonly int IDLE_TIMEOUT_INTERVAL = 60 * 30 * 10;
    /// <summary>
    /// Reset by any held primary mouse button or touch; 60 × 30 × 10 = 18000 frames.
    /// </summary>
    private int mIdleTimeoutCounter = 0;
    
    private List< Transaction > mQueuedTransactions = new List< Transaction >();
    private List< Transaction > mDispatchedTransactions = new List< Transaction >();
    
    private string mLocalAccountId = string.Empty;

    public ResourceManager ResourceManager;
    public PauseManager PauseManager;

    private UiNavigator mNavigator;
	
	private void Start()
	{
		if ( World.GetInstance().DebugMenu != null )
		{
			World.GetInstance().DebugMenu.RegisterDebugMenuItem( "Network", "Post Transactions", DEBUG_PostTransactions, true );
        
			World.GetInstance().DebugMenu.RegisterDebugMenuItem( " Reset Account", "Cancel", DEBUG_CancelResetAccount, Color.cyan, false );
        	World.GetInstance().DebugMenu.RegisterDebugMenuItem( " Reset Account", "I'm Sure", DEBUG_ResetAccount, Color.cyan, true );
		}
        
        int transactionInterval = TuningVariables.Instance().GetVariableAsInt( "Town Update Interval", 0 );
        if ( transactionInterval > 0 )
        {
            // The tuning value is scaled by 1800 frames, e.g. 3 gives 5400 frames.
            mPostTransactionInterval = transactionInterval * 60 * 30;
        }
        
        mLocalAccountId = SundownEncryptedPlayerPrefs.GetAccountId();
        
        PauseManager.ApplicationPaused += PauseManager_ApplicationPaused;
        
        // Subscribe to network events
        ServerRequestManager.Instance.ServerUnreachable += ServerRequestManager_ServerUnreachable;
        ServerRequestManager.Instance.NetworkRestored += ServerRequestManager_NetworkRestored;
        
        // Save off a ref to the ui navigator
        GameObject uiNavigator = GameObject.Find( "UINavigator" );
        if ( uiNavigator != null )
        {
            mNavigator = uiNavigator.GetComponent< UiNavigator >();
        }
	}
    
    private void PauseManager_ApplicationPaused( PauseManager sender, bool pauseStatus )
    {
        // Don't interact with the game when apps are switching during FB authentication or store purchases.
        if ( SundownNimbleLoginConductor.Instance.FacebookAuthInProgress == false
        &&   SundownNimbleMTXManager.Instance.FirstPartyPurchaseInProgress == false )
        {
            // This is the point where the game leaves the app.
            if ( pauseStatus == true )
            {
                // Cleanly pipeline the queued transactions to the server
                Flush();

                // Cleanly terminate the session
                ServerRequestManager.Instance.CloseSession();
            }
            // This is the point where the game is re-entered from the app.
            else
            {
                // Dump out the already dispatched transactions.
                this.mDispatchedTransactions.Clear();
            }
        }
    }
    
    private void ServerRequestManager_ServerUnreachable( object sender, EventArgs e )
    {
        // Error message is similar to login screen verbiage "Internet connection unavailable".
        OnServerError( 0, LocalizationUtil.LocPrint( "TXT_POPUP_SERVER_UNREACHABLE" ) );
    }
    
    private void ServerRequestManager_NetworkRestored( object sender, EventArgs e )
    {
    }
	
	private void Update()
	{	
		mPostTransactionCounter ++;
        mHearbeatTransactionCounter ++;
        mIdleTimeoutCounter ++;
        
        if ( Input.GetMouseButton( 0 ) )
        {
            mIdleTimeoutCounter = 0;
        }
		
		// Post the transactions the server has knowledge of, note only one request can happen at a time!
		if ( mDispatchedTransactions.Count == 0 )
		{
            if ( ServerRequestManager.Instance.HasValidSession == true )
            {
                bool postNow = mPostTransactionCounter >= mPostTransactionInterval;
                if ( !postNow )
                {
                    foreach ( Transaction t in mQueuedTransactions )
                    {
                        if ( t.Critical == true )
                        {
                            postNow = true;
                            break;
                        }
                    }
                }
                
                // Checking Count keeps the timer from resetting while the queue is empty, so the
                // first transaction after a long quiet period is posted at once.
                if ( postNow && mQueuedTransactions.Count > 0 )
                {
                    PostTransactions();
                    mHearbeatTransactionCounter = 0;
                }   
            }
		}
        
        // Run a thin heartbeat check if the player is being slow on trades.
        if ( mHearbeatTransactionCounter > mPostTransactionInterval
        &&   mIdleTimeoutCounter < IDLE_TIMEOUT_INTERVAL )
        {
            EternalRequestGetHeartbeat request = new EternalRequestGetHeartbeat();
            request.RequestSucceeded += GetHeartbeat_RequestSucceeded;
            request.RequestFailed += GetHeartbeat_RequestFailed;
            
            ServerRequestManager.Instance.Enqueue( request );
                
            mHearbeatTransactionCounter = 0; 
        }

        // Expire the session if the player is starting to get wind of the loose-wire server heartbeat.
        if ( mIdleTimeoutCounter > IDLE_TIMEOUT_INTERVAL
        &&   null != mNavigator
        &&   mNavigator.ArePopupsOpen() == false )
        {
            OnServerError( 401, "Client triggered timeout" );
        }
	}
	
	/// <summary>
	/// Gets the gameplay data in a dictionary instance. 
	/// </summary>
	/// <returns>The game data.</returns>
	public static Dictionary< string, object > SerializeGameData()
	{
		Dictionary< string, object > serializedWorld = new Dictionary< string, object >();
        
        World world = World.GetInstance();
        
        serializedWorld.Add( "username", world.GetOwnerName() );
        serializedWorld.Add( "accountId", world.ServerSync.LocalAccountId );
        serializedWorld.Add( "world", world.SerializeWorldData() );
		
		return serializedWorld;
	}
	
	/// <summary>
	/// Applies the gameplay data to the gameplay model.
	/// </summary>
	/// <returns><c>true</c>, if game data was deserialized, <c>false</c> otherwise.</returns>
	/// <param name="jsonText">Json text.</param>
	public static bool DeserializeGameData( string jsonText, EntityGroup group )
	{
		Dictionary< string, object > serializedGameData = MiniJSON.Json.Deserialize( jsonText ) as Dictionary< string, object >;
        
		if ( serializedGameData != null )
		{
			World world = World.GetInstance();
			
			// Deserialize the keywords found in the top level operation.
			object serializedWorldRaw = null;
            object username = null;
            object accountId = null;
            object timestamp = null;
			object serverTime = null;
			object raidedResources = null;
			
			// Missing keys stay null: Convert gives "" for the strings and 0 for the numbers.
			serializedGameData.TryGetValue( "serverTime", out serverTime );
			serializedGameData.TryGetValue( "timestamp", out timestamp );
            serializedGameData.TryGetValue( "username", out username );
			serializedGameData.TryGetValue( "accountId", out accountId );
			serializedGameData.TryGetValue( "world", out serializedWorldRaw );
			serializedGameData.TryGetValue( "raidedResources", out raidedResources );
			
            world.SetOwnerId( Convert.ToString( accountId ) );
			world.SetOwnerName( Convert.ToString( username ) );
			// The same timestamp seeds the AI and sets the world clock, so identical saves replay
			// the same randomness.
			world.AIEngine.SetRandomSeed( Convert.ToInt32( timestamp ) );
			world.TimeStamp = ServerClock.ToDateTime( Convert.ToInt64( timestamp ) );

			world.DeserializeWorldData( serializedWorldRaw as Dictionary< string, object >, group );
			
			// Execute the residual "raided resources" operation for clients sitting out the raid.
			if ( null != raidedResources
			&&   raidedResources is List< object > )
			{
				List< object > raidedResourcesList = raidedResources as List< object >;
				
				// List position is the ResourceType value, so the server's order must match the
				// enum.
				for ( int i = 0; i < raidedResourcesList.Count; ++i )
				{
					int loot = Convert.ToInt32( raidedResourcesList[ i ] );
					
					world.ResourceManager.StoreResources( ( ResourceType )i, loot );
				}
			}

			return true;
		}
		
		return false;
	}
	
	public void Flush()
	{
		PostTransactions();
	}

	private void DEBUG_PostTransactions( DebugMenuButtonInfo buttonInfo )
	{
		PostTransactions();
	}
	
	/// <summary>
	/// The queue is copied to the dispatched list before the request is built, so the response
	/// handlers can match results by TransactionID.
	/// </summary>
	private void PostTransactions()
	{
		mPostTransactionCounter = 0;
		
		// Each request reports only the transactions it carries.
		List< Transaction > dispatched = new List< Transaction >( mQueuedTransactions );
		mDispatchedTransactions.AddRange( dispatched );

        // No point in dispatching empty transactions lists.
        if ( mQueuedTransactions.Count > 0 )
        {
		    // The request receives the live queue list, which is cleared just below.
		    EternalRequestPostTransactions request = new EternalRequestPostTransactions( mLocalAccountId, World.GetInstance().IdManager.NextId, mQueuedTransactions );
		    request.RequestSucceeded += ( sender, e ) => PostTransactions_RequestSucceeded( dispatched, e );
		    request.RequestFailed += ( sender, e ) => PostTransactions_RequestFailed( dispatched, e );
		
		    ServerRequestManager.Instance.Enqueue( request );
        }

		mQueuedTransactions.Clear();
	}

	private void PostTransactions_RequestSucceeded( List< Transaction > dispatched, RequestResultEventArgs e )
	{
		// Throws if the body lacks "responses"; a non-dictionary value only means no
		// per-transaction data.
		Dictionary< string, object > transactionResponses = e.ParsedResponse[ "responses" ] as Dictionary< string, object >;

		foreach ( Transaction t in dispatched )
		{
			TransactionResultEventArgs transactionEventArgs = new TransactionResultEventArgs();
			
			if ( null != transactionResponses )
			{
				if ( transactionResponses.ContainsKey( t.TransactionID.ToString() ) )
				{
					transactionEventArgs.ParsedResponse = transactionResponses[ t.TransactionID.ToString() ] as Dictionary< string, object >;
				}
			}
			
			// Every dispatched transaction is reported as succeeded, even if no response entry
			// carries its ID.
			t.OnTransactionSucceeded( transactionEventArgs );
		}
		
		mDispatchedTransactions.RemoveAll( dispatched.Contains );
	}

	private void PostTransactions_RequestFailed( List< Transaction > dispatched, RequestResultEventArgs e )
	{	
		// Failed transactions are not queued again; each one's own handler has to re-enqueue it.
		foreach ( Transaction t in dispatched )
		{
			t.OnTransactionFailed( new TransactionResultEventArgs() );
		}
		
		// Just dump them and try again next interval as the population of queued
		// transactions may have updated.
		mDispatchedTransactions.RemoveAll( dispatched.Contains );
        
        OnServerError( e.HttpCode, e.HttpCode + " " + e.ErrorMessage );
	}
    
    /// <summary>
    /// The popup only appears when a navigator was found, but telemetry is always sent.
    /// </summary>
    public void OnServerError( int errorCode, string errorMessage )
    {
        // Only show the popup if the navigator is available.
        if ( mNavigator )
        {
			string errorTitle = LocalizationUtil.LocPrint( "TXT_POPUP_SERVER_ERROR_TITLE" );
			string errorString = LocalizationUtil.LocPrint( "TXT_POPUP_SERVER_ERROR_MESSAGE" );
			switch ( errorCode )
			{
				case 401 :
				{
					errorTitle = LocalizationUtil.LocPrint( "TXT_POPUP_SERVER_ERROR_TITLE_401" );
					errorString = LocalizationUtil.LocPrint( "TXT_POPUP_SERVER_ERROR_MESSAGE_401" );
					break;
				}
			}
			
			// The only button both flushes and sends the player to login; there is no way to
			// dismiss the popup and stay.
			mNavigator.ShowPopupGeneric( errorTitle, errorString, false, false, new GenericPopup.GenericPopupOption( Localization.Get( "TXT_BTN_RECONNECT" ), OnServerErrorPopupAccepted ) );
        }

        Telemetry.TelemetryEvent evt = SundownTelemetryFactory.CreateConnectivityErrorEvent( errorMessage );
        Telemetry.TelemetryManager< SundownTelemetryManager >.Instance.SendEvent( evt );
    }
    
    public static void OnServerErrorPopupAccepted( int buttonIndex )
    {
        // No fears, a flush of enqueued items will no-op if the comms are not functional
        ServerRequestManager.Instance.SafeFlush();

        ResetToLoginScreen();
    }
	
	/// <summary>
	/// Destroys the gameplay environment an resets back to login screen.
	/// </summary>
	public static void ResetToLoginScreen()
	{
		// Shut down the cached UI
		GameObject uiRoot = GameObject.Find( "UI Root" );
		if ( uiRoot != null )
		{
			uiRoot.SetActive( false );
			Destroy( uiRoot );
		}
		
		// Since things like dev bar, postprocess manager, server manager are only
		// tied to objects in the gameplay level, forcing the revert to the login
		// level makes sure the material modifications being made to the vignette
		// are untouched and do not carry over into the subsequent reversion to app.
		Application.LoadLevel( "login" );
	}
	
	private void DEBUG_ResetAccount( DebugMenuButtonInfo buttonInfo )
	{
		ResetAccount();
	}
	
	private void DEBUG_CancelResetAccount( DebugMenuButtonInfo buttonInfo )
	{
		World.GetInstance().DebugMenu.OnBackButtonPressed();
	}
	
	public void ResetAccount()
	{
		// Shut down the cached UI
		GameObject uiRoot = GameObject.Find( "UI Root" );
		if ( uiRoot != null )
		{
			uiRoot.SetActive( false );
			Destroy( uiRoot );
		}
		
		// Close out gameplay session
		if ( SundownEncryptedPlayerPrefs.HasSessionId() )
		{
			ServerRequestManager.Instance.CloseSession();
			ServerRequestManager.Instance.Flush();
		}
		
		// Destroy the environment
		Telemetry.TelemetryManager< SundownTelemetryManager >.Instance.Terminate();
		DebugLog.Instance.Cleanup();
        {   // Delete cuhed log files.
            DeleteCachedGameplayLogFiles();
        }
		PlayerPrefs.DeleteAll();

		EncryptedPlayerPrefs< SundownEncryptionManager >.ClearCache();
		
		DebugLog.Instance.ResetLogStream();
		
		SundownNimbleLoginConductor.Instance.ToggleFacebookLogin( false, null );
		
		// Since things like dev bar, postprocess manager, server manager are only
		// tied to objects in the gameplay level, forcing the revert to the login
		// level makes sure the material modifications being made to the vignette
		// are untouched and do not carry over into the subsequent reversion to app.
		Application.LoadLevel( "login" );
	}
	
	private void DeleteCachedGameplayLogFiles()
	{
		if ( AccountUtils.HasAccountDataPath() )
		{
			string cachedAccountDataFolder = AccountUtils.GetAccountDataPath();
			if ( Directory.Exists( cachedAccountDataFolder ) )
			{
				bool safeToDelete = false;
				// Full paths are compared so relative or ".." forms cannot slip past the check.
				string fullAccountDataPath = Path.GetFullPath( cachedAccountDataFolder );
				
				// Insure only the correct logs are removed
				safeToDelete = fullAccountDataPath.Contains( Path.GetFullPath( Application.persistentDataPath ) );
				if ( safeToDelete )
				{
					// Recursively delete the archived account data artifacts
					try
					{
						// Delete failures are swallowed so a reset still reaches the login level.
						Directory.Delete( cachedAccountDataFolder, true );
					}
					catch ( Exception )
					{
					}
				}
			}
		}
	}
	
	public void EnqueueTransaction( Transaction transaction )
	{
		if ( NullServerMode )
		{
			return;
		}
		
		// Remove any redundant transactions from the queue if the operations are absolute
		// by removing forcing only one instance in the queue from previous versions
		// of transactions to the same transaction.
		
		if ( transaction.Absolute ) // will replace queued transactions
		{
			List< Transaction > candidateAbsolutes = new List< Transaction >();
			foreach ( Transaction t in mQueuedTransactions )
			{
				if ( t.EntityId == transaction.EntityId 
			    &&   t.TransactionType == transaction.TransactionType )
				{
					candidateAbsolutes.Add( t );
				}
			}
			
			foreach ( Transaction t in candidateAbsolutes )
			{
				mQueuedTransactions.Remove( t );
			}
		}
		
		// Cumulative: earlier entries are merged into the new one before they are removed, so no
		// amount is lost. If a transaction is both absolute and cumulative, the absolute pass has
		// already removed the matches.
		if ( transaction.Cumulative ) // will accumulate any queued transactions
		{
			List< Transaction > candidateCumulatives = new List< Transaction >();
			foreach ( Transaction t in mQueuedTransactions )
			{
				if ( t.EntityId == transaction.EntityId 
                &&   t.TransactionType == transaction.TransactionType )
				{
					transaction.Add( t );
					candidateCumulatives.Add( t );
				}
			}
			
			foreach ( Transaction t in candidateCumulatives )
			{
				mQueuedTransactions.Remove( t );
			}
		}
		
		mQueuedTransactions.Add( transaction );
	}
    
    private void GetHeartbeat_RequestSucceeded( ServerRequest sender, RequestResultEventArgs e )
    {
        // The heartbeat handlers are detached here so this request keeps no reference to this
        // component.
        sender.RequestSucceeded -= GetHeartbeat_RequestSucceeded;
        sender.RequestFailed -= GetHeartbeat_RequestFailed;
    }
    
    private void GetHeartbeat_RequestFailed( ServerRequest sender, RequestResultEventArgs e )
	{	
		sender.RequestSucceeded -= GetHeartbeat_RequestSucceeded;
        sender.RequestFailed -= GetHeartbeat_RequestFailed;
        
        OnServerError( e.HttpCode, e.HttpCode + " " + e.ErrorMessage );
	}
	
	public string LocalAccountId
	{
		get { return mLocalAccountId; }
        set { mLocalAccountId = value; }
	}
}
