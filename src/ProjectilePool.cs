using System;
using System.Collections.Generic;
using UnityEngine;

public class ProjectilePool : MonoBehaviour
{
    private class ProjectileTypeCollection
    {
        public GameObjectPool Pool;

        public List<UnitBase> ActiveProjectiles;

        public ProjectileTypeCollection(Func<GameObject> instantiationMethod, int initialPoolSize = 2, int allocationSize = 2)
        {
            this.Pool = new GameObjectPool(instantiationMethod, initialPoolSize, allocationSize);
            this.ActiveProjectiles = new List<UnitBase>();
        }
    }

    public UnitFactory UnitFactory;

    private string mCurrentProjectileName;

    // Current level of mCurrentProjectileName that the pool should fetch from or release into
    private int mCurrentProjectileLevel = 0;

    // Mapping of projectilename to projectile pool for that type of projectile, where
    // sub arrays contain a projectile pool for each level of a projectile type
    // ie mProjectileTypeCollections["Fireball"][0] points to level 1 Fireball projectiles
    private Dictionary<string, ProjectileTypeCollection[]> mProjectileTypeCollections;

    public bool IsInitialized { get; private set; }

    public void Initialize()
    {
        if (!this.IsInitialized)
        {
            // Walk through all registered unit definitions for each level and generate a ProjectileTypeCollection for any that are projectiles
            this.mProjectileTypeCollections = new Dictionary<string, ProjectileTypeCollection[]>();
            foreach (KeyValuePair<string, UnitTemplate> template in UnitTemplateModel.Instance().Templates)
            {
                // The array length is taken from the highest level, so every level from 1 up to
                // that value has a slot.
                UnitDefinition validateDef = template.Value.GetHighestLevelDefinition(); // Any definition will do; we're just looking for valid types on any level
                if (validateDef.IsOfType(EntityType.Projectile))
                {
                    // This leaves mCurrentProjectileName set to the last projectile type seen
                    // until the first FetchProjectile overwrites it.
                    this.mCurrentProjectileName = template.Key;
                    int numberOfLevels = validateDef.Level; // since all projectiles at all levels have same flags, use the highest-level definition
                    ProjectileTypeCollection[] collectionArray = new ProjectileTypeCollection[numberOfLevels];
                    this.mProjectileTypeCollections.Add(this.mCurrentProjectileName, collectionArray);
                }
            }

            this.IsInitialized = true;
        }
    }

    /// <summary>
    /// Initialize must have run first, because the type dictionary is only created there. Unknown
    /// projectile names return null without changing the current name or level.
    /// </summary>
    public UnitBase FetchProjectile(string projectileName, int level)
    {
        if (this.mProjectileTypeCollections.ContainsKey(projectileName))
        {
            // These fields must be set before Pool.Fetch. When the pool has to grow, it calls
            // InstantiateProjectile, which reads these fields to decide which unit and level to
            // create.
            this.mCurrentProjectileName = projectileName;
            this.mCurrentProjectileLevel = level;

            ProjectileTypeCollection[] collectionsArray = this.mProjectileTypeCollections[this.mCurrentProjectileName];

            // Levels are 1-based, and an out-of-range level falls back to level 1. For example,
            // level 0 or level 5 on a type with 3 levels both fetch from index 0.
            if (this.mCurrentProjectileLevel <= 0 || collectionsArray.Length < this.mCurrentProjectileLevel) // default to level 1 (index 0)
            {
                this.mCurrentProjectileLevel = 1;
            }

            ProjectileTypeCollection collection = collectionsArray[this.mCurrentProjectileLevel - 1];

            // Level pools are created lazily on first fetch, so array slots for levels never
            // requested stay null.
            if (collection == null)
            {
                collection = new ProjectileTypeCollection(this.InstantiateProjectile);
                collectionsArray[this.mCurrentProjectileLevel - 1] = collection;
            }

            // Get a projectile from the game object pool for this projectile type
            UnitBase projectile = collection.Pool.Fetch<UnitBase>();

            // Only a non-null fetch joins the active list, so UpdateProjectiles only walks
            // projectiles that were actually handed out.
            if (projectile != null)
            {
                // Add the projectile to the list of active entities of this type
                collection.ActiveProjectiles.Add(projectile);
            }

            return projectile;
        }

        return null;
    }

    public void UpdateProjectiles()
    {
        if (this.IsInitialized)
        {
            // Releases are collected first and applied after the inner loop, because removing from
            // ActiveProjectiles while enumerating it would throw.
            List<UnitBase> projectilesToRelease = new List<UnitBase>();
            foreach (KeyValuePair<string, ProjectileTypeCollection[]> collectionArrayPair in this.mProjectileTypeCollections)
            {
                // Walk through the active pools of each projectile type
                foreach (ProjectileTypeCollection collection in collectionArrayPair.Value)
                {
                    if (collection != null)
                    {
                        // Update all active projectiles of this type (and mark inactive/hit projectiles for release)
                        foreach (UnitBase projectile in collection.ActiveProjectiles)
                        {
                            // A projectile whose GameObject was deactivated since the last frame
                            // is treated as spent. It is returned to the pool instead of being
                            // updated.
                            if (projectile == null || !projectile.gameObject.activeSelf)
                            {
                                // Mark inactive or hit projectiles to release
                                projectilesToRelease.Add(projectile);
                            }
                            else
                            {
                                // Projectile is still active; update it
                                projectile.UpdateEntity();
                            }
                        }

                        // Release any inactive/hit projectiles to the projectile type pool and remove them from the active projectiles list of this type
                        this.ReleaseProjectiles(collection, projectilesToRelease);
                        // The list is cleared per collection so that projectiles of one type or
                        // level are never released into another type's pool.
                        projectilesToRelease.Clear();
                    }
                }
            }
        }
    }

    public void DeactivateAllActiveProjectiles()
    {
        if (this.IsInitialized)
        {
            TargetingReticleManager reticleManager = World.Instance.ReticleManager;

            List<UnitBase> releaseProjectiles = new List<UnitBase>();
            foreach (KeyValuePair<string, ProjectileTypeCollection[]> collectionArrayPair in this.mProjectileTypeCollections)
            {
                // Walk through the active pools of each projectile type
                foreach (ProjectileTypeCollection collection in collectionArrayPair.Value)
                {
                    if (collection != null)
                    {
                        foreach (UnitBase unit in collection.ActiveProjectiles)
                        {
                            // Reticles belong to the projectile's state. They are handed back to
                            // the shared reticle manager before the list is cleared, so none stay
                            // active after the projectile is pooled.
                            foreach (GameObject reticle in unit.EntityState.GameObjectList)
                            {
                                reticle.SetActive(false);
                                reticleManager.ReleaseReticle(reticle);
                            }

                            unit.EntityState.GameObjectList.Clear();
                            // Deactivating here matches the state UpdateProjectiles treats as
                            // spent, so every pooled projectile goes back inactive.
                            unit.gameObject.SetActive(false);
                            releaseProjectiles.Add(unit);
                        }

                        // Release any active projectiles to the projectile type pool and remove them from the active projectiles list of this type
                        this.ReleaseProjectiles(collection, releaseProjectiles);
                        releaseProjectiles.Clear();
                    }
                }
            }
        }
    }

    private void ReleaseProjectiles(ProjectileTypeCollection collectionToReleaseFrom, List<UnitBase> projectilesToRelease)
    {
        foreach (UnitBase projectile in projectilesToRelease)
        {
            // The projectile is removed from the active list as well as returned to the pool;
            // otherwise it would be updated while also sitting in the pool.
            collectionToReleaseFrom.ActiveProjectiles.Remove(projectile);

            // Put the projectile back into the pool for this projectile type
            collectionToReleaseFrom.Pool.Release(projectile.gameObject);
        }
    }

    private GameObject InstantiateProjectile()
    {
        // This builds a unit of whatever type and level FetchProjectile last selected. It must
        // only be called through a pool fetch made after those fields are set.
        UnitBase unit = this.UnitFactory.CreateUnit(this.mCurrentProjectileName, this.mCurrentProjectileLevel, new Vector2(0, 0), EntityGroup.Build);

        if (unit != null)
        {
            // Parenting under the pool keeps pooled projectiles grouped under this object in the
            // scene hierarchy.
            unit.gameObject.transform.parent = this.gameObject.transform;
            return unit.gameObject;
        }

        return null;
    }
}
