using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the town's points of interest and their attractions and picks one for a visitor. Lists
/// keep the picks in a fixed order, so a replay picks the same points.
/// </summary>
public class PointOfInterestManager
{
    private World mWorld;
    private List<PointOfInterestBase> mPois = new List<PointOfInterestBase>();
    private List<PoiAttraction> mAttractions = new List<PoiAttraction>();
    /// <summary>
    /// The point each visitor last interacted with, which the "exclude recent" picks skip.
    /// </summary>
    private Dictionary<EntityBase, PointOfInterestBase> mRecentPois = new Dictionary<EntityBase, PointOfInterestBase>();

    public PointOfInterestManager(World world)
    {
        mWorld = world;
    }

    public void AddAttractivePoi(PointOfInterestBase poi, PoiAttraction attraction)
    {
        if (!mPois.Contains(poi))
        {
            mPois.Add(poi);
        }
        mAttractions.Add(attraction);
    }

    public void RemoveAttractionForPoi(PointOfInterestBase poi)
    {
        mAttractions.RemoveAll(delegate(PoiAttraction attraction) { return attraction.Poi == poi; });
    }

    public void RemovePoi(PointOfInterestBase poi)
    {
        mPois.Remove(poi);

        List<EntityBase> visitors = new List<EntityBase>();
        foreach (KeyValuePair<EntityBase, PointOfInterestBase> pair in mRecentPois)
        {
            if (pair.Value == poi)
            {
                visitors.Add(pair.Key);
            }
        }
        foreach (EntityBase visitor in visitors)
        {
            mRecentPois.Remove(visitor);
        }
    }

    public int GetNumActivePois()
    {
        int count = 0;
        foreach (PointOfInterestBase poi in mPois)
        {
            if (poi.IsActive)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// The available point that draws the entity most, with that attraction in maxAttraction; null
    /// and 0 when nothing draws it.
    /// </summary>
    public PointOfInterestBase GetMostAttractiveAvailablePoiFor(EntityBase entity, out float maxAttraction, bool excludeRecent)
    {
        PointOfInterestBase mostAttractive = null;
        maxAttraction = 0f;

        foreach (PoiAttraction attraction in mAttractions)
        {
            if (IsAvailableFor(attraction.Poi, entity, excludeRecent))
            {
                float value = attraction.GetAttractionFor(entity);
                if (value > maxAttraction)
                {
                    maxAttraction = value;
                    mostAttractive = attraction.Poi;
                }
            }
        }

        return mostAttractive;
    }

    public PointOfInterestBase GetRandomAvailablePoiExcludeRecent(EntityBase entity)
    {
        List<PointOfInterestBase> candidates = new List<PointOfInterestBase>();
        foreach (PointOfInterestBase poi in mPois)
        {
            if (IsAvailableFor(poi, entity, true))
            {
                candidates.Add(poi);
            }
        }

        if (candidates.Count == 0)
        {
            return null;
        }
        return candidates[mWorld.AIEngine.RandomRange(0, candidates.Count)];
    }

    /// <summary>
    /// Called by PoiVisitHelper when a visitor starts interacting.
    /// </summary>
    public void OnPoiVisited(EntityBase entity, PointOfInterestBase poi)
    {
        mRecentPois[entity] = poi;
    }

    private bool IsAvailableFor(PointOfInterestBase poi, EntityBase entity, bool excludeRecent)
    {
        PointOfInterestBase recent;
        if (excludeRecent && mRecentPois.TryGetValue(entity, out recent) && recent == poi)
        {
            return false;
        }
        return poi.IsActive && poi.HasAvailableInteractionPosition();
    }
}
