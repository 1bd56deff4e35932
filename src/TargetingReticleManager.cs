/*
 * Hands out a pooled reticle object for a named projectile and sizes it to a radius, then takes
 * reticles back by offering them to pools in turn. GetReticleForProjectile picks a pool by name
 * and falls back to the standard pool. It then sets either pulsing limits or the transform scale,
 * or, for BigMortar only, drives an AnimateScale toward a diameter.
 */
using UnityEngine;

public class TargetingReticleManager : MonoBehaviour
{
    public PrefabGameObjectPool StandardReticlePool;
    public PrefabGameObjectPool BigReticlePool;
    public PrefabGameObjectPool FireReticlePool;
    public PrefabGameObjectPool BballReticlePool;
    public PrefabGameObjectPool CrateReticlePool;
    public PrefabGameObjectPool DiscoReticlePool;
    public PrefabGameObjectPool HealReticlePool;
    public PrefabGameObjectPool CureReticlePool;
    public PrefabGameObjectPool ShockReticlePool;
    public PrefabGameObjectPool CowReticlePool;
    public PrefabGameObjectPool OilSlickReticlePool;
    /// <summary>
    /// Shrinks the BigMortar diameter slightly: radius 2 gives 2 * 2 * 0.975 = 3.9.
    /// </summary>
    private static float INDICATOR_SIZE_FACTOR = 0.975f;

    public GameObject GetReticleForProjectile(string projectileName, float radius = 2f)
    {
        GameObject result = null;
        bool isScaledByAnimation = false;
        // Unlisted names, including null, take the standard pool; only BigMortar is marked as
        // scaled by animation.
        switch (projectileName)
        {
            case "BigMortar":
                result = this.BigReticlePool.Fetch();
                isScaledByAnimation = true;
                break;
            case "FireMortar":
                result = this.FireReticlePool.Fetch();
                break;
            case "DiscoMortar":
                result = this.DiscoReticlePool.Fetch();
                break;
            case "OilMortar":
                result = this.OilSlickReticlePool.Fetch();
                break;
            case "CrateMortar":
                result = this.CrateReticlePool.Fetch();
                break;
            case "BounceMortar":
                result = this.BballReticlePool.Fetch();
                break;
            case "HealMortar":
                result = this.HealReticlePool.Fetch();
                break;
            case "CureMortar":
                result = this.CureReticlePool.Fetch();
                break;
            case "ShockMortar":
                result = this.ShockReticlePool.Fetch();
                break;
            case "CowMortar":
                result = this.CowReticlePool.Fetch();
                break;
            default:
                result = this.StandardReticlePool.Fetch();
                break;
        }
        // Non-animated reticles get a single scale factor, applied either to AnimatePulsing with a
        // maximum 20 percent larger, or to the transform when no pulsing component is found.
        if (!isScaledByAnimation)
        {
            // Radius 2, the default, gives 2 / 1.86, about 1.075, so pulsing runs from about 1.075
            // to about 1.29.
            float scale = radius / 1.86f;
            AnimatePulsing animatePulsing = result.GetComponent<AnimatePulsing>();
            if (animatePulsing != null)
            {
                animatePulsing.MinScale = scale;
                animatePulsing.MaxScale = scale * 1.2f;
            }
            else
            {
                // Only x and y are set; z keeps whatever the fetched object already had.
                Vector3 localScale = result.transform.localScale;
                localScale.x = (localScale.y = scale);
                result.transform.localScale = localScale;
            }
        }
        else
        {
            // Searches children as well as the root; if no AnimateScale is found, the BigMortar
            // reticle is returned without any size change.
            AnimateScale animateScale = result.GetComponentInChildren<AnimateScale>();
            if (animateScale != null)
            {
                float diameter = radius * 2f * TargetingReticleManager.INDICATOR_SIZE_FACTOR;
                animateScale.ScaleTo = new Vector3(diameter, diameter, 1f);
                animateScale.ResetAnimation();
                animateScale.Apply();
            }
        }
        return result;
    }

    public bool ReleaseReticle(GameObject reticle)
    {
        // The || chain stops at the first pool whose Release returns true, so later pools are not
        // asked; a false result means no pool took the object.
        return this.StandardReticlePool.Release(reticle) || 
            this.BigReticlePool.Release(reticle) ||
            this.FireReticlePool.Release(reticle) ||
            this.DiscoReticlePool.Release(reticle) ||
            this.OilSlickReticlePool.Release(reticle) ||
            this.CrateReticlePool.Release(reticle) ||
            this.BballReticlePool.Release(reticle) ||
            this.HealReticlePool.Release(reticle) ||
            this.CureReticlePool.Release(reticle) ||
            this.ShockReticlePool.Release(reticle) ||
            this.CowReticlePool.Release(reticle);
    }
}
