using UnityEngine;

/// <summary>
/// Posts music events to the Wwise sound engine and hands the engine's music sync notices (user
/// cues, bars, beats, grid) on to the callbacks registered through SetMusicCallbacks.
/// </summary>
public class WwiseMusicCallback : IMusicCallback
{
    private PostMusicMessageCallback mUserCueCallback;
    private PostMusicTempoCallback mBarCallback;
    private PostMusicTempoCallback mBeatCallback;
    private PostMusicTempoCallback mGridCallback;

    /// <summary>
    /// Forgets any registered callbacks.
    /// </summary>
    public void Initialize()
    {
        SetMusicCallbacks();
    }

    public void SetMusicCallbacks(PostMusicMessageCallback userCueCallback = null, PostMusicTempoCallback barCallback = null, PostMusicTempoCallback beatCallback = null, PostMusicTempoCallback gridCallback = null)
    {
        mUserCueCallback = userCueCallback;
        mBarCallback = barCallback;
        mBeatCallback = beatCallback;
        mGridCallback = gridCallback;
    }

    public void PostMusicEvent(string eventName, GameObject targetObject)
    {
        AkSoundEngine.PostEvent(eventName, targetObject);
    }

    public void MusicCallbackUserCue(string callbackText)
    {
        if (mUserCueCallback != null)
        {
            mUserCueCallback(callbackText);
        }
    }

    public void MusicCallbackBar(float barDuration)
    {
        if (mBarCallback != null)
        {
            mBarCallback(barDuration);
        }
    }

    public void MusicCallbackBeat(float beatDuration)
    {
        if (mBeatCallback != null)
        {
            mBeatCallback(beatDuration);
        }
    }

    public void MusicCallbackGrid(float gridDuration)
    {
        if (mGridCallback != null)
        {
            mGridCallback(gridDuration);
        }
    }
}
