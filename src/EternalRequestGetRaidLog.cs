/*
 * Requests an account's raid log with a GET. The caller's last sync timestamp is sent as a JSON
 * number under lastSyncTime in the body.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestGetRaidLog : ServerRequest
{
    public EternalRequestGetRaidLog(string accountId, long lastSyncTimestamp)
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/gamedata/raid/log/account/" + accountId;

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        requestBody.Add("lastSyncTime", lastSyncTimestamp);
        Payload = Json.Serialize(requestBody);
    }
}
