/// <summary>
/// Raiders are blocked by bunkers, gates, grass, rubble and locked terrain, may destroy buildings
/// and walls, and ignore barricades and traps. Each Update reopens grass or rubble while the raider
/// stands on it.
/// </summary>
public class CollisionRaider : CollisionBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        
        entity.EntityState.ImpassibleEntityTypes = 
            EntityType.Bunker | EntityType.Gate |  
            EntityType.Grass | EntityType.Rubble | EntityType.LockedTerrain;
	    
        entity.EntityState.DestructableEntityTypes = 
            EntityType.Building | EntityType.Wall;
            
        entity.EntityState.IgnoredEntityTypes = EntityType.Barricade | EntityType.Trap;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        MakeGrassOrRubblePassibleIfNeeded(entity);
    }
}
