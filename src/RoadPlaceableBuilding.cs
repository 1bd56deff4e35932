using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Building that snaps to the nearest free cell beside a road when it cannot stay where it is.
/// </summary>
public class RoadPlaceableBuilding : BuildingBase
{
    private bool mRoadsDirty = false;

	public override void UpdatePosition()
	{
		
		if(IsPositionLocked == false)
		{
			// Only re-check when a road refresh touched this building's quadrant or the building
			// is being moved.
			if(mRoadsDirty || IsMoving)
			{
				
				// if is not temporary, also make sure if it cannot place at its current location, it snaps to the closest available road spot.
				if(IsOfType(EntityType.Temporary) == false)
				{
	                if (this.BuildingList.CanPlaceBuilding(this.EntityState.CurrentCell, this.EntityDefinition, this))
	                {
	                    //Do nothing
	                }
	                else
	                {
	                    // The snapped cell is kept locally first, so the move request below
	                    // carries the new coordinates.
	                    this.EntityState.CurrentCell = SnapToNearestValidRoad(this.EntityState.CurrentCell);
						
						// if local player, ask server to move the building for us.
						if(mWorld.IsLocalPlayer)
						{
							// Cells are floats here, so they are rounded to whole grid coordinates
							// before being sent.
							Transaction tran = TransactionFactory.CreateBuildingMoveTransaction(this.ID, Mathf.RoundToInt(EntityState.CurrentCell.x), Mathf.RoundToInt(EntityState.CurrentCell.y));
	                        mWorld.ServerSync.EnqueueTransaction(tran);
						}
	                }
				}
			}
		}
		
		// Cleared even when the position is locked, so a stale road change is not acted on after
		// unlocking.
		mRoadsDirty = false;
		
		base.UpdatePosition();
	}

	/// <summary>
	/// Marks the building for a re-check on the next UpdatePosition instead of moving it during the
	/// road refresh.
	/// </summary>
	public override void PostRefreshRoads()
	{
        if (mWorld.Terrain.GetQuadrant(EntityState.CurrentCell).IsDirty)
		{
			mRoadsDirty = true;
		}
	}
	
    public override Vector2 GetClampedPosition(Vector2 inCell)
    {
		// Keeps the footprint one cell inside the wall on each side, e.g. wall StartX 0, Width 40,
		// building width 2 gives x in 1..37.
		Vector2 newCell = inCell;

		PerimeterWall wall = World.PerimeterWall;
		
		// Prevent placing buildings on the perimeter wall
        if (newCell.x <= wall.StartX)  			
        { 			
            newCell.x = wall.StartX + 1; 		
        }  		
        if (newCell.x >= wall.StartX + wall.Width - EntityDefinition.Width)  		
        {  			
            newCell.x = wall.StartX + wall.Width - EntityDefinition.Width - 1;  		
        }  		
        if (newCell.y <= wall.StartY)  		
        {  			
            newCell.y = wall.StartY + 1;  		
        }  		
        if (newCell.y >= wall.StartY + wall.Height - EntityDefinition.Height)  		
        {  			
            newCell.y = wall.StartY + wall.Height - EntityDefinition.Height - 1;  		
        }
		
		// if we're trying to snap to valid road
		if(IsOfType(EntityType.RoadPlaceable))
		{
            newCell = SnapToNearestValidRoad(newCell);
		}

		return newCell;
    }
    
    // snap to closest valid cell that touches roads
    public virtual Vector2 SnapToNearestValidRoad(Vector2 inCell)
    {
        return FindValidRoadLocation(inCell, this.EntityDefinition, this);
    }

    public Vector2 FindValidRoadLocation(Vector2 startingCell, EntityDefinition definition, BuildingBase ignoreBuilding = null)
    {
        // check the starting cell
        if (TestEmptyRoadLocation(startingCell, definition, ignoreBuilding))
        {
            return startingCell;
        }        
		
		var wall = this.World.PerimeterWall;
		
		// Searches outward ring by ring, up to the wall width, returning the first placeable cell
		// found.
		for(int ii = 1; ii < wall.Width; ++ii)
		{
			List<Vector2> sourceroadcandidates = GridUtils.GetEncompassingCardinalCells(startingCell, ii);
			foreach (Vector2 cell in sourceroadcandidates)
			{
	            if (TestEmptyRoadLocation(cell, definition, ignoreBuilding))
	            {
	                return cell;
	            }
			}
			
			// Don't do the cut corners one until 3 out because it will look wonky
			if(ii > 2)
			{
				// Corner rings trail the cardinal rings by two, so at ring 3 the corner search
				// covers radius 1.
				List<Vector2> cutCornerCandidates = GridUtils.GetEncompassingCells(startingCell, ii-2);
				foreach (Vector2 cell in cutCornerCandidates)
				{
					if (TestEmptyRoadLocation(cell, definition, ignoreBuilding))
					{
						return cell;
					}
				}
			}
		}
		
		// With no free spot anywhere the starting cell comes back unchanged, so callers cannot
		// tell failure from success by the result.
		return startingCell;
    }

    private bool TestEmptyRoadLocation(Vector2 testcell, EntityDefinition definition, BuildingBase ignoreBuilding = null)
    {
		if(World.PerimeterWall.IsPointInsideWall(testcell) == false)
		{
			return false;
		}
		
		bool ret = BuildingList.CanPlaceBuilding(testcell, definition, ignoreBuilding);
		
		return ret;
    }
}
