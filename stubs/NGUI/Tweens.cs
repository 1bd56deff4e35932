// Stand-in for the NGUI UI toolkit: UITweener and the Tween* components, and SpringPanel. They move their
// value over frames with UnityEngine.Time.deltaTime (linear; animationCurve is kept but not applied).
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve();
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    private float mDuration = 1f;
    private float mFactor;
    private int mDirection = 1;

    public float duration { get { return mDuration; } set { mDuration = value; } }

    public void PlayForward() { mDirection = 1; enabled = true; }
    public void PlayReverse() { mDirection = -1; enabled = true; }

    /// <summary>Back to the start of the current direction: from when forward, to when reverse.</summary>
    public void ResetToBeginning() { mFactor = mDirection < 0 ? 1f : 0f; Sample(mFactor); }

    public void SetOnFinished(EventDelegate.Callback callback) { EventDelegate.Set(onFinished, callback); }
    public void SetOnFinished(EventDelegate del) { onFinished.Clear(); onFinished.Add(del); }
    public void AddOnFinished(EventDelegate del) { if (!onFinished.Contains(del)) onFinished.Add(del); }
    public void RemoveOnFinished(EventDelegate del) { onFinished.Remove(del); }

    /// <summary>
    /// In this stub only TweenAlpha, TweenPosition and TweenScale override this, so on TweenColor,
    /// TweenHeight and TweenRotation it does nothing; in NGUI each of those sets to from its
    /// current value.
    /// </summary>
    public virtual void SetEndToCurrentValue() { }

    protected abstract void Sample(float factor);

    protected void Update()
    {
        mFactor += (mDuration > 0f ? Time.deltaTime / mDuration : 2f) * mDirection;
        if (style == Style.Loop) mFactor -= Mathf.Floor(mFactor);
        else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor > 1f ? 2f - mFactor : -mFactor);
            mDirection = -mDirection;
        }
        else if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor);
            enabled = false;
            EventDelegate.Run(onFinished);
            return;
        }
        Sample(mFactor);
    }
}

/// <summary>Fades the UIRect on its GameObject (or below it).</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    private UIRect mRect;

    private UIRect Rect
    {
        get
        {
            if (mRect == null) mRect = GetComponent<UIRect>();
            if (mRect == null) mRect = GetComponentInChildren<UIRect>();
            return mRect;
        }
    }

    public float value { get { return Rect != null ? Rect.alpha : 1f; } set { if (Rect != null) Rect.alpha = value; } }

    protected override void Sample(float factor) { value = Mathf.Lerp(from, to, factor); }
    public override void SetEndToCurrentValue() { to = value; }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void Sample(float factor)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.color = Color.Lerp(from, to, factor);
    }
}

public class TweenHeight : UITweener
{
    public int from = 100;
    public int to = 100;

    protected override void Sample(float factor)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.height = Mathf.RoundToInt(Mathf.Lerp(from, to, factor));
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Sample(float factor) { transform.localPosition = Vector3.Lerp(from, to, factor); }
    public override void SetEndToCurrentValue() { to = transform.localPosition; }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value { get { return transform.localRotation; } }

    protected override void Sample(float factor) { transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor)); }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void Sample(float factor) { transform.localScale = Vector3.Lerp(from, to, factor); }
    public override void SetEndToCurrentValue() { to = transform.localScale; }
}

/// <summary>Moves between the positions and scales of two transforms.</summary>
public class TweenTransform : UITweener
{
    public Transform from;
    public Transform to;

    protected override void Sample(float factor)
    {
        // With from unset nothing moves here, whereas NGUI's TweenTransform then starts from the
        // transform's own position, rotation and scale. NGUI also slerps the rotation between the
        // two transforms, but this stub never changes rotation.
        if (from == null || to == null) return;
        transform.position = Vector3.Lerp(from.position, to.position, factor);
        transform.localScale = Vector3.Lerp(from.localScale, to.localScale, factor);
    }
}

/// <summary>Springs a scroll view's panel to a local position, keeping its clip region in place on screen.</summary>
public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    internal Vector3 target;
    internal float strength = 10f;
    internal OnFinished onFinished;

    internal static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    private void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = Vector3.Lerp(before, target, strength * Time.deltaTime);
        bool done = (target - after).sqrMagnitude < 0.01f;
        if (done) after = target;
        UIScrollView.MovePanel(gameObject, after - before);
        if (!done) return;
        enabled = false;
        if (onFinished != null) onFinished();
    }
}
