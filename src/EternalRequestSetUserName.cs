/*
 * Posts a new user name for an account, with the account id in the route and the name under
 * userName in the JSON body.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestSetUserName : ServerRequest
{
    public EternalRequestSetUserName(string accountId, string userName)
    {
        RequestMethod = Method.POST;
        ResourceLocation = "/user/updatename/" + accountId;

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        requestBody.Add("userName", userName);
        Payload = Json.Serialize(requestBody);
    }
}
