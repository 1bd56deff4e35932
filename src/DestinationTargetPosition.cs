/*
 * Every update copies the entity's current target cell into its destination cell, so the
 * destination follows the target as it changes.
 */
using UnityEngine;

public class DestinationTargetPosition : DestinationBase
{
	public DestinationTargetPosition()
	{
	}

	public override void Update( EntityBase entity, float deltatime )
	{
        entity.EntityState.CurrentDestinationCell = entity.EntityState.CurrentTargetCell;
	}

} // end DestinationTargetPosition Class
