/*
 * Sends a DELETE for the session whose id is read from the encrypted player prefs when the request
 * is constructed.
 */
using UnityEngine;
using MiniJSON;

public class EternalRequestDeleteSession : ServerRequest
{
    public EternalRequestDeleteSession()
    {
        RequestMethod = Method.DELETE;
        ResourceLocation = "/session/" + SundownEncryptedPlayerPrefs.GetSessionId();
    }
}
