/*
 * Asks the server with a GET whether the conductor's primary persona id has a linked account; the
 * payload is an empty JSON object, "{}".
 */
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestFacebookCheckLinkedAccount : ServerRequest
{
    public EternalRequestFacebookCheckLinkedAccount(SundownNimbleLoginConductor conductor)
    {
        RequestMethod = Method.GET;
        ResourceLocation = "/user/checkLinkedAccount/" + conductor.PrimaryPersonaId;
        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        Payload = Json.Serialize(requestBody);
    }
}
