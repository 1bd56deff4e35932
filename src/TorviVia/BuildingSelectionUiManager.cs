/*
 * Keeps a fixed pool of building selection panels and shows one building at a time. Show reuses
 * the panel already bound to the building's ID, otherwise it hides the current panel and moves
 * round-robin to the next. Start must run first, because it caches the pool size.
 */
using UnityEngine;

namespace TorviVia
{
	public class BuildingSelectionUiManager : MonoBehaviour 
	{	
		private int mNumElements;
		private int mCurrentElement;
		public BuildingSelectionUi[] BuildingSelectionUis;

		public void Start()
		{
			mNumElements = BuildingSelectionUis.Length;
		}

		public void Show(BuildingBase building)
		{
			bool found = false;

			for(int i = 0; i < mNumElements; ++i)
			{
				if(BuildingSelectionUis[i].GetCurrentBuildingId() == building.ID)
				{
					found = true;
				
					if(i != mCurrentElement)
						BuildingSelectionUis[mCurrentElement].Hide();

					BuildingSelectionUis[i].Show(building);
					mCurrentElement = i;
					break;
				}
			}
			
			if(!found)
			{
				BuildingSelectionUis[mCurrentElement].Hide();
				// Wraps around the pool, so with 3 panels and current index 2 the next panel is (2
				// + 1) % 3 = 0.
				mCurrentElement = (mCurrentElement + 1) % mNumElements;
				BuildingSelectionUis[mCurrentElement].Show(building);
			}
		}

		public void Hide()
		{
			for(int i = 0; i < mNumElements; ++i)
			{
				BuildingSelectionUis[i].Hide();
			}
		}
	}
}
