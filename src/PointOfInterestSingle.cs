/*
 * Serves one visitor at a time with a single position and a claimed flag: a claim sets the flag
 * and hands out the position, and a release of that same position clears it.
 */
using UnityEngine;

/// <summary>
/// A point of interest with one position, for one visitor at a time.
/// </summary>
public class PointOfInterestSingle : PointOfInterestBase
{
    private InteractionPosition mPosition;
    private bool mIsClaimed = false;

    public PointOfInterestSingle(InteractionPosition position, float minInteractionTime, float maxInteractionTime, InteractionType type, bool isActive)
        : base(minInteractionTime, maxInteractionTime, type, isActive)
    {
        mPosition = position;
    }

    public override bool HasAvailableInteractionPosition()
    {
        return !mIsClaimed;
    }

    public override InteractionPosition ClaimInteractionPosition(Vector2 visitorCell)
    {
        // The visitor cell is not used and the flag is not checked here, so availability is read
        // beforehand.
        mIsClaimed = true;
        return mPosition;
    }

    public override void ReleaseInteractionPosition(InteractionPosition position)
    {
        // Releasing any other position leaves the claim in place.
        if (position == mPosition)
        {
            mIsClaimed = false;
        }
    }
}
