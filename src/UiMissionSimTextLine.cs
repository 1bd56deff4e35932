/*
 * One floating text line. It fades in, rises by its own label height, holds for two seconds, then
 * fades out by playing the same alpha tween in reverse and deactivates itself. A fade-out in
 * progress is marked by a finished handler on FadeInTween; ShowText removes that handler so a
 * reused line starts clean. ShowText returns the label height so a caller can stack lines.
 */
using UnityEngine;

public class UiMissionSimTextLine : MonoBehaviour {
    private const float DISPLAY_DURATION = 2.0f;

    public UILabel Label;
    public TweenAlpha FadeInTween;
    public TweenPosition MovementTween;

    private bool mInUse = false;
    private EventDelegate mOnFadeOutFinishedDelegate;
    private float mTimer;

    private void Start() {
        // Created once and reused, so FadeOut and ShowText add and remove the same delegate
        // instance.
        mOnFadeOutFinishedDelegate = new EventDelegate(this, "OnFadeOutComplete");
    }

    private void Update() {
        if (InUse) {
            // This relies on FadeOut's delegate being the only finished handler on the tween.
            if (FadeInTween.onFinished.Count == 0) {      // Not currently fading out the text
                mTimer -= World.DeltaTime;                

                if (mTimer <= 0.0f) {                    
                    FadeOut();
                }
            }
        }
    }
    
    public void MoveUp(float distance) {
        // The tween runs from the current local position to one that is distance units higher,
        // keeping x and z.
        MovementTween.from = gameObject.transform.localPosition;
        MovementTween.to = new Vector3(gameObject.transform.localPosition.x,
                                                gameObject.transform.localPosition.y + distance,
                                                gameObject.transform.localPosition.z);
        MovementTween.ResetToBeginning();
        MovementTween.PlayForward();
    }
    
    public void FadeOut() {
        FadeInTween.AddOnFinished(mOnFadeOutFinishedDelegate);
        FadeInTween.PlayReverse();
    }

    private void OnFadeOutComplete() {
        InUse = false;
    }

    public float ShowText(string text) {
        InUse = true;
        mTimer = DISPLAY_DURATION;
        Label.text = text;
        // Height is read right after the text is set, so the rise and the returned value match
        // this line's wrapped height.
        float accumulatedHeight = Label.height;        
        
        // Reused lines restart at the origin before rising.
        gameObject.transform.localPosition = Vector3.zero;

        FadeInTween.RemoveOnFinished(mOnFadeOutFinishedDelegate);
        FadeInTween.ResetToBeginning();
        FadeInTween.PlayForward();
        MoveUp(accumulatedHeight);

        return accumulatedHeight;
    }


    public bool InUse {
        get { return mInUse;  }
        set { 
            mInUse = value;
            // Setting InUse also toggles the GameObject, so lines that are not in use stop
            // receiving Update.
            gameObject.SetActive(mInUse);
        }
    }
}
