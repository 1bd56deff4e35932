/*
 * Shows a floating count of rescued survivors prefixed with a plus sign. It restarts the label's
 * own alpha and position tweens on each Play, and Stop only deactivates the object.
 */
using UnityEngine;

namespace TorviVia
{
	public class PopulationRescueAnim : MonoBehaviour
	{
		public UILabel Label;

		public void Play(int survivorsRescued)
		{
			Label.text = "+" + survivorsRescued;
			TweenAlpha component = Label.GetComponent<TweenAlpha>();
			TweenPosition component2 = Label.GetComponent<TweenPosition>();
			component.ResetToBeginning();
			component.PlayForward();
			component2.ResetToBeginning();
			component2.PlayForward();
		}

		public void Stop()
		{
			base.gameObject.SetActive(false);
		}
	}
}
