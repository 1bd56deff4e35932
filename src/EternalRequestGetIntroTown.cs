/*
 * Fetches the intro town game data and loads it into the Build entity group. If deserialization
 * reports failure, the request is reported as failed rather than succeeded.
 */
using UnityEngine;
using MiniJSON;

public class EternalRequestGetIntroTown : ServerRequest
{
    public EternalRequestGetIntroTown()
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/gamedata/intro";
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
