using UnityEngine;

/// <summary>
/// Puts all child particle systems on one sorting layer and lets their sorting order be set through
/// Depth.
/// </summary>
public class SetParticleLayer : MonoBehaviour
{
    /// <summary>
    /// The Particle systems tied to this object
    /// </summary>
    private ParticleSystem[] mParticleSystems;

    /// <summary>
    /// Name of the sorting layer to apply to the ParticleSystem(s)
    /// </summary>
    public string SortingLayerName = "Default";

    /// <summary>
    /// The next sortingOrder value to set
    /// </summary>
    private int mDepth;
    public int Depth
    {
        get { return mDepth; }
        set
        {
            // Writes before Start are dropped and mDepth stays unchanged, so depth only takes
            // effect once the systems are collected.
            if (mParticleSystems != null)
            {
                mDepth = value;
                foreach (ParticleSystem system in mParticleSystems)
                {
                    system.renderer.sortingOrder = mDepth;    
                }
            }
        }
    }

    // Use this for initialization
    private void Start ()
    {
        mParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
        if (mParticleSystems != null)
        {
            // Set sorting layer name
            foreach (ParticleSystem system in mParticleSystems)
            {
                system.renderer.sortingLayerName = SortingLayerName;
            }
            
            // Set initial depth
            if (mParticleSystems.Length > 0)
            {
                // Depth reads back the first system's sorting order from the prefab until it is
                // set.
                mDepth = mParticleSystems[0].renderer.sortingOrder;
            }
        }
    }
}
