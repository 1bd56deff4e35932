/*
 * Sets a Wwise switch on this game object once at start, then logs the group and value.
 */
using UnityEngine;

[AddComponentMenu("Wwise/Audio_SetSwitch")]
public class Audio_SetSwitch : MonoBehaviour {
    public string switchGroup;
    public string switchValue;
    void Start() {
        AkSoundEngine.SetSwitch(switchGroup, switchValue, gameObject);
        Debug.Log("Set Switch Started: " + switchGroup + ": " + switchValue);
    }
}
