/*
 * Builds a bare GET to the heartbeat route, with no payload and no response handling of its own.
 */
using UnityEngine;
using MiniJSON;

public class EternalRequestGetHeartbeat : ServerRequest
{
    public EternalRequestGetHeartbeat()
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/heartbeat";
    }
}
