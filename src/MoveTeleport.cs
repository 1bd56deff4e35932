using TorviVia;
using UnityEngine;

/// <summary>
/// Moves instantly to the destination and then hands control back to the brain's move agent in the
/// same update.
/// </summary>
public class MoveTeleport : MoveBase
{
    public MoveTeleport()
	{
	}

    public override void Update(EntityBase entity, float deltatime)
    {        
        base.Update(entity, deltatime);
		
		// Get state.
		EntityState es = entity.EntityState;
		
		// Teleport instantly from start to end.
		es.CurrentCell = es.CurrentDestinationCell;
        es.AnimationState.IsMoving = false;

		// Switch back to the move agent of the entity's brain.
        BrainDefinition brainDefinition = BrainDefinitionsModel.Instance().GetDefinition(es.EntityGroup, entity.EntityDefinition.BrainId);
		// The brain definition for this group and BrainId is expected to exist, since a null
		// result throws here.
		es.ChangeAgent(brainDefinition.MoveAgent);
    }
}
