using UnityEngine;

/// <summary>
/// The client's build number, read once from the TextAsset "cl" (the changelist the client was
/// built from), and the server's version as the server last reported it.
/// </summary>
public class Version
{
    private static int sClientVersion = -1;

    public static int ClientVersion
    {
        get
        {
            if (sClientVersion < 0)
            {
                TextAsset clAsset = (TextAsset)Resources.Load("cl", typeof(TextAsset));
                sClientVersion = int.Parse(clAsset.text.Trim());
            }
            return sClientVersion;
        }
    }

    public static string ServerVersion { get; set; } = string.Empty;
}
