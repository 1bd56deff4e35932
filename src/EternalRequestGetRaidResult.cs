/*
 * Fetches the result of a single raid, with the raid id in the route and an empty JSON object as
 * the payload.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestGetRaidResult : ServerRequest
{
    public EternalRequestGetRaidResult(string raidId)
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/gamedata/raid/results/" + raidId;

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        Payload = Json.Serialize(requestBody);
    }
}
