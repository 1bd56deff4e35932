/// <summary>
/// Sets masks on Enter according to the zombie's kind. Jumpers are blocked only by bunkers, grass,
/// rubble and locked terrain, may destroy buildings, and ignore barricades and traps. Exploding
/// zombies are also blocked by gates, may destroy buildings, walls and barricades, and ignore
/// barricades and traps. All other zombies get the exploding masks but ignore only traps. Each
/// Update reopens grass or rubble while the zombie stands on it.
/// </summary>
public class CollisionEnragedZombie : CollisionBase
{
    #region Methods
    
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
            
        if (entity.IsOfType(EntityType.Jumper))
        {
            entity.EntityState.ImpassibleEntityTypes = 
            EntityType.Bunker | EntityType.Grass | EntityType.Rubble | EntityType.LockedTerrain;
    	    entity.EntityState.DestructableEntityTypes = EntityType.Building;
        entity.EntityState.IgnoredEntityTypes = EntityType.Barricade | EntityType.Trap;
        }
        else if (entity.IsOfType(EntityType.Exploding))
        {
            entity.EntityState.ImpassibleEntityTypes = 
                EntityType.Bunker |  EntityType.Gate | 
                EntityType.Grass | EntityType.Rubble | EntityType.LockedTerrain;
            entity.EntityState.DestructableEntityTypes = 
                EntityType.Building | EntityType.Wall | EntityType.Barricade;
            entity.EntityState.IgnoredEntityTypes = EntityType.Barricade | EntityType.Trap;
        }
        else
        {
            entity.EntityState.ImpassibleEntityTypes = 
                EntityType.Bunker | EntityType.Gate | 
                EntityType.Grass | EntityType.Rubble | EntityType.LockedTerrain;
        	    
            entity.EntityState.DestructableEntityTypes = 
                EntityType.Building | EntityType.Wall | EntityType.Barricade;
	        
            entity.EntityState.IgnoredEntityTypes = EntityType.Trap;
        }
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        MakeGrassOrRubblePassibleIfNeeded(entity);
    }

    #endregion
}
