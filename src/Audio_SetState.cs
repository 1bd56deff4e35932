/*
 * Sets a Wwise state group to the configured value once, when the component starts.
 */
using UnityEngine;

[AddComponentMenu("Wwise/Audio_SetState")]
public class Audio_SetState : MonoBehaviour {

    public string stateGroup;
    public string stateValue;

    // Use this for initialization
    void Start() {

        AkSoundEngine.SetState(stateGroup, stateValue);
    }
}
