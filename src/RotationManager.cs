/*
 * Keeps the screen on landscape auto-rotation and, on Android when the system auto-rotate switch
 * is off, fixes it to Landscape; the settings are applied at Start, on resume and whenever focus
 * returns.
 */
using UnityEngine;

public class RotationManager : MonoBehaviour
{
	public RotationManager()
	{
	}

    // Use this for initialization
    void Start ()
    {
        // Reuses the resume path to apply the settings once at startup.
        OnApplicationPause(false);
	}

    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            SetDeviceRotation();
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            SetDeviceRotation();
        }
    }

    void SetDeviceRotation()
    {
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        // Auto-rotation now chooses only among the orientations still enabled, with both portrait
        // ones excluded.
        Screen.orientation = ScreenOrientation.AutoRotation;
        
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass settingsSystem = new AndroidJavaClass("android.provider.Settings$System");
        // Reads the Android system auto-rotate switch; a missing value defaults to 0, which is
        // handled as rotation locked.
        int accelerometerState = settingsSystem.CallStatic<int>("getInt", contentResolver, "accelerometer_rotation", 0);
        if (accelerometerState == 0)
        {
            Screen.orientation = ScreenOrientation.Landscape;
        }
    }
}
