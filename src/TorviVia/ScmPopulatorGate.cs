/*
 * Builds the context menu button list for a gate. It takes the base populator's buttons and, when
 * the gate is closed, appends the pool's Open button. The two flags let a caller only compute the
 * list, without initializing or showing the button, as SelectionContextMenu does when comparing
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
	public class ScmPopulatorGate : SelectionContextMenuPopulator
	{
		public override List<SelectionContextMenuButtonBase> Initialize(World world, EntityBase entity, SelectBuilding selectBuilding, SelectionContextMenuButtonPool buttonPool, bool shouldSetActive = true, bool shouldInitialize = true)
		{
			List<SelectionContextMenuButtonBase> list = base.Initialize(world, entity, selectBuilding, buttonPool, shouldSetActive, shouldInitialize);
			Gate gate = entity as Gate;
			// A closed Gate is the only case that adds the Open button; any other entity gets just
			// the base list.
			if (gate != null && gate.IsClosed)
			{
				GameObject openButton = buttonPool.OpenButton;
				if (shouldInitialize)
				{
					openButton.GetComponent<ScmOpenButton>().Initialize(entity);
				}
				if (shouldSetActive)
				{
					openButton.SetActive(true);
				}
				list.Add(openButton.GetComponent<SelectionContextMenuButtonBase>());
			}
			return list;
		}
	}
}
