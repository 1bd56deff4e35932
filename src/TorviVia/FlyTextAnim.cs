/*
 * Plays one piece of floating text: Play sets the label text, size and, in one overload, the
 * colours, then restarts an alpha tween and a position tween and activates the object. Stop
 * deactivates it and reports it to the UiFlyTextManager passed to the last Play.
 */
using UnityEngine;

namespace TorviVia
{
    public class FlyTextAnim : MonoBehaviour
    {
        private UiFlyTextManager mManager;

        public UILabel Label;

        public TweenAlpha AlphaTween;

        public TweenPosition PositionTween;

        /// <summary>
        /// This overload leaves the label's colour and outline colour as they are, including any
        /// set by an earlier coloured Play on the same instance.
        /// </summary>
        public void Play(UiFlyTextManager manager, string text, int fontSize = 32)
        {
            mManager = manager;
            Label.text = text;
            Label.fontSize = fontSize;
            StartAnimation();
        }

        /// <summary>
        /// The outline colour goes to the label's effectColor.
        /// </summary>
        public void Play(UiFlyTextManager manager, string text, Color fontColour, Color outlineColour, int fontSize = 32)
        {
            mManager = manager;
            Label.text = text;
            Label.fontSize = fontSize;
            Label.color = fontColour;
            Label.effectColor = outlineColour;
            StartAnimation();
        }

        private void StartAnimation()
        {
            AlphaTween.ResetToBeginning();
            AlphaTween.PlayForward();
            PositionTween.ResetToBeginning();
            PositionTween.PlayForward();
            base.gameObject.SetActive(true);
        }

        public void Stop()
        {
            base.gameObject.SetActive(false);
            mManager.OnFlyTextAnimComplete(this);
        }
    }
}
