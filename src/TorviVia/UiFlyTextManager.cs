using UnityEngine;

namespace TorviVia
{
    /// <summary>
    /// Responsible for managing text labels which fly up from a world position.
    /// </summary>
    public class UiFlyTextManager : MonoBehaviour
    {
        /// <summary>
        /// PRefab pool of fly text components.
        /// </summary>
        public PrefabGameObjectPool FlyTextPool = null;

        /// <summary>
        /// Shows the fly text.
        /// </summary>
        /// <param name="worldPosition">World position.</param>
        /// <param name="text">Text.</param>
        public void ShowFlyText(Vector3 worldPosition, string text, int fontSize = 32)
        {
            if (gameObject.activeSelf)
            {
                // A null fetch means no text is shown; the call does not queue a retry.
                FlyTextAnim label = FlyTextPool.Fetch<FlyTextAnim>();

                if (label != null)
                {
                    label.gameObject.transform.position = new Vector3(worldPosition.x, worldPosition.y, 0);
                    // The anim reports back through OnFlyTextAnimComplete, which releases the
                    // label to FlyTextPool.
                    label.Play(this, text, fontSize);
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but with explicit fill and outline colours.
        /// </summary>
        public void ShowFlyText(Vector3 worldPosition, string text, Color fontColour, Color outlineColour, int fontSize = 32)
        {
            if (gameObject.activeSelf)
            {
                FlyTextAnim label = FlyTextPool.Fetch<FlyTextAnim>();

                if (label != null)
                {
                    label.gameObject.transform.position = new Vector3(worldPosition.x, worldPosition.y, 0);
                    label.Play(this, text, fontColour, outlineColour, fontSize);
                }
            }
        }

        /// <summary>
        /// Called when the fly text anim has finished.
        /// </summary>
        /// <param name="anim">Anim.</param>
        public void OnFlyTextAnimComplete(FlyTextAnim anim)
        {
            FlyTextPool.Release(anim.gameObject);
        }
    }
}
