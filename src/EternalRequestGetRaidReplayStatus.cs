/*
 * Asks for the replay status of several raids at once. The ids go out as a JSON array under
 * raidIds, and an empty list is sent as an empty array.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestGetRaidReplayStatus : ServerRequest
{
    public EternalRequestGetRaidReplayStatus(List<string> raidIds)
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/gamedata/raid/replay/status";

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        requestBody.Add("raidIds", raidIds);
        Payload = Json.Serialize(requestBody);
    }
}
