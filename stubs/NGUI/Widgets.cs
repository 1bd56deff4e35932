// Stand-in for the NGUI UI toolkit: widgets (UIRect, UIWidget, UIBasicSprite, UI2DSprite, UILabel), UIPanel,
// UIRoot and the small helpers on them (UI2DSpriteAnimation, TypewriterEffect). Nothing is drawn: widgets
// keep and return their values.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    private float mAlpha = 1f;

    public virtual float alpha { get { return mAlpha; } set { mAlpha = value; } }
}

public abstract class UIWidgetContainer : MonoBehaviour
{
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
    public int depth;
    public float aspectRatio = 1f;
    public Material material;
    public Pivot pivot = Pivot.Center;
    private UIPanel mPanel;

    public override float alpha { get { return color.a; } set { color.a = value; } }

    /// <summary>The panel set by hand, else the nearest one up the hierarchy.</summary>
    public UIPanel panel
    {
        get
        {
            for (Transform t = transform; mPanel == null && t != null; t = t.parent) mPanel = t.GetComponent<UIPanel>();
            return mPanel;
        }
        set { mPanel = value; }
    }

    /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
    public Vector3[] worldCorners
    {
        get
        {
            Vector2 o = PivotOffset(pivot);
            float x0 = -o.x * width, y0 = -o.y * height, x1 = x0 + width, y1 = y0 + height;
            return new[] { transform.TransformPoint(new Vector3(x0, y0)), transform.TransformPoint(new Vector3(x0, y1)),
                transform.TransformPoint(new Vector3(x1, y1)), transform.TransformPoint(new Vector3(x1, y0)) };
        }
    }

    /// <summary>Where the pivot sits in the widget's rectangle: (0,0) bottom-left to (1,1) top-right.</summary>
    internal static Vector2 PivotOffset(Pivot p) { return new Vector2((int)p % 3 * 0.5f, 1f - (int)p / 3 * 0.5f); }
}

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }

    public Type type = Type.Simple;
    public FillDirection fillDirection = FillDirection.Radial360;
    public float fillAmount = 1f;
    public bool invert;
}

public class UI2DSprite : UIBasicSprite
{
    public Sprite sprite2D;
    public Vector4 border;

    public Sprite nextSprite { set { sprite2D = value; } }
}

public class UILabel : UIWidget
{
    private string mText = "";
    public Color effectColor = Color.black;
    public int fontSize = 16;

    public string text { get { return mText; } set { mText = value ?? ""; } }

    /// <summary>Estimated from the text without markup: half the font size per character, the font size per line.</summary>
    public Vector2 printedSize
    {
        get
        {
            string[] lines = Regex.Replace(mText, @"\[[^\]]*\]", "").Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
        }
    }

    /// <summary>The [url=...] link under a world point, with the same character metrics as printedSize.</summary>
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        Vector3 p = transform.InverseTransformPoint(worldPos);
        Vector2 o = PivotOffset(pivot);
        float col = (p.x + o.x * width) / (fontSize * 0.5f), row = ((1f - o.y) * height - p.y) / fontSize;
        string url = null;
        int r = 0, c = 0;
        foreach (Match m in Regex.Matches(mText, @"\[url=([^\]]*)\]|\[[^\]]*\]|\n|[^\[\n]+|\["))
        {
            if (m.Groups[1].Success) url = m.Groups[1].Value;
            else if (m.Value == "[/url]") url = null;
            else if (m.Value == "\n") { r++; c = 0; }
            else if (m.Value[0] != '[' || m.Length == 1)
            {
                if (r == (int)Math.Floor(row) && col >= c && col < c + m.Length) return url;
                c += m.Length;
            }
        }
        return null;
    }
}

public class UIPanel : UIRect
{
    /// <summary>Panels of higher depth are on top (UICamera hits them first).</summary>
    public int depth;
    /// <summary>Clip centre (x, y) and size (z, w) in the panel's space; a zero size clips to the screen.</summary>
    public Vector4 baseClipRegion;
    public bool widgetsAreStatic;
    /// <summary>Moves the clip region against the panel's own moves, so it stays put on screen while the content scrolls.</summary>
    internal Vector2 clipOffset;
    private readonly List<UIWidget> mWidgets = new List<UIWidget>();

    public Vector4 finalClipRegion
    {
        get
        {
            if (baseClipRegion.z > 0f) return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);
            float adjust = UIRoot.list.Count > 0 ? UIRoot.list[0].pixelSizeAdjustment : 1f;
            return new Vector4(clipOffset.x, clipOffset.y, Screen.width * adjust, Screen.height * adjust);
        }
    }

    public float height { get { return finalClipRegion.w; } }

    public void AddWidget(UIWidget w) { if (!mWidgets.Contains(w)) mWidgets.Add(w); }
    public void RemoveWidget(UIWidget w) { mWidgets.Remove(w); }

    /// <summary>Nothing is drawn, so there is no geometry to rebuild.</summary>
    public void SetDirty() { }
}

/// <summary>Scales its hierarchy so manualHeight UI units fill an orthographic camera of size 1.</summary>
public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();
    public int manualHeight = 720;

    public float pixelSizeAdjustment { get { return Screen.height > 0 ? (float)manualHeight / Screen.height : 1f; } }

    private void OnEnable() { list.Add(this); }
    private void OnDisable() { list.Remove(this); }
    private void Update() { if (manualHeight > 0) transform.localScale = Vector3.one * (2f / manualHeight); }
}

/// <summary>Shows its frames on the UI2DSprite beside it, framerate frames a second.</summary>
public class UI2DSpriteAnimation : MonoBehaviour
{
    public Sprite[] frames;
    public int framerate = 20;
    public bool loop = true;
    private int mIndex;
    private float mTime;

    public void Play() { enabled = true; }
    public void Pause() { enabled = false; }

    private void Update()
    {
        if (frames == null || frames.Length == 0 || framerate <= 0) return;
        mTime += Time.deltaTime;
        if (mTime < 1f / framerate) return;
        mTime = 0f;
        if (++mIndex >= frames.Length) { mIndex = 0; if (!loop) { enabled = false; return; } }
        UI2DSprite sprite = GetComponent<UI2DSprite>();
        if (sprite != null) sprite.sprite2D = frames[mIndex];
    }
}

/// <summary>Types the text the UILabel beside it has on the first frame, at charsPerSecond (the label keeps its
/// full text), and fires onFinished.</summary>
public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    private string mText;
    private float mShown;
    private bool mActive = true;

    public bool isActive { get { return mActive; } }

    public void Finish()
    {
        if (!mActive) return;
        mActive = false;
        EventDelegate.Run(onFinished);
    }

    private void Update()
    {
        UILabel label = GetComponent<UILabel>();
        if (label == null) return;
        if (mText == null) mText = label.text;
        if (!mActive) return;
        mShown += Math.Max(1, charsPerSecond) * Time.deltaTime;
        if (mShown >= mText.Length) Finish();
    }
}
