/*
 * Runs the startup login as a state machine: after the device, disk-space and network checks, it
 * preloads the next scene with activation held back, then chains asynchronous server requests for
 * localization, the version check, account or session creation, agreement acceptance, definitions
 * and the profanity filter. Each success handler enqueues the next step on the shared
 * ServerRequestManager. Most failures set mErrorMessage and switch to State_Request_Retry, which
 * brings up the error screen. The State setter carries the side effects of entering a state,
 * Update polls for recovery and timeouts, and OnGUI draws debug status and the credentials screen.
 * The preloaded scene may activate only once State_Loading_NextScene is reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DamienG.Security.Cryptography;
using TorviVia;
using MiniJSON;
using Telemetry;
using UnityEngine;

/// <summary>
/// Determines whether version is ok, sets accountId and passkey.
/// </summary>
public class LoginView : MonoBehaviour
{
    // Whether the player has accepted terms and conditions.
    private bool mHasAccepted = false;

    #region Server Definitions Constants
    /// <summary>
    /// These hold bare file names. Start joins them to Application.persistentDataPath to build the
    /// full paths, and the Save methods write both files encrypted.
    /// </summary>
    private const string DefinitionsFileName = "def.data";
    private const string ProfanityDefFileName = "filter.data";
    #endregion

    // Account version stored in PlayerPrefs to indicate that all local data has been cleared and reloaded from server.
    // This should be set to a new value whenever clearing local data as a side effect to a change on the server.
    // Not to be confused with the game server major version.
    private const int ACCOUNT_VERSION = 1;

    // Number of frames before the app checks for sufficient free space to run again.
    // Must avoid checking every single frame because doing so is expensive.
    private const int FREE_SPACE_CHECK_FRAMES = 120;

    // Number of frames before the login flow will force a request retry because EA has not reported any login results.
    private const int EA_LOGIN_TIMEOUT_FRAMES = 600;

    /// <summary>
    /// Handle to the background load of NextScene. Start or Update creates it once, with
    /// allowSceneActivation false, and the State setter for State_Loading_NextScene flips that
    /// flag. It is non-null by then because the request chain only begins on the same path that
    /// creates it.
    /// </summary>
    public AsyncOperation LoadingSceneAsyncLoader = null;

    /// <summary>
    /// Only Acceptance, NimbleLogin, VersionUpdate, Loading_NextScene and Request_Retry do work in
    /// the State setter. The other values are plain markers that Update, OnGUI and HandleBackButton
    /// compare against.
    /// </summary>
    public enum LoginViewState
    {
        State_Initializing = 0,
        State_UnsupportedDevice,
        State_NoFreeSpace,
        State_NoConnection,
        State_VersionUpdate,
        State_NimbleLogin,
        State_Requesting_Credentials,
        State_Request_Retry,
        State_Creating_Account,
        State_Creating_Session,
        State_Acceptance,
        State_Loading_Definitions,
        State_Loading_ProfanityDef,
        State_Loading_NextScene,
    }
    /// <summary>
    /// Update, OnGUI and HandleBackButton read this field directly, but every write goes through
    /// the State property so that the entry side effects run.
    /// </summary>
    private LoginViewState mState;

    /// <summary>
    /// Set only in debug builds, from GameConfig in Awake. When it is true, Awake wipes all prefs
    /// and OnGUI forces the debug options and presses "Let's Go!" without a click.
    /// </summary>
    private bool mIsTestAutomation = false;
    /// <summary>
    /// Sequence number for game-load telemetry. Start resets it to 1 and SendGameLoadEvent
    /// post-increments it, so the first event after each Start, including one rerun by RetryLogin,
    /// is step 1.
    /// </summary>
    private int mLoginStep;

    public GUIStyle TextStyle;
    public GUIStyle InputTextStyle;
    public GUIStyle LetsGoStyle;
    /// <summary>
    /// This and the other debug options below are changed only by OnGUI or test automation, and
    /// only OnCreateAccountSucceeded persists them, as prefs for a newly created account.
    /// </summary>
    private bool mSkipTutorial = false;
    public GUIStyle TutorialToggleStyle;
    public GUIStyle TutorialSliderStyle;
    public GUIStyle TutorialSliderButtonStyle;
    private bool mMuteAdvisor = false;
    private bool mSandboxBuild = false;
    private bool mAlternateServer = false;
    private bool mLoadServer = false;
    private bool mProdServer = false;
    private string mErrorMessage = string.Empty;
    /// <summary>
    /// This field is private and never reassigned in this class, so every CreateAccount call sends
    /// this name. OnCreateAccountSucceeded stores it by reading it back from the request payload.
    /// </summary>
    private string mAccountName = "Player";
    private bool mSkipToTownhallLevelUpgradeEverything = true;
    /// <summary>
    /// Defaults to 5. The debug slider limits it to 2 through 10, and test automation forces 10. It
    /// is saved as skiptolevel only when the skip-tutorial option is on.
    /// </summary>
    public int SkipToTownhallLevel = 5;
    private bool mSkipRaidTutorials = false;
    public string NextScene;
    /// <summary>
    /// When set, Start deletes all PlayerPrefs and the encrypted cache. StartCreateSession then
    /// finds no stored credentials and falls through to the credentials screen.
    /// </summary>
    public bool FreshAccount = false;
    public bool DebugLogEnabled = false;
    public GameObject ErrorMessagingScreen;
    public GameObject AcceptanceScreen;
    public GameObject VersionUpdateScreen;
    public UIButton RetryButton;
    public UIButton NewAccountButton;
    public UILabel ErrorMessage;
    public UILabel AccountRecoveryId;
    public UnityEngine.Object EternalRequestManagerPrefab;
    public TextAsset LocFile;

    /// <summary>
    /// Cached in Start and used for every request enqueued by this view. DefinitionRequestFailed
    /// cancels everything still pending on it.
    /// </summary>
    private ServerRequestManager mEternalRequestManager;
    private string DefinitionsFileFullName;
    private string ProfanityDefFileFullName;
    /// <summary>
    /// Auth code shared by the conductor login callback and the two auth-code callbacks.
    /// CreateAccount and CreateSession_SendRequest consume it and reset it to null, so a later
    /// attempt requests a fresh code instead of reusing one.
    /// </summary>
    private string mAuthCode;
    /// <summary>
    /// Frame counters for the throttled disk-space recheck and the login timeout. Update is the
    /// only place that advances and resets them.
    /// </summary>
    private int mFreeSpaceCheckFrames;
    private int mEALoginTimeoutFrames;
    /// <summary>
    /// 1048576 is 1024 × 1024 bytes. CheckFreeDiskSpace compares against it on Android only.
    /// </summary>
    private readonly long MINIMUM_FREE_SPACE = 1048576; // 1 MB
    public GameObject SplashScreen;

    /// <summary>
    /// Write-only property: it records the new state and then applies the entry side effects for
    /// that state. Setting the same state again repeats those effects. For the login state, that
    /// means registering the completion callback once more.
    /// </summary>
    private LoginViewState State
    {
        set
        {
            mState = value;

            switch (mState)
            {
                case LoginViewState.State_Acceptance:
                    AcceptanceScreen.SetActive(true);
                    SendGameLoadEvent("AcceptanceScreen");
                    break;
                // Registering here means OnNimbleLoginComplete continues the flow with an auth
                // code. Update watches this state for the frame timeout.
                case LoginViewState.State_NimbleLogin:
                    SundownNimbleLoginConductor.Instance.NotifyOnLoginComplete(OnNimbleLoginComplete);
                    SendGameLoadEvent("NimbleLogin");
                    break;
                case LoginViewState.State_VersionUpdate:
                    VersionUpdateScreen.SetActive(true);
                    SendGameLoadEvent("VersionUpdate");
                    break;
                case LoginViewState.State_Loading_NextScene:
                    // This is the single place that lets the preloaded scene activate, so this
                    // state is the end of the login flow.
                    LoadingSceneAsyncLoader.allowSceneActivation = true;
                    SendGameLoadEvent("NextScene-" + NextScene);
                    break;
                // Hides the two modal screens that may be showing and displays mErrorMessage,
                // which callers must set before switching to this state.
                case LoginViewState.State_Request_Retry:
                    AcceptanceScreen.SetActive(false);
                    VersionUpdateScreen.SetActive(false);
                    InitErrorMessaging();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Runs before first Update().
    /// </summary>
    private void Awake()
    {
        // Only the default branch of the setter runs here, so no telemetry event is sent and
        // mLoginStep is untouched.
        State = LoginViewState.State_Initializing;

        if (Debug.isDebugBuild)
        {
            if (DebugLogEnabled)
            { }

            // bool.Parse accepts only "true" or "false" (case-insensitive) and throws for any
            // other config value.
            mIsTestAutomation = bool.Parse(GameConfig.Instance().GetString("IsTestAutomation", "false"));
            if (mIsTestAutomation)
            {
                if (DebugLogEnabled)
                { }

                // Wiping prefs and the encrypted cache gives each automated run a new account
                // through the credentials path.
                PlayerPrefs.DeleteAll();
                EncryptedPlayerPrefs<SundownEncryptionManager>.ClearCache();
            }
        }
    }

    /// <summary>
    /// Service Request Manager initialized in this Start()
    /// still executes first because of script execution order settings.
    /// See "Edit->Project Settings->Script Execution"
    /// </summary>
    private void Start()
    {
        // Cleans up UI and assets left by an earlier scene's loader, if one exists, before the
        // login screen takes over.
        if (AsyncLoader.Instance != null)
        {
            AsyncLoader.Instance.CleanUpUi();
            AsyncLoader.Instance.UnloadAssets();
        }

        // destroy leftover loading screen if any
        GameObject loadingScreen = GameObject.Find("LoadingScreen");
        if (loadingScreen != null)
        {
            Destroy(loadingScreen);
            // Called after the leftover loading screen is destroyed so the memory its assets held
            // can be reclaimed.
            Resources.UnloadUnusedAssets();
        }

        // Defaults telemetry to on for new installs. CheckAgreementAcceptance reads this key to
        // decide whether to make its extra call.
        if (!PlayerPrefs.HasKey("TelemetryEnabled"))
        {
            PlayerPrefs.SetInt("TelemetryEnabled", 1); // on by default
        }

        // Instance is read right after this block, so the flow relies on the instantiated prefab
        // registering itself as Instance immediately.
        if (ServerRequestManager.Instance == null)
        {
            Instantiate(EternalRequestManagerPrefab);
        }

        mEternalRequestManager = ServerRequestManager.Instance;
        // The endpoint is resolved from GameConfig here. OnGUI resolves it again after writing the
        // server-selection prefs.
        ServerRequestManager.Instance.ServerEndpoint = GameConfig.Instance().GetServerEndpoint();


        if (DebugLogEnabled)
        { }

        SundownAudioManager sundownAudioManager = SundownAudioManager.Instance;
        if (null != sundownAudioManager)
        {
            sundownAudioManager.ResetMusicState();
        }

        if (FreshAccount)
        {
            PlayerPrefs.DeleteAll();
            EncryptedPlayerPrefs<SundownEncryptionManager>.ClearCache();
        }

        PlayerPrefs.SetInt("FacebookInProgress", 0);

        // Restarting the count here makes RetryLogin, which calls Start again, number a new
        // telemetry sequence from 1.
        mLoginStep = 1;

        // Loaded before the device and space checks because the error screens they show call
        // LocPrint.
        Localization.Load(LocFile);

        // A failed device or space check shows an error screen and returns before any path setup
        // or network request. Of the two, only the no-space state recovers on its own, through
        // Update.
        if (!CheckSupportedDevice())
        {
            State = LoginViewState.State_UnsupportedDevice;

            ShowUnsupportedDeviceError();

            return;
        }
        else if (!CheckFreeDiskSpace())
        {
            State = LoginViewState.State_NoFreeSpace;

            ShowNoFreeSpaceError();

            return;
        }

        // These paths stay unset on the early-return branches above. No definitions code runs in
        // those states.
        DefinitionsFileFullName = Path.Combine(Application.persistentDataPath, DefinitionsFileName);
        ProfanityDefFileFullName = Path.Combine(Application.persistentDataPath, ProfanityDefFileName);

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // The conductor is attached before the network check, and before the login state can
        // register its completion callback on it.
        NimbleBridge_Identity.GetComponent().SetAuthenticationConductor(SundownNimbleLoginConductor.Instance);
        if (SundownNimbleLoginConductor.Instance.IsNetworkOk())
        {
            // The null check stops a second preload when RetryLogin reruns Start after the first
            // load has already begun.
            if (LoadingSceneAsyncLoader == null)
            {
                LoadingSceneAsyncLoader = Application.LoadLevelAsync(NextScene);
                LoadingSceneAsyncLoader.allowSceneActivation = false;                
            }

            // The localization request is the first link of the chain. Both of its outcomes lead
            // to CheckServerVersion.
            LoadRemoteLocalization();
		
		
            // Download ZalrizoTerm Data.
            ZalrizoTermsManager.Instance().InitializeSession();                  
        }
        else
        {
            // No retry button is shown in this state because Update polls the network every frame
            // and resumes by itself.
            State = LoginViewState.State_NoConnection;

            ShowNoConnectionError();
        }
    }

    /// <summary>
    /// Runs every frame. It handles the back key, then the polling for whichever recoverable or
    /// timed state is current.
    /// </summary>
    public void Update()
    {
        HandleBackButton();

        if (mState == LoginViewState.State_NoConnection)
        {
            // Recovery mirrors Start's network path: the preload is started if it is missing and
            // localization is requested, after which the usual chain continues.
            if (SundownNimbleLoginConductor.Instance.IsNetworkOk())
            {
                State = LoginViewState.State_Initializing;
                if (LoadingSceneAsyncLoader == null)
                {
                    LoadingSceneAsyncLoader = Application.LoadLevelAsync(NextScene);
                    LoadingSceneAsyncLoader.allowSceneActivation = false;
                }

                LoadRemoteLocalization();

                HideNoConnectionError();
            }
        }
        else if (mState == LoginViewState.State_NoFreeSpace)
        {
            // Counts frames so the disk query runs once every 120 frames. At 60 fps that is about
            // every 2 seconds.
            ++mFreeSpaceCheckFrames;
            if (mFreeSpaceCheckFrames >= FREE_SPACE_CHECK_FRAMES)
            {
                mFreeSpaceCheckFrames = 0;

                if (CheckFreeDiskSpace())
                {
                    // Reloading the current level recreates this view, so Awake and Start run
                    // again from the beginning with space now available.
                    Application.LoadLevel(Application.loadedLevelName); // restart once we have space
                }
            }
        }
        else if (mState == LoginViewState.State_NimbleLogin && ++mEALoginTimeoutFrames > EA_LOGIN_TIMEOUT_FRAMES)
        {
            // Reached when the counter passes 600, which at 60 fps is about 10 seconds; it is
            // incremented only in the login state because && short-circuits. The counter is
            // zeroed, the conductor is asked to reattempt, and the retry screen is shown.
            mEALoginTimeoutFrames = 0;

            SundownNimbleLoginConductor.Instance.ForceLoginReattempt();
            mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_ERROR_MESSAGE", "NIS");
            State = LoginViewState.State_Request_Retry;
        }
    }

    /// <summary>
    /// Quits the app on the back key only in the dead-end and waiting states, where no other exit
    /// is offered.
    /// </summary>
    void HandleBackButton()
    {
        switch (mState)
        {
            case LoginViewState.State_UnsupportedDevice:
            case LoginViewState.State_NoFreeSpace:
            case LoginViewState.State_NoConnection:
            case LoginViewState.State_VersionUpdate:
                // Unity reports the Android back button as KeyCode.Escape, so this check also
                // covers that button.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    Application.Quit();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Closes the server session on exit so it does not stay open on the server.
    /// </summary>
    void OnApplicationQuit()
    {
        ServerRequestManager.Instance.CloseSession();
    }

    /// <summary>
    /// Unity may call OnGUI several times per frame, so code in the credentials branch can run more
    /// than once before the state changes.
    /// </summary>
    private void OnGUI()
    {
        int screenWidth = Screen.width;
        int screenHeight = Screen.height;

        int buttonHeight = 100;
        int buttonMargin = 20;

        // On screens under 1000 px tall, button height scales to a tenth of the height. Example:
        // at 800 px, buttonHeight is 80, buttonMargin is 10 and vertMargin is 40, so skipHeight is
        // 40 + 90 + 160 + 10 + 2 = 302. At 1200 px the fixed 100 and 20 apply, with vertMargin 60.
        if (Screen.height < 1000)
        {
            buttonHeight = (int)(screenHeight / 10f);
            buttonMargin = 10;
        }

        // 5% of the screen height. It anchors both the "Let's Go!" button and the column of debug
        // toggles.
        int vertMargin = (int)(screenHeight * 0.05);

        // Do not trigger client-side events here! Doesn't work on all devices (especially Android).
        // Client-side events belong in Update(), which is mainly for callbacks sent from mobile platform operating system or Unity custom did callbacks.
        if (mState == LoginViewState.State_Initializing)
        {
            if (Debug.isDebugBuild)
            {
                // "Connection to Server"
                GUI.Label(new Rect(0, Screen.height - 50, screenWidth, 30), "Connecting to Server", TextStyle);
            }
        }
        else if (mState == LoginViewState.State_NimbleLogin)
        {
            if (Debug.isDebugBuild)
            {
                // "Connecting to EA Servers"
                GUI.Label(new Rect(0, Screen.height - 50, screenWidth, 30), "Connecting to EA Servers", TextStyle);
            }
        }
        else if (mState == LoginViewState.State_Creating_Account)
        {
            // "Creating Account"
            if (Debug.isDebugBuild)
            {
                GUI.Label(new Rect(0, Screen.height - 50, screenWidth, 30), "Creating Account", TextStyle);
            }
        }
        else if (mState == LoginViewState.State_Creating_Session)
        {
            // "Creating Session"
            if (Debug.isDebugBuild)
            {
                GUI.Label(new Rect(0, Screen.height - 50, screenWidth, 30), "Creating Session", TextStyle);
            }
        }
        else if (mState == LoginViewState.State_Loading_Definitions)
        {
            // "Loading Definitions"
            if (Debug.isDebugBuild)
            {
                GUI.Label(new Rect(0, Screen.height - 50, screenWidth, 30), "Loading Definitions", TextStyle);
            }
        }
        else if (mState == LoginViewState.State_Loading_ProfanityDef)
        {
            // "Loading Profanity Definitions"
            if (Debug.isDebugBuild)
            {
                GUI.Label(new Rect(0, Screen.height - 50, screenWidth, 30), "Loading ProfanityDef", TextStyle);
            }
        }
        else if (mState == LoginViewState.State_Loading_NextScene)
        {
            // "Loading Game Data"
            if (Debug.isDebugBuild)
            {
                GUI.Label(new Rect(0, Screen.height - 50, screenWidth, 30), "Loading Game Data", TextStyle);
            }
        }
        else if (mState == LoginViewState.State_Requesting_Credentials)
        {
            if (Debug.isDebugBuild)
            {
                // "Let's Go!"

                int skipHeight = vertMargin + 90 + (2 * buttonHeight) + buttonMargin + 2; // adding buffer from top-level-one
                // Skip Tutorials Toggle
                mSkipTutorial = GUI.Toggle(new Rect((screenWidth / 2f) - 350, skipHeight, buttonHeight, buttonHeight), mSkipTutorial, "SkipTutorial", TutorialToggleStyle);

                mMuteAdvisor = GUI.Toggle(new Rect((screenWidth / 2f) - 350, skipHeight + (1 * buttonHeight) + (1 * buttonMargin), buttonHeight, buttonHeight), mMuteAdvisor, "MuteAdvisor", TutorialToggleStyle);
                if (mSkipTutorial)
                {
                    mSkipToTownhallLevelUpgradeEverything = GUI.Toggle(new Rect((screenWidth / 2f) + 50, skipHeight, buttonHeight, buttonHeight), mSkipToTownhallLevelUpgradeEverything, "Upgrade All", TutorialToggleStyle);
                }

                // Load Server Toggle Button
                mLoadServer = GUI.Toggle(new Rect((screenWidth / 2f) + 50, skipHeight + (1 * buttonHeight) + (1 * buttonMargin), buttonHeight, buttonHeight), mLoadServer, "Load Server", TutorialToggleStyle);
                // Whichever server toggle is switched on clears the other two in the same pass,
                // which keeps the three flags mutually exclusive.
                if (mLoadServer)
                {
                    mProdServer = false;
                    mAlternateServer = false;
                }

                // Prod Server Toggle Button
                mProdServer = GUI.Toggle(new Rect((screenWidth / 2f) + 50, skipHeight + (2 * buttonHeight) + (2 * buttonMargin), buttonHeight, buttonHeight), mProdServer, "Prod Server", TutorialToggleStyle);
                if (mProdServer)
                {
                    mLoadServer = false;
                    mAlternateServer = false;
                }

                // Alternate Server Toggle Button
                mAlternateServer = GUI.Toggle(new Rect((screenWidth / 2f) - 350, skipHeight + (2 * buttonHeight) + (2 * buttonMargin), buttonHeight, buttonHeight), mAlternateServer, "Alt Server", TutorialToggleStyle);
                if (mAlternateServer)
                {
                    mProdServer = false;
                    mLoadServer = false;
                }

                // Tutorials Skip to X
                if (mSkipTutorial)
                {
                    // The slider returns a float between 2 and 10, and FloorToInt truncates it.
                    // Example: 4.7 becomes 4, which also brings up the raid-tutorial toggle below.
                    SkipToTownhallLevel = Mathf.FloorToInt(GUI.HorizontalSlider(new Rect((screenWidth / 2f) + 100, skipHeight + (3 * buttonHeight) + (3 * buttonMargin), 300, buttonHeight), SkipToTownhallLevel, 2, 10, TutorialSliderStyle, TutorialSliderButtonStyle));
                    GUI.Label(new Rect((screenWidth / 2f) - 150, skipHeight + (3 * buttonHeight) + (3 * buttonMargin), buttonHeight, buttonHeight), "Skip To Level: " + SkipToTownhallLevel, LetsGoStyle);
                    // The raid-tutorial option is offered only when the skip target is exactly
                    // level 4.
                    if (SkipToTownhallLevel == 4)
                    {
                        mSkipRaidTutorials = GUI.Toggle(new Rect((screenWidth / 2f) - 250, skipHeight + (4 * buttonHeight) + (4 * buttonMargin), buttonHeight, buttonHeight), mSkipRaidTutorials, "Skip Raid Tuts", TutorialToggleStyle);
                    }
                }
            }

            // Test automation overrides any toggle state with the maximum skip settings before the
            // auto-advance check below.
            if (Debug.isDebugBuild && mIsTestAutomation)
            {
                if (DebugLogEnabled)
                { }

                mSkipTutorial = true;
                mMuteAdvisor = true;
                mSkipToTownhallLevelUpgradeEverything = true;
                SkipToTownhallLevel = 10;
                mSkipRaidTutorials = true;
            }

            // Auto-Skip
            if (!Debug.isDebugBuild
                    || mIsTestAutomation
                    || GUI.Button(new Rect(screenWidth / 2f - 200 /* width/2 */, vertMargin + 40 + buttonHeight + buttonMargin, 400 /* width */, buttonHeight /* height */), "Let's Go!", LetsGoStyle)
               )
            {
                // Reached on a click in debug builds, but on every pass in release builds or test
                // automation, because the condition short-circuits before the button is drawn. The
                // server prefs are written before the endpoint is re-read from GameConfig.
                PlayerPrefs.SetInt("sandboxbuild", 0);
                PlayerPrefs.SetInt("alternateserver", 0);
                PlayerPrefs.SetInt("loadserver", 0);
                PlayerPrefs.SetInt("prodserver", 1);
                ServerRequestManager.Instance.ServerEndpoint = GameConfig.Instance().GetServerEndpoint();
                // An auth code already delivered by the login callback is used directly. Otherwise
                // one is requested first, and its callback creates the account.
                if (mAuthCode != null)
                {
                    CreateAccount(mAccountName);
                }
                else
                {
                    SundownNimbleLoginConductor.Instance.RequestServerAuthCodeDirect(NewAccount_RequestAuthCodeCallback);
                }
            }
        }
    }

    /// <summary>
    /// Stores the returned code and creates the account. The error argument is not inspected, so
    /// the code is used as received.
    /// </summary>
    private void NewAccount_RequestAuthCodeCallback(NimbleBridge_Authenticator authenticator, string code, string serverId, string scope, NimbleBridge_Error error)
    {
        mAuthCode = code;

        CreateAccount(mAccountName);
    }

    /// <summary>
    /// Stores the fresh code and sends the session request with the credentials already saved in
    /// encrypted prefs.
    /// </summary>
    private void CreateSession_RequestAuthCodeCallback(NimbleBridge_Authenticator authenticator, string code, string serverId, string scope, NimbleBridge_Error error)
    {
        mAuthCode = code;
        CreateSession_SendRequest(SundownEncryptedPlayerPrefs.GetAccountId(), SundownEncryptedPlayerPrefs.GetPassKey());
    }

    /// <summary>
    /// Persists the choice. Acceptance continues through CheckAgreementAcceptance to the
    /// definitions load, while any other value returns to the credentials screen.
    /// </summary>
    public void SetAgreementsAccepted(int accepted)
    {
        PlayerPrefs.SetInt("agreementsAccepted", accepted);

        if (accepted == 1)
        {
            CheckAgreementAcceptance();
        }
        else
        {
            State = LoginViewState.State_Requesting_Credentials;
        }
    }

    /// <summary>
    /// Resets to Initializing and reruns Start in full: checks, preload guard, localization request
    /// and telemetry numbering.
    /// </summary>
    public void RetryLogin()
    {
        ErrorMessagingScreen.SetActive(false);

        SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick, null);

        State = LoginViewState.State_Initializing;

        // Try again.
        Start();
    }

    /// <summary>
    /// Debug shortcut from the error screen straight to the credentials screen, bypassing stored
    /// credentials.
    /// </summary>
    public void CreateNewAccount_DEBUG()
    {
        SplashScreen.SetActive(false);
        ErrorMessagingScreen.SetActive(false);
        State = LoginViewState.State_Requesting_Credentials;
    }

    /// <summary>
    /// Hashes the decrypted text, so the CRC is the same whether the file holds legacy plain text
    /// or encrypted text. It returns 0 when the file is missing.
    /// </summary>
    private uint GetLocalDefinitionsCRC()
    {
        // "def.data" stores the most recent Version.ClientVersion of definitions locally
        uint defCRC = 0;
        if (File.Exists(DefinitionsFileFullName))
        {
            var sr = File.OpenText(DefinitionsFileFullName);
            string data = sr.ReadToEnd();
            sr.Close();

            if (EncryptionManager<SundownEncryptionManager>.Instance.IsEncrypted(data))
            {
                data = EncryptionManager<SundownEncryptionManager>.Instance.Decrypt(data);
            }

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
            // CRC-32 over the UTF-8 bytes of the plain JSON. The server compares this value to
            // decide whether the local copy is current.
            defCRC = Crc32.Compute(bytes);
        }
        return defCRC;
    }

    /// <summary>
    /// Returns null when the file is missing. DefinitionsLoaded then throws on its first key
    /// lookup, and its catch routes that to the failure handler.
    /// </summary>
    private Dictionary<string, object> GetLocalDefinitions()
    {
        Dictionary<string, object> definitions = null;
        if (File.Exists(DefinitionsFileFullName))
        {
            var sr = File.OpenText(DefinitionsFileFullName);
            string data = sr.ReadToEnd();
            sr.Close();

            // A plain-text file is rewritten encrypted for next time. The data in hand is already
            // plain text, so it is parsed without decryption.
            if (!EncryptionManager<SundownEncryptionManager>.Instance.IsEncrypted(data)) //legacy
            {
                SaveDefinitions(data);
            }
            else
            {
                data = EncryptionManager<SundownEncryptionManager>.Instance.Decrypt(data);
            }

            definitions = Json.Deserialize(data) as Dictionary<string, object>;
        }
        return definitions;
    }

    /// <summary>
    /// Sends the local CRC if a file exists, so the server can answer validCRC instead of resending
    /// everything. Client-side animation definitions are then loaded from Resources while the
    /// request is pending.
    /// </summary>
    private void LoadDefinitions()
    {
        if (DebugLogEnabled)
        { }

        State = LoginViewState.State_Loading_Definitions;

        // Provide CRC of current local definitions, or 0 otherwise. The server will use this
        // to report to us that we have current definitions already, at which point we will load them
        // from their local file.
        Dictionary<string, object> requestParams = new Dictionary<string, object>();
        if (File.Exists(DefinitionsFileFullName))
        {
            uint defCRC = GetLocalDefinitionsCRC();
            requestParams.Add("crc", defCRC.ToString());
        }

        SendGameLoadEvent("LoadDefinitions");
        ServerRequest request = new ServerRequest(ServerRequest.Method.GET, "/definitionsv2", requestParams);
        request.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(DefinitionsLoaded);
        request.RequestFailed += new ServerRequest.RequestFailedEventHandler(DefinitionRequestFailed);
        // Enqueued before the animation parse. A missing animation asset returns early, but the
        // definitions request still proceeds.
        mEternalRequestManager.Enqueue(request);

        // Load animation defs (don't save to local because they're part of the client).
        TextAsset animAsset = Resources.Load("tuning/animations", typeof(TextAsset)) as TextAsset;
        if (animAsset == null)
        {
            return;
        }
        Dictionary<string, object> animDefs = Json.Deserialize(animAsset.text) as Dictionary<string, object>;

        // Both keys must exist in the asset. A missing key throws KeyNotFoundException from this
        // call, which has no local catch.
        EntityAnimationModel.Instance().ParseAnimationDefinitionsJson(animDefs["animdefinitions"] as List<object>,
                                                                      animDefs["animsetdefinitions"] as List<object>);
    }

    /// <summary>
    /// Also reached from DefinitionsLoaded's catch. Cancelling all pending requests prevents stale
    /// responses from driving the flow after the retry screen appears.
    /// </summary>
    private void DefinitionRequestFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        SendGameLoadEvent("DefinitionRequestFailed");

        mEternalRequestManager.CancelAllPendingRequests();

        if (DebugLogEnabled)
        { }

        mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_ERROR_MESSAGE", "DRF");
        State = LoginViewState.State_Request_Retry;
    }

    /// <summary>
    /// Any exception is swallowed. If the write fails after the delete, no file remains, so the
    /// next LoadDefinitions sends no CRC and downloads everything.
    /// </summary>
    private void SaveDefinitions(string data)
    {
        try
        {
            if (File.Exists(DefinitionsFileFullName))
            {
                File.Delete(DefinitionsFileFullName);
            }
            var sw = File.CreateText(DefinitionsFileFullName);
            data = EncryptionManager<SundownEncryptionManager>.Instance.Encrypt(data);
            sw.Write(data);
            sw.Close();
        }
        catch (Exception)
        {
            // file save failed, try again next time
        }
    }

    /// <summary>
    /// Listeners are cleared first so the request cannot fire again. Everything after that,
    /// including the profanity step, is inside the try, so any exception ends in
    /// DefinitionRequestFailed.
    /// </summary>
    private void DefinitionsLoaded(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        SendGameLoadEvent("DefinitionsLoaded");

        try
        {
            // Check whether server is telling us to load local definitions. Default to false.
            bool validCRC = false;
            // A missing key means a full payload was sent. A non-bool value throws
            // InvalidCastException and takes the failure path.
            if (e.ParsedResponse.ContainsKey("validCRC"))
            {
                validCRC = (bool)e.ParsedResponse["validCRC"];
            }
            else
            {
                validCRC = false;
            }

            Dictionary<string, object> definitions = null;
            if (validCRC)
            {
                definitions = GetLocalDefinitions();
            }
            else
            {
                // The raw payload is saved before parsing. The next launch's CRC is computed over
                // exactly this text once it is decrypted.
                SaveDefinitions(e.ResponsePayload);

                definitions = e.ParsedResponse;
            }

            // Every key must be present and of the cast type, or KeyNotFoundException or
            // InvalidCastException sends the flow to the retry screen. Models parsed before the
            // failure keep their new data.
            TuningVariables.Instance().ParseTuningDefinitionsJson((List<object>)definitions["tuningvariables"]);
            BrainDefinitionsModel.Instance().ParseBrainDefinitionsJson((List<object>)definitions["aidefinitions"]);
            BuildingTemplateModel.Instance().ParseBuildingDefinitionsJson((List<object>)definitions["buildingdefinitions"]);
            UnitTemplateModel.Instance().ParseUnitDefinitionsJson((List<object>)definitions["unitdefinitions"]);
            BuildModeVariables.Instance().ParseDefinitionsJson((List<object>)definitions["buildmode"]);
            PricingVariables.Instance().ParseJson((List<object>)definitions["pricing"]);
            StoreDefinitionsModel.Instance().ParseStoreDefinitionsJson((List<object>)definitions["storeCategories"], (Dictionary<string, object>)definitions["storeRewards"]);
            HeroDefinitionsModel.Instance().ParseHeroLevelDefinitionsJson((List<object>)definitions["hero"]);
            ChargedExplosionTemplateModel.Instance().ParseDefinitionsJson((List<object>)definitions["chargedExpl"]);
            // Spells take the BuildModeVariables instance that was populated a few lines above, so
            // the build-mode parse must stay ahead of this one.
            SpellTemplateModel.Instance().ParseSpellDefinitionsJson((List<object>)definitions["dcys"], BuildModeVariables.Instance());
            PowerupModel.Instance().ParsePowerupDefinitionsJson((List<object>)definitions["pow"]);
            AccountProgressionModel.Instance().ParseAccountProgressionJson((List<object>)definitions["acctProg"]);
            InboxMessageModel.Instance().ParseInboxMessageDefinitionsJson((List<object>)definitions["inboxmessages"]);
            SimTextModel.Instance().ParseSimText((List<object>)definitions["simtext"]);

            // Called inside the try, so an exception from starting the profanity step is also
            // treated as a definitions failure.
            LoadProfanityDef();
        }
        catch (Exception)
        {
            DefinitionRequestFailed(sender, e);
        }
    }

    /// <summary>
    /// Same decrypt-then-hash scheme as the definitions CRC. It returns 0 when the file is missing.
    /// </summary>
    private uint GetLocalProfanityDefCRC()
    {
        // "filter.def" stores the most recent Version.ClientVersion of profanity definitions locally
        uint defCRC = 0;
        if (File.Exists(ProfanityDefFileFullName))
        {
            var sr = File.OpenText(ProfanityDefFileFullName);
            string data = sr.ReadToEnd();
            sr.Close();

            if (EncryptionManager<SundownEncryptionManager>.Instance.IsEncrypted(data))
            {
                data = EncryptionManager<SundownEncryptionManager>.Instance.Decrypt(data);
            }

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
            defCRC = Crc32.Compute(bytes);
        }
        return defCRC;
    }

    /// <summary>
    /// Returns null if the file is missing. A legacy plain-text file is re-saved encrypted, and its
    /// plain text is returned as is.
    /// </summary>
    private string GetLocalProfanityDef()
    {
        string data = null;
        if (File.Exists(ProfanityDefFileFullName))
        {
            var sr = File.OpenText(ProfanityDefFileFullName);
            data = sr.ReadToEnd();
            sr.Close();

            if (!EncryptionManager<SundownEncryptionManager>.Instance.IsEncrypted(data))
            {
                SaveProfanityDef(data);
            }
            else
            {
                data = EncryptionManager<SundownEncryptionManager>.Instance.Decrypt(data);
            }
        }
        return data;
    }

    /// <summary>
    /// With a local file, this first asks /profanitycrc whether that copy is current. Without one,
    /// it fetches /profanity directly.
    /// </summary>
    private void LoadProfanityDef()
    {
        if (DebugLogEnabled)
        { }

        State = LoginViewState.State_Loading_ProfanityDef;

        SendGameLoadEvent("LoadProfanityDef");

        Dictionary<string, object> requestParams = new Dictionary<string, object>();

        if (File.Exists(ProfanityDefFileFullName))
        {
            // Provide CRC of current local definitions, or 0 otherwise. The server will use this
            // to report to us that we have current definitions already, at which point we will load them
            // from their local file.            
            uint defCRC = GetLocalProfanityDefCRC();
            requestParams.Add("crc", defCRC.ToString());

            ServerRequest crcRequest = new ServerRequest(ServerRequest.Method.GET, "/profanitycrc", requestParams);
            crcRequest.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(ProfanityDefCRCLoaded);
            crcRequest.RequestFailed += new ServerRequest.RequestFailedEventHandler(ProfanityDefRequestFailed);
            mEternalRequestManager.Enqueue(crcRequest);
        }
        else
        {
            ServerRequest request = new ServerRequest(ServerRequest.Method.GET, "/profanity", requestParams);
            request.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(ProfanityDefLoaded);
            request.RequestFailed += new ServerRequest.RequestFailedEventHandler(ProfanityDefRequestFailed);
            mEternalRequestManager.Enqueue(request);
        }
    }

    /// <summary>
    /// The null check lets callers pass no request. The flow still continues to the next scene,
    /// without a filter, because a null definition skips building it.
    /// </summary>
    private void ProfanityDefRequestFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        if (sender != null)
        {
            sender.ClearAllListeners();
        }

        SendGameLoadEvent("ProfanityDefRequestFailed");

        if (DebugLogEnabled)
        { }

        // Just continue launch. Don't force user to relaunch, since filter isn't needed to launch game.
        mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_ERROR_MESSAGE", "DRF");
        // Non-fatal: the state moves to Loading_NextScene without showing the retry screen.
        OnPostProfanityDefLoaded(null);
    }

    private void SaveProfanityDef(string data)
    {
        try
        {
            if (File.Exists(ProfanityDefFileFullName))
            {
                File.Delete(ProfanityDefFileFullName);
            }
            var sw = File.CreateText(ProfanityDefFileFullName);
            data = EncryptionManager<SundownEncryptionManager>.Instance.Encrypt(data);
            sw.Write(data);
            sw.Close();
        }
        catch (Exception)
        {
            // file save failed, try again next time
        }
    }

    /// <summary>
    /// A valid CRC loads the local copy. Otherwise the full list is fetched, with the same handlers
    /// as LoadProfanityDef's direct path. Any exception here ends in ProfanityDefRequestFailed.
    /// </summary>
    private void ProfanityDefCRCLoaded(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        try
        {
            // Check whether server is telling us to load local definitions. Default to false.
            bool validCRC = false;
            if (e.ParsedResponse.ContainsKey("validCRC"))
            {
                validCRC = (bool)e.ParsedResponse["validCRC"];
            }
            else
            {
                validCRC = false;
            }

            string profanityDef = null;
            if (validCRC)
            {
                // May be null if the file disappeared between the CRC request and now. In that
                // case no filter is built.
                profanityDef = GetLocalProfanityDef();

                SendGameLoadEvent("ProfanityDefLoaded");

                OnPostProfanityDefLoaded(profanityDef);
            }
            else
            {
                Dictionary<string, object> requestParams = new Dictionary<string, object>();
                ServerRequest request = new ServerRequest(ServerRequest.Method.GET, "/profanity", requestParams);
                request.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(ProfanityDefLoaded);
                request.RequestFailed += new ServerRequest.RequestFailedEventHandler(ProfanityDefRequestFailed);
                mEternalRequestManager.Enqueue(request);
            }
        }
        catch (Exception)
        {
            ProfanityDefRequestFailed(sender, e);
        }
    }

    /// <summary>
    /// Saves the fetched list encrypted, then builds the filter from the plain text received.
    /// </summary>
    private void ProfanityDefLoaded(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        SendGameLoadEvent("ProfanityDefLoaded");

        try
        {
            string profanityDef = e.ResponsePayload;

            SaveProfanityDef(profanityDef);

            OnPostProfanityDefLoaded(profanityDef);
        }
        catch (Exception)
        {
            ProfanityDefRequestFailed(sender, e);
        }
    }

    /// <summary>
    /// The state is set first, which allows the preloaded scene to activate. The filter is then
    /// built from pDef when one is available.
    /// </summary>
    private void OnPostProfanityDefLoaded(string pDef)
    {
        State = LoginViewState.State_Loading_NextScene;

        if (pDef != null)
        {
            KeywordsFilter.Instance(pDef);
        }
    }

    /// <summary>
    /// Requests the server's localization for the current language. Both handlers move on to the
    /// version check, so localization is best-effort.
    /// </summary>
    private void LoadRemoteLocalization()
    {
        Dictionary<string, object> requestParams = new Dictionary<string, object>();

        // The language name is lowercased into the path. Example: "English" becomes
        // "/loc/english".
        ServerRequest request = new ServerRequest(ServerRequest.Method.GET, "/loc/" + Localization.language.ToLower(), requestParams);
        request.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(OnRemoteLocalizationLoaded);
        request.RequestFailed += new ServerRequest.RequestFailedEventHandler(OnRemoteLocalizationError);

        mEternalRequestManager.Enqueue(request);

        SendGameLoadEvent("LoadRemoteLocalization");
    }

    private void OnRemoteLocalizationLoaded(ServerRequest sender, RequestResultEventArgs e)
    {
        string payload = e.ResponsePayload;

        // An empty payload keeps the entries loaded from LocFile. Otherwise ByteReader parses the
        // payload into pairs that override matching keys.
        if (payload.Length > 0)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(payload);
            ByteReader reader = new ByteReader(data);

            Dictionary<string, string> language = reader.ReadDictionary();

            foreach (KeyValuePair<string, string> pair in language)
            {
                Localization.Set(pair.Key, pair.Value);
            }
        }

        SendGameLoadEvent("RemoteLocalizationLoaded");

        CheckServerVersion();
    }

    private void OnRemoteLocalizationError(ServerRequest sender, RequestResultEventArgs e)
    {
        SendGameLoadEvent("RemoteLocalizationError");

        CheckServerVersion();
    }

    /// <summary>
    /// Joins the two values with a dot. Example: accountId "123" and passkey "abc" give the token
    /// "123.abc".
    /// </summary>
    private Dictionary<string, object> createPasscodeToken(string accountId, string passkey)
    {
        Dictionary<string, object> requestParams = new Dictionary<string, object>();
        requestParams.Add("type", "Passcode");
        requestParams.Add("token", string.Format("{0}.{1}", accountId, passkey));
        return requestParams;
    }

    /// <summary>
    /// Wraps the auth code for the session and account requests sent from Android and iOS.
    /// </summary>
    private Dictionary<string, object> createAuthCodeToken(string authcode)
    {
        Dictionary<string, object> requestParams = new Dictionary<string, object>();
        requestParams.Add("type", "Nucleus");
        requestParams.Add("token", authcode);
        return requestParams;
    }

    /// <summary>
    /// Uses a code already held from the login callback. Otherwise it requests one, and the
    /// callback sends the session request.
    /// </summary>
    private void CreateSession()
    {
        if (mAuthCode != null)
        {
            CreateSession_SendRequest(SundownEncryptedPlayerPrefs.GetAccountId(), SundownEncryptedPlayerPrefs.GetPassKey());
        }
        else
        {
            SundownNimbleLoginConductor.Instance.RequestServerAuthCodeDirect(CreateSession_RequestAuthCodeCallback);
        }
    }

    private void CreateSession_SendRequest(string accountId, string passkey)
    {
        if (DebugLogEnabled)
        { }

        SendGameLoadEvent("CreateSession");

        State = LoginViewState.State_Creating_Session;

        Dictionary<string, object> token = createAuthCodeToken(mAuthCode);
        // Android and iOS keep the auth-code token. Every other platform reports "pc" and sends a
        // passcode token built from the stored credentials instead.
        string platform = "pc";
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            platform = "ios";
        }
        else
        {
            token = createPasscodeToken(accountId, passkey);
        }

        Dictionary<string, object> request = new Dictionary<string, object>();

        request.Add("accountId", accountId.ToString());
        request.Add("passkey", passkey);
        request.Add("deviceId", SundownNimbleLoginConductor.Instance.EADeviceId);
        request.Add("pid", SundownNimbleLoginConductor.Instance.PrimaryPid);
        request.Add("uid", SundownNimbleLoginConductor.Instance.SynergyId);
        request.Add("hwid", SundownNimbleLoginConductor.Instance.HWID);
        request.Add("eadeviceid", SundownNimbleLoginConductor.Instance.EADeviceId);
        request.Add("platform", platform);
        request.Add("token", token);

        ServerRequest sessionRequest = new ServerRequest(ServerRequest.Method.POST, "/session", request);
        sessionRequest.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(OnCreateSessionSucceeded);
        sessionRequest.RequestFailed += new ServerRequest.RequestFailedEventHandler(OnCreateSessionFailed);

        mEternalRequestManager.Enqueue(sessionRequest);

        // Clearing the code after enqueueing makes the next session attempt request a new one.
        mAuthCode = null;
    }

    /// <summary>
    /// A response missing any of the three keys goes to the retry screen. A complete one stores the
    /// ids and moves on to the agreement check.
    /// </summary>
    private void OnCreateSessionSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        ServerRequestManager.Instance.HasValidSession = true;

        sender.ClearAllListeners();

        SendGameLoadEvent("CreateSessionSucceeded");

        var responseJson = Json.Deserialize(e.ResponsePayload) as Dictionary<string, object>;

        if (responseJson.ContainsKey("accountId") &&
            responseJson.ContainsKey("sessionId") &&
            responseJson.ContainsKey("serverTime"))
        {
            object sessionId = null;
            object accountId = null;
            object serverTime = null;

            responseJson.TryGetValue("sessionId", out sessionId);
            responseJson.TryGetValue("accountId", out accountId);
            responseJson.TryGetValue("serverTime", out serverTime);

            // serverTime is converted to Int64 and turned into the reference timestamp for
            // ServerClock.
            ServerClock.ServerTimeStamp = ServerClock.ToDateTime(Convert.ToInt64(serverTime));

            if (DebugLogEnabled)
            { }

            SundownEncryptedPlayerPrefs.SetAccountId(accountId.ToString());
            SundownEncryptedPlayerPrefs.SetSessionId(sessionId.ToString());

            // Flushes the new ids to disk before the next step, so they survive an exit during
            // definitions loading.
            PlayerPrefs.Save();

            CheckAgreementAcceptance();
        }
        else
        {
            if (DebugLogEnabled)
            { }

            mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_ERROR_MESSAGE", "CSR");
            State = LoginViewState.State_Request_Retry;
        }
    }

    private void OnCreateSessionFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        if (DebugLogEnabled)
        { }

        SendGameLoadEvent("CreateSessionFailed");

        // HTTP 409 gets its own multiple-devices message. Every other failure shows the generic
        // login error.
        if (e.HttpCode == 409) 
        {
           mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_MULTIPLE_DEVICES");
        }
        else 
        {
           mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_ERROR_MESSAGE", "CSF");
        }
        
        State = LoginViewState.State_Request_Retry;
    }

    /// <summary>
    /// Shows the splash and posts the new-account request. The token rules are the same as for a
    /// session, but with no stored credentials yet.
    /// </summary>
    private void CreateAccount(string accountName)
    {
        SplashScreen.SetActive(true);

        if (DebugLogEnabled)
        { }

        State = LoginViewState.State_Creating_Account;

        Dictionary<string, object> token = createAuthCodeToken(mAuthCode);
        string platform = "pc";
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            platform = "ios";
        }
        else
        {
            // With no account yet, platforms other than Android and iOS send a placeholder
            // passcode token of blank values.
            token = createPasscodeToken(" ", " ");
        }

        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add("accountName", accountName);
        request.Add("deviceId", SundownNimbleLoginConductor.Instance.EADeviceId);
        request.Add("pid", SundownNimbleLoginConductor.Instance.PrimaryPid);
        request.Add("uid", SundownNimbleLoginConductor.Instance.SynergyId);
        request.Add("hwid", SundownNimbleLoginConductor.Instance.HWID);
        request.Add("eadeviceid", SundownNimbleLoginConductor.Instance.EADeviceId);
        request.Add("platform", platform);
        request.Add("token", token);
        request.Add("personaid", SundownNimbleLoginConductor.Instance.PrimaryPersonaId);

        ServerRequest sessionRequest = new ServerRequest(ServerRequest.Method.POST, "/user", request);
        sessionRequest.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(OnCreateAccountSucceeded);
        sessionRequest.RequestFailed += new ServerRequest.RequestFailedEventHandler(OnCreateAccountFailed);

        mEternalRequestManager.Enqueue(sessionRequest);
        // Clears the code once it is enqueued, so the CreateSession that follows requests its own.
        mAuthCode = null;

        SendGameLoadEvent("CreateAccount");
    }

    /// <summary>
    /// Stores the new credentials and writes fresh per-account prefs before chaining straight into
    /// CreateSession.
    /// </summary>
    private void OnCreateAccountSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        var responseJson = Json.Deserialize(e.ResponsePayload) as Dictionary<string, object>; // server return
        // The account name is read back from the request payload because the response carries only
        // the id and passkey.
        var senderJson = Json.Deserialize(sender.Payload) as Dictionary<string, object>; // info we sent out

        SendGameLoadEvent("CreateAccountSucceeded");

        if (responseJson.ContainsKey("accountId")
            && responseJson.ContainsKey("passkey"))
        {
            object accountId = string.Empty;
            object passkey = string.Empty;
            object name = string.Empty;

            responseJson.TryGetValue("accountId", out accountId);
            responseJson.TryGetValue("passkey", out passkey);
            senderJson.TryGetValue("accountName", out name);

            SundownEncryptedPlayerPrefs.SetAccountId(accountId.ToString());
            SundownEncryptedPlayerPrefs.SetPassKey(passkey.ToString());
            SundownEncryptedPlayerPrefs.SetAccountName(name.ToString());

            DebugLog.Instance.ResetLogStream();

            if (DebugLogEnabled)
            { }

            SundownAudioManager.Instance.ResetAudioPrefs();
            PlayerPrefs.SetInt("NotificationsEnabled", 1);
            PlayerPrefs.SetInt("agreementsAccepted", mHasAccepted ? 1 : 0);
            PlayerPrefs.SetInt("nightUnlocked", 1);
            PlayerPrefs.SetInt("accountversion", ACCOUNT_VERSION);
            PlayerPrefs.SetInt("skiptutorial", mSkipTutorial ? 1 : 0);
            // The skip level is stored only when tutorial skipping was chosen. Example: skip on at
            // level 7 stores 7, and skip off stores 1.
            PlayerPrefs.SetInt("skiptolevel", mSkipTutorial ? SkipToTownhallLevel : 1);
            PlayerPrefs.SetInt("skiptolevel_upgradeeverything", mSkipToTownhallLevelUpgradeEverything ? 1 : 0);
            PlayerPrefs.SetInt("skipraidtuts", mSkipRaidTutorials ? 1 : 0);
            PlayerPrefs.SetInt("muteadvisor", mMuteAdvisor ? 1 : 0);

            PlayerPrefs.Save();

            // The account version written above satisfies StartCreateSession's check on later
            // launches.
            CreateSession();
        }
        else
        {
            if (DebugLogEnabled)
            { }

            mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_ERROR_MESSAGE", "CAR");
            State = LoginViewState.State_Request_Retry;
        }
    }

    private void OnCreateAccountFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        if (DebugLogEnabled)
        { }

        SendGameLoadEvent("CreateAccountFailed");

        mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_ERROR_MESSAGE", "CAF");
        State = LoginViewState.State_Request_Retry;
    }

    /// <summary>
    /// The no-connection screen shows only the message, with no retry button or recovery id.
    /// </summary>
    private void ShowNoConnectionError()
    {
        mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_NO_NETWORK_CONNECTION");
        ErrorMessage.text = "\n\n" + mErrorMessage;

        ErrorMessagingScreen.SetActive(true);
        // The retry button stays hidden because Update clears this screen once the network
        // returns.
        RetryButton.gameObject.SetActive(false);
        AccountRecoveryId.gameObject.SetActive(false);
    }

    private void HideNoConnectionError()
    {
        ErrorMessagingScreen.SetActive(false);
    }

    /// <summary>
    /// Sends the client version so the server can report the current and minimum client versions.
    /// </summary>
    private void CheckServerVersion()
    {
        if (DebugLogEnabled)
        { }

        SendGameLoadEvent("CheckServerVersion");

        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add("client", Version.ClientVersion.ToString());

        ServerRequest versionRequest = new ServerRequest(ServerRequest.Method.GET, "/gameVersion", request);
        versionRequest.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(OnCheckServerVersionSucceeded);
        versionRequest.RequestFailed += new ServerRequest.RequestFailedEventHandler(OnCheckServerVersionFailed);

        mEternalRequestManager.Enqueue(versionRequest);
    }

    private void OnCheckServerVersionSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        SendGameLoadEvent("CheckServerVersionSucceeded");

        var responseJson = Json.Deserialize(e.ResponsePayload) as Dictionary<string, object>; // server return
        var senderJson = Json.Deserialize(sender.Payload) as Dictionary<string, object>; // info we sent out

        // Only a response carrying both version keys advances the flow here. serverVersion is
        // recorded separately below.
        if (responseJson.ContainsKey("clientVersion") &&
            responseJson.ContainsKey("minimalClientVersion"))
        {
            object clientVersion = string.Empty;
            object minimalClientVersion = string.Empty;

            responseJson.TryGetValue("clientVersion", out clientVersion);
            responseJson.TryGetValue("minimalClientVersion", out minimalClientVersion);

            int ClientVersion = int.Parse(clientVersion.ToString());
            int MinClientVersion = int.Parse(minimalClientVersion.ToString());

            // Below the minimum, debug builds continue anyway and release builds show the update
            // screen. Example: client 5 with a minimum of 6 shows the update screen in release.
            if (Version.ClientVersion < MinClientVersion)
            {
                // Local builds don't need to update
                if (Debug.isDebugBuild)
                {
                    StartCreateSession();
                }
                else
                {
                    State = LoginViewState.State_VersionUpdate;
                }
            }
            else
            {
                // Windows player, Windows editor and macOS editor go straight to the session step.
                // Other platforms wait in the login state for an auth code.
                if (Application.platform == RuntimePlatform.WindowsPlayer ||
                    Application.platform == RuntimePlatform.WindowsEditor ||
                    Application.platform == RuntimePlatform.OSXEditor)
                    {
                        StartCreateSession();
                    }
                    else
                    {
                        State = LoginViewState.State_NimbleLogin;
                    }
            }
        }

        if (responseJson.ContainsKey("serverVersion"))
        {
            object serverVersion = string.Empty;

            responseJson.TryGetValue("serverVersion", out serverVersion);

            Version.ServerVersion = Convert.ToString(serverVersion);
        }
    }

    /// <summary>
    /// A failed version check does not block login. It continues to the session step.
    /// </summary>
    private void OnCheckServerVersionFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        SendGameLoadEvent("CheckServerVersionFailed");

        // ignore failure for now as it can get stuck in sandbox env
        StartCreateSession();
    }

    /// <summary>
    /// Reuses stored credentials only when the account version matches. Example: stored
    /// accountversion 0 against ACCOUNT_VERSION 1 sends the player to the credentials screen.
    /// </summary>
    private void StartCreateSession()
    {
        SendGameLoadEvent("StartCreateSession");

        if (SundownEncryptedPlayerPrefs.HasAccountId() && SundownEncryptedPlayerPrefs.HasPassKey() &&
            PlayerPrefs.HasKey("accountversion") && PlayerPrefs.GetInt("accountversion") == ACCOUNT_VERSION)
        {
            if (DebugLogEnabled)
            { }

            CreateSession();
        }
        else
        {
            if (DebugLogEnabled)
            { }

            State = LoginViewState.State_Requesting_Credentials;
            SplashScreen.SetActive(false);
        }
    }

    private void CheckAgreementAcceptance()
    {
        //If player accepted agreements, proceed to next level.
        if (PlayerPrefs.GetInt("agreementsAccepted") == 1)
        {
            // Runs the call below only when both prefs are 1. Start defaults TelemetryEnabled to 1
            // on first launch.
            if (PlayerPrefs.GetInt("agreementsAccepted", 0) == 1 &&
               PlayerPrefs.GetInt("TelemetryEnabled", 0) == 1)
            {
                CrashlyticsManager.Instance.EnableCrashlytics();
            }

            // Definitions load only after acceptance. Declining leaves the flow on the acceptance
            // screen.
            LoadDefinitions();
        }
        else //Ask for agreement.
        {
            State = LoginViewState.State_Acceptance;
        }
    }

    /// <summary>
    /// Stores the code from the login conductor, so whichever of CreateSession or CreateAccount
    /// runs next can use it without another request.
    /// </summary>
    private void OnNimbleLoginComplete(string authCode)
    {
        mAuthCode = authCode;
        StartCreateSession();
    }

    /// <summary>
    /// Shows mErrorMessage and the retry button. The recovery id appears only when an account id is
    /// stored, and the new-account button appears only in debug builds.
    /// </summary>
    private void InitErrorMessaging()
    {
        ErrorMessage.text = mErrorMessage;
        if (SundownEncryptedPlayerPrefs.HasAccountId())
        {
            AccountRecoveryId.gameObject.SetActive(true);
            AccountRecoveryId.text = LocalizationUtil.LocPrint("TXT_SETTINGS_RECOVERY", SundownEncryptedPlayerPrefs.GetAccountId());
        }
        else
        {
            AccountRecoveryId.gameObject.SetActive(false);
        }
        ErrorMessagingScreen.SetActive(true);
        RetryButton.gameObject.SetActive(true);
        if (Debug.isDebugBuild)
        {
            NewAccountButton.gameObject.SetActive(true);
        }

        SendGameLoadEvent("Retry");
    }

    /// <summary>
    /// Each event carries the time since the level loaded and the next step number.
    /// </summary>
    private void SendGameLoadEvent(string step)
    {
        TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateGameLoadEvent(Time.timeSinceLevelLoad, mLoginStep++, step));
    }

    /// <summary>
    /// Like the other dead-end screens, this one offers no retry button. The back key quits.
    /// </summary>
    private void ShowUnsupportedDeviceError()
    {
        mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_UNSUPPORTED_DEVICE");
        ErrorMessage.text = "\n\n" + mErrorMessage;

        ErrorMessagingScreen.SetActive(true);
        RetryButton.gameObject.SetActive(false);
        AccountRecoveryId.gameObject.SetActive(false);
    }

    private bool CheckSupportedDevice()
    {
        // supported forever
        return true;
    }

    private void ShowNoFreeSpaceError()
    {
        mErrorMessage = LocalizationUtil.LocPrint("TXT_LOGIN_NO_FREE_SPACE_ERROR");
        ErrorMessage.text = "\n\n" + mErrorMessage;

        ErrorMessagingScreen.SetActive(true);
        RetryButton.gameObject.SetActive(false);
        AccountRecoveryId.gameObject.SetActive(false);
    }

    /// <summary>
    /// Non-Android platforms always pass. On Android, the free bytes on the volume holding
    /// persistentDataPath are compared with MINIMUM_FREE_SPACE.
    /// </summary>
    private bool CheckFreeDiskSpace()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return true;
        }

        // See http://developer.android.com/reference/android/os/Environment.html

        AndroidJavaClass Environment = new AndroidJavaClass("android.os.Environment");

        long availableSpace = 0;

        // Use generic class for older OS support
        // http://developer.android.com/reference/android/os/StatFs.html
        AndroidJavaObject StatFs = new AndroidJavaObject("android.os.StatFs", Application.persistentDataPath);

        // Backwards compatibility for OS less than API level 18.
        // http://stackoverflow.com/questions/11874170/compare-sdk-build-version-to-android-os-build-version-codes-in-android-via-unity
        int buildVersion = new AndroidJavaClass("android.os.Build$VERSION").GetStatic<int>("SDK_INT");

        // Below API level 18 only the int block calls exist. Both values are widened to long
        // before multiplying, because 1,000,000 blocks × 4096 bytes = 4,096,000,000 would overflow
        // a 32-bit int.
        if (buildVersion < 18)
        {
            // Backwards compatible method (for ICS 14+ and Ginger Sandwich 10-13)

            Int32 numBlocks = StatFs.Call<Int32>("getAvailableBlocks"); // deprecated in API level 18
            Int32 blockSize = StatFs.Call<Int32>("getBlockSize"); // deprecated in API level 18
            availableSpace = (long)numBlocks * (long)blockSize;
        }
        else // late OS (Ginger Sandwich and higher)
        {
            // http://developer.android.com/reference/android/os/StatFs.html#getAvailableBytes()
            availableSpace = StatFs.Call<long>("getAvailableBytes"); // available in API level 18 +
        }

        // Fewer than 1 MB free fails the check. Example: 512,000 bytes returns false.
        if (availableSpace < MINIMUM_FREE_SPACE)
        {
            return false;
        }

        return true;
    }
}
