/*
 * Looks up user names for several account ids at once. The ids are sent as a JSON array under
 * accountIds in the body of a GET.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestGetUserName : ServerRequest
{
    public EternalRequestGetUserName(List<string> accountIds)
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/user/name";

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        requestBody.Add("accountIds", accountIds);
        Payload = Json.Serialize(requestBody);
    }
}
