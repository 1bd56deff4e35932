/*
 * Provides a default navigation agent whose Update does nothing; derived classes override it.
 */
using TorviVia;
using UnityEngine;

public class NavigationBase : AgentBase
{
    public NavigationBase()
	{
	}

    public override void Update(EntityBase entity, float deltatime)
	{
	}
}
