/*
 * Uploads a whole world for one account through the admin route. The POST body is JSON holding a
 * server-clock timestamp and the world's own serialized data.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestAdminPostWorld : ServerRequest
{
    public EternalRequestAdminPostWorld(string accountId, World world)
    {
        RequestMethod = Method.POST;
        ResourceLocation = "/admin/gamedata/account/" + accountId;

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        // The timestamp is read when the request is constructed, so any delay before sending is
        // not reflected in it.
        requestBody.Add("timestamp", ServerClock.ToTimestamp(ServerClock.Now));
        requestBody.Add("world", world.SerializeWorldData());
        Payload = Json.Serialize(requestBody);
    }

    public override void OnRequestSucceeded(RequestResultEventArgs e)
    {
        base.OnRequestSucceeded(e);
    }
}
