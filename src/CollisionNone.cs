/// <summary>
/// Clears the impassable and destructible masks on Enter. Update is not overridden, so no grass or
/// rubble toggling happens, and ignored types are left as they were.
/// </summary>
public class CollisionNone : CollisionBase
{
    #region Methods
    
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        
        entity.EntityState.ImpassibleEntityTypes = EntityType.None;
	    entity.EntityState.DestructableEntityTypes = EntityType.None;
    }
    
    #endregion
}
