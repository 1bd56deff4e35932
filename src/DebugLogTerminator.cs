using UnityEngine;

// Performs proper cleanup of the DebugLog when the game is exited.
public class DebugLogTerminator : MonoBehaviour
{
    private bool mIsQuitting;

    /// <summary>
    /// Cleanup runs only on a quit-time destroy, so a scene change that destroys this object
    /// doesn't close the global log.
    /// </summary>
    private void OnApplicationQuit()
    {
        mIsQuitting = true;
    }

    private void OnDestroy()
    {
        if (mIsQuitting)
        {
            DebugLog.Instance.Cleanup();
        }
    }
}
