/*
 * Requests mission info for one bunker level, which goes into the route as its decimal string, so
 * level 3 gives /missions/3.
 */
using UnityEngine;
using MiniJSON;

public class EternalRequestGetMissionInfo : ServerRequest
{
    public EternalRequestGetMissionInfo(int bunkerLevel)
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/missions/" + bunkerLevel.ToString();
    }
}
