/// <summary>
/// Raid heroes are blocked by buildings, walls, bunkers, gates, grass and locked terrain, destroy
/// nothing, and ignore barricades and traps. Rubble starts passable, but each Update adds it to the
/// impassable mask whenever the hero is not standing on rubble.
/// </summary>
public class CollisionRaidHero : CollisionBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        
        entity.EntityState.ImpassibleEntityTypes = EntityType.Building | EntityType.Wall | EntityType.Bunker |
            EntityType.Gate| EntityType.Grass | EntityType.LockedTerrain;
	    entity.EntityState.DestructableEntityTypes = EntityType.None;
        entity.EntityState.IgnoredEntityTypes = EntityType.Barricade | EntityType.Trap;
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        MakeGrassOrRubblePassibleIfNeeded(entity);
    }
}
