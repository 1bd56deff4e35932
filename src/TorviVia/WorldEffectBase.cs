/*
 * Base for world effects. An effect with a host is moved to the host's centre cell on each Update,
 * and Dispose raises EffectEnded with the effect.
 */
using UnityEngine;

namespace TorviVia
{
    public abstract class WorldEffectBase : ActivatedBehavior
    {
        public delegate void WorldEffectEventHandler(WorldEffectBase effect);
        public event WorldEffectEventHandler EffectEnded;

        protected Vector2 mGridPosition;
        protected EntityBase mHost;

        public virtual void Update()
        {
            if (mHost != null)
            {
                // Every subclass shown calls base.Update first, so this repositioning happens
                // before their ticks.
                this.SetGridPosition(mHost.EntityState.CenterCell);
            }
        }

        public abstract void SetGridPosition(Vector2 newPosition);

        public virtual Vector2 GetGridPosition()
        {
            return mGridPosition;
        }

        public virtual void Dispose()
        {
            if(this.EffectEnded != null)
                this.EffectEnded(this);
        }
    }
}
