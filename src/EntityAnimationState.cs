/// <summary>
/// Holds an entity's animation flags, all false at construction, and a facing angle in radians that
/// SetFacingDirectionByGridPositions takes from Atan2 of the step between two grid positions, e.g.
/// (0,0) to (0,1) gives about 1.571, and equal points give 0.
/// </summary>
public class EntityAnimationState
{
	public bool IsMoving{ get; set; }
	public bool IsDancing { get; set; }
	public bool IsShocked{ get; set; }
	public bool IsSquashed{ get; set; }
    public bool IsPanicked { get; set; }
    public bool IsInteracting { get; set; }
    public bool IsWorking { get; set; }

    public float FacingDirection { get; set; }

	public EntityAnimationState()
	{
		IsMoving = false;
		IsDancing = false;
		IsSquashed = false;
		IsShocked = false;
        IsInteracting = false;
        IsWorking = false;

		FacingDirection = 0f;
	}

	public void SetFacingDirectionByGridPositions(UnityEngine.Vector2 from, UnityEngine.Vector2 to)
	{
		UnityEngine.Vector2 toMinusFrom = to - from;

		FacingDirection = UnityEngine.Mathf.Atan2(toMinusFrom.y, toMinusFrom.x);
	}
}
