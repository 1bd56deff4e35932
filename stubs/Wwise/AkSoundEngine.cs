// Stand-in for the Wwise sound engine (AkSoundEngine, AkCallbackType): a sound device that takes the calls,
// keeps the states and switches it was given, plays nothing and hands back playing ids.
using System.Collections.Generic;
using UnityEngine;

/// <summary>No callback type is named by the game; the enum only types AkEventCallbackMsg.type.</summary>
public enum AkCallbackType { }

public static class AkSoundEngine
{
    static uint sLastPlayingId;
    /// <summary>State group → current state.</summary>
    public static readonly Dictionary<string, string> States = new Dictionary<string, string>();
    /// <summary>(game object instance id, switch group) → current switch.</summary>
    public static readonly Dictionary<(int, string), string> Switches = new Dictionary<(int, string), string>();

    /// <summary>Returns the playing id of the (silent) event.</summary>
    public static uint PostEvent(string eventName, GameObject gameObject) => ++sLastPlayingId;

    public static void SetState(string stateGroup, string state) => States[stateGroup] = state;

    public static void SetSwitch(string switchGroup, string switchState, GameObject gameObject) =>
        Switches[(gameObject ? gameObject.GetInstanceID() : 0, switchGroup)] = switchState;
}
