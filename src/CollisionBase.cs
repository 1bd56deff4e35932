/*
 * Base for collision agents. Its shared helper toggles Grass and Rubble in the entity's impassable
 * mask based on what occupies the grid cell under the entity. Standing on such a cell makes that
 * type passable. Stepping off it makes the type impassable again and requests a path refresh.
 */
using UnityEngine;

public abstract class CollisionBase : AgentBase
{
    protected virtual void MakeGrassOrRubblePassibleIfNeeded(EntityBase entity)
    {
        EntityState state = entity.EntityState;
        // Flooring maps a position to its cell; for example, (3.7, 2.2) reads cell (3, 2).
        int xGrid = Mathf.FloorToInt (state.CurrentCell.x);
        int yGrid = Mathf.FloorToInt (state.CurrentCell.y);
        
        // check for grass or rubble
        EntityType nearbyEntities = World.Instance.NavigationGrid.EntityTypeGrid.GridValue(xGrid, yGrid);
        if ((nearbyEntities & EntityType.Grass) != 0) 
        {
            // units can travel over grass
            state.ImpassibleEntityTypes &= ~EntityType.Grass;
        }
        else if ((state.ImpassibleEntityTypes & EntityType.Grass) == 0) 
        {
	        // The refresh is only requested when the bit was clear, so it fires once per
	        // transition rather than every frame.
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
