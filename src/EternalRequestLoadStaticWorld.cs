/*
 * Loads an account's static game data into an entity group, Build unless the caller passes
 * another. A response that does not deserialize is reported as a failure.
 */
using UnityEngine;
using MiniJSON;

public class EternalRequestLoadStaticWorld : ServerRequest
{

    /// <summary>
    /// Group the response is deserialized into; it is fixed at construction.
    /// </summary>
    private EntityGroup mEntityGroup;

    public EternalRequestLoadStaticWorld(string accountId, EntityGroup group = EntityGroup.Build)
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/gamedata/static/" + accountId;
        mEntityGroup = group;
    }

    public override void OnRequestSucceeded(RequestResultEventArgs e)
    {
        bool success = ServerSync.DeserializeGameData(e.ResponsePayload, mEntityGroup);

        if(success)
            base.OnRequestSucceeded(e);
        else
            OnRequestFailed(e);
    }
}
