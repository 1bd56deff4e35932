/*
 * Queues ServerRequest objects and sends them one at a time from the frame loop. OnUpdate sends
 * the head of mRequests when it is IDLE and the network check passes, and removes it once the
 * request has marked itself COMPLETE. In the same loop it polls connectivity, raises
 * ServerUnreachable once after a run of failed checks, and raises NetworkRestored when the next
 * request is dispatched. Awake registers the component as the static Instance, and it survives
 * scene loads.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

public class ServerRequestManager : MonoBehaviour, IServerRequestManager 
{
    public event ServerRequestFailedHandler ServerRequestFailed;
    
    public event EventHandler ServerUnreachable;
    public event EventHandler NetworkRestored;
    
    public bool Verbose;
	public bool HasValidSession;
    
    public string InternalServerEndpoint = string.Empty;
    
    /// <summary>
    /// Index 0 is the only entry OnUpdate sends or removes, so a request that never completes holds
    /// back everything behind it.
    /// </summary>
    private List< ServerRequest > mRequests = new List< ServerRequest >();
    
    /// <summary>
    /// Timing counts OnUpdate calls. Connectivity is checked every 61 calls, and each failing check
    /// adds 60, so the total passes 450 on the eighth consecutive failure (8 × 60 = 480).
    /// </summary>
    private static readonly int SERVER_REQUEST_MANAGER_CONNECTIVITY_TEST_FRAMES = 60;
    private static readonly int SERVER_REQUEST_MANAGER_CONNECTIVITY_TIMEOUT = 450;
    /// <summary>
    /// Keeps ServerUnreachable to one firing per outage; it is cleared only when OnUpdate next
    /// dispatches a request.
    /// </summary>
    private bool mServerUnreachableEventFired = false;
    private int mConnectivityTestFrame = 0;
    private int mConnectionTimeoutFrame = 0;
    
    private object mSessionTag;

    private void OnServerRequestFailed( ServerRequest aRequest, RequestResultEventArgs aEventArgs )
    {
        if ( ServerRequestFailed != null )
        {
            ServerRequestFailed( this, aRequest, aEventArgs );
        }
    }
    
    private void OnServerUnreachable()
    {
        if ( ServerUnreachable != null )
        {
            ServerUnreachable( this, EventArgs.Empty );
        }
    }
    
    private void OnNetworkRestored()
    {
        if ( NetworkRestored != null )
        {
            NetworkRestored( this, EventArgs.Empty );
        }
    }
    
	private void Awake()
	{
		// OnDestroy clears the instance, so callers see null before Awake and after destruction.
		mInstance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	private void OnDisable()
	{
		
	}
	
	private void Update()
	{
		OnUpdate( Time.deltaTime );
	}
	
	private void OnDestroy()
	{
		CancelAllPendingRequests();
		mInstance = null;
	}

    
	public void OnUpdate( float aDt )
	{
		// Execute any long standing requests
		//
		if ( mRequests.Count > 0 )
		{
			if ( mRequests[ 0 ].RequestState == ServerRequest.State.IDLE )
            {
                // Do not dispatch requests if the server is already configured
                // to be unreachable.
                if ( SundownNimbleLoginConductor.Instance.IsNetworkOk() )
                {                    
                    // Reset local flag indicating whether or not network restored event
                    // needs to be fired.
                    if ( mServerUnreachableEventFired )
                    {
                        OnNetworkRestored();
                        mServerUnreachableEventFired = false;
                    }
                    
                    // The state is set before Send so that the next frame doesn't send the same
                    // head request again while its reply is pending.
                    mRequests[ 0 ].RequestState = ServerRequest.State.IN_POGRESS;
				    mRequests[ 0 ].Send();
                }
			}
			else if ( mRequests[ 0 ].RequestState == ServerRequest.State.COMPLETE )
			{
				mRequests.RemoveAt( 0 );
			}
		}
        
        // Poll for connectivity to the server
        if ( mConnectivityTestFrame > SERVER_REQUEST_MANAGER_CONNECTIVITY_TEST_FRAMES )
        {
            mConnectivityTestFrame = 0;
            
            if ( !SundownNimbleLoginConductor.Instance.IsNetworkOk() )
            {
                mConnectionTimeoutFrame += SERVER_REQUEST_MANAGER_CONNECTIVITY_TEST_FRAMES;                
                if ( mConnectionTimeoutFrame > SERVER_REQUEST_MANAGER_CONNECTIVITY_TIMEOUT )
                {
                    // Fire an event that the server communication manager only fires a single time before
                    // halting update of the enqueued transactions.
                    if ( mServerUnreachableEventFired == false )
                    {
                        mServerUnreachableEventFired = true;
                        OnServerUnreachable();
                    }
                }
            }
            else
            {
                // One successful check resets the failure run to zero.
                if ( mConnectionTimeoutFrame > 0 )
                {
                    mConnectionTimeoutFrame = 0;
                }
            }
        }
        ++mConnectivityTestFrame;
	}
    
	public void Enqueue( ServerRequest request )
    {
        // The endpoint is copied at enqueue time, so changing ServerEndpoint later affects only
        // requests enqueued afterwards.
        request.ServerEndpoint = ServerEndpoint;
		mRequests.Add( request );
	}
	
	public void Retry( ServerRequest request )
	{
		request.RequestState = ServerRequest.State.IDLE;
		// Inserting at index 0 with state IDLE makes this the next request OnUpdate sends, ahead
		// of everything queued earlier.
		mRequests.Insert( 0, request );
	}
	
	public void CancelAllPendingRequests()
	{
		foreach ( ServerRequest r in mRequests )
		{
			r.OnRequestCanceled();
			r.ClearAllListeners();
		}
		
		mRequests.Clear();
	}
	
	public void Flush()
	{
        // Do not dispatch requests if the server is already configured
        // to be unreachable.
        if ( SundownNimbleLoginConductor.Instance.IsNetworkOk() )
        {            
            // Unlike OnUpdate, this sends every IDLE request at once, so several can be in flight
            // together; each stays queued until it reaches the head as COMPLETE.
            foreach( ServerRequest r in mRequests )
            {
                if ( r.RequestState == ServerRequest.State.IDLE )
                {
                    r.RequestState = ServerRequest.State.IN_POGRESS;
                    r.Send();
                }
            }
        }
	}
	
	public void SafeFlush()
	{
		int noopsEmitted = 0;
		
		const int MAX_NOOPS = 150;
		// Pumps the queue synchronously for at most 150 rounds of about 10 ms each.
		// HTTPManager.OnUpdate delivers replies without the frame loop, and the loop stops early
		// once the queue is empty.
		while ( noopsEmitted++ < MAX_NOOPS )
		{
			Update();
			System.Threading.Thread.Sleep( 10 );
			BestHTTP.HTTPManager.OnUpdate();
			
			if ( this.mRequests.Count <= 0 )
			{
				break;
			}
		}
		
		// Anything still queued is sent and then cancelled, which detaches its listeners, so those
		// replies go unreported.
		Flush();
		CancelAllPendingRequests();
	}
	
	public void CloseSession()
	{
		// The flag drops right away, even though the delete request only waits its turn in the
		// queue.
		HasValidSession = false;

		EternalRequestDeleteSession request = new EternalRequestDeleteSession();
		request.RequestSucceeded += OnCloseSessionSucceeded;
		request.RequestFailed += OnCloseSessionFailed;
		Enqueue( request );
	}
	
	private void OnCloseSessionSucceeded( ServerRequest sender, RequestResultEventArgs e )
	{
		Dictionary< string, object > parsedResponse = MiniJSON.Json.Deserialize( e.ResponsePayload ) as Dictionary< string, object >;
        
		if ( parsedResponse.ContainsKey( "serverTime" ) )
		{
			mSessionTag = null;
			parsedResponse.TryGetValue( "serverTime", out mSessionTag );
		}
	}
	
	private void OnCloseSessionFailed( ServerRequest sender, RequestResultEventArgs e )
	{
	}
	
	public void AbandonTransmittedRequests()
	{
		List< ServerRequest > requestsToAbandon = new List< ServerRequest >();
		
		// Matches are collected first and removed in a second pass, because removing from
		// mRequests while enumerating it would throw. Abandoned requests keep their listeners, so
		// a late reply still runs their handlers.
		foreach( ServerRequest r in mRequests )
		{
			if ( r.RequestState != ServerRequest.State.IDLE )
			{
				requestsToAbandon.Add( r );
			}
		}
		
		foreach( ServerRequest r in requestsToAbandon )
		{
			mRequests.Remove( r );
		}
	}
	
	public string ServerEndpoint
	{
        get
        {
            return InternalServerEndpoint;
        }
        set
        {
            InternalServerEndpoint = value;
        }
	}
	
	public object SessionTag
	{
		get { return mSessionTag; }
	}
	
	private static ServerRequestManager mInstance;
	public static ServerRequestManager Instance
	{
		get { return mInstance; }
	}
}
