/*
 * Shows one timed message: full opacity for 80% of its duration, then a linear fade, then it
 * reports expiry to its owner.
 */
using UnityEngine;

public class UiNonInteractiveMessage : MonoBehaviour
{
    public UILabel Label;

    private float mTimer;
	private float mFullOpacityDuration = 4.0f;
	private float mFadeDuration = 1.0f;
	private float mFadePercent = 0.2f;

	private UiNonInteractiveMessaging mMessagingComponent;
	private Color mColor;

	public void Initialize(string messageText, Color colour, float duration, UiNonInteractiveMessaging messagingComponent)
    {
        Label.text = messageText;

		mColor = colour;
		Label.color = mColor;

		mMessagingComponent = messagingComponent;

		// Example: a duration of 5 gives a fade of 1 and full opacity for 4.
		mFadeDuration = duration * mFadePercent;
		mFullOpacityDuration = duration - mFadeDuration;
    }

	public void Update()
    {
		mTimer += World.DeltaTime;

		if (mTimer > mFullOpacityDuration)
        {
			// Past the fade, the owner is told the message expired; the alpha is still written and
			// is then below zero.
			if (mTimer > mFullOpacityDuration + mFadeDuration)
				mMessagingComponent.OnMessageExpired(gameObject);

			mColor.a = 1 - (mTimer - mFullOpacityDuration) / mFadeDuration;
			Label.color = mColor;
		}
    }
}
