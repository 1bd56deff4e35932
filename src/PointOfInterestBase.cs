using UnityEngine;

/// <summary>
/// A place units visit for a while. A visitor claims one interaction position, walks in through
/// its approach position, stays a random time between the minimum and maximum interaction time,
/// and leaves by the approach position again (PoiVisitHelper). Only active points are offered to
/// townsfolk.
/// </summary>
public abstract class PointOfInterestBase
{
    public enum InteractionType
    {
        Idle,
        Dance
    }

    /// <summary>
    /// A spot at an offset from its owner's cell, with the offset of the cell a visitor passes on
    /// the way in and out, and the direction (radians) it faces while there. Both positions follow
    /// the owner when it moves.
    /// </summary>
    public class InteractionPosition
    {
        private Vector2 mOffset;
        private Vector2 mApproachOffset;
        private EntityBase mOwner;

        public InteractionPosition(Vector2 offset, Vector2 approachOffset, EntityBase owner, float facingDirection)
        {
            mOffset = offset;
            mApproachOffset = approachOffset;
            mOwner = owner;
            FacingDirection = facingDirection;
        }

        public Vector2 Position
        {
            get { return mOwner.EntityState.CurrentCell + mOffset; }
        }

        public Vector2 ApproachPosition
        {
            get { return mOwner.EntityState.CurrentCell + mApproachOffset; }
        }

        public float FacingDirection { get; private set; }
    }

    protected PointOfInterestBase(float minInteractionTime, float maxInteractionTime, InteractionType type, bool isActive)
    {
        MinInteractionTime = minInteractionTime;
        MaxInteractionTime = maxInteractionTime;
        Type = type;
        IsActive = isActive;
    }

    public bool IsActive { get; set; }
    public InteractionType Type { get; private set; }
    public float MinInteractionTime { get; private set; }
    public float MaxInteractionTime { get; private set; }

    public abstract bool HasAvailableInteractionPosition();

    /// <summary>
    /// Reserves a position for a visitor now at visitorCell; the visit's CleanUp releases it.
    /// </summary>
    public abstract InteractionPosition ClaimInteractionPosition(Vector2 visitorCell);

    public abstract void ReleaseInteractionPosition(InteractionPosition position);
}
