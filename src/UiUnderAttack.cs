/*
 * Shows a countdown overlay over a Standard scrim; Update counts the remaining seconds down by
 * frame time, clamped at zero, and refreshes the label until it reaches zero.
 */
using UnityEngine;

public class UiUnderAttack : MonoBehaviour
{
	public UILabel CountdownLabel;

	private ScrimManagerController 	mScrimManager;
	private float 					mCountdownTimeRemaining;

	//------------------------------------------------------------------------------
	//	Show()
	//------------------------------------------------------------------------------
	public void Show(float countdownSeconds)
	{
		// The label is set before activation, so the first visible frame already shows the
		// starting time.
		mCountdownTimeRemaining = countdownSeconds;
		UpdateCountdownText ();

		gameObject.SetActive (true);

		if (mScrimManager == null) {
			TorviVia.UiContentManager contentManagerComponent = GameObject.Find ("UIContentManager").GetComponent<TorviVia.UiContentManager> ();
			mScrimManager = contentManagerComponent.GetUiContent (TorviVia.UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController> ();
		}
		mScrimManager.ShowScrim(ScrimType.Standard);

	}

	//------------------------------------------------------------------------------
	//	Hide()
	//------------------------------------------------------------------------------
	public void Hide()
	{
		// Does nothing when already inactive, and skips the scrim release if Show has never looked
		// up the manager.
		if (gameObject.activeSelf) {
			gameObject.SetActive (false);

			// Release the scrim
			if(mScrimManager != null) {
				mScrimManager.HideScrim(ScrimType.Standard);
			}
		}
	}

	//------------------------------------------------------------------------------
	//	Update()
	//------------------------------------------------------------------------------
	public void Update()
	{
		if (mCountdownTimeRemaining > 0.0f) {
			// Example: 0.5 seconds left with a 0.7 second frame gives max(0, -0.2) = 0, after
			// which the outer check stops further updates.
			mCountdownTimeRemaining = Mathf.Max(0.0f, mCountdownTimeRemaining - Time.deltaTime);
			UpdateCountdownText();
		}
	}

	//------------------------------------------------------------------------------
	//	UpdateCountdownText()
	//------------------------------------------------------------------------------
	private void UpdateCountdownText()
	{
		CountdownLabel.text = LocalizationUtil.TimeToString (mCountdownTimeRemaining);
	}
}
