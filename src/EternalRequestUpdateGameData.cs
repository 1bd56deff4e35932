/*
 * Replaces an account's raid game data with a PUT. Its body is whatever ServerSync serializes at
 * the moment the request is built.
 */
using UnityEngine;
using MiniJSON;

public class EternalRequestUpdateGameData : ServerRequest
{
    public EternalRequestUpdateGameData(string accountId)
    {
        RequestMethod = Method.PUT;
        ResourceLocation = "/gamedata/raid/account/" + accountId;
        Payload = Json.Serialize(ServerSync.SerializeGameData());
    }
}
