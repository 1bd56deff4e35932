/*
 * Describes one HTTP call to the game server and turns its outcome into events.
 * ServerRequestManager.Enqueue copies its endpoint in, and the manager later calls Send. Send
 * builds a BestHTTP request whose completion callback, OnRequestFinished, wraps the reply in
 * RequestResultEventArgs, raises exactly one of RequestSucceeded or RequestFailed, and then marks
 * the request COMPLETE. RequestState is the flag the manager reads to decide when to send the
 * request and when to drop it.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public class ServerRequest
{
    public delegate void RequestSucceededEventHandler( ServerRequest sender, RequestResultEventArgs e );
    public delegate void RequestFailedEventHandler( ServerRequest sender, RequestResultEventArgs e );
    public delegate void RequestCanceledEventHandler( ServerRequest sender );
    
    public event RequestSucceededEventHandler RequestSucceeded;
    public event RequestFailedEventHandler RequestFailed;
    public event RequestCanceledEventHandler RequestCanceled;
    
    public enum State
    {
        IDLE,
        IN_POGRESS,
        COMPLETE
    };
    
    /// <summary>
    /// IDLE means ready to send, and IN_POGRESS is set by the manager just before Send. COMPLETE is
    /// set only by OnRequestFinished, after the result events have run.
    /// </summary>
    public State RequestState { get; set; }
    public bool IncludeSessionId { get; set; }
    public bool ReauthenticateOn465 { get; set; }
    
    public enum Method
    {
        GET,
        POST,
        PUT,
        DELETE
    };
    
    public Method RequestMethod { get; set; }

    public string ServerEndpoint { get; set; }
    public string ResourceLocation { get; set; }

    public string Payload { get; set; }
    
    public Dictionary< string, string > Headers { get; set; }
    
    public enum ContentType
    {
        NONE,
        JSON
    }
    
    public ContentType RequestContentType { get; set; }
    public ContentType AcceptType { get; set; }
    
    /// <summary>
    /// Every constructor starts IDLE, sends the session header, and both expects and declares JSON.
    /// Without a payload argument there is no body, and without a headers argument an empty
    /// dictionary is made.
    /// </summary>
    public ServerRequest()
    {
        RequestState = State.IDLE;
        IncludeSessionId = true;
        ReauthenticateOn465 = true;
        RequestMethod = Method.GET;
        ResourceLocation = "/";
        Payload = null;
        Headers = new Dictionary< string, string >();
        AcceptType = ContentType.JSON;
        RequestContentType = ContentType.JSON;
    }
    
    public ServerRequest( Method method, string resourceLocation )
    {
        RequestState = State.IDLE;
        IncludeSessionId = true;
        ReauthenticateOn465 = true;
        RequestMethod = method;
        ResourceLocation = resourceLocation;
        Payload = null;
        Headers = new Dictionary< string, string >();
        AcceptType = ContentType.JSON;
        RequestContentType = ContentType.JSON;
    }
    
    public ServerRequest( Method method, string resourceLocation, string payload )
    {
        RequestState = State.IDLE;
        IncludeSessionId = true;
        ReauthenticateOn465 = true;
        RequestMethod = method;
        ResourceLocation = resourceLocation;

        Payload = payload;

        Headers = new Dictionary< string, string >();
        
        AcceptType = ContentType.JSON;
        RequestContentType = ContentType.JSON;
    }
    
    public ServerRequest( Method method, string resourceLocation, Dictionary< string, object > payload )
    {
        RequestState = State.IDLE;
        IncludeSessionId = true;
        ReauthenticateOn465 = true;
        RequestMethod = method;
        ResourceLocation = resourceLocation;

        // The body is stored already serialized, so later edits to the dictionary don't reach the
        // request.
        Payload = MiniJSON.Json.Serialize( payload );

        Headers = new Dictionary< string, string >();

        AcceptType = ContentType.JSON;
        RequestContentType = ContentType.JSON;
    }
    
    public ServerRequest( Method method, string resourceLocation, string payload, Dictionary< string, string > headers )
    {
        RequestState = State.IDLE;
        IncludeSessionId = true;
        ReauthenticateOn465 = true;
        RequestMethod = method;
        ResourceLocation = resourceLocation;

        Payload = payload;
        
        // The given dictionary is stored as is, and Send enumerates it, so it must not be null.
        Headers = headers;
        AcceptType = ContentType.JSON;
        RequestContentType = ContentType.JSON;
    }
    
    public virtual void OnRequestSucceeded( RequestResultEventArgs e )
    {
        if ( RequestSucceeded != null )
        {
            RequestSucceeded( this, e );
        }
    }
    
    public virtual void OnRequestFailed( RequestResultEventArgs e )
    {
        if ( RequestFailed != null )
        {
            RequestFailed( this, e );
        }
    }
    
    public virtual void OnRequestCanceled()
    {
        if ( RequestCanceled != null )
        {
            RequestCanceled( this );
        }
    }
    
    /// <summary>
    /// With every handler detached, a reply that arrives afterwards still runs OnRequestFinished
    /// but notifies nobody; ServerRequestManager relies on this when cancelling.
    /// </summary>
    public void ClearAllListeners()
    {
        RequestFailed = null;
        RequestSucceeded = null;
        RequestCanceled = null;
    }
    
    private BestHTTP.HTTPMethods ConvertMethod( Method localMethod )
    {
        switch ( localMethod )
        {
            case Method.GET :
                return BestHTTP.HTTPMethods.Post;
            case Method.POST :
                return BestHTTP.HTTPMethods.Post;
            case Method.PUT :
                return BestHTTP.HTTPMethods.Post;
            case Method.DELETE :
                return BestHTTP.HTTPMethods.Post;
            default :
                return BestHTTP.HTTPMethods.Get;
        }
    }
    
    /// <summary>
    /// The verb travels as a path segment between endpoint and resource. With ServerEndpoint "E",
    /// RequestMethod PUT and ResourceLocation "/x", the result is "E/put/x".
    /// </summary>
    public string Url
    {
        get
        {
            string url = ServerEndpoint;
            
            switch ( RequestMethod )
            {
                case Method.GET :
                    url += "/get";
                    break;
                    
                case Method.POST :
                    url += "/post";
                    break;
                    
                case Method.PUT :
                    url += "/put";
                    break;
                    
                case Method.DELETE :
                    url += "/delete";
                    break;
            }
            
            url += ResourceLocation;
            
            return url;
        }
    }

    public void Send()
    {
        byte[] dataForServer;

        if ( Payload != null )
        {
            // The body is ASCII-encoded, so any non-ASCII character in Payload becomes '?' on the
            // wire.
            dataForServer = System.Text.Encoding.ASCII.GetBytes( Payload.ToCharArray() );
        }
        else
        {
            // Without a payload, an empty JSON object is still sent as the body.
            string emptyJsonDictionary = "{}";
            dataForServer = System.Text.Encoding.ASCII.GetBytes( emptyJsonDictionary.ToCharArray() );
        }

        // OnRequestFinished is registered as the completion callback, so the result events fire
        // later, when BestHTTP delivers the reply, and not inside Send.
        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest( new Uri( Url ), ConvertMethod( RequestMethod ), OnRequestFinished );
        request.RawData = dataForServer;

        if ( IncludeSessionId )
        {
            // The session id is read at send time rather than at construction, so a request queued
            // earlier still carries the current id.
            request.AddHeader( "X-ETERNAL-SID", SundownEncryptedPlayerPrefs.GetSessionId() );
        }
        if ( RequestContentType == ContentType.JSON )
        {
            request.AddHeader( "Content-Type", "application/json" );
        }
        if ( AcceptType == ContentType.JSON )
        {
            request.AddHeader( "Accept", "application/json" );
        }
        foreach ( KeyValuePair< string, string > header in Headers )
        {
            request.AddHeader( header.Key, header.Value );
        }

        request.Send();
    }
    
    private void OnRequestFinished( BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response )
    {
        if ( response == null )
        {
            // This is *almost* certainly because the user lost connection to the Internet or, worse, the server shell
            // is not reachable.
            string notReachable = "MISSSION: FAILED";
            
            // A missing reply becomes a failure with HttpCode 0 and a fixed body text instead of
            // server data.
            OnRequestFailed( new RequestResultEventArgs( 0, notReachable ) );
        }
        else
        {            
            // Routing below uses the code after any httpCode in the body has been applied, not
            // necessarily the transport status.
            RequestResultEventArgs result = new RequestResultEventArgs ( response.StatusCode, response.DataAsText );
            
            // Got unauthorized response, go through to server manager and let it
            // determine that we should close the session and re-authorize
            if ( result.HttpCode == 465 )
            {
                OnRequestFailed( result );
            }
            // Provider of work will implement corresponding callbacks
            else if ( result.HttpCode == 200 )
            {                
                // Only an exact 200 counts as success; any other code, such as 201 or 204, goes to
                // RequestFailed.
                OnRequestSucceeded( result );
            }
            else
            {
                OnRequestFailed( result );
            }
        }
        
        // COMPLETE is set after the handlers return, and only then can
        // ServerRequestManager.OnUpdate drop the request from the head of its queue on a later
        // frame.
        RequestState = State.COMPLETE;
    }
}
