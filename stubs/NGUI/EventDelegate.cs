// Stand-in for the NGUI UI toolkit: EventDelegate (a callback, or a target and a method name) and UIEventListener.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    private readonly MonoBehaviour mTarget;
    private readonly string mMethodName;
    private readonly Callback mCallback;

    public EventDelegate(Callback call) { mCallback = call; }
    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

    /// <summary>Runs the callback, or the target's parameterless method of that name (any access).</summary>
    public bool Execute()
    {
        if (mCallback != null) { mCallback(); return true; }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
        for (System.Type t = mTarget.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            if (m != null) { m.Invoke(mTarget, BindingFlags.DoNotWrapExceptions, null, null, null); return true; }
        }
        return false;
    }

    /// <summary>Runs every delegate of a list; callbacks may change the list while it runs.</summary>
    internal static void Run(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate d in list.ToArray()) d.Execute();
    }

    public static void Set(List<EventDelegate> list, Callback callback) { list.Clear(); list.Add(new EventDelegate(callback)); }

    public static void Add(List<EventDelegate> list, Callback callback)
    {
        if (!list.Exists(d => d.mCallback != null && d.mCallback == callback)) list.Add(new EventDelegate(callback));
    }

    public static void Remove(List<EventDelegate> list, Callback callback) { list.RemoveAll(d => d.mCallback != null && d.mCallback == callback); }
}

/// <summary>Forwards the UICamera events of its GameObject to delegates.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void BoolDelegate(GameObject go, bool state);

    public BoolDelegate onPress;

    private void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }
}
