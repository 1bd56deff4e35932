/*
 * Keeps one count per resource type listed in ResourceTypeUtil.Values, and caches the type with
 * the largest positive count plus that count. Each method that changes counts recomputes the cache
 * through FindPrimaryResource; the default constructor sets the same result that all-zero counts
 * would give. Only Ammo and Steel are written by SetFromArray, Add and the two-argument
 * constructor.
 */
using System;
using System.Collections.Generic;

public class ResourceCount
{
    Dictionary<ResourceType, int> mResourceDict;
    ResourceType mPrimaryResource;
    int mPrimaryResourceCount;

    public int this[ResourceType key]
    {
        get { return mResourceDict.ContainsKey(key) ? mResourceDict[key] : 0; }
        // Keys missing from the dictionary are silently ignored, so the cached primary is only
        // recomputed after a real write.
        set { if (mResourceDict.ContainsKey(key)) { mResourceDict[key] = value; FindPrimaryResource(); } }
    }
    public int PrimaryResourceCount { get { return mPrimaryResourceCount; } }
    public ResourceType PrimaryResource { get { return mPrimaryResource; } }

    public ResourceCount()
    {
        mResourceDict = new Dictionary<ResourceType, int>();
        foreach (ResourceType rt in ResourceTypeUtil.Values)
        {
            mResourceDict[rt] = 0;
        }
        mPrimaryResource = ResourceType.Ammo;
        mPrimaryResourceCount = 0;
    }

    public ResourceCount(int ammoCount, int steelCount)
    {
        mResourceDict = new Dictionary<ResourceType, int>();
        foreach(ResourceType rt in ResourceTypeUtil.Values)
        {
            mResourceDict[rt] = 0;
        }
        mResourceDict[ResourceType.Ammo] = ammoCount;
        mResourceDict[ResourceType.Steel] = steelCount;
        FindPrimaryResource();
    }

    public void SetFromArray(int[] resources)
    {
        // An array of any other length leaves the counts unchanged; index 0 is read as Ammo and
        // index 1 as Steel.
        if (resources.Length == ResourceTypeUtil.Count)
        {
            mResourceDict[ResourceType.Ammo] = resources[0];
            mResourceDict[ResourceType.Steel] = resources[1];
        }
        FindPrimaryResource();
    }

    public void Add(ResourceCount other)
    {
        mResourceDict[ResourceType.Ammo] += other[ResourceType.Ammo];
        mResourceDict[ResourceType.Steel] += other[ResourceType.Steel];
        FindPrimaryResource();
    }

    /// <summary>
    /// Because the comparison is strict, ties go to the type listed first (Ammo 5 and Steel 5 give
    /// Ammo, 5). If no count is positive, the result is Ammo with count 0.
    /// </summary>
    private void FindPrimaryResource()
    {
        mPrimaryResource = ResourceType.Ammo;
        mPrimaryResourceCount = 0;
        foreach (ResourceType rt in ResourceTypeUtil.Values)
        {
            if (mResourceDict[rt] > mPrimaryResourceCount)
            {
                mPrimaryResource = rt;
                mPrimaryResourceCount = mResourceDict[rt];
            }
        }
    }

    public override string ToString()
    {
        return "{Ammo:" + this[ResourceType.Ammo] + ", Steel:" + this[ResourceType.Steel] + "}";
    }

    /// <summary>
    /// Only Ammo and Steel are copied; every other type starts at zero in the clone.
    /// </summary>
    public ResourceCount Clone()
    {
        return new ResourceCount(this[ResourceType.Ammo], this[ResourceType.Steel]);
    }
}
