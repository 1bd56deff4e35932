// Stand-in for the offer-wall SDK (Offers): a session and a wall with no offers to show. Shown, the wall
// raises its scrim and, having nothing to offer, closes again. Its notifications go, as the native plugin
// sends them, one frame later to the registered GameObject by name (GameObject.Find(...).SendMessage).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Offers
{
    [Flags] public enum OffersInterfaceOrientationMask { OFFERS_LANDSCAPE_LEFT_ORIENTATION_MASK = 1, OFFERS_LANDSCAPE_RIGHT_ORIENTATION_MASK = 2 }
    public enum OffersAndroidStoreType { OFFERS_STORE_GOOGLE }
    public enum OffersUIFrameInterval { OFFERS_FRAME_INTERVAL_30_PER_SECOND }
    public enum OffersUIUpdateMethod { OFFERS_UPDATE_VSYNC }
    public enum OffersCornerToDisplayFrom { OFFERS_CORNER_TOP_RIGHT }
    public enum OffersCallbackIdentifier { OfferWallShowScrim, OfferWallClosed }

    static bool sSession, sWallOpen;
    static readonly Dictionary<OffersCallbackIdentifier, (string target, string method)> sReceivers = new Dictionary<OffersCallbackIdentifier, (string, string)>();

    public static void initialiseOffersSession(string orientation, OffersInterfaceOrientationMask orientations, OffersAndroidStoreType store) => sSession = true;

    public static void setOffersFrameInterval(OffersUIFrameInterval interval) { }

    public static void setOffersUpdateMethod(OffersUIUpdateMethod method) { }

    public static void registerForOffersNotification(OffersCallbackIdentifier notification, string gameObjectName, string methodName) =>
        sReceivers[notification] = (gameObjectName, methodName);

    public static void activateOffersUI(OffersCornerToDisplayFrom corner)
    {
        if (!sSession || sWallOpen) return;
        sWallOpen = true;
        Notify(OffersCallbackIdentifier.OfferWallShowScrim);
        CloseWall();
    }

    public static void deactivateOffersUI() => CloseWall();

    public static void closeOffersSession()
    {
        CloseWall();
        sSession = false;
        sReceivers.Clear();
    }

    static void CloseWall()
    {
        if (!sWallOpen) return;
        sWallOpen = false;
        Notify(OffersCallbackIdentifier.OfferWallClosed);
    }

    static void Notify(OffersCallbackIdentifier notification)
    {
        if (sReceivers.TryGetValue(notification, out var r)) OffersBridge.Send(r.target, r.method, notification.ToString());
    }
}

/// <summary>The plugin's bridge object: delivers the queued messages on the main thread, every frame.</summary>
public class OffersBridge : MonoBehaviour
{
    static readonly Queue<(string target, string method, string message)> sPending = new Queue<(string, string, string)>();
    static OffersBridge sInstance;

    internal static void Send(string target, string method, string message)
    {
        sPending.Enqueue((target, method, message));
        if (sInstance == null)
        {
            GameObject go = new GameObject("OffersBridge");
            DontDestroyOnLoad(go);
            sInstance = go.AddComponent<OffersBridge>();
        }
    }

    /// <summary>Delivers the messages queued so far.</summary>
    public static void Run()
    {
        for (int n = sPending.Count; n > 0; n--)
        {
            var (target, method, message) = sPending.Dequeue();
            GameObject go = GameObject.Find(target);
            if (go != null) go.SendMessage(method, message);
            else Debug.LogWarning("Offers: object " + target + " not found for " + method);
        }
    }

    void Update() => Run();
}
