/*
 * Holds one scene GameObject for each kind of context menu button, for the populators to draw
 * from. The same object is reused every time its button is listed, so a menu can show each kind of
 * button only once.
 */
using UnityEngine;

namespace TorviVia
{
	public class SelectionContextMenuButtonPool : MonoBehaviour
	{
		public GameObject CancelConstructionButton;

		public GameObject FinishConstructionButton;

		public GameObject InfoButton;

		public GameObject UpgradeButton;

		public GameObject BoostButton;

		public GameObject OpenButton;

		public GameObject TrainButton;

		public GameObject ResearchButton;

		public GameObject RestockButton;

		public GameObject RestockAllButton;

		public GameObject UnstackButton;

		public GameObject SwitchToStackedBuildingButton;
	}
}
