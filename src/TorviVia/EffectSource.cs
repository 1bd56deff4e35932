using System;

namespace TorviVia
{
    /// <summary>
    /// Information about the source of a damage effect.
    /// </summary>
    public class EffectSource
    {
        public enum EffectSourceType
        {
            /// <summary>
            /// The source of the effect is an entity.
            /// </summary>
            Entity,
            /// <summary>
            /// The source of the effect is a world effect.
            /// </summary>
            WorldEffect,
            /// <summary>
            /// The source of the effect in unspecified.
            /// </summary>
            Unspecified
        }

        /// <summary>
        /// The type of effect source.
        /// </summary>
        public EffectSourceType Type { get; private set; }

        /// <summary>
        /// The source entity. Could be null even if Type = EffectSourceType.Entity.
        /// </summary>
        public EntityBase Entity { get; private set; }

        /// <summary>
        /// The source world effect.
        /// </summary>
        public WorldEffectBase WorldEffect { get; private set; }

        /// <summary>
        /// The entity definition of the original source, in the case where the source entity is a projectile.
        /// </summary>
        public EntityDefinition OriginalSourceDefinition { get; private set; }

        /// <summary>
        /// The entity ID of the original source, in the case where the source entity is a projectile.
        /// </summary>
        public long OriginalSourceEntityId { get; private set; }

        /// <summary>
        /// The default constructor. Sets the damage effect type to Unspecified.
        /// </summary>
        public EffectSource()
        {
            // Entity, WorldEffect and the original-source fields stay at their defaults, so
            // callers must check Type before reading them.
            Type = EffectSourceType.Unspecified;
        }

        /// <summary>
        /// A constructor that populates the object for damage effects with an entityBase source type. 
        /// </summary>
        /// <param name="sourceEntity">The entitybase for the source</param>
        public EffectSource(EntityBase sourceEntity)
        {
            Entity = sourceEntity;
            Type = EffectSourceType.Entity;

            // A projectile is credited to the entity that spawned it, so kill and damage
            // attribution survives the projectile being destroyed. Any other entity, or a
            // projectile with no spawner, is its own original source. sourceEntity must not be
            // null, as it is dereferenced here.
            if (sourceEntity.EntityState.SpawningEntity != null &&
                sourceEntity.IsOfType(EntityType.Projectile))
            {
                OriginalSourceDefinition = sourceEntity.EntityState.SpawningEntity.EntityDefinition;
                OriginalSourceEntityId = sourceEntity.EntityState.SpawningEntity.ID;
            }
            else
            {
                OriginalSourceDefinition = sourceEntity.EntityDefinition;
                OriginalSourceEntityId = sourceEntity.ID;
            }
        }

        /// <summary>
        /// A constructor that populates the object for damage effects with a world effect source type.
        /// </summary>
        /// <param name="sourceWorldEffect">The world effect where the damage comes from</param>
        public EffectSource(WorldEffectBase sourceWorldEffect)
        {
            // OriginalSourceDefinition and OriginalSourceEntityId are left unset for world
            // effects, so OriginalSourceEntityId reads 0.
            WorldEffect = sourceWorldEffect;
            Type = EffectSourceType.WorldEffect;
        }
    }

}
