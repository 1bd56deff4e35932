/*
 * On its first Update only, multiplies the cover object's x and y scale by the scale controller's
 * current factor and activates the loader object if it is off; later frames do nothing.
 */
using UnityEngine;
using TorviVia;

public class UiStartScreenCover : MonoBehaviour
{
    public UiScaleController ScaleController = null;

    public GameObject StartScreenCoverGO;
    public GameObject LavaLampLoader;

    private bool mHasUpdated;

    public void Update()
    {
        if (!mHasUpdated)
        {
            mHasUpdated = true;
            float screenScale = ScaleController.GetCurrentScaleFactor();
            Vector3 scale = StartScreenCoverGO.transform.localScale;
            scale.x *= screenScale;
            scale.y *= screenScale;
            StartScreenCoverGO.transform.localScale = scale;

            if (!LavaLampLoader.activeSelf)
            {
                LavaLampLoader.SetActive(true);
            }
        }
    }
}
