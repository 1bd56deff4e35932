/*
 * Plays floating collection animations by cycling through fixed pools of prebuilt objects, with
 * one round-robin index per pool. Each request takes the object at its pool's current index,
 * advances the index and wraps it to zero at the pool's length, then places the object at the
 * given x and y with z of 0, activates it and starts its animation with the amount. Ammo, steel
 * and premium currency share PlayAnim, which drives a ResourceCollectionAnim component, while
 * population objects use a PopulationRescueAnim. When requests outnumber a pool's objects, the
 * earliest handed-out object is taken again.
 */
using UnityEngine;

namespace TorviVia
{
	public class UiResourceCollectionAnimManager : MonoBehaviour
	{
		public GameObject[] AmmoAnimPool;
		public GameObject[] SteelAnimPool;
		public GameObject[] PCAnimPool;
		public GameObject[] PopAnimPool;

		/// <summary>
		/// Next slot to hand out from each pool. With a pool of 3 the sequence runs 0, 1, 2, 0, 1
		/// and so on.
		/// </summary>
		private int mNextAmmoIndex;
		private int mNextSteelIndex;
		private int mNextPCIndex;
		private int mNextPopIndex;
		
		public void RequestPlayAnim(ResourceType resType, int amountCollected, float positionX, float positionY)
		{
			GameObject temp;
			switch(resType)
			{
			case ResourceType.Ammo:
				temp = AmmoAnimPool[mNextAmmoIndex];
				++mNextAmmoIndex;
				if(AmmoAnimPool.Length <= mNextAmmoIndex)
				{
					mNextAmmoIndex = 0;
				}
				break;
			case ResourceType.Steel:
				temp = SteelAnimPool[mNextSteelIndex];
				++mNextSteelIndex;
				if(SteelAnimPool.Length <= mNextSteelIndex)
				{
					mNextSteelIndex = 0;
				}
				break;
			// Resource types other than Ammo and Steel play nothing here; premium currency and
			// population have their own request methods.
			default:
				return;
			}
			PlayAnim(temp, amountCollected, positionX, positionY);
		}

		public void RequestPlayPopulationAnim(int amountRescued, float positionX, float positionY)
		{
			GameObject temp;

			temp = PopAnimPool[mNextPopIndex];
			++mNextPopIndex;
			if(PopAnimPool.Length <= mNextPopIndex)
			{
				mNextPopIndex = 0;
			}

			// Population objects carry a different animation component than resource objects, so
			// this path does not go through PlayAnim.
			PopulationRescueAnim anim = temp.GetComponent<PopulationRescueAnim>();
			temp.transform.position = new Vector3(positionX, positionY, 0);
			temp.SetActive(true);
			anim.Play(amountRescued);
		}

		public void RequestPlayPremiumCurrencyAnim(int amountCollected, float positionX, float positionY)
		{
			GameObject temp;
			
			temp = PCAnimPool[mNextPCIndex];
			++mNextPCIndex;
			if(PCAnimPool.Length <= mNextPCIndex)
			{
				mNextPCIndex = 0;
			}
			
			PlayAnim(temp, amountCollected, positionX, positionY);
		}

		private void PlayAnim(GameObject animObject, int amountCollected, float positionX, float positionY)
		{
			ResourceCollectionAnim anim = animObject.GetComponent<ResourceCollectionAnim>();
			// The position is set before SetActive, so the object is activated already at its new
			// spot.
			animObject.transform.position = new Vector3(positionX, positionY, 0);
			animObject.SetActive(true);
			anim.Play(amountCollected);
		}
	}
}
