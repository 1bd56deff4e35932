/*
 * Builds the context menu button list for a hero. It takes the base populator's buttons and
 * appends the pool's Upgrade button when the hero can still level up. The flags control whether
 * the button is initialized and shown or only listed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
	public class ScmPopulatorHero : SelectionContextMenuPopulator
	{
		public override List<SelectionContextMenuButtonBase> Initialize(World world, EntityBase entity, SelectBuilding selectBuilding, SelectionContextMenuButtonPool buttonPool, bool shouldSetActive = true, bool shouldInitialize = true)
		{
			List<SelectionContextMenuButtonBase> list = base.Initialize(world, entity, selectBuilding, buttonPool, shouldSetActive, shouldInitialize);
			Hero hero = entity as Hero;
			// Upgrade needs the hero below max level and the world's Bunker at level 3 or higher.
			if (hero != null && !hero.Stats.IsMaxLevel() && World.Instance.Bunker.Level > 2)
			{
				GameObject upgradeButton = buttonPool.UpgradeButton;
				if (shouldInitialize)
				{
					upgradeButton.GetComponent<ScmUpgradeButton>().Initialize(entity);
				}
				if (shouldSetActive)
				{
					upgradeButton.SetActive(true);
				}
				list.Add(upgradeButton.GetComponent<SelectionContextMenuButtonBase>());
			}
			return list;
		}
	}
}
