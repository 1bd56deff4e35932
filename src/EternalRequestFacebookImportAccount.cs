using System.Collections.Generic;
using MiniJSON;

public class EternalRequestFacebookImportAccount : ServerRequest
{
    public EternalRequestFacebookImportAccount(SundownNimbleLoginConductor conductor, Dictionary<string, object> token)
    {
        RequestMethod = Method.POST;
        ResourceLocation = "/user/importAccount";

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        requestBody.Add("personaId", conductor.PrimaryPersonaId);
        // The device id is sent twice, once under each key, and both keys must stay.
        requestBody.Add("deviceId", conductor.EADeviceId); // This value exists only for compatibility with the old native Android implementation.
        requestBody.Add("pid", conductor.PrimaryPid);
        requestBody.Add("uid", conductor.SynergyId);
        requestBody.Add("hwid", conductor.HWID);
        requestBody.Add("eadeviceid", conductor.EADeviceId);
        requestBody.Add("platform", conductor.PlatformString); // This value exists only for compatibility with the old native Android implementation.
        // The token is nested unchanged inside the body as a JSON object.
        requestBody.Add("token", token);
        Payload = Json.Serialize(requestBody);
    }
}
