using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;
using Notification;
using MiniJSON;

/// <summary>
/// UI settings screen.
/// </summary>
public class UiSettingsScreen : UiScreenBase
{
    public  GameObject              SettingsButton;             // Settings (gear) button to open settings screen
    public  GameObject              SettingsContainer;          // All physically present buttons
    public  UIButton                MusicToggle;                // Controls for toggling music on and off
    public  UIButton                SoundFXToggle;              // Controls for toggling sound fx on and off
    public  UIButton                FacebookSignInToggle;       // Controls for toggling facebook on and off
    public  UIButton                PushNotificationToggle;
    public  UIButton                InfoButton;
    public  UIButton                CreditsButton;
    public  UIButton                AchievementsButton;
    public  UIButton                AboutButton;
    public  UIButton                EULAButton;                 // Controls for EULA web page
    public  UIButton                PrivacyPolicyButton;        // Controls for Privacy Policy web page
    public  UIButton                ToSButton;                  // Controls for ToS web page
    public  UIButton                UsageSharingButton;         // Controls for toggling between telemetry on and off
    public  UIButton                BackButton;
    public  UiSpriteGrayscaleSwitcher[] AchievementsButtonGrayscaleSwitchers; // For toggling grayscale status of buttons
    public  UILabel                 AchievementsButtonLabel;
    public  GameObject              GPGSAchievementsIcon;
    public  UiGPGServiceButton      GPGServiceButton;           // Button for signing in or out of Google Play
    public  GameObject              Notifications;
    public  GameObject              GPGServiceObject;
    public  GameObject              SettingsSection;            // All buttons involved with the settings page
    public  GameObject              InfoSection;                // All buttons involved with the info page
    public  GameObject              UsageSharingSection;        // All buttons involved with the Usage Sharing page
    public  GameObject              AboutSection;               // All buttons involved with the about page
    public  GameObject              CreditsSection;             // All text and objects involved with the Credits page
    public  UI2DSprite              FacebookCheck;
    public  UILabel                 SettingsLabel;              // Label under settings Gear
    public  UILabel                 CreditsLabel;               // Label under credits button
    public  UILabel                 InfoLabel;                  // Label under info
    public  UILabel                 AboutLabel;                 // Label under about
    public  UILabel                 UsageSharingLabel;          // Label that is dynamically set 
    public  UILabel                 ClientVersion;              // Label to populate with the client version
    public  UILabel                 ServerVersion;              // Label to populate with the server version
    public  UILabel                 AccountRecoveryId;          // Label to populate with the account recovery Id
    public  UILabel                 FacebookSignInLabel;        // Label to tell us weather we are signed in or not
    public  UIGrid                  SettingsButtonsGrid;
    public  GameObject              SettingsBackground;         // Background for settings and info screens
    public  GameObject              AboutBackground;            // Background for about and credits screens
    public  GameObject              UsageSharingEnabled;        // Text of enabled
    public  GameObject              UsageSharingDisabled;       // Text of disabled 
    public  UIPanel                 CreditsPanel;               // The UI Panel we clip to for credits scrolling
    public  GameObject              CreditsScrollPanel;         // The panel we scroll down (we don't have to use these UI element to implement a panel-like scrolling feature)
    public  UIGrid                  CreditsGrid;                // This is the Panel that aligns our creadit objects vertically and set's up the objects after we loaded the informaiton.
    public  GameObject              CreditLabel;                // This is the  label prefab use for the credit objects that have to be created

    float   CREDITS_SCROLL_SPEED        = 0.004f;
    Vector3 mMinCreditsPosition     = new Vector3(-400f, -543f, 0f);
    Vector3 mCreditsPosition        = new Vector3(-400f, 543f, 0f);

    bool                            mEnabled;                   // Have we received notification that settings is possible?
    UiNavigator                     mNavigator;
    SundownTelemetryManager         mTelemetryManager;
    NotificationManager             mNotificationManager;
    ScrimManagerController          mScrimManager;
    float                           CreditGridHeight;

    // <states>
    private eState                  mPreviousState;
    private eState                  mState;
    public  enum eState
    {
        Closed,
        Settings,
        Info,
        About,
        Credits,
        UsageSharing,
    }
    // </states>

    // <colors>
    Color TOGGLE_SWITCH_ON_STATE_COLOR       = new Color(1f, 1f, 1f);
    Color TOGGLE_SWITCH_ON_PRESS_STATE_COLOR = new Color(0.729f, 0.537f, 0.969f); // lavender plum 
    Color TOGGLE_SWITCH_OFF_STATE_COLOR      = new Color(1f, 0.525f, 0.082f); // princeton orange 
    Color TOGGLE_SWITCH_OFF_PRESS_STATE_COLOR= new Color(0.588f, 0.310f, 0.047f); // dark orange 
    // </colors>

    // For the Animation in
    public  TweenAlpha              AlphaTween;
    public  TweenPosition           PositionTween;
    public  TweenScale              ScaleTween;

    //<nimble>
    private bool mReadyForPersonaRefresh;
    SundownMobileAppTracker mMobileAppTracker;
    //</nimble>

    void Start()
    {
        // Starting Closed applies the setter, so the sections are hidden and the gear is shown
        // before any text is filled in.
        State = eState.Closed;

        ZalrizoTermsManager.Instance().InitializeSession();

        // ACCESS
        mNavigator                                  = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
        mTelemetryManager                           = Telemetry.TelemetryManager<SundownTelemetryManager>.Instance;
        mNotificationManager                        = NotificationManager.Instance;

        // SET TEXT
        ClientVersion.text                          = LocalizationUtil.LocPrint("TXT_SETTINGS_VERSION_CLIENT", Version.ClientVersion.ToString());
        ServerVersion.text                          = LocalizationUtil.LocPrint("TXT_SETTINGS_VERSION_SERVER", Version.ServerVersion);

        // The recovery label shows the local account id as it is at start; an import later resets
        // to the login screen.
        string accountId                            = World.Instance.ServerSync.LocalAccountId;
        AccountRecoveryId.text                      = LocalizationUtil.LocPrint("TXT_SETTINGS_RECOVERY", accountId);
        //Facebook text is set in Open

        // TRY UPDATE ACHIEVEMENT BUTTON STATUS
        UpdateAchievementsButtonStatus(GameServicesManager<SundownGameServicesManager>.Instance.IsAuthenticated());

        // FORCE REPOSITION OF ALL BUTTONS
        SettingsButtonsGrid.repositionNow           = true;
    }

    void Update()
    {
        // IF ALLOWED TO SHOW SETTINGS, SHOW BUTTON
        if(mEnabled)
        {
            // Only re-shows the gear while both the gear and the open container are hidden, so it
            // never appears on top of an open screen.
            if(!SettingsButton.gameObject.activeSelf && !SettingsContainer.gameObject.activeSelf)
            {
                SettingsButton.gameObject.SetActive(true);
            }
        }
        else
        {
            // Polls the script variable every frame until it equals 1. After that it is not read
            // again, so the button stays allowed for the rest of the session.
            mEnabled = World.Instance.ScriptManager.GetScriptVariable("UI_EnableSettingsButton") == 1;
        }

        // SCROLL CREDITS
        if(State == eState.Credits && !Input.GetMouseButton(0))
        {
            ScrollCredits();
        }

        //<nimble>
        // REFRESH PERSONAS
        if(mReadyForPersonaRefresh)
        {
            mReadyForPersonaRefresh = false;
            SundownNimbleLoginConductor.Instance.RefreshPrimaryPersonas(RefreshPrimaryPersonasCallback);
        }
        //</nimble>
    }

    // ===============================================================================
    // for external access
    // ===============================================================================
    // a specific function for opening the settings menu (all buttons pass through another function that call this function)
    public void Open()
    {
        // Sets the Facebook row from PlayerPrefs on every open, because sign-out can happen on
        // other screens while this one is closed.
        State = eState.Settings;

        // grab scrim
        if(mScrimManager == null)
        {
            // Looked up once on first open and cached; Hide checks for null because it can run
            // before any Open.
            mScrimManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>().GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
        }
        mScrimManager.ShowScrim(ScrimType.Standard);

        //<nimble>
        // we set the text of the text label in here because the text could change depending on if we logged out from a screen other than the settings screen
        if(PlayerPrefs.GetInt("FacebookEnabled") == 1)
        {
            FacebookSignInLabel.text = LocalizationUtil.LocPrint("TXT_SETTINGS_SIGNEDIN");
            FacebookCheck.gameObject.SetActive(true);
        }
        else
        {
            FacebookSignInLabel.text = LocalizationUtil.LocPrint("TXT_SETTINGS_SIGNIN");
            FacebookCheck.gameObject.SetActive(false);
        }
        //</nimble>

        // started tween
        PlayAnimationIn();

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);

        // Onvalue differs per row: mute prefs count as "on" at 0, the enabled prefs at 1. A
        // missing key reads as 0, so music and sound show on and Facebook and notifications show
        // off until set.
        SetUsageSharingText();
        SetToggle(MusicToggle,          "MuteMusic",    0);
        SetToggle(SoundFXToggle,        "MuteSFX",      0);
        SetToggle(FacebookSignInToggle, "FacebookEnabled",    1);
        SetToggle(PushNotificationToggle,"NotificationsEnabled",1);
    }

    // restarts and plays the intro tweens of the settings menu
    public void PlayAnimationIn()
    {
        AlphaTween.ResetToBeginning();
        PositionTween.ResetToBeginning();
        ScaleTween.ResetToBeginning();
        
        AlphaTween.PlayForward();
        PositionTween.PlayForward();
        ScaleTween.PlayForward();
    }

    public override void Hide()
    {
        State = eState.Closed;

        if(mScrimManager != null)
        {
            mScrimManager.HideScrim(ScrimType.Standard);
        }

        DispatchEscapePressed();
    }

    /// <summary>
    /// Escape on the main settings page closes the screen. On any sub-page it goes back one level,
    /// the same as the back button.
    /// </summary>
    public override void HandleEscapePressed()
    {
        if(State == eState.Settings)
        {
            OnCloseButtonPressed();
        }
        else
        {
            OnBackButtonPressed();
        }
    }

    // On Settings (gear) button pressed (UINavigator can say no)
    public void OnOpenButtonPressed()
    {
        if(!mNavigator.AreScreensOrPopupsOpen())
        {
            mNavigator.ShowSettingsHud();
        }
    }

    // On close button pressed
    public void OnCloseButtonPressed()
    {
        Hide();
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    // On back button pressed
    public void OnBackButtonPressed()
    {
        // mPreviousState is only set by the State setter: Info and Credits lead back to Settings,
        // About and UsageSharing lead back to Info.
        State = mPreviousState;
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    // ===============================================================================
    // buttons called by various UI elements
    // ===============================================================================
    // called by a button in the Settings Popup toggle Music on or off
    public void OnToggleMusicPressed()
    {
        SundownAudioManager.Instance.ToggleMusicMute();
        SetToggle(MusicToggle, "MuteMusic", 0);
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    // called by a button in the Settings Popup toggle SFX on or off
    public void OnToggleSfxPressed()
    {
        SundownAudioManager.Instance.ToggleSfxMute();
        SetToggle(SoundFXToggle, "MuteSFX", 0);
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    public void OnToggleNotificationsPressed()
    {
        mNotificationManager.ToggleNotifications();
        SetToggle(PushNotificationToggle, "NotificationsEnabled", 1);
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    // called by the sign in button to sign in or out 
    public void OnToggleFacebookSignIn() 
    {
        // make sure that they are signed out and there is not a sign in process currently taking place
        if(PlayerPrefs.GetInt("FacebookEnabled") != 1 &&
           PlayerPrefs.GetInt("FacebookInProgress")  != 1 )
        {

            // set the status
            PlayerPrefs.SetInt("FacebookInProgress", 1);

            // Ask if they want to sign into facebook
            mNavigator.ShowPopupGeneric(
                                        LocalizationUtil.LocPrint("TXT_FACEBOOK_CONFIRM_SIGNIN_TITLE"),
                                        LocalizationUtil.LocPrint("TXT_FACEBOOK_CONFIRM_SIGNIN_TEXT"),
                                        false,
                                        true,
                                        new GenericPopup.GenericPopupOption(Localization.Get("TXT_ACCEPT" ), OnFacebookSignInConfirmed),
                                        new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_CANCEL_STANDARD"), OnFacebookSignInCanceled)
                                        );
        }
    }

    // this is called if they say "yes" to signing into facebook
    public void OnFacebookSignInConfirmed(int index)
    {
        SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(true, ToggleFacebookSignInCallback);
    }

    // this is called if they say "no" to signing into facebook
    public void OnFacebookSignInCanceled(int index)
    {
        PlayerPrefs.SetInt("FacebookInProgress", 0);
    }

    /// <summary>
    /// On failure the login is toggled back off, and OnFacebookSignInFailed then resets the
    /// in-progress flag and either retries or reports the error.
    /// </summary>
    public void ToggleFacebookSignInCallback(bool success)
    {
        // if toggle succeeded
        if(success)
        {
            mReadyForPersonaRefresh = true;
        }
        else
        {
            SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, OnFacebookSignInFailed);
        }
    }

    public void RefreshPrimaryPersonasCallback(bool success)
    {
        // if successful
        if(success)
        {
            string personaId = SundownNimbleLoginConductor.Instance.PrimaryPersonaId;
            // Asks the server whether the signed-in Facebook persona already has a saved game, to
            // choose between import and link.
            EternalRequestFacebookCheckLinkedAccount request = new EternalRequestFacebookCheckLinkedAccount(SundownNimbleLoginConductor.Instance);
            request.RequestSucceeded += OnLinkCheckSucceeded;
            request.RequestFailed    += OnLinkCheckFailed;
            ServerRequestManager.Instance.Enqueue(request);
        }
        else
        {
            SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, OnFacebookSignInFailed);
        }
    }

    private void OnLinkCheckSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        bool accountExisted = false;

        // parse the response
        if(e != null && e.ParsedResponse != null)
        {
            // get the profile
            if(e.ParsedResponse.ContainsKey("accountExisted"))
            {
                // The flag defaults to false when the key is missing, which leads to the link
                // path.
                accountExisted = Convert.ToBoolean(e.ParsedResponse["accountExisted"]);
            }

            // if the account was dirty (contained a rabbit)
            if(accountExisted)
            {
                // Ask if they want to import the account
                mNavigator.ShowPopupGeneric(
                                            LocalizationUtil.LocPrint("TXT_FACEBOOK_ACCOUNT_IS_DIRTY_TITLE"),
                                            LocalizationUtil.LocPrint("TXT_FACEBOOK_ACCOUNT_IS_DIRTY_TEXT"),
                                            false,
                                            true,
                                            new GenericPopup.GenericPopupOption(Localization.Get("TXT_ACCEPT" ), OnFacebookRequestImportAccount),
                                            new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_CANCEL_STANDARD"), OnFacebookCancelImportAccount)
                                            );
            }
            else
            {
                // if we aren't currently refreshing (failed to sign in the first time) see if that's where we are.
                if(PlayerPrefs.GetInt("FacebookRefreshInProgress") == 0)
                {
                    SundownNimbleLoginConductor.Instance.RequestServerAuthCode(AuthCodeCallbackLinkAccount, "facebook");
                }
                // we've already tried refreshing so just fail
                else
                {
                    SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, OnFacebookSignInFailed);
                }
            }
        }
        else
        {
            SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, OnFacebookSignInFailed);
        }
    }

    private void AuthCodeCallbackLinkAccount(string authCode)
    {
        // The auth code is wrapped into a token before being sent with the link request.
        Dictionary<string, object> token = SundownNimbleLoginConductor.Instance.CreateAuthCodeToken(authCode);
        EternalRequestFacebookLinkAccount request = new EternalRequestFacebookLinkAccount(SundownNimbleLoginConductor.Instance, token);
        request.RequestSucceeded += OnLinkFBAccountSucceeded;
        request.RequestFailed    += OnLinkFBAccountFailed;
        ServerRequestManager.Instance.Enqueue(request);
    }

    /// <summary>
    /// Success marks the player as signed in and clears the in-progress flag. FacebookWasEnabled
    /// records the move from signed out to signed in.
    /// </summary>
    private void OnLinkFBAccountSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        // tell user we are signed in
        FacebookSignInLabel.text = LocalizationUtil.LocPrint("TXT_SETTINGS_SIGNEDIN");
        FacebookCheck.gameObject.SetActive(true);

        // tell we are signed in
        PlayerPrefs.SetInt("FacebookEnabled", 1);
        
        // and remember if we just went from signed out to signed in
        PlayerPrefs.SetInt("FacebookWasEnabled", 1);

        // done
        PlayerPrefs.SetInt("FacebookInProgress", 0);

        // let mobile app tracker know
        if(mMobileAppTracker == null)
        {
            // The tracker is looked up lazily and cached. If no MobileAppTracker object exists,
            // the login is simply not recorded.
            GameObject matGameObj = GameObject.Find("MobileAppTracker");
            if(matGameObj)
            {
                mMobileAppTracker = matGameObj.GetComponent<SundownMobileAppTracker>();
            }
        }
        if(mMobileAppTracker)
        {
            mMobileAppTracker.RecordFacebookLogin();
        }
    }

    private void OnLinkFBAccountFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, OnFacebookSignInFailed);
    }

    private void OnLinkCheckFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, OnFacebookSignInFailed);
    }

    private void OnFacebookRequestImportAccount(int button)
    {
        SundownNimbleLoginConductor.Instance.RequestServerAuthCode(AuthCodeCallbackImportAccount, "facebook");
    }

    /// <summary>
    /// Declining the import clears the in-progress flag and signs out of Facebook with no callback,
    /// so no error popup is shown.
    /// </summary>
    private void OnFacebookCancelImportAccount(int button)
    {
        PlayerPrefs.SetInt("FacebookInProgress", 0);
        SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, null);
    }

    private void AuthCodeCallbackImportAccount(string authCode)
    {
        Dictionary<string, object> token = SundownNimbleLoginConductor.Instance.CreateAuthCodeToken(authCode);
        EternalRequestFacebookImportAccount request = new EternalRequestFacebookImportAccount(SundownNimbleLoginConductor.Instance, token);
        request.RequestSucceeded += OnImportFBAccountSucceeded;
        request.RequestFailed    += OnImportFBAccountFailed;
        ServerRequestManager.Instance.Enqueue(request);
    }

    /// <summary>
    /// The account id from the response replaces the local one. The prefs are saved explicitly
    /// before the reset so the sign-in state survives the restart of login.
    /// </summary>
    private void OnImportFBAccountSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        if(e != null && e.ParsedResponse != null)
        {
            string accountId = string.Empty;
            if(e.ParsedResponse.ContainsKey("accountId"))
            {
                accountId = (string)e.ParsedResponse["accountId"];
                SundownEncryptedPlayerPrefs.SetAccountId(accountId);

                // tell game we are signed in
                PlayerPrefs.SetInt("FacebookEnabled", 1);

                // and remember if we just went from signed out to signed in
                PlayerPrefs.SetInt("FacebookWasEnabled", 1);

                // signifies that we are done
                PlayerPrefs.SetInt("FacebookRefreshInProgress", 0);

                // make sure it saves
                PlayerPrefs.Save();

                // start the login process all over to login with the new account
                ServerSync.ResetToLoginScreen();
            }
            else
            {
                SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, OnFacebookSignInFailed);
            }
        }
        else
        {
            SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, OnFacebookSignInFailed);
        }
    }

    /// <summary>
    /// Passes a null callback, so OnFacebookSignInFailed and its error popup do not run on this
    /// path.
    /// </summary>
    private void OnImportFBAccountFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        PlayerPrefs.SetInt("FacebookInProgress", 0);
        SundownNimbleLoginConductor.Instance.ToggleFacebookLogin(false, null);
    }

    // this is called either to fix an error if a user already went from signed out to signed in on the facebook API, or to re-sign in if the user was deleted (to get its id)
    public void OnFacebookSignInFailed(bool success)
    {
        // reset signing in status
        PlayerPrefs.SetInt("FacebookInProgress", 0);

        // check to see if we need to refresh the login to fix that bug where user goes from signed out to signed in
        if(SundownNimbleLoginConductor.Instance.FacebookLoginNeedsRefresh())
        {
            SundownNimbleLoginConductor.Instance.RefreshFacebookLogin();
        }
        // let user know that it failed
        else
        {
            mNavigator.ShowPopupGeneric(
                                        LocalizationUtil.LocPrint("TXT_FACEBOOK_SOMETHING_WENT_WRONG_TITLE"),
                                        LocalizationUtil.LocPrint("TXT_FACEBOOK_SOMETHING_WENT_WRONG_TEXT"),
                                        false,
                                        true,
                                        new GenericPopup.GenericPopupOption(Localization.Get("TXT_ACCEPT"), null)
                                        );
        }
    }

    // called by a button to select the info sub-screen
    public void OnInfoPressed()
    {
        State = eState.Info;
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    //called by a button to select the credits sub-screen
    public void OnCreditsPressed()
    {
        State = eState.Credits;
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
        LoadCredits();
    }

    public void OnGPGServiceButtonPressed()
    {
        // Signing in asks for confirmation first; signing out goes straight to the toggle with a
        // dummy index.
        if(!GameServicesManager<SundownGameServicesManager>.Instance.IsAuthenticated())
        {
            // Option order puts Cancel first and Sign In second; only Sign In has a handler.
            mUiNavigator.ShowPopupGeneric(
                LocalizationUtil.LocPrint("TXT_SETTINGS_GPGS_SIGNIN_TITLE"), 
                LocalizationUtil.LocPrint("TXT_SETTINGS_GPGS_SIGNIN_TEXT"),
                false, 
                true, 
                new GenericPopup.GenericPopupOption(LocalizationUtil.LocPrint("TXT_BTN_CANCEL"), null),
                new GenericPopup.GenericPopupOption(LocalizationUtil.LocPrint("TXT_BTN_SIGN_IN"), OnGPGButtonConfirmed));
        }
        else
        {
            OnGPGButtonConfirmed(0);
        }
    }

    /// <summary>
    /// Shows a top-level scrim and an invisible one to block input during the Google Play toggle.
    /// The callback hides both, updates the achievements button, and stores the signed-out state as
    /// the inverse of loggedIn.
    /// </summary>
    private void OnGPGButtonConfirmed(int button)
    {
        mScrimManager.ShowScrim(ScrimType.TopLevel);
        mScrimManager.ShowScrim(ScrimType.Invisible);
        GPGServiceButton.ToggleSignInStatus(
            delegate(bool loggedIn) {
                mScrimManager.HideScrim(ScrimType.TopLevel);
                mScrimManager.HideScrim(ScrimType.Invisible);
                UpdateAchievementsButtonStatus(loggedIn);
                // Stored as 1 when signed out, so a missing key reads as not signed out.
                PlayerPrefs.SetInt("GPGSSignedOut", loggedIn ? 0 : 1);
            }
        );
    }

    // called by a button to launch Google play achievements
    public void OnAchievementsPressed()
    {
        GameServicesManager<SundownGameServicesManager>.Instance.ShowAchievementsUi();
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    //called by a button to select the about sub-screen
    public void OnAboutPressed()
    {
        State = eState.About;
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    // called by a button to select the Usage Sharing sub-screen
    public void OnUsageSharingPressed()
    {
        State = eState.UsageSharing;
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    // Toggle between telemetry being turned on or off
    public void ToggleUsageSharing()
    {
        // Turning usage sharing on or off closes the whole screen. The label text is refreshed by
        // SetUsageSharingText on the next Open.
        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
        mTelemetryManager.ToggleTelemetry();
        Hide();
    }

    // called when setting up the variables of and opening the usage sharing screen to set appropiate text, easier then checking more than once
    public void SetUsageSharingText()
    {
        UsageSharingEnabled.gameObject.SetActive(mTelemetryManager.TelemetryEnabled);
        UsageSharingDisabled.gameObject.SetActive(!mTelemetryManager.TelemetryEnabled);
        if(mTelemetryManager.TelemetryEnabled)
        {
           UsageSharingLabel.text = LocalizationUtil.LocPrint("TXT_SETTINGS_USAGE_ENABLED");
        }
        else
        {
           UsageSharingLabel.text = LocalizationUtil.LocPrint("TXT_SETTINGS_USAGE_DISABLED");
        }
    }

    // called by a button to open the EULA
    public void OnEULAPressed()
    {

            Application.OpenURL(Terms.urlForEULA());
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);

    }

    // called by a button to open the privacy policy
    public void OnPrivacyPolicyPressed()
    {
            
            Application.OpenURL(Terms.urlForPrivacyPolicy());
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);

    }

    // called by a button to open the TOS
    public void OnToSPressed()
    {
            Application.OpenURL(Terms.urlForTOS());
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);

    }

    // ===============================================================================
    // helpers
    // ===============================================================================
    // enables or disables game achievements
    private void UpdateAchievementsButtonStatus(bool loggedIn)
    {
        // A disabled button also gets grayscale sprites and the disabled text colours, so it looks
        // inactive as well as refusing taps.
        AchievementsButton.isEnabled = loggedIn;

        // set the grayscale switches
        foreach(UiSpriteGrayscaleSwitcher grayscaleSwitcher in AchievementsButtonGrayscaleSwitchers)
        {
            // Null entries in the switcher array are skipped.
            if(null != grayscaleSwitcher)
            {
                // loggedIn false == grayscaled true
                grayscaleSwitcher.SetGrayscale(!loggedIn);
            }
        }

        // set the label text
        if(!loggedIn)
        {
            AchievementsButtonLabel.color = UiUtil.Instance().ColorTextDisabled;
            AchievementsButtonLabel.effectColor = UiUtil.Instance().ColorTextOutlineDisabled;
        }
        else
        {
            AchievementsButtonLabel.color = UiUtil.Instance().ColorTextStandard;
            AchievementsButtonLabel.effectColor = UiUtil.Instance().ColorTextOutlineStandard;
        }
    }

    // sets up the way the settings toggle buttons appear and sets their colors
    private void SetToggle(UIButton button, string pref, int onValue)
    {
        if(button != null)
        {
            UILabel label = button.GetComponentInChildren<UILabel>();
            if(label != null)
            {
                // if on
                if(PlayerPrefs.GetInt(pref) == onValue)
                {
                    label.text = LocalizationUtil.LocPrint("TXT_BTN_ON");
                    button.GetComponent<UIButtonColor>().defaultColor = TOGGLE_SWITCH_ON_STATE_COLOR;
                    button.GetComponent<UIButtonColor>().hover = TOGGLE_SWITCH_ON_STATE_COLOR;
                    button.GetComponent<UIButtonColor>().pressed = TOGGLE_SWITCH_ON_PRESS_STATE_COLOR;
                    // The colour fields are reassigned on each call, and UpdateColor(true) applies
                    // them immediately instead of waiting for the next hover or press.
                    button.GetComponent<UIButtonColor>().UpdateColor(true);
                }
                // else off
                else
                {
                    label.text = LocalizationUtil.LocPrint("TXT_BTN_OFF");
                    button.GetComponent<UIButtonColor>().defaultColor = TOGGLE_SWITCH_OFF_STATE_COLOR;
                    button.GetComponent<UIButtonColor>().hover = TOGGLE_SWITCH_OFF_STATE_COLOR;
                    button.GetComponent<UIButtonColor>().pressed = TOGGLE_SWITCH_OFF_PRESS_STATE_COLOR;
                    button.GetComponent<UIButtonColor>().UpdateColor(true);
                }
            }
        }
    }


    // Loads the data from the credits.txt file in the resources folder
    void LoadCredits()
    {
        // Check to see if we have already created all of our labels
        if(CreditsGrid.GetChildList().Count > 0)
        {
            CreditsScrollPanel.transform.localPosition = mCreditsPosition;
            return;
        }

        // Local variables for loading in our resource file
        string creditFile = "credits.txt";
        // Resources.Load takes a path without extension, so "credits.txt" becomes "credits".
        TextAsset s_creditsText = (TextAsset)Resources.Load(System.IO.Path.GetFileNameWithoutExtension(creditFile), typeof(TextAsset));
        // Any exception here ends loading; labels already created stay in the grid.
        try
        {
            // the credits array
            object credits = null;
            
            // the categories of credits
            Dictionary<string, object> creditsDictionary = new Dictionary<string, object>();

            // The expected shape is {"Credits": [{"CategoryName": key, "Names": [..]}, ..]}.
            // Entries of any other type are skipped.
            creditsDictionary = Json.Deserialize(s_creditsText.text) as Dictionary<string, object> ;
            if (creditsDictionary != null && creditsDictionary.TryGetValue("Credits", out credits))
            {
                // each category folder of credits
                List<object> creditsList = credits as List<object> ;
                if (creditsList != null)
                {
                    foreach (object category in creditsList)
                    {
                        // each list of actual names and categories
                        Dictionary<string,object> creditDictionaryItem = category as Dictionary<string, object>;
                        if (creditDictionaryItem != null)
                        {
                            // get the category name
                            string categoryName = null;
                            // The same out variable is reused for each lookup, so its earlier
                            // value is overwritten here.
                            if (creditDictionaryItem.TryGetValue("CategoryName", out credits))
                            {
                                categoryName = Convert.ToString(credits);
                            }

                            // get the names
                            List<object> nameList = null;
                            // A category without "Names" still produces its heading and a blank
                            // spacer line.
                            List<string> names = new List<string>();
                            if (creditDictionaryItem.TryGetValue("Names", out credits))
                            {
                                // get all the names
                                nameList = credits as List<object>;
                                foreach (object name in nameList)
                                {
                                    string japaCredit = Convert.ToString(name);
                                    names.Add(japaCredit);
                                }
                            }

                            // create our credit area
                            CreateCredit(categoryName, names);
                        }
                    }

                    // at the end calculate the whole credit grid height to set the stop for credit scrolling
                    CalculateCreditGridHeight();
                }
            }
        }
        catch 
        {
        }
    }

    // Handles the event of creating the labels in the Credits grid
    void CreateCredit(string category, List<string> names)
    {
        // creates the category label
        GameObject categoryObject = (GameObject)Instantiate(CreditLabel) as GameObject;
        categoryObject.GetComponent<UILabel>().text = LocalizationUtil.LocPrint(category);
        categoryObject.GetComponent<UILabel>().fontSize = 60;
        categoryObject.transform.parent = this.CreditsGrid.transform;
        // The scale is reset to one after parenting because the new parent's scale would otherwise
        // change the label size.
        categoryObject.transform.localScale = Vector3.one;

        // creates all the name labels
        foreach (string name in names)
        {
            GameObject prefabCreateCredits = (GameObject)Instantiate(CreditLabel) as GameObject;
            prefabCreateCredits.GetComponent<UILabel>().text = name;
            prefabCreateCredits.GetComponent<UILabel>().fontSize = 40;
            prefabCreateCredits.transform.parent = this.CreditsGrid.transform;
            prefabCreateCredits.transform.localScale = Vector3.one;
        }

        // creates a blank line for readability in between categories
        GameObject newlineObject = (GameObject)Instantiate(CreditLabel) as GameObject;
        newlineObject.GetComponent<UILabel>().text = string.Empty;
        newlineObject.transform.parent = this.CreditsGrid.transform;
        newlineObject.transform.localScale = Vector3.one;
        // Asks the grid to lay the new labels out again on its next update.
        CreditsGrid.repositionNow = true;
    }

    // Sets the credits panels position to move it upwards, wrapping back to the start once it passes the grid height
    void ScrollCredits()
    {
        if(CreditsScrollPanel.transform.localPosition.y > CreditGridHeight)
        {
            CreditsScrollPanel.transform.localPosition = mMinCreditsPosition;
        }
        // The step is 0.004 units along world up each frame, so the scroll speed depends on the
        // frame rate.
        CreditsScrollPanel.transform.Translate(Vector3.up * CREDITS_SCROLL_SPEED);
    }

    // Calculates the height of the whole credit grid so the credits stop scrolling at the end.
    void CalculateCreditGridHeight()
    {
        List<Transform> creditCount = CreditsGrid.GetChildList();
        // Every child, blank spacers included, adds one cell. For example, cellHeight 50 with 40
        // children and a 600 high panel gives 50*40+600 = 2600, so the last line clears the clip
        // area before wrapping.
        CreditGridHeight = CreditsGrid.cellHeight * creditCount.Count + this.CreditsPanel.GetComponent<UIPanel>().height;
    }

    /// <summary>
    /// Setting the state is the only place that decides which section, backgrounds, gear, container
    /// and back button are visible. Every assignment re-applies all of them, even when the value
    /// does not change.
    /// </summary>
    eState State
    {
        get
        {
            return mState;
        }
        set
        {
            mState = value;

            // Exactly one section is active for each non-Closed state; Closed hides them all.
            SettingsSection.SetActive(mState == eState.Settings);
            InfoSection.SetActive(mState == eState.Info);
            UsageSharingSection.SetActive(mState == eState.UsageSharing);
            AboutSection.SetActive(mState == eState.About);
            CreditsSection.SetActive(mState == eState.Credits);

            // container
            if(mState == eState.Closed)
            {
                SettingsButton.gameObject.SetActive(true);
                SettingsContainer.gameObject.SetActive(false);
            }
            else
            {
                SettingsButton.gameObject.SetActive(false);
                SettingsContainer.gameObject.SetActive(true);
            }

            // back button
            if(mState == eState.Settings)
            {
                // The back button is hidden only on the main settings page, where escape closes
                // instead.
                BackButton.gameObject.SetActive(false);
            }
            else
            {
                BackButton.gameObject.SetActive(true);
            }

            // previous state
            if(mState == eState.Info || mState == eState.Credits)
            {
                mPreviousState = eState.Settings;
            }
            else
                if(mState == eState.About || mState == eState.UsageSharing)
            {
                mPreviousState = eState.Info;
            }

            // settings background
            if(mState == eState.Info || mState == eState.Settings)
            {
                // Settings and Info share one background, and About and Credits share the other.
                // UsageSharing and Closed show neither.
                SettingsBackground.gameObject.SetActive(true);
            }
            else
            {
                SettingsBackground.gameObject.SetActive(false);
            }

            // about background
            if(mState == eState.About || mState == eState.Credits)
            {
                AboutBackground.gameObject.SetActive(true);
            }
            else
            {
                AboutBackground.gameObject.SetActive(false);
            }
        }
    }
}
