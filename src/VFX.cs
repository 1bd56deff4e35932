/*
 * Creates visual effects from inspector-assigned prefabs, two object pools and three fixed object
 * arrays. Most Create methods instantiate a prefab under this object and return it; unless a timed
 * Destroy is set here, the caller then owns it. Scorch marks, cow skeletons, ghosts, squashed
 * units and tombstones are also listed so Clear methods can remove them in bulk. Tombstones and
 * cow skeletons can instead be graduated into a garbage list, destroyed by ClearGarbageVFX. The
 * oil slick, oil fire and fountain arrays are handed out round-robin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VFX : MonoBehaviour
{
    public GameObject CowSkeletonPrefab;
    public GameObject ScorchMarkPrefab;
    public GameObject BunkerGunScorchMarkPrefab;
    public GameObject GhostPrefab;
    public GameObject SquashedUnitPrefab;
    public GameObject TombstonePrefab;
    public GameObject UnitFirePrefab;
    public GameObject BuildingFirePrefab;
    public GameObject BuildingSmokePrefab;
    public GameObject UnitBubblePrefab;
    public GameObject UnitShockPrefab;
    public GameObject UnitShockArcPrefab;
    public GameObject DanceMusicParticlesPrefab;
    public GameObject AirFireworksExplosionPrefab;
    public GameObject SpinFireworksExplosionPrefab;
    public GameObject SpeechBubblePrefab;
    public GameObject ImpactCratePrefab;
    public GameObject ImpactBballPrefab;
    public GameObject ImpactCurePrefab;
    public GameObject ImpactShockPrefab;
    public GameObject ImpactOilPrefab;
    public GameObject ImpactHealPrefab;
    public GameObject ImpactCowPrefab;
    public GameObject ImpactWaterBalloonPrefab;
    public GameObject RallyVFXPrefab;
    public GameObject BubbleSprayVFXPrefab;
    public GameObject[] FlowerSprayVFXPrefabs;
    public GameObject[] FlowerPingVFXPrefabs;
    public GameObject[] FlowerAuraVFXPrefabs;
    public GameObject SuperTraderVFXPrefab;
    public GameObject PlacementReticlePrefab;
    public GameObject PlaceUnitReticlePrefab;
    public GameObject TargetEntityReticlePrefab;
    public GameObject RaidCollectSteelPrefab;
    public GameObject RaidCollectAmmoPrefab;
    /// <summary>
    /// These arrays are reused in rotation by the Get methods below, never instantiated.
    /// </summary>
    public GameObject[] OilSlickPool;
    public GameObject[] OilFirePool;
    public GameObject[] WaterTowerFountainPool;

    public PrefabGameObjectPool LaserSightPool;
    public PrefabGameObjectPool ExplosionPool;

    private List<Explosion> mExplosionSet;
    private List<GameObject> mScorchMarks;
    private List<GameObject> mCowSkeletons;
    private List<GameObject> mGhosts;
    private List<GameObject> mSquashedUnitVFX;
    private List<GameObject> mTombstones;
    private List<GameObject> mGarbageVFX;

    private int mCurrentExplosion = 0;
    /// <summary>
    /// Next array index each Get method hands out; each wraps to 0 after the last element.
    /// </summary>
    private int mCurrentOilSlickIndex = 0;
    private int mCurrentOilFireIndex = 0;
    private int mCurrentWTFountainIndex = 0;

    // Use this for initialization
    void Start ()
    {
        // The tracked lists are created here rather than at declaration, so Create and Clear
        // methods that use them need Start to have run first.
        mExplosionSet = new List<Explosion>();
        mScorchMarks = new List<GameObject>();
        mCowSkeletons = new List<GameObject>();
        mGhosts = new List<GameObject>();
        mSquashedUnitVFX = new List<GameObject>();
        mTombstones = new List<GameObject>();
        mGarbageVFX = new List<GameObject>();
    }

    /// <summary>
    /// The return to the pool is scheduled at once for 2 seconds later, so the caller has that long
    /// to use the explosion before it may be handed out again.
    /// </summary>
    public Explosion GetExplosion()
    {
        Explosion explosion = ExplosionPool.Fetch<Explosion>();
        ExplosionPool.Release(explosion.gameObject, 2.0f);

        return explosion;
    }

    /// <summary>
    /// Destroyed 1 second after creation, so the returned reference is only good for that long.
    /// </summary>
    public GameObject CreatePlacementReticle()
    {
        GameObject reticleVFX = Instantiate(PlacementReticlePrefab) as GameObject;
        reticleVFX.transform.parent = this.gameObject.transform;
        Destroy(reticleVFX, 1.0f);

        return reticleVFX;
    }

    public GameObject CreatePlaceUnitReticle()
    {
        GameObject reticleVFX = Instantiate(PlaceUnitReticlePrefab) as GameObject;
        reticleVFX.transform.parent = this.gameObject.transform;
        Destroy(reticleVFX, 1.0f);

        return reticleVFX;
    }

    /// <summary>
    /// Same pattern as the other reticles, but it lasts 1.5 seconds.
    /// </summary>
    public GameObject CreateTargetEntityReticle()
    {
        GameObject reticleVFX = Instantiate(TargetEntityReticlePrefab) as GameObject;
        reticleVFX.transform.parent = this.gameObject.transform;
        Destroy(reticleVFX, 1.5f);
        
        return reticleVFX;
    }

    /// <summary>
    /// Effects like this one are neither tracked nor timed, so only the caller can destroy them.
    /// </summary>
    public GameObject CreateUnitFire()
    {
        GameObject fireVFX = Instantiate(UnitFirePrefab) as GameObject;
        fireVFX.transform.parent = this.gameObject.transform;
        return fireVFX;
    }

    public GameObject CreateBuildingFire()
    {
        GameObject fireVFX = Instantiate(BuildingFirePrefab) as GameObject;
        fireVFX.transform.parent = this.gameObject.transform;
        return fireVFX;
    }

    public GameObject CreateBuildingSmoke()
    {
        GameObject smokeVFX = Instantiate(BuildingSmokePrefab) as GameObject;
        smokeVFX.transform.parent = this.gameObject.transform;
        return smokeVFX;
    }

    public GameObject CreateUnitBubble()
    {
        GameObject bubbleVFX = Instantiate(UnitBubblePrefab) as GameObject;
        bubbleVFX.transform.parent = this.gameObject.transform;
        return bubbleVFX;
    }

    public GameObject CreateUnitShockVFX()
    {
        GameObject shockVFX = Instantiate(UnitShockPrefab) as GameObject;
        shockVFX.transform.parent = this.gameObject.transform;
        return shockVFX;
    }

    /// <summary>
    /// Places an arc midway between the two entities, raised 3 units in y, turned to their
    /// direction and scaled to their distance. For a target 10 units right of the source: dir is
    /// (10,0,0), the centre is 5 units right, the z rotation is atan2(0,10) in degrees plus 180 =
    /// 180, and the scale is 8.33.
    /// </summary>
    public GameObject CreateUnitArcVFX(EntityBase source, EntityBase target)
    {
        GameObject arcVFX = Instantiate(UnitShockArcPrefab) as GameObject;
        arcVFX.transform.parent = this.gameObject.transform;

        Vector3 dir = target.transform.localPosition - source.transform.localPosition;
        Vector3 p = source.transform.localPosition + dir / 2.0f;
        p.y += 3.0f;
        arcVFX.transform.localPosition = p;

        Vector3 r = arcVFX.transform.localEulerAngles;
        r.z = Mathf.Atan2(dir.y, dir.x) * 180.0f / Mathf.PI + 180;
        arcVFX.transform.localEulerAngles = r;

        Vector3 s = arcVFX.transform.localScale;
        s.x = s.y = 0.833f * dir.magnitude;
        arcVFX.transform.localScale = s;

        // Lives for three times the current frame's delta, so it vanishes after roughly three
        // frames.
        Destroy(arcVFX, Time.deltaTime * 3);

        return arcVFX;
    }

    /// <summary>
    /// Tracked so ClearAllSquashedUnitVFX can remove it later.
    /// </summary>
    public GameObject CreateSquashedUnitVFX()
    {
        GameObject squashVFX = Instantiate(SquashedUnitPrefab) as GameObject;
        squashVFX.transform.parent = this.gameObject.transform;
        mSquashedUnitVFX.Add(squashVFX);
        return squashVFX;
    }

    /// <summary>
    /// Emptying the list after destroying keeps it from holding destroyed objects.
    /// </summary>
    public void ClearAllSquashedUnitVFX()
    {
        foreach (GameObject vfx in mSquashedUnitVFX)
        {
            UnityEngine.Object.Destroy(vfx);
        }
        mSquashedUnitVFX.Clear();
    }

    public GameObject CreateAirFireworksExplosion()
    {
        GameObject explosionVFX = Instantiate(AirFireworksExplosionPrefab) as GameObject;
        explosionVFX.transform.parent = this.gameObject.transform;
        return explosionVFX;
    }

    /// <summary>
    /// Unlike most effects this one is not parented here, and it is destroyed after duration
    /// seconds, 5 by default.
    /// </summary>
    public GameObject CreateSpinFireworksExplosion(float duration = 5.0f)
    {
        GameObject explosionVFX = Instantiate(SpinFireworksExplosionPrefab) as GameObject;
        UnityEngine.Object.Destroy(explosionVFX, duration);
        return explosionVFX;
    }

    public GameObject CreateCrateImpact()
    {
        GameObject explosionVFX = Instantiate(ImpactCratePrefab) as GameObject;
        explosionVFX.transform.parent = this.gameObject.transform;
        return explosionVFX;
    }
    
    public GameObject CreateBballImpact()
    {
        GameObject explosionVFX = Instantiate(ImpactBballPrefab) as GameObject;
        explosionVFX.transform.parent = this.gameObject.transform;
        return explosionVFX;
    }

    public GameObject CreateCureImpact()
    {
        GameObject explosionVFX = Instantiate(ImpactCurePrefab) as GameObject;
        explosionVFX.transform.parent = this.gameObject.transform;
        return explosionVFX;
    }

    public GameObject CreateShockImpact()
    {
        GameObject explosionVFX = Instantiate(ImpactShockPrefab) as GameObject;
        explosionVFX.transform.parent = this.gameObject.transform;
        return explosionVFX;
    }

    public GameObject CreateOilImpact()
    {
        GameObject explosionVFX = Instantiate(ImpactOilPrefab) as GameObject;
        explosionVFX.transform.parent = this.gameObject.transform;
        return explosionVFX;
    }
    
    public GameObject CreateHealImpact()
    {
        GameObject explosionVFX = Instantiate(ImpactHealPrefab) as GameObject;
        explosionVFX.transform.parent = this.gameObject.transform;
        return explosionVFX;
    }
    
    public GameObject CreateCowImpact()
    {
        GameObject explosionVFX = Instantiate(ImpactCowPrefab) as GameObject;
        explosionVFX.transform.parent = this.gameObject.transform;
        return explosionVFX;
    }
    
    public GameObject CreateWaterBalloonImpact()
    {
        GameObject explosionVFX = Instantiate(ImpactWaterBalloonPrefab) as GameObject;
        explosionVFX.transform.parent = this.gameObject.transform;
        return explosionVFX;
    }

    /// <summary>
    /// Not parented here; the host and icon type go to SpeechBubbleVFX.Initialize before the
    /// component is returned.
    /// </summary>
    public SpeechBubbleVFX CreateSpeechBubble(EntityBase host, SpeechBubbleVFX.SpeechBubbleIconType type)
    {
        GameObject speechBubbleVFX = Instantiate(SpeechBubblePrefab) as GameObject;
        SpeechBubbleVFX svfx = speechBubbleVFX.GetComponent<SpeechBubbleVFX>();
        svfx.Initialize(host, type);
        return svfx;
    }

    public GameObject CreateRallyVFX()
    {
        GameObject rallyVFX = Instantiate(RallyVFXPrefab) as GameObject;
        rallyVFX.transform.parent = this.gameObject.transform;
        return rallyVFX;
    }

    /// <summary>
    /// The prefab's first child is the emitter. Only its Y rotation is replaced, with the given
    /// angle less 45 degrees, so a rotation of 90 gives 45.
    /// </summary>
    public GameObject CreateBubbleSprayVFX(float rotation)
    {
        GameObject vfx = Instantiate(BubbleSprayVFXPrefab) as GameObject;
        vfx.transform.parent = this.gameObject.transform;

        Transform emitter = vfx.transform.GetChild(0);
        Vector3 rot = emitter.localRotation.eulerAngles;
        rot.y = rotation - 45.0f;
        emitter.localRotation = Quaternion.Euler(rot);

        return vfx;
    }

    /// <summary>
    /// Levels are 1-based: level 1 uses the first prefab. A level of 0 or one past the array length
    /// returns null and creates nothing. The emitter is turned as in CreateBubbleSprayVFX.
    /// </summary>
    public GameObject CreateFlowerSprayVFX(float rotation, int level)
    {
        if (level > 0 && level <= FlowerSprayVFXPrefabs.Length)
        {
            GameObject vfx = Instantiate(FlowerSprayVFXPrefabs[level-1]) as GameObject;
            vfx.transform.parent = this.gameObject.transform;

            Transform emitter = vfx.transform.GetChild(0);
            Vector3 rot = emitter.localRotation.eulerAngles;
            rot.y = rotation - 45.0f;
            emitter.localRotation = Quaternion.Euler(rot);

            return vfx;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same 1-based level lookup as CreateFlowerSprayVFX, with null when out of range.
    /// </summary>
    public GameObject CreateFlowerPingVFX(int level)
    {
        if (level > 0 && level <= FlowerPingVFXPrefabs.Length)
        {
            GameObject vfx = Instantiate(FlowerPingVFXPrefabs[level-1]) as GameObject;
            vfx.transform.parent = this.gameObject.transform;
            return vfx;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same level lookup, but the aura is left unparented.
    /// </summary>
    public GameObject CreateFlowerAuraVFX(int level)
    {
        if (level > 0 && level <= FlowerAuraVFXPrefabs.Length)
        {
            GameObject vfx = Instantiate(FlowerAuraVFXPrefabs[level-1]) as GameObject;

            return vfx;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Parented to the host at its local origin, so it moves with the host and Unity destroys it
    /// along with the host. If the prefab has an EntityParticleLayerSetter, that component is given
    /// the host.
    /// </summary>
    public GameObject CreateSuperTraderAuraVFX(EntityBase host)
    {
        GameObject vfx = Instantiate(SuperTraderVFXPrefab) as GameObject;
        vfx.transform.parent = host.gameObject.transform;
        vfx.transform.localPosition = Vector3.zero;

        EntityParticleLayerSetter s = vfx.GetComponent<EntityParticleLayerSetter>();
        if (s != null)
        {
            s.Entity = host;
        }

        return vfx;
    }

    /// <summary>
    /// Activated after instantiation, so the effect shows even when the prefab asset is stored
    /// inactive.
    /// </summary>
    public GameObject CreateRaidCollectAmmoVFX()
    {
        GameObject collectVFX = Instantiate(RaidCollectAmmoPrefab) as GameObject;
        collectVFX.transform.parent = this.gameObject.transform;
        collectVFX.SetActive(true);
        return collectVFX;
    }

    public GameObject CreateRaidCollectSteelVFX()
    {
        GameObject collectVFX = Instantiate(RaidCollectSteelPrefab) as GameObject;
        collectVFX.transform.parent = this.gameObject.transform;
        collectVFX.SetActive(true);
        return collectVFX;
    }

    /// <summary>
    /// Tracked for ClearAllTombstones or GraduateTombstones.
    /// </summary>
    public GameObject CreateTombstone()
    {
        GameObject tombstoneVFX = Instantiate(TombstonePrefab) as GameObject;
        tombstoneVFX.transform.parent = this.gameObject.transform;
        mTombstones.Add(tombstoneVFX);
        return tombstoneVFX;
    }

    /// <summary>
    /// Also calls ClearGarbageVFX, so graduated tombstones and cow skeletons are destroyed too.
    /// </summary>
    public void ClearAllTombstones()
    {
        foreach (GameObject tombstone in mTombstones)
        {
            UnityEngine.Object.Destroy(tombstone);
        }
        mTombstones.Clear();
        ClearGarbageVFX();
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes to it change what ClearAllTombstones destroys.
    /// </summary>
    public List<GameObject> GetTombstones()
    {
        return mTombstones;
    }

    /// <summary>
    /// Both scorch mark kinds share one list, so ClearAllScorchMarks removes them together.
    /// </summary>
    public GameObject CreateScorchMark()
    {
        GameObject scorchMark = Instantiate(ScorchMarkPrefab) as GameObject;
        scorchMark.transform.parent = this.gameObject.transform;
        mScorchMarks.Add(scorchMark);
        return scorchMark;
    }

    public GameObject CreateBunkerGunScorchMark()
    {
        GameObject scorchMark = Instantiate(BunkerGunScorchMarkPrefab) as GameObject;
        scorchMark.transform.parent = this.gameObject.transform;
        mScorchMarks.Add(scorchMark);
        return scorchMark;
    }

    /// <summary>
    /// A mark with a SpriteFader fades out and is destroyed one frame after the fade duration, so
    /// the fade can finish; any other mark is destroyed at once. The list is emptied right away in
    /// both cases, so a later call never touches marks that are still fading.
    /// </summary>
    public void ClearAllScorchMarks()
    {
        foreach (GameObject scorchMark in mScorchMarks)
        {
            SpriteFader fader = scorchMark.GetComponent<SpriteFader>();
            if (fader != null)
            {
                fader.FadeOut();
                UnityEngine.Object.Destroy(scorchMark, fader.FADE_DURATION + Time.deltaTime);
            }
            else
            {
                UnityEngine.Object.Destroy(scorchMark);
            }
        }
        mScorchMarks.Clear();
    }

    public GameObject CreateCowSkeleton()
    {
        GameObject cowSkeleton = Instantiate(CowSkeletonPrefab) as GameObject;
        cowSkeleton.transform.parent = this.gameObject.transform;
        mCowSkeletons.Add(cowSkeleton);
        return cowSkeleton;
    }

    /// <summary>
    /// Like ClearAllTombstones, this also destroys everything in the garbage list.
    /// </summary>
    public void ClearAllCowSkeletons()
    {
        foreach (GameObject cowSkeleton in mCowSkeletons)
        {
            UnityEngine.Object.Destroy(cowSkeleton);
        }
        mCowSkeletons.Clear();
        ClearGarbageVFX();
    }
    
    /// <summary>
    /// Returns the live list, as GetTombstones does.
    /// </summary>
    public List<GameObject> GetCowSkeletons() 
    {
        return mCowSkeletons;
    }
    
    public GameObject CreateGhost()
    {
        GameObject ghost = Instantiate(GhostPrefab) as GameObject;
        ghost.transform.parent = this.gameObject.transform;
        mGhosts.Add(ghost);
        return ghost;
    }

    /// <summary>
    /// Ghosts have no graduate step and leave the garbage list alone.
    /// </summary>
    public void ClearAllGhosts()
    {
        foreach (GameObject ghost in mGhosts)
        {
            UnityEngine.Object.Destroy(ghost);
        }
        mGhosts.Clear();
    }

    /// <summary>
    /// Destroys the tombstones and cow skeletons that the graduate methods moved here.
    /// </summary>
    public void ClearGarbageVFX()
    {
        foreach (GameObject vfx in mGarbageVFX)
        {
            UnityEngine.Object.Destroy(vfx);
        }
        mGarbageVFX.Clear();
    }

    /// <summary>
    /// Moves every tombstone to the garbage list without destroying it. It stays in the scene and
    /// leaves GetTombstones. It is destroyed when ClearGarbageVFX runs, directly or through
    /// ClearAllTombstones or ClearAllCowSkeletons.
    /// </summary>
    public void GraduateTombstones()
    {
        foreach (GameObject tombstone in mTombstones)
        {
            mGarbageVFX.Add(tombstone);
        }
        mTombstones.Clear();
    }

    /// <summary>
    /// Same as GraduateTombstones, for cow skeletons.
    /// </summary>
    public void GraduateCowSkeletons()
    {
        foreach (GameObject cowSkeleton in mCowSkeletons)
        {
            mGarbageVFX.Add(cowSkeleton);
        }
        mCowSkeletons.Clear();
    }
    
    public GameObject CreateDanceMusicParticles()
    {
        GameObject particles = Instantiate(DanceMusicParticlesPrefab) as GameObject;
        particles.transform.parent = this.gameObject.transform;
        return particles;
    }

    /// <summary>
    /// Returns the current element and advances the index, wrapping by modulo: with 3 slicks, calls
    /// get indexes 0, 1, 2, 0. Once the ring wraps, callers get back objects handed out earlier. An
    /// empty array throws on the first lookup.
    /// </summary>
    public GameObject GetOilSlick()
    {
        GameObject oilSlick = OilSlickPool[mCurrentOilSlickIndex];
        mCurrentOilSlickIndex = (mCurrentOilSlickIndex + 1) % OilSlickPool.Length;

        return oilSlick;
    }
    
    /// <summary>
    /// Same round-robin as GetOilSlick, with its own index.
    /// </summary>
    public GameObject GetOilFire()
    {
        GameObject oilFire = OilFirePool[mCurrentOilFireIndex];
        mCurrentOilFireIndex = (mCurrentOilFireIndex + 1) % OilFirePool.Length;

        return oilFire;
    }

    /// <summary>
    /// How many slicks can be handed out before the ring wraps to reuse.
    /// </summary>
    public int GetMaxOilSlicks()
    {
        return OilSlickPool.Length;
    }
    
    /// <summary>
    /// Same round-robin as GetOilSlick, for fountains.
    /// </summary>
    public GameObject GetWaterTowerFountain()
    {
        GameObject wtFountain = WaterTowerFountainPool[mCurrentWTFountainIndex];
        mCurrentWTFountainIndex = (mCurrentWTFountainIndex + 1) % WaterTowerFountainPool.Length;

        return wtFountain;
    }
    
    public int GetMaxWaterTowerFountains()
    {
        return WaterTowerFountainPool.Length;
    }

    /// <summary>
    /// Reparents the pooled object under this object only when it is elsewhere, resetting local
    /// position and scale at that point. An object already parented here keeps its previous
    /// transform. ReleaseLaserSight takes the GameObject, not the LineRenderer returned here.
    /// </summary>
    public LineRenderer GetLaserSight()
    {
        GameObject laserSight = LaserSightPool.Fetch();
        if(!ReferenceEquals(laserSight.transform.parent, this.gameObject.transform))
        {
            laserSight.transform.parent = this.gameObject.transform;
            laserSight.transform.localPosition = Vector3.zero;
            laserSight.transform.localScale = Vector3.one;
        }

        return laserSight.GetComponent<LineRenderer>();
    }

    public void ReleaseLaserSight(GameObject laserSight)
    {
        LaserSightPool.Release(laserSight);
    }

    /// <summary>
    /// Clears ghosts, tombstones with the garbage list, and scorch marks. Squashed units and
    /// current cow skeletons stay tracked.
    /// </summary>
    public void ClearResidualVFX()
    {
        ClearAllGhosts();
        ClearAllTombstones();
        ClearAllScorchMarks();
    }
}
