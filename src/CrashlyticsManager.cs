/*
 * Keeps one persistent instance of a crash-reporting component and, on Android, hands the current
 * activity to a Java plugin class's static Initialize; other platforms do nothing.
 */
using UnityEngine;

/// <summary>
/// CrashlyticsManager is a singleton that enables crash reporting on the device.
/// </summary>
public class CrashlyticsManager : MonoBehaviour
{
    /// <summary>
    /// Constructor is private to prevent instantiation.
    /// </summary>
    private CrashlyticsManager() { }

    private static CrashlyticsManager mInstance = null;

    public void Awake()
    {
        // The first instance to wake becomes the singleton and survives scene loads; any later
        // instance destroys its own GameObject.
        if (!mInstance)
        {
            mInstance = this;
            DontDestroyOnLoad(this);
        }
        else if (this != mInstance)
        {
            Destroy(gameObject);
        }
    }

    public static CrashlyticsManager Instance
    {
        get
        {
            // Try to find an instance, if none exists.
            if (!mInstance)
            {
                // Falls back to an instance already in the loaded scenes, for callers that run
                // before any Awake has set mInstance.
                mInstance = FindObjectOfType<CrashlyticsManager>();
                DontDestroyOnLoad(mInstance.gameObject);
            }

            return mInstance;
        }
    }

    public void EnableCrashlytics()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // The using blocks release each JNI reference once Initialize returns.
            using(AndroidJavaClass jc = new AndroidJavaClass("com.ea.gp.sundown.plugin.crashlytics.CrashlyticsReporting"))
            {
                using(AndroidJavaClass jc2 = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using(AndroidJavaObject jo = jc2.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        jc.CallStatic("Initialize", jo);
                    }
                }
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
 
        }
    }
}
