// Stand-in for the Google Play OBB downloader plugin (GooglePlayDownloader): it answers from the file system
// whether the main expansion file (main.*.obb) is in the expansion folder (the player's streaming assets);
// there is no Google Play to download it from here.
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static string GetExpansionFilePath() => Application.streamingAssetsPath;

    /// <summary>The main expansion file's path, or null when it is missing.</summary>
    public static string GetMainOBBPath(string expansionFilePath) =>
        Directory.Exists(expansionFilePath) ? Directory.GetFiles(expansionFilePath, "main.*.obb").FirstOrDefault() : null;

    public static void FetchOBB() => Debug.Log("GooglePlayDownloader: the main expansion file is missing and can't be downloaded here");
}
