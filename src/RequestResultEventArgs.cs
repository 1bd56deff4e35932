/*
 * Wraps one server reply for the request callbacks: it keeps the status and raw body, parses the
 * body as a JSON object, and lets an httpCode inside that object override the status.
 */
using System;
using System.Collections.Generic;

public class RequestResultEventArgs : EventArgs
{
    public RequestResultEventArgs( int httpCode, string responsePayload )
    {
        HttpCode = httpCode;
        ResponsePayload = responsePayload;
        
        try
        {
            // A body that isn't a JSON object leaves ParsedResponse null through the as-cast, and
            // a parse exception leaves an empty dictionary; both cases are handled by the checks
            // below.
            ParsedResponse = MiniJSON.Json.Deserialize( responsePayload ) as Dictionary<string, object>;
        }
        catch
        {
            ParsedResponse = new Dictionary<string, object>();
        }
        
        if ( ParsedResponse != null && ParsedResponse.ContainsKey( "httpCode" ) )
        {
            // The body's status wins: a 200 reply whose body holds {"httpCode":465} ends up with
            // HttpCode 465.
            HttpCode = Convert.ToInt32( ParsedResponse[ "httpCode" ] );
        }
        
        ErrorMessage = string.Empty;
        if ( ParsedResponse != null && ParsedResponse.ContainsKey( "errorMessage" ) )
        {
            ErrorMessage = Convert.ToString( ParsedResponse[ "errorMessage" ] );
        }
    }
    
    public RequestResultEventArgs( int httpCode, string responsePayload, string errorMessage )
    {
        HttpCode = httpCode;
        ResponsePayload = responsePayload;
        
        try
        {
            ParsedResponse = MiniJSON.Json.Deserialize( responsePayload ) as Dictionary<string, object>;
        }
        catch
        {
            ParsedResponse = new Dictionary<string, object>();
        }
        
        if ( ParsedResponse != null && ParsedResponse.ContainsKey( "httpCode" ) )
        {
            HttpCode = Convert.ToInt32( ParsedResponse[ "httpCode" ] );
        }

        ErrorMessage = errorMessage;
    }

    public int HttpCode { get; set; }
    
    public string ResponsePayload { get; set; }
    
    public Dictionary< string, object > ParsedResponse { get; set; }
    
    public string ErrorMessage { get; set; }
}
