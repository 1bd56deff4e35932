/*
 * Runs the terms agreement step: Start opens a terms session, accepting marks agreements as
 * accepted on the login view and hides this screen, and each link button opens its document's URL.
 */
using TorviVia;
using UnityEngine;

public class AgreementScreen : MonoBehaviour {
	
	public UIButton AcceptButton;
	public LoginView LoginView;
	
	// Use this for initialization
	public void Start() {

		ZalrizoTermsManager.Instance().InitializeSession();
	}
	
	public void OnAcceptButtonClicked()
	{
		SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick, null);
		this.LoginView.SetAgreementsAccepted(1);
		
		this.gameObject.SetActive(false);
	}

	public void OnTermsOfServiceButtonClicked() {
		Application.OpenURL(Terms.urlForTOS());
	}

	public void OnPrivacyPolicyButtonClicked() {
		Application.OpenURL(Terms.urlForPrivacyPolicy());
	}

	public void OnEULAButtonClicked() {
		Application.OpenURL(Terms.urlForEULA());
	}
}
