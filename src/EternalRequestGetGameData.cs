/*
 * Fetches an account's raid game data for a list of resource ids and loads it into the entity
 * group the caller chose. A response that fails to deserialize is routed to the failure handler.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestGetGameData : ServerRequest
{
    public EternalRequestGetGameData(EntityGroup worldGroup, string accountId, List<int> resources)
    {
        // Stored so the success handler knows which group to load the response into.
        EntityGroup = worldGroup;
        RequestMethod = Method.GET;
        ResourceLocation = "/gamedata/raid/account/" + accountId;

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        requestBody.Add("resources", resources);
        Payload = Json.Serialize(requestBody);
    }

    public override void OnRequestSucceeded(RequestResultEventArgs e)
    {
        // The base success handler runs only after the data has loaded into the group; otherwise
        // the request is reported as failed.
        bool success = ServerSync.DeserializeGameData(e.ResponsePayload, EntityGroup);

        if(success)
            base.OnRequestSucceeded(e);
        else
            OnRequestFailed(e);
    }

    public EntityGroup EntityGroup
    {
        get;
        set;
    }
}
