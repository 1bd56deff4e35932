/// <summary>
/// On Enter, docile zombies are blocked by buildings, walls, gates, barricades, grass, rubble and
/// locked terrain, destroy nothing, and ignore traps. Each Update reopens grass or rubble while the
/// zombie stands on it.
/// </summary>
public class CollisionDocileZombie : CollisionBase
{
    #region Methods
    
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        
        entity.EntityState.ImpassibleEntityTypes = 
            EntityType.Building | EntityType.Wall | EntityType.Gate |  EntityType.Barricade |
            EntityType.Grass | EntityType.Rubble | EntityType.LockedTerrain;
	    entity.EntityState.DestructableEntityTypes = EntityType.None;
        entity.EntityState.IgnoredEntityTypes = EntityType.Trap;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        MakeGrassOrRubblePassibleIfNeeded(entity);
    }

    #endregion
}
