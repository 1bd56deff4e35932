using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point of interest spread over a ring around a center at an offset from its owner: outside
/// the obstruction radius (the owner's footprint) and within the outer radius. It takes one
/// visitor per cell of ring area, at least one.
/// </summary>
public class PointOfInterestAreaCircle : PointOfInterestBase
{
    private Vector2 mCenterOffset;
    private EntityBase mOwner;
    private float mRadius;
    private float mObstructionRadius;
    private int mCapacity;
    private List<InteractionPosition> mClaimedPositions = new List<InteractionPosition>();

    public PointOfInterestAreaCircle(Vector2 centerOffset, EntityBase owner, float minInteractionTime, float maxInteractionTime,
        float radius, float obstructionRadius, InteractionType type, bool isActive)
        : base(minInteractionTime, maxInteractionTime, type, isActive)
    {
        mCenterOffset = centerOffset;
        mOwner = owner;
        mRadius = radius;
        mObstructionRadius = Mathf.Min(obstructionRadius, radius);
        mCapacity = Mathf.Max(1, (int)(Mathf.PI * (mRadius * mRadius - mObstructionRadius * mObstructionRadius)));
    }

    public override bool HasAvailableInteractionPosition()
    {
        return mClaimedPositions.Count < mCapacity;
    }

    /// <summary>
    /// Picks a random spot on the visitor's side of the ring (within a quarter turn either way of
    /// the direction from the center to the visitor), facing the center.
    /// </summary>
    public override InteractionPosition ClaimInteractionPosition(Vector2 visitorCell)
    {
        AIEngine aiEngine = World.Instance.AIEngine;
        Vector2 fromCenter = visitorCell - (mOwner.EntityState.CurrentCell + mCenterOffset);
        float angle = Mathf.Atan2(fromCenter.y, fromCenter.x) + aiEngine.RandomRange(-0.5f * Mathf.PI, 0.5f * Mathf.PI);
        float distance = aiEngine.RandomRange(mObstructionRadius, mRadius);
        Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        Vector2 offset = mCenterOffset + direction * distance;

        InteractionPosition position = new InteractionPosition(offset, offset, mOwner, Mathf.Atan2(-direction.y, -direction.x));
        mClaimedPositions.Add(position);
        return position;
    }

    public override void ReleaseInteractionPosition(InteractionPosition position)
    {
        mClaimedPositions.Remove(position);
    }
}
