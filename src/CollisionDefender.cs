/// <summary>
/// On Enter, defenders are blocked by buildings, walls, gates, grass, rubble and locked terrain,
/// destroy nothing, and ignore traps. Each Update then reopens grass or rubble while the defender
/// stands on it.
/// </summary>
public class CollisionDefender : CollisionBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        
        entity.EntityState.ImpassibleEntityTypes = 
                EntityType.Building | EntityType.Wall | EntityType.Gate | 
                EntityType.Grass | EntityType.Rubble | EntityType.LockedTerrain;
	    entity.EntityState.DestructableEntityTypes = EntityType.None;
        entity.EntityState.IgnoredEntityTypes = EntityType.Trap;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        MakeGrassOrRubblePassibleIfNeeded(entity);
    }
}
