using UnityEngine;

/// <summary>
/// Moves a visitor through a visit one update at a time by setting its target cell: to the
/// approach position, on to the interaction position, a while there, then back out to the
/// approach position. The visitor's own agents do the moving.
/// </summary>
public static class PoiVisitHelper
{
    /// <summary>
    /// Per-axis distance within which a visitor counts as arrived, as in EntityState.AtDestination.
    /// </summary>
    private const float ARRIVAL_TOLERANCE = 0.3f;

    /// <summary>
    /// Returns false once the visit is over, and from then on.
    /// </summary>
    public static bool UpdatePoiProgress(EntityBase entity, PoiInteractionState state)
    {
        EntityState entityState = entity.EntityState;
        PointOfInterestBase.InteractionPosition position = state.InteractionPosition;

        switch (state.CurrentPhase)
        {
            case PoiInteractionState.InteractionPhase.MovingToApproachPosition:
                // A visitor already on the spot, like a vehicle created parked, starts at once.
                if (IsAt(entityState, position.Position))
                {
                    StartInteracting(entity, state);
                }
                else if (IsAt(entityState, position.ApproachPosition))
                {
                    state.CurrentPhase = PoiInteractionState.InteractionPhase.MovingToInteractionPosition;
                    entityState.CurrentTargetCell = position.Position;
                }
                else
                {
                    entityState.CurrentTargetCell = position.ApproachPosition;
                }
                break;

            case PoiInteractionState.InteractionPhase.MovingToInteractionPosition:
                entityState.CurrentTargetCell = position.Position;
                if (IsAt(entityState, position.Position))
                {
                    StartInteracting(entity, state);
                }
                break;

            case PoiInteractionState.InteractionPhase.Interacting:
                state.InteractionTimeRemaining -= World.DeltaTime;
                if (state.InteractionTimeRemaining <= 0f)
                {
                    if (state.Poi.Type == PointOfInterestBase.InteractionType.Dance)
                    {
                        entityState.AnimationState.IsDancing = false;
                    }
                    state.CurrentPhase = PoiInteractionState.InteractionPhase.LeavingToApproachPosition;
                    entityState.CurrentTargetCell = position.ApproachPosition;
                }
                break;

            case PoiInteractionState.InteractionPhase.LeavingToApproachPosition:
                entityState.CurrentTargetCell = position.ApproachPosition;
                if (IsAt(entityState, position.ApproachPosition))
                {
                    state.CurrentPhase = PoiInteractionState.InteractionPhase.Finished;
                }
                break;
        }

        return state.CurrentPhase != PoiInteractionState.InteractionPhase.Finished;
    }

    private static void StartInteracting(EntityBase entity, PoiInteractionState state)
    {
        EntityState entityState = entity.EntityState;

        state.CurrentPhase = PoiInteractionState.InteractionPhase.Interacting;
        state.InteractionTimeRemaining = state.World.AIEngine.RandomRange(state.Poi.MinInteractionTime, state.Poi.MaxInteractionTime);
        entityState.CurrentTargetCell = state.InteractionPosition.Position;
        entityState.AnimationState.FacingDirection = state.InteractionPosition.FacingDirection;
        if (state.Poi.Type == PointOfInterestBase.InteractionType.Dance)
        {
            entityState.AnimationState.IsDancing = true;
        }
        state.World.PoiManager.OnPoiVisited(entity, state.Poi);
    }

    private static bool IsAt(EntityState entityState, Vector2 cell)
    {
        return Mathf.Abs(entityState.CurrentCell.x - cell.x) <= ARRIVAL_TOLERANCE && Mathf.Abs(entityState.CurrentCell.y - cell.y) <= ARRIVAL_TOLERANCE;
    }
}
