/*
 * Workers are blocked by walls, grass, rubble and locked terrain, destroy nothing, and ignore
 * traps. The overridden helper works like the base version, except that grass also stays passable
 * while the worker's IsWorking animation flag is set. DestinationBuild sets that flag when the
 * worker is inside the building's bounds.
 */
using UnityEngine;

public class CollisionWorker : CollisionBase
{
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        
        entity.EntityState.ImpassibleEntityTypes = 
            EntityType.Wall | EntityType.Grass | EntityType.Rubble | EntityType.LockedTerrain;

	    entity.EntityState.DestructableEntityTypes = EntityType.None;
        entity.EntityState.IgnoredEntityTypes = EntityType.Trap;
    }
    
    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        MakeGrassOrRubblePassibleIfNeeded(entity);
    }
    
    protected override void MakeGrassOrRubblePassibleIfNeeded(EntityBase entity)
    {
        EntityState state = entity.EntityState;
        int xGrid = Mathf.FloorToInt (state.CurrentCell.x);
        int yGrid = Mathf.FloorToInt (state.CurrentCell.y);
        
        // check for grass or rubble
        EntityType nearbyEntities = World.Instance.NavigationGrid.EntityTypeGrid.GridValue(xGrid, yGrid);
        // While IsWorking is true, grass is cleared even off grass cells, so the grass bit only
        // returns once work stops.
        if ((nearbyEntities & EntityType.Grass) != 0 || entity.EntityState.AnimationState.IsWorking) 
        {
            // units can travel over grass or they are building
            state.ImpassibleEntityTypes &= ~EntityType.Grass;
        }
        else if ((state.ImpassibleEntityTypes & EntityType.Grass) == 0) 
        {
	        // A path refresh is requested only on the transition back to impassable.
	        state.ImpassibleEntityTypes |= EntityType.Grass;
	        state.PathRefreshRequested = true;
        }
        if ((nearbyEntities & EntityType.Rubble) != 0) 
        {
            // units can travel over rubble
            state.ImpassibleEntityTypes &= ~EntityType.Rubble;
	    }
        else if ((state.ImpassibleEntityTypes & EntityType.Rubble) == 0) 
        {
	        state.ImpassibleEntityTypes |= EntityType.Rubble;
	        state.PathRefreshRequested = true;
	    }
    }
}
