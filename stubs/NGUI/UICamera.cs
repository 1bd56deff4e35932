// Stand-in for the NGUI UI toolkit: UICamera. The start delivers touches through the static Press/Move/Release;
// they become OnPress(bool), OnDrag(Vector2), OnClick() and OnDoubleClick() sent
// (SendMessage) to the touched GameObject, or to fallThrough when no collider is hit. The start sets
// UnityEngine's Input (mouse/touches) to the same point first: handlers read Input.mousePosition.
// Hit test: each active BoxCollider (center/size in its own space; a size with x or y <= 0 uses the rectangle
// of the UIWidget beside it), at the screen point mapped through the camera of the UICamera under the same
// root (else the first UICamera). Highest depth wins: panel depth * 1000 + widget depth.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static Camera currentCamera;
    public static GameObject fallThrough;
    public static Vector3 lastWorldPosition;
    public bool useMouse = true;
    public bool useTouch = true;

    internal static Vector2 touchPosition;
    private static readonly List<UICamera> sList = new List<UICamera>();
    private static GameObject sPressed, sLastClicked;
    private static Vector2 sPressPosition;
    private static bool sDown, sDragged;
    private static float sLastClickTime = -1f;
    private const float DragThreshold = 10f, DoubleClickTime = 0.25f;

    private void OnEnable()
    {
        sList.Add(this);
        if (currentCamera == null) currentCamera = GetComponent<Camera>();
    }

    private void OnDisable() { sList.Remove(this); }

    /// <summary>For the start: a finger goes down at screen pixel (x, y), origin bottom-left.</summary>
    public static void Press(float x, float y)
    {
        sDown = sList.Count == 0 || sList.Exists(c => c.useTouch || c.useMouse);
        if (!sDown) return;
        touchPosition = sPressPosition = new Vector2(x, y);
        sDragged = false;
        sPressed = Raycast(touchPosition);
        Notify(sPressed, "OnPress", true);
    }

    /// <summary>For the start: the finger moves; once it is DragThreshold pixels from where it went down, OnDrag(delta).</summary>
    public static void Move(float x, float y)
    {
        Vector2 pos = new Vector2(x, y);
        if (!sDown || (!sDragged && (pos - sPressPosition).magnitude < DragThreshold)) return;
        Vector2 delta = pos - touchPosition;
        touchPosition = pos;
        sDragged = true;
        Notify(sPressed, "OnDrag", delta);
    }

    /// <summary>For the start: the finger goes up; OnPress(false), then OnClick if it was not a drag and ends on the same object.</summary>
    public static void Release(float x, float y)
    {
        if (!sDown) return;
        Move(x, y);
        sDown = false;
        GameObject go = sPressed;
        sPressed = null;
        Notify(go, "OnPress", false);
        if (!sDragged && go != null && Raycast(new Vector2(x, y)) == go) Click(go);
    }

    private static void Click(GameObject go)
    {
        Notify(go, "OnClick", null);
        if (go == sLastClicked && Time.time - sLastClickTime < DoubleClickTime) Notify(go, "OnDoubleClick", null);
        sLastClicked = go;
        sLastClickTime = Time.time;
    }

    private static void Notify(GameObject go, string name, object arg)
    {
        if (go != null) go.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>The object under a screen point (see the top of the file), else fallThrough.</summary>
    private static GameObject Raycast(Vector2 pos)
    {
        GameObject best = null;
        int bestDepth = 0;
        foreach (BoxCollider bc in FindObjectsOfType<BoxCollider>())
        {
            GameObject go = bc.gameObject;
            UIButton button = go.GetComponent<UIButton>();
            UICamera uc = CameraFor(go.transform);
            Camera cam = uc != null ? uc.GetComponent<Camera>() : null;
            if (!go.activeInHierarchy || (button != null && !button.isEnabled) || cam == null) continue;
            Vector3 world = cam.ScreenToWorldPoint(pos);
            Vector3 p = go.transform.InverseTransformPoint(world), c = bc.center, s = bc.size;
            UIWidget w = go.GetComponent<UIWidget>();
            if ((s.x <= 0f || s.y <= 0f) && w != null)
            {
                Vector2 o = UIWidget.PivotOffset(w.pivot);
                c = new Vector3((0.5f - o.x) * w.width, (0.5f - o.y) * w.height);
                s = new Vector3(w.width, w.height);
            }
            if (Math.Abs(p.x - c.x) > s.x / 2f || Math.Abs(p.y - c.y) > s.y / 2f) continue;
            int depth = Depth(go);
            if (best != null && depth <= bestDepth) continue;
            best = go;
            bestDepth = depth;
            currentCamera = cam;
            lastWorldPosition = world;
        }
        if (best == null && currentCamera != null) lastWorldPosition = currentCamera.ScreenToWorldPoint(pos);
        return best != null ? best : fallThrough;
    }

    /// <summary>The UICamera under the same root as t, else the first; null if it takes no input.</summary>
    private static UICamera CameraFor(Transform t)
    {
        if (sList.Count == 0) return null;
        UICamera found = sList[0];
        foreach (UICamera uc in sList) if (uc.transform.root == t.root) { found = uc; break; }
        return found.useTouch || found.useMouse ? found : null;
    }

    /// <summary>The widget's depth (or the lowest depth of the widgets below) plus its panel's depth * 1000.</summary>
    private static int Depth(GameObject go)
    {
        UIWidget w = go.GetComponent<UIWidget>();
        if (w == null)
            foreach (UIWidget child in go.GetComponentsInChildren<UIWidget>())
                if (w == null || child.depth < w.depth) w = child;
        if (w == null) return 0;
        UIPanel p = w.panel;
        return (p != null ? p.depth * 1000 : 0) + w.depth;
    }
}
