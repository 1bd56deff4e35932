using TorviVia;
using UnityEngine;

public class EntityParticleLayerSetter : MonoBehaviour 
{
    public EntityBase Entity;
    public SetParticleLayer[] LayerSetters;
    public bool SetParticlesBehindEntity = false;
    
    const float DEPTH_OFFSET = 0.2f;

    /// <summary>
    /// Runs every frame and does nothing while Entity is null, so setters keep the last depth they
    /// were given.
    /// </summary>
    public void Update () 
    {
        if (Entity != null)
        {
            // Take the sum of the unit's x, y and altitude and multiply by 100 to determine depth
            int depth = (int)((Entity.EntityState.CurrentCell.x + Entity.EntityState.RenderOffset.x + Entity.EntityState.CurrentCell.y + Entity.EntityState.RenderOffset.y - Entity.EntityState.Altitude + ( SetParticlesBehindEntity ? DEPTH_OFFSET : -DEPTH_OFFSET)) * -100);
            // Every setter gets the same depth each frame, so a setter added to the array later
            // picks it up on the next Update without other bookkeeping.
            foreach (SetParticleLayer layerSetter in LayerSetters)
            {
				layerSetter.Depth = depth;
            }
        }
    }
}
