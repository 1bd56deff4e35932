using UnityEngine;

public class UiLoadingScreen : MonoBehaviour
{
    public GameObject LavaLampLoader;
    private bool mHasTurnedOnLavaLamp = false;

    public void Update()
    {
        // sloppy code to avoid Initialize and Start deltaTime bug
        if (!mHasTurnedOnLavaLamp)
        {
            // The flag ensures the loader is activated once, on the first Update rather than
            // during start-up.
            mHasTurnedOnLavaLamp = true;
            
            if(!LavaLampLoader.activeSelf)
            {
                LavaLampLoader.SetActive(true);
            }

        }

    }
}
