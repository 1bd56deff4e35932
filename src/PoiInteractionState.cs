/// <summary>
/// One visitor's visit to a point of interest at one interaction position, moved on by
/// PoiVisitHelper. CleanUp gives the position back to the point.
/// </summary>
public class PoiInteractionState
{
    public enum InteractionPhase
    {
        MovingToApproachPosition,
        MovingToInteractionPosition,
        Interacting,
        LeavingToApproachPosition,
        Finished
    }

    private World mWorld;

    public PoiInteractionState(PointOfInterestBase poi, PointOfInterestBase.InteractionPosition interactionPosition, World world)
    {
        Poi = poi;
        InteractionPosition = interactionPosition;
        mWorld = world;
        CurrentPhase = InteractionPhase.MovingToApproachPosition;
    }

    public PointOfInterestBase Poi { get; private set; }
    public PointOfInterestBase.InteractionPosition InteractionPosition { get; private set; }
    public InteractionPhase CurrentPhase { get; set; }
    public float InteractionTimeRemaining { get; set; }

    public World World
    {
        get { return mWorld; }
    }

    public void CleanUp()
    {
        Poi.ReleaseInteractionPosition(InteractionPosition);
    }
}
