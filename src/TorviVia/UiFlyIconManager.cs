using UnityEngine;

namespace TorviVia
{
    /// <summary>
    /// Responsible for managing powerup icons which fly up from a world position.
    /// </summary>
    /// 
    public class UiFlyIconManager : MonoBehaviour
    {
        /// <summary>
        /// PRefab pool of powerup fly icon components.
        /// </summary>
        public PrefabGameObjectPool PowerupFlyIconPool = null;

        /// <summary>
        /// Shows the powerup fly icon.
        /// </summary>
        /// <param name="worldPosition">World position.</param>
        /// <param name="assetId">Asset identifier.</param>
        /// <param name="text">Text.</param>
        public void ShowPowerupFlyIcon(Vector3 worldPosition, string assetId, string text)
        {
            if (gameObject.activeSelf)
            {
                // Fetch can return null, for example when the pool runs out; the request is then
                // dropped silently.
                FlyIconAnim flyIcon = PowerupFlyIconPool.Fetch<FlyIconAnim>();

                if (flyIcon != null)
                {
                    // Z is flattened to 0 so the icon renders on the UI plane.
                    flyIcon.gameObject.transform.position = new Vector3(worldPosition.x, worldPosition.y, 0);
                    // Passing this as the owner lets the anim call OnFlyIconAnimComplete, which
                    // returns it to the pool.
                    flyIcon.Play(this, assetId, text);
                }
            }
        }

        /// <summary>
        /// Called when the fly icon anim has finished.
        /// </summary>
        /// <param name="anim">Anim.</param>
        public void OnFlyIconAnimComplete(FlyIconAnim anim)
        {
            PowerupFlyIconPool.Release(anim.gameObject);
        }
    }
}
