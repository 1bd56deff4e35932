/*
 * Fetches one account's game data through the admin route and loads it into the Build entity
 * group. A response that does not deserialize is passed to the failure handler instead of the
 * success one.
 */
using UnityEngine;
using MiniJSON;

public class EternalRequestAdminGetWorld : ServerRequest
{
    public EternalRequestAdminGetWorld(string accountId)
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/admin/gamedata/account/" + accountId;
    }

    public override void OnRequestSucceeded(RequestResultEventArgs e)
    {
        bool success = ServerSync.DeserializeGameData(e.ResponsePayload, EntityGroup.Build);

        if(success)
            base.OnRequestSucceeded(e);
        else
            OnRequestFailed(e);
    }
}
