/*
 * Shows a floating resource count as a bare number with a particle burst. It restarts the label's
 * alpha and position tweens, and Stop only deactivates the object.
 */
using UnityEngine;

namespace TorviVia
{
	public class ResourceCollectionAnim : MonoBehaviour
	{
		public UILabel Label;

		public ParticleSystem Particles;

		public void Play(int resourcesGained)
		{
			Label.text = resourcesGained.ToString();
			TweenAlpha component = Label.GetComponent<TweenAlpha>();
			TweenPosition component2 = Label.GetComponent<TweenPosition>();
			component.ResetToBeginning();
			component.PlayForward();
			component2.ResetToBeginning();
			component2.PlayForward();
			Particles.Play();
		}

		public void Stop()
		{
			base.gameObject.SetActive(false);
		}
	}
}
