/*
 * Plays a one-shot hit streak icon: Play sets an icon sprite and a label, then restarts an alpha
 * tween and a position tween. Stop hides the object and reports it back to the UiFlyIconManager
 * passed to Play.
 */
using UnityEngine;

namespace TorviVia
{
    public class FlyIconAnim : MonoBehaviour
    {
        private const string ICON_PREFIX = "bunker_gun_hud_shot";

        private UiFlyIconManager mManager;

        public UILabel Label;

        public TweenAlpha HitStreakAlphaTween;

        public TweenPosition HitStreakPositionTween;

        public UI2DSprite IconSprite;

        public void Play(UiFlyIconManager manager, string assetId, string text)
        {
            mManager = manager;
            // The sprite name is the fixed prefix with assetId appended.
            IconSprite.sprite2D = UISpriteManager.Instance.FindSprite("bunker_gun_hud_shot" + assetId);
            Label.text = text;
            StartAnimation();
        }

        private void StartAnimation()
        {
            // The tweens are rewound before playing, so a reused instance starts from the first
            // frame.
            HitStreakAlphaTween.ResetToBeginning();
            HitStreakAlphaTween.PlayForward();
            HitStreakPositionTween.ResetToBeginning();
            HitStreakPositionTween.PlayForward();
            base.gameObject.SetActive(true);
        }

        /// <summary>
        /// Play must have run first, since it stores the manager this reports to.
        /// </summary>
        public void Stop()
        {
            base.gameObject.SetActive(false);
            mManager.OnFlyIconAnimComplete(this);
        }
    }
}
