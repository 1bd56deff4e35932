// Stand-in for the NGUI UI toolkit: UIGrid, UIScrollView, UIDragScrollView and UICenterOnChild.
// A scroll view moves its panel's transform and shifts the panel's clip region back, so the content scrolls
// under a fixed window; content bounds are the rectangles of the UIWidgets below it.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Lays its active children out in cells, in hierarchy order, maxPerLine to a line (0: one line).</summary>
public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;
    public bool repositionNow;

    /// <summary>A new list of the active children each call.</summary>
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform t in transform) if (t.gameObject.activeSelf) list.Add(t);
        return list;
    }

    public Transform GetChild(int index)
    {
        List<Transform> list = GetChildList();
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    public void Reposition()
    {
        repositionNow = false;
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            int a = maxPerLine > 0 ? i % maxPerLine : i, b = maxPerLine > 0 ? i / maxPerLine : 0;
            float z = list[i].localPosition.z;
            list[i].localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * a, -cellHeight * b, z) : new Vector3(cellWidth * b, -cellHeight * a, z);
        }
    }

    private void Start() { Reposition(); }
    private void Update() { if (repositionNow) Reposition(); }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }
    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    /// <summary>Kept for its listeners; drags here have no momentum, so it does not fire.</summary>
    public OnDragNotification onMomentumMove;
    public OnDragNotification onStoppedMoving;
    private bool mDragging;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    public bool shouldMoveHorizontally
    {
        get { float[] b = ContentBounds(); return b != null && panel != null && Mathf.RoundToInt(b[2] - b[0] - panel.finalClipRegion.z) > 0; }
    }

    /// <summary>Lines the content up with the clip region as contentPivot says (TopLeft: left and top edges).</summary>
    public void ResetPosition()
    {
        float[] b = ContentBounds();
        if (b == null || panel == null) return;
        Vector4 c = panel.finalClipRegion;
        Vector2 pv = UIWidget.PivotOffset(contentPivot);
        float dx = c.x - c.z / 2f + pv.x * (c.z - (b[2] - b[0])) - b[0], dy = c.y - c.w / 2f + pv.y * (c.w - (b[3] - b[1])) - b[1];
        Move(new Vector3(dx, dy));
    }

    /// <summary>Moves the content back inside the clip region at once; true if it had to move.</summary>
    public bool RestrictWithinBounds(bool instant)
    {
        float[] b = ContentBounds();
        if (b == null || panel == null) return false;
        Vector4 c = panel.finalClipRegion;
        Vector3 d = new Vector3(Constrain(b[0], b[2], c.x - c.z / 2f, c.x + c.z / 2f), Constrain(b[1], b[3], c.y - c.w / 2f, c.y + c.w / 2f));
        if (movement == Movement.Horizontal) d.y = 0f; else if (movement == Movement.Vertical) d.x = 0f;
        if (d.x == 0f && d.y == 0f) return false;
        MovePanel(gameObject, d);
        return true;
    }

    internal void Press(bool pressed)
    {
        if (pressed || !mDragging) return;
        mDragging = false;
        if (onDragFinished != null) onDragFinished();
        RestrictWithinBounds(false);
        if (onStoppedMoving != null) onStoppedMoving();
    }

    /// <summary>Moves the content with the finger: the screen delta is mapped through UICamera.currentCamera.</summary>
    internal void Drag(Vector2 delta)
    {
        if (!mDragging) { mDragging = true; if (onDragStarted != null) onDragStarted(); }
        Camera cam = UICamera.currentCamera;
        Vector3 d = delta;
        if (cam != null)
        {
            Vector2 pos = UICamera.touchPosition;
            Vector3 a = cam.ScreenToWorldPoint(pos - delta), b = cam.ScreenToWorldPoint(pos);
            d = transform.parent != null ? transform.parent.InverseTransformPoint(b) - transform.parent.InverseTransformPoint(a) : b - a;
        }
        Move(d);
    }

    /// <summary>Moves along the allowed axes; d is in the panel's parent space (the content moves by d).</summary>
    private void Move(Vector3 d)
    {
        if (movement == Movement.Horizontal) d.y = 0f; else if (movement == Movement.Vertical) d.x = 0f;
        MovePanel(gameObject, new Vector3(d.x, d.y));
    }

    internal static void MovePanel(GameObject go, Vector3 d)
    {
        go.transform.localPosition += d;
        UIPanel p = go.GetComponent<UIPanel>();
        if (p != null) p.clipOffset -= new Vector2(d.x, d.y);
    }

    /// <summary>How far content [min, max] must move to cover the window [cmin, cmax] (or to sit inside it when smaller).</summary>
    private static float Constrain(float min, float max, float cmin, float cmax)
    {
        bool larger = max - min > cmax - cmin;
        if (larger ? min > cmin : min < cmin) return cmin - min;
        if (larger ? max < cmax : max > cmax) return cmax - max;
        return 0f;
    }

    /// <summary>{xMin, yMin, xMax, yMax} of the active widgets below, in this panel's space; null if none.</summary>
    private float[] ContentBounds()
    {
        float[] b = null;
        foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
        {
            Vector3 p = transform.InverseTransformPoint(w.transform.position);
            Vector2 o = UIWidget.PivotOffset(w.pivot);
            float x0 = p.x - o.x * w.width, y0 = p.y - o.y * w.height;
            b = b == null ? new[] { x0, y0, x0 + w.width, y0 + w.height }
                : new[] { Math.Min(b[0], x0), Math.Min(b[1], y0), Math.Max(b[2], x0 + w.width), Math.Max(b[3], y0 + w.height) };
        }
        return b;
    }
}

/// <summary>Passes presses and drags on its object to its scroll view (set, or the nearest one up the hierarchy).</summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    private UIScrollView View
    {
        get
        {
            for (Transform t = transform.parent; scrollView == null && t != null; t = t.parent) scrollView = t.GetComponent<UIScrollView>();
            return scrollView;
        }
    }

    private void OnPress(bool pressed) { if (enabled && View != null) View.Press(pressed); }
    private void OnDrag(Vector2 delta) { if (enabled && View != null) View.Drag(delta); }
}

/// <summary>Springs the scroll view above it so a child sits at the clip region's centre, then fires onFinished.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;
    private GameObject mCenteredObject;

    public GameObject centeredObject { get { return mCenteredObject; } }

    public void CenterOn(Transform target)
    {
        UIScrollView sv = null;
        for (Transform t = transform; sv == null && t != null; t = t.parent) sv = t.GetComponent<UIScrollView>();
        if (sv == null || sv.panel == null || target == null) return;
        Vector4 c = sv.panel.finalClipRegion;
        Vector3 local = sv.transform.InverseTransformPoint(target.position);
        Vector3 d = new Vector3(c.x - local.x, c.y - local.y);
        if (sv.movement == UIScrollView.Movement.Horizontal) d.y = 0f; else if (sv.movement == UIScrollView.Movement.Vertical) d.x = 0f;
        mCenteredObject = target.gameObject;
        SpringPanel.Begin(sv.gameObject, sv.transform.localPosition + d, springStrength).onFinished = onFinished;
    }
}
