using UnityEngine;
using System.IO;

public class AndroidObbDownloadManager : MonoBehaviour
{
	/// <summary>
	/// OnGUI runs every GUI event, so these checks and the level load repeat until the level
	/// changes.
	/// </summary>
	private void OnGUI()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			// Path to the expansion file.
			string path = GooglePlayDownloader.GetExpansionFilePath();
			
			string mainOBBPath = GooglePlayDownloader.GetMainOBBPath(path);

			// If this returned null, it means that the main OBB is missing.
			// Let's try to download from Google Play.
			if (mainOBBPath == null)
			{
				// Starts fetching the main expansion file from Google Play when it is missing on
				// Android.
				GooglePlayDownloader.FetchOBB();
			}
		}

		// Loads level 1 on every platform, whether or not the expansion file is present.
		Application.LoadLevel(1);
	}
}
