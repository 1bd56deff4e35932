/// <summary>
/// Walk with a doubled speed effect that lasts until Exit removes it.
/// </summary>
public class MoveSprint : MoveWalk
{
    public MoveSprint()
	{
	}
	
	private static string SPRINT_EFFECT_SOURCE_ID = "sprint";
	private static float SPRINT_MULTIPLIER = 2.0f;
	
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
		
		// Different multipliers will always overwrite the entity definition move speed.
        // The calling code is responsible for invalidating old EntityEffects i.e. pass in a time value.
		// It is invalidated when exiting.
		entity.EntityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(SPRINT_EFFECT_SOURCE_ID, SPRINT_MULTIPLIER, -1.0f);
    }
	
    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
        entity.EntityState.EntityEffectManager.RemoveEffect(SPRINT_EFFECT_SOURCE_ID);
    }
}
