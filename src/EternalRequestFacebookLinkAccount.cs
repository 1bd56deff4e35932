/*
 * Links an account by POSTing the conductor's persona id, pid, uid and platform string. The
 * caller's token dictionary is nested whole under "token", so its keys reach the server unchanged
 * as a JSON object.
 */
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestFacebookLinkAccount : ServerRequest
{
    public EternalRequestFacebookLinkAccount(SundownNimbleLoginConductor conductor, Dictionary<string, object> token)
    {
        RequestMethod = Method.POST;
        ResourceLocation = "/user/linkAccount"; 

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        requestBody.Add("personaId", conductor.PrimaryPersonaId);
        requestBody.Add("pid", conductor.PrimaryPid);
        requestBody.Add("uid", conductor.SynergyId);
        requestBody.Add("platform", conductor.PlatformString);
        requestBody.Add("token", token);
        Payload = Json.Serialize(requestBody);
    }
}
