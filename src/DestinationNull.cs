/*
 * Agent whose Update does nothing, so the entity's state is left as it is.
 */
using UnityEngine;

public class DestinationNull : AgentBase
{
	public DestinationNull()
	{
	}

	public override void Update( EntityBase entity, float deltatime )
	{
	}

} // end DestinationNull Class
