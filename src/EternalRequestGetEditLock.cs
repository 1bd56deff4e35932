/*
 * Asks for the play edit lock with a POST that sets no payload and adds no response handling of
 * its own.
 */
using UnityEngine;
using MiniJSON;

public class EternalRequestGetEditLock : ServerRequest
{
    public EternalRequestGetEditLock()
    {
        RequestMethod = Method.POST;
        ResourceLocation = "/gamedata/lock/play";
    }
}
