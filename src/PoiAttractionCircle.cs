using UnityEngine;

/// <summary>
/// Full strength within the inner radius of a center at an offset from the owner, falling off
/// linearly to nothing at the outer radius.
/// </summary>
public class PoiAttractionCircle : PoiAttraction
{
    private Vector2 mCenterOffset;
    private EntityBase mOwner;
    private float mInnerRadius;
    private float mOuterRadius;

    public PoiAttractionCircle(PointOfInterestBase poi, float strength, Vector2 centerOffset, EntityBase owner, float innerRadius, float outerRadius)
        : base(poi, strength)
    {
        mCenterOffset = centerOffset;
        mOwner = owner;
        mInnerRadius = innerRadius;
        mOuterRadius = outerRadius;
    }

    public override float GetAttractionFor(EntityBase entity)
    {
        float distance = (entity.EntityState.CurrentCell - (mOwner.EntityState.CurrentCell + mCenterOffset)).magnitude;

        if (distance <= mInnerRadius)
        {
            return Strength;
        }
        if (distance >= mOuterRadius)
        {
            return 0f;
        }
        return Strength * (mOuterRadius - distance) / (mOuterRadius - mInnerRadius);
    }
}
