// Stand-in for the Google Play OBB downloader plugin (GooglePlayDownloader): the main expansion file is
// present — its content is the player's streaming assets — so there is nothing to fetch.
using UnityEngine;

public static class GooglePlayDownloader
{
    public static string GetExpansionFilePath() => Application.streamingAssetsPath;

    /// <summary>The main expansion file's path, or null when it is missing.</summary>
    public static string GetMainOBBPath(string expansionFilePath) => expansionFilePath;

    public static void FetchOBB() => Debug.Log("GooglePlayDownloader: the expansion file is present, nothing to fetch");
}
