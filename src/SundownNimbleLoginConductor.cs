/*
 * Signs the player in through the NimbleBridge identity layer with an anonymous and a Facebook
 * authenticator, and tracks which of the two counts as primary. HandleLogin and HandleLogout react
 * to identity events by highlighting, ignoring or resolving an authenticator. For the chosen
 * account, HandleLogin chains a persona refresh into a server auth code request, and the code is
 * handed to any waiting login-complete or auth-code callback. Persona refreshes and auth-code
 * requests each keep one pending callback that a second request overwrites, while Facebook
 * toggling ignores calls made while one is running. PlayerPrefs flags carry the Facebook-enabled
 * state across sessions, and debug-menu actions expose the same authenticators for inspection,
 * linking and import requests.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

public class SundownNimbleLoginConductor : NimbleBridge_AuthenticationConductor, NimbleBridge_GenericAuthenticationConductor
{
	/// <summary>
	/// Guards ToggleFacebookLogin so only one Facebook login or logout runs at a time. It is set on
	/// entry and cleared on every completion path, including the login and logout callbacks.
	/// </summary>
	private bool mToggleFacebookInProgress = false;

	/// <summary>
	/// Set by HandleLogin when each authenticator logs in. These flags drive LoggedIn, PrimaryPid,
	/// PrimaryAuthenticator and PrimaryPersonaId, where Facebook takes precedence over anonymous
	/// whenever both are set.
	/// </summary>
	private bool mLoggedInAnonymously = false;
	private bool mLoggedInFacebook = false;

	/// <summary>
	/// Permissions passed to Facebook login by both ToggleFacebookLogin and ForceLoginReattempt.
	/// </summary>
	private readonly string[] FACEBOOK_PERMISSIONS = new string[] { "public_profile" };
	/// <summary>
	/// Server client IDs for auth code requests. The Android one is used only when running on
	/// Android, and the iOS one everywhere else, the editor included.
	/// </summary>
	private readonly string SERVER_CLIENT_ID_IOS = "YOUR-SERVER-CLIENT-ID-IOS";
	private readonly string SERVER_CLIENT_ID_ANDROID = "YOUR-SERVER-CLIENT-ID-ANDROID";

	/// <summary>
	/// Becomes true once the first auth code request after login has answered, whether or not it
	/// succeeded, so NotifyOnLoginComplete can fire immediately for callers that register late.
	/// </summary>
	private bool mPrimaryLoggedIn;
	/// <summary>
	/// Reset to false before each persona refresh started by HandleLogin or RefreshPrimaryPersonas,
	/// and set true only when the login-chain refresh reports no error.
	/// </summary>
	private bool mPrimaryPersonaRefreshed;

	/// <summary>
	/// Latest server auth code. The auth code callbacks write it, pending callbacks receive it, and
	/// ReqestAuthcodeCallback and NotifyOnLoginComplete then clear it to null. The debug link and
	/// import actions read whatever value it holds at that moment.
	/// </summary>
	private string mAuthCode;

	private UiNavigator mUiNavigator;

	/// <summary>
	/// Each pending-callback field holds at most one listener, which is invoked once and then set
	/// to null.
	/// </summary>
	private System.Action<bool> mToggleFacebookCallback;
	private System.Action<string> mLoginCompleteCallback;
	private System.Action<string> mRequestServerAuthCodeCallback;
	private System.Action<bool> mRefreshPrimaryPersonasCallback;
	public SundownNimbleLoginConductor()
		: base()
	{
	}

	private static SundownNimbleLoginConductor sInstance = null;

	/// <summary>
	/// Lazily creates the shared conductor on first access and returns the same object afterwards.
	/// </summary>
	public static SundownNimbleLoginConductor Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new SundownNimbleLoginConductor();
			}
			return sInstance;
		}
	}

	/// <summary>
	/// Called when an authenticator logs in. It tells the resolver to highlight or ignore that
	/// account and, for the account that should drive login, starts the persona refresh that leads
	/// to a server auth code. Ids other than facebook and anonymous are only logged.
	/// </summary>
	public void HandleLogin(NimbleBridge_GenericLoginResolver resolver)
	{
		List<string> loggedInAccounts = new List<string>(resolver.GetLoggedInAuthenticatorIds());
		string loggingInAccount = resolver.GetLoggingInAuthenticatorId();

		NimbleBridge_Log.LOGDS("Sundown", "There are " + loggedInAccounts.Count + " logged in accounts");

		// Facebook counts as enabled if the stored flag is 1 or a Facebook auth is flagged in
		// progress. For example, with the flag at 0 and nothing in progress this is false, so an
		// anonymous login is highlighted and starts the refresh. With the flag at 1, an anonymous
		// login is ignored and the refresh is left to the Facebook login.
		bool facebookLoginEnabled = PlayerPrefs.GetInt("FacebookEnabled") == 1 || FacebookAuthInProgress;

		if (loggingInAccount == "facebook")
		{
			// The enabled flag is persisted only outside an in-progress Facebook auth. During one,
			// facebookLoginEnabled is already true from the check above.
			if (!FacebookAuthInProgress)
			{
				PlayerPrefs.SetInt("FacebookEnabled", 1);
				facebookLoginEnabled = true;
			}

			NimbleBridge_Log.LOGDS("Sundown", "Logging in authenticator FACEBOOK");
			mLoggedInFacebook = true;

			resolver.Highlight();
		}
		else if (loggingInAccount == "anonymous")
		{
			NimbleBridge_Log.LOGDS("Sundown", "Logging in authenticator ANONYMOUS");
			mLoggedInAnonymously = true;

			if (facebookLoginEnabled)
			{
				resolver.Ignore();
			}
			else
			{
				resolver.Highlight();
			}
		}

		// Only the account that was just highlighted proceeds: Facebook when enabled, anonymous
		// otherwise. An anonymous login while Facebook is enabled falls through with no refresh.
		if ((facebookLoginEnabled && loggingInAccount == "facebook") || (!facebookLoginEnabled && loggingInAccount == "anonymous"))
		{
			mPrimaryPersonaRefreshed = false;

			NimbleBridge_Authenticator authenticator = NimbleBridge_Identity.GetComponent().GetAuthenticatorById(loggingInAccount);
			// While a Facebook auth is flagged in progress the refresh is skipped, so the
			// persona-refresh and auth-code chain does not start from this login.
			if (!FacebookAuthInProgress)
			{
				authenticator.RefreshPersonas(new NimbleBridge_Authenticator.Callback(RefreshPersonasCallback));
			}
		}
	}

	/// <summary>
	/// When either authenticator logs out and the other is still logged in, resolves to the
	/// remaining one. A Facebook logout also clears the local flag and the persisted enabled flag.
	/// </summary>
	public void HandleLogout(NimbleBridge_GenericLogoutResolver resolver)
	{
		string loggingOutAccount = resolver.GetLoggingOutAuthenticatorId();
		List<string> stillLoggedIn = new List<string>(resolver.GetStillLoggedInAuthenticatorIds());

		if (loggingOutAccount == "facebook")
		{
			NimbleBridge_Log.LOGDS("Sundown", "Logging out authenticator FACEBOOK");
			mLoggedInFacebook = false;
			PlayerPrefs.SetInt("FacebookEnabled", 0);

			if (stillLoggedIn.Contains("anonymous"))
			{
				resolver.Resolve("anonymous");
			}
		}
		else if (loggingOutAccount == "anonymous")
		{
			NimbleBridge_Log.LOGDS("Sundown", "Logging out authenticator ANONYMOUS");

			if (stillLoggedIn.Contains("facebook"))
			{
				resolver.Resolve("facebook");
			}
		}
	}

	/// <summary>
	/// Last step of the login chain, and also the answer to RequestServerAuthCode. On error,
	/// mAuthCode keeps its earlier value and the callbacks receive that instead of a new code.
	/// Login is marked complete either way, the login-complete and auth-code callbacks each fire at
	/// most once, and then the code is cleared.
	/// </summary>
	private void ReqestAuthcodeCallback(NimbleBridge_Authenticator authenticator, string code, string serverId, string scope, NimbleBridge_Error error)
	{
		if (error.IsNull())
		{
			mAuthCode = code;
		}

		// Set even when the request failed, so NotifyOnLoginComplete treats any answer as the end
		// of login.
		mPrimaryLoggedIn = true;

		if (mLoginCompleteCallback != null)
		{
			mLoginCompleteCallback(mAuthCode);
		}
		mLoginCompleteCallback = null;

		if (mRequestServerAuthCodeCallback != null)
		{
			mRequestServerAuthCodeCallback(mAuthCode);
		}
		mRequestServerAuthCodeCallback = null;

		// Cleared after delivery so a later NotifyOnLoginComplete does not hand out the same code
		// again.
		mAuthCode = null;

	}

	/// <summary>
	/// Second step of the login chain. Whatever the refresh result, it asks the same authenticator
	/// for a server auth code using the platform client ID and an empty scope, answered by
	/// ReqestAuthcodeCallback.
	/// </summary>
	private void RefreshPersonasCallback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error)
	{
		if (error.IsNull())
		{
			mPrimaryPersonaRefreshed = true;
		}

		string serverType = SERVER_CLIENT_ID_IOS;

		if (Application.platform == RuntimePlatform.Android)
		{
			serverType = SERVER_CLIENT_ID_ANDROID;
		}

		string scope = string.Empty;

		authenticator.RequestServerAuthCode(serverType, scope, new NimbleBridge_Authenticator.ServerAuthCodeCallback(ReqestAuthcodeCallback));
	}

	/// <summary>
	/// Registers the Nimble debug actions and caches the UiNavigator. GameObject.Find returns null
	/// when no active object named UINavigator exists, and the chained GetComponent call needs it,
	/// so this must run once that object is in the scene.
	/// </summary>
	public void RefreshDebugMenu()
	{
		DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "Display Anon Pid Info", DEBUG_DisplayAnonPidInfo, true);
		DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "Display FB Pid Info", DEBUG_DisplayFBPidInfo, true);
		DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "Request Auth Code", DEBUG_RequestAnonAuthCode, true);
		DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "Request Auth Code (FB)", DEBUG_RequestFBAuthCode, true);
		DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "Show In App Message", DEBUG_ShowInAppMessage, true);

		DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "FB Link Check", DEBUG_FBLinkCheck, true);
		DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "FB Link Account", DEBUG_LinkFBAccount, true);
		DebugMenu.Instance.RegisterDebugMenuItem("Nimble", "FB Import Account", DEBUG_ImportFBAccount, true);
		mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
	}

	/// <summary>
	/// Refreshes the anonymous account's user info and shows it in a popup through
	/// DEBUG_DisplayUserInfo_Callback. It does nothing when the identity layer has no anonymous
	/// authenticator.
	/// </summary>
	public void DEBUG_DisplayAnonPidInfo(DebugMenuButtonInfo buttonInfo)
	{
		NimbleBridge_Identity componentIdentity = NimbleBridge_Identity.GetComponent();
		NimbleBridge_Authenticator authAnon = componentIdentity.GetAuthenticatorById("anonymous");
		if (authAnon != null)
		{
			if (authAnon != null)
			{
				authAnon.RefreshUserInfo(new NimbleBridge_Authenticator.Callback(DEBUG_DisplayUserInfo_Callback));
			}
		}
	}

	/// <summary>
	/// Same as the anonymous version, but for the Facebook authenticator.
	/// </summary>
	public void DEBUG_DisplayFBPidInfo(DebugMenuButtonInfo buttonInfo)
	{
		NimbleBridge_Identity componentIdentity = NimbleBridge_Identity.GetComponent();
		NimbleBridge_Authenticator authFB = componentIdentity.GetAuthenticatorById("facebook");
		if (authFB != null)
		{
			if (authFB != null)
			{
				authFB.RefreshUserInfo(new NimbleBridge_Authenticator.Callback(DEBUG_DisplayUserInfo_Callback));
			}
		}
	}

	/// <summary>
	/// Queues a server request asking whether the Facebook account is linked. Both result handlers
	/// below take no action.
	/// </summary>
	public void DEBUG_FBLinkCheck(DebugMenuButtonInfo buttonInfo)
	{
		SundownNimbleLoginConductor conductor = SundownNimbleLoginConductor.Instance;
		string primaryPID = conductor.PrimaryPersonaId;

		EternalRequestFacebookCheckLinkedAccount request = new EternalRequestFacebookCheckLinkedAccount(this);
		request.RequestSucceeded += OnLinkCheckSucceeded;
		request.RequestFailed += OnLinkCheckFailed;
		ServerRequestManager.Instance.Enqueue(request);
	}

	void OnLinkCheckSucceeded(ServerRequest sender, RequestResultEventArgs e)
	{

	}

	void OnLinkCheckFailed(ServerRequest sender, RequestResultEventArgs e)
	{

	}


	/// <summary>
	/// Builds a passcode token whose value is the account id and passkey joined by a dot. For
	/// example, account 42 with passkey abc gives 42.abc.
	/// </summary>
	public Dictionary<string, object> CreatePasscodeToken(string accountId, string passkey)
	{
		Dictionary<string, object> authToken = new Dictionary<string, object>();
		authToken.Add("type", "Passcode");
		authToken.Add("token", string.Format("{0}.{1}", accountId, passkey));

		return authToken;
	}

	/// <summary>
	/// Wraps a server auth code in a token dictionary with the type set below. A null code is
	/// stored as a null token value.
	/// </summary>
	public Dictionary<string, object> CreateAuthCodeToken(string authcode)
	{
		Dictionary<string, object> authToken = new Dictionary<string, object>();
		authToken.Add("type", "Nucleus");
		authToken.Add("token", authcode);

		return authToken;
	}

	/// <summary>
	/// Sends a Facebook link request carrying the code currently in mAuthCode. An auth code must be
	/// fetched first, for example through the Request Auth Code debug items, whose callback stores
	/// it. Otherwise the token value is null.
	/// </summary>
	public void DEBUG_LinkFBAccount(DebugMenuButtonInfo buttonInfo)
	{
		SundownNimbleLoginConductor conductor = SundownNimbleLoginConductor.Instance;
		string primaryPID = conductor.PrimaryPersonaId;

		Dictionary<string, object> authToken = CreateAuthCodeToken(mAuthCode);

		EternalRequestFacebookLinkAccount request = new EternalRequestFacebookLinkAccount(conductor, authToken);
		request.RequestSucceeded += OnLinkFBAccountSucceeded;
		request.RequestFailed += OnLinkFBAccountFailed;
		ServerRequestManager.Instance.Enqueue(request);
	}

	void OnLinkFBAccountSucceeded(ServerRequest sender, RequestResultEventArgs e)
	{

	}

	void OnLinkFBAccountFailed(ServerRequest sender, RequestResultEventArgs e)
	{

	}

	/// <summary>
	/// Sends a Facebook import request with the code currently in mAuthCode, under the same
	/// precondition as the link action.
	/// </summary>
	public void DEBUG_ImportFBAccount(DebugMenuButtonInfo buttonInfo)
	{
		SundownNimbleLoginConductor conductor = SundownNimbleLoginConductor.Instance;
		string primaryPID = conductor.PrimaryPersonaId;

		Dictionary<string, object> authToken = CreateAuthCodeToken(mAuthCode);

		EternalRequestFacebookImportAccount request = new EternalRequestFacebookImportAccount(this, authToken);
		request.RequestSucceeded += OnImportFBAccountSucceeded;
		request.RequestFailed += OnImportFBAccountFailed;
		ServerRequestManager.Instance.Enqueue(request);
	}

	/// <summary>
	/// When the parsed response has an accountId, passes it to
	/// SundownEncryptedPlayerPrefs.SetAccountId. The cast requires that value to be a string.
	/// </summary>
	void OnImportFBAccountSucceeded(ServerRequest sender, RequestResultEventArgs e)
	{
		if (e.ParsedResponse.ContainsKey("accountId"))
		{
			string accountId = (string)e.ParsedResponse["accountId"];
			SundownEncryptedPlayerPrefs.SetAccountId(accountId);
		}
	}

	void OnImportFBAccountFailed(ServerRequest sender, RequestResultEventArgs e)
	{

	}

	/// <summary>
	/// Answer to either RefreshUserInfo debug request. It builds popup text from the user and PID
	/// info on success, or from the error reason on failure, and shows it with a single OK button.
	/// The popup is skipped if no UiNavigator is available.
	/// </summary>
	public void DEBUG_DisplayUserInfo_Callback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error)
	{
		NimbleBridge_PidInfo pidInfo = authenticator.GetPidInfo();
		NimbleBridge_UserInfo userInfo = authenticator.GetUserInfo();


		if (mUiNavigator == null)
		{
			mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
		}
		if (mUiNavigator != null)
		{
			string text = string.Empty;
			if (error.IsNull())
			{
				text += "User Name: " + userInfo.GetUsername() + "\n";
				text += "Display Name: " + userInfo.GetDisplayName() + "\n";
				text += "Pid Id: " + pidInfo.GetPid() + "\n";
				text += "DOB: " + userInfo.GetDateOfBirth() + "\n";
				text += "Country: " + pidInfo.GetCountry() + "\n";
				text += "Email: " + userInfo.GetEmail() + "\n";
			}
			else
			{
				text = text + "User Info Request Failed: ";
				text = text + error.GetReason();
			}

			mUiNavigator.ShowPopupGeneric("User Info", text, false, true, new GenericPopup.GenericPopupOption[]{
				new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), null)
			});
		}

	}

	/// <summary>
	/// Shows the returned code, or the error reason, in a popup. It then stores the code in
	/// mAuthCode, where the link and import debug actions pick it up, even when the request failed.
	/// </summary>
	private void DEBUG_RequestAuthCodeCallback(NimbleBridge_Authenticator authenticator, string code, string serverId, string scope, NimbleBridge_Error error)
	{
		if (mUiNavigator == null)
		{
			mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
		}

		string text = string.Empty;
		if (error.IsNull())
		{
			text = code;
		}
		else
		{
			text = "Cannot get Auth Code. \n\n Error: " + error.GetReason();
		}

		mUiNavigator.ShowPopupGeneric("Auth Code", text, false, true, new GenericPopup.GenericPopupOption[]{
			new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), null)
		});

		mAuthCode = code;

	}

	/// <summary>
	/// Requests an auth code from the anonymous authenticator for display only. The answer goes to
	/// DEBUG_RequestAuthCodeCallback instead of ReqestAuthcodeCallback, so no pending login
	/// callbacks fire.
	/// </summary>
	private void DEBUG_RequestAnonAuthCode(DebugMenuButtonInfo buttonInfo)
	{
		NimbleBridge_Identity componentIdentity = NimbleBridge_Identity.GetComponent();
		NimbleBridge_Authenticator authAnon = componentIdentity.GetAuthenticatorById("anonymous");
		if (authAnon != null)
		{
			string serverType = SERVER_CLIENT_ID_IOS;

			if (Application.platform == RuntimePlatform.Android)
			{
				serverType = SERVER_CLIENT_ID_ANDROID;
			}
			string scope = string.Empty;
			authAnon.RequestServerAuthCode(serverType, scope, new NimbleBridge_Authenticator.ServerAuthCodeCallback(DEBUG_RequestAuthCodeCallback));
		}
	}

	/// <summary>
	/// Facebook counterpart of the anonymous debug request, with the same client ID choice and the
	/// same display callback.
	/// </summary>
	private void DEBUG_RequestFBAuthCode(DebugMenuButtonInfo buttonInfo)
	{
		NimbleBridge_Identity componentIdentity = NimbleBridge_Identity.GetComponent();
		NimbleBridge_Authenticator authFB = componentIdentity.GetAuthenticatorById("facebook");
		if (authFB != null)
		{
			string serverType = SERVER_CLIENT_ID_IOS;

			if (Application.platform == RuntimePlatform.Android)
			{
				serverType = SERVER_CLIENT_ID_ANDROID;
			}
			string scope = string.Empty;
			authFB.RequestServerAuthCode(serverType, scope, new NimbleBridge_Authenticator.ServerAuthCodeCallback(DEBUG_RequestAuthCodeCallback));
		}
	}

	private void DEBUG_ShowInAppMessage(DebugMenuButtonInfo buttonInfo)
	{
		NimbleBridge_InAppMessage componentInAppMessage = NimbleBridge_InAppMessage.GetComponent();
		componentInAppMessage.ShowInAppMessage();
	}

	/// <summary>
	/// Scans the identity layer's logged-in authenticators for a matching id. This reflects the
	/// bridge's current state instead of the local mLoggedIn flags.
	/// </summary>
	public bool AuthenticatorLoggedIn(string authenticatorId)
	{
		bool loggedInAlready = false;

		NimbleBridge_Identity identity = NimbleBridge_Identity.GetComponent();
		NimbleBridge_Authenticator[] loggedInAuthenticators = identity.GetLoggedInAuthenticators();
		foreach (NimbleBridge_Authenticator auth in loggedInAuthenticators)
		{
			if (auth.GetAuthenticatorId() == authenticatorId)
			{
				loggedInAlready = true;
				break;
			}
		}

		return loggedInAlready;
	}

	/// <summary>
	/// Logs Facebook out when signIn is false and it is logged in, logs it in when signIn is true,
	/// and otherwise reports false straight away. Calls made while a toggle is running are dropped
	/// without invoking their callback.
	/// </summary>
	public void ToggleFacebookLogin(bool signIn, System.Action<bool> callback)
	{
		if (!mToggleFacebookInProgress)
		{
			mToggleFacebookInProgress = true;

			string authenticatorId = "facebook";

			NimbleBridge_Identity identity = NimbleBridge_Identity.GetComponent();
			NimbleBridge_Authenticator authenticator = identity.GetAuthenticatorById(authenticatorId);

			NimbleBridge_LoginParamsFacebookConnect login1 = new NimbleBridge_LoginParamsFacebookConnect(FACEBOOK_PERMISSIONS);

			if (authenticator != null)
			{
				mToggleFacebookCallback = callback;

				// Logout needs both !signIn and a logged-in Facebook authenticator. Any signIn
				// request goes to Login, even when Facebook is already logged in.
				if (AuthenticatorLoggedIn(authenticatorId) && !signIn)
				{
					authenticator.Logout(new NimbleBridge_Authenticator.Callback(FacebookLogoutCallback));
				}
				else if (signIn)
				{
					authenticator.Login(login1, new NimbleBridge_Authenticator.Callback(FacebookLoginCallback));
				}
				else
				{
					// We're not signed in because Facebook is disabled, and we're trying to disable it a second time. Weird, but OK, whatever.
					mToggleFacebookInProgress = false;
					if (mToggleFacebookCallback != null)
					{
						// The field is cleared before the callback runs, so the callback can start
						// a new toggle without having its own newly stored callback wiped.
						System.Action<bool> toggleCallback = mToggleFacebookCallback;
						mToggleFacebookCallback = null;
						toggleCallback(false);
					}
				}
			}
			else
			{
				mToggleFacebookInProgress = false;
				if (mToggleFacebookCallback != null)
				{
					System.Action<bool> toggleCallback = mToggleFacebookCallback;
					mToggleFacebookCallback = null;
					toggleCallback(false);
				}
			}
		}
	}

	/// <summary>
	/// Answer to the toggle's Login. The callback receives true when login succeeded and false when
	/// it failed, and a failure also resets the persisted enabled flag to 0.
	/// </summary>
	public void FacebookLoginCallback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error)
	{
		if (mUiNavigator == null)
		{
			mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
		}

		// True if Facebook Login succeeded!
		bool facebookDisabled = false;

		if (error.IsNull())
		{
			mLoggedInFacebook = true;
			facebookDisabled = true;
		}
		else
		{
			// Facebook login failed, so keep it disabled
			PlayerPrefs.SetInt("FacebookEnabled", 0);
		}

		mToggleFacebookInProgress = false;
		if (mToggleFacebookCallback != null)
		{
			System.Action<bool> toggleCallback = mToggleFacebookCallback;
			mToggleFacebookCallback = null;
			toggleCallback(facebookDisabled);
		}
	}

	/// <summary>
	/// Answer to the toggle's Logout. The callback receives false when logout succeeded, and the
	/// enabled flag is then cleared. It receives true when logout failed and Facebook is still
	/// considered enabled.
	/// </summary>
	public void FacebookLogoutCallback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error)
	{
		if (mUiNavigator == null)
		{
			mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
		}

		bool facebookDisabled = true;

		if (error.IsNull())
		{
			PlayerPrefs.SetInt("FacebookEnabled", 0);
			facebookDisabled = false;
		}

		mToggleFacebookInProgress = false;
		if (mToggleFacebookCallback != null)
		{
			System.Action<bool> toggleCallback = mToggleFacebookCallback;
			mToggleFacebookCallback = null;
			toggleCallback(facebookDisabled);
		}
	}

	/// <summary>
	/// Registers the login-complete callback and replaces any earlier pending one. If the login
	/// chain has already finished, it fires at once with whatever mAuthCode holds now. Otherwise it
	/// waits for ReqestAuthcodeCallback. mAuthCode is cleared in both cases.
	/// </summary>
	public void NotifyOnLoginComplete(System.Action<string> callback)
	{
		mLoginCompleteCallback = callback;
		if (mPrimaryLoggedIn)
		{
			if (mLoginCompleteCallback != null)
			{
				mLoginCompleteCallback(mAuthCode);
			}
			mLoginCompleteCallback = null;
		}
		mAuthCode = null;
	}

	/// <summary>
	/// Asks the given authenticator, or the primary one when no id is passed, for a server auth
	/// code. The answer reaches ReqestAuthcodeCallback, which also marks login complete and fires
	/// any pending login-complete callback along with this one.
	/// </summary>
	public void RequestServerAuthCode(System.Action<string> callback, string authenticatorId = null)
	{
		if (string.IsNullOrEmpty(authenticatorId))
		{
			authenticatorId = PrimaryAuthenticator;
		}

		string serverType = SERVER_CLIENT_ID_IOS;

		if (Application.platform == RuntimePlatform.Android)
		{
			serverType = SERVER_CLIENT_ID_ANDROID;
		}

		string scope = string.Empty;

		NimbleBridge_Authenticator authenticator = NimbleBridge_Identity.GetComponent().GetAuthenticatorById(authenticatorId);
		authenticator.RequestServerAuthCode(serverType, scope, new NimbleBridge_Authenticator.ServerAuthCodeCallback(ReqestAuthcodeCallback));
		mRequestServerAuthCodeCallback = callback;
	}

	/// <summary>
	/// True when Facebook is primary but its session is not open, or when RefreshFacebookLogin has
	/// set the refresh flag in prefs.
	/// </summary>
	public bool FacebookLoginNeedsRefresh()
	{
		if (PrimaryAuthenticator == "facebook")
		{
			return !NimbleBridge_Facebook.GetComponent().HasOpenSession();
		}

		if (PlayerPrefs.GetInt("FacebookRefreshInProgress") == 1)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Flags a refresh in prefs, logs Facebook out through ToggleFacebookLogin, and then prompts
	/// the player from RefreshFacebookLoginCallback. If a toggle is already running, the call is
	/// dropped and no prompt appears.
	/// </summary>
	public void RefreshFacebookLogin()
	{
		PlayerPrefs.SetInt("FacebookRefreshInProgress", 1);

		ToggleFacebookLogin(false, new System.Action<bool>(RefreshFacebookLoginCallback));
	}

	/// <summary>
	/// The toggle result is ignored. It opens the settings HUD when nothing else is on screen, then
	/// shows the expired-session popup, whose accept button runs OnFacebookExpiredRefresh.
	/// </summary>
	public void RefreshFacebookLoginCallback(bool success)
	{
		if (mUiNavigator == null)
		{
			mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
		}

		if (mUiNavigator != null)
		{
			if (!mUiNavigator.AreScreensOrPopupsOpen())
			{
				mUiNavigator.ShowSettingsHud();
			}
			mUiNavigator.ShowPopupGeneric(LocalizationUtil.LocPrint("TXT_FACEBOOK_EXPIRED", new string[0]), LocalizationUtil.LocPrint("TXT_FACEBOOK_EXPIRED_TEXT", new string[0]), false, false, new GenericPopup.GenericPopupOption[]{
					new GenericPopup.GenericPopupOption(Localization.Get("TXT_ACCEPT"), OnFacebookExpiredRefresh)
				});
		}
	}

	/// <summary>
	/// Accept handler for the expired-session popup. It finds the settings screen content and
	/// confirms Facebook sign-in on it with option 0. The int argument is not used.
	/// </summary>
	public void OnFacebookExpiredRefresh(int number)
	{
		if (mUiNavigator != null)
		{
			UiSettingsScreen settingsScreen = mUiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SETTINGS).GetComponent<UiSettingsScreen>();
			if (settingsScreen)
			{
				settingsScreen.OnFacebookSignInConfirmed(0);
			}
		}
	}

	/// <summary>
	/// Like RequestServerAuthCode, but hands the answer straight to the caller's delegate and
	/// bypasses the pending callbacks and mAuthCode. With no primary authenticator (the string 0),
	/// the delegate runs immediately with a null authenticator, code and error.
	/// </summary>
	public void RequestServerAuthCodeDirect(NimbleBridge_Authenticator.ServerAuthCodeCallback callback)
	{
		string serverType = SERVER_CLIENT_ID_IOS;

		if (Application.platform == RuntimePlatform.Android)
		{
			serverType = SERVER_CLIENT_ID_ANDROID;
		}

		string scope = string.Empty;

		if (PrimaryAuthenticator != "0")
		{
			NimbleBridge_Authenticator authenticator = NimbleBridge_Identity.GetComponent().GetAuthenticatorById(PrimaryAuthenticator);
			authenticator.RequestServerAuthCode(serverType, scope, callback);
		}
		else
		{
			callback(null, null, serverType, scope, null);
		}
	}

	/// <summary>
	/// Refreshes personas on the primary authenticator and reports success as a bool. The new
	/// callback replaces any earlier pending one.
	/// </summary>
	public void RefreshPrimaryPersonas(System.Action<bool> callback)
	{
		mPrimaryPersonaRefreshed = false;
		NimbleBridge_Authenticator authenticator = NimbleBridge_Identity.GetComponent().GetAuthenticatorById(PrimaryAuthenticator);
		authenticator.RefreshPersonas(new NimbleBridge_Authenticator.Callback(RefreshPrimaryPersonasCallback));
		mRefreshPrimaryPersonasCallback = callback;
	}

	public void RefreshPrimaryPersonasCallback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error)
	{
		bool success = false;
		if (error.IsNull())
		{
			success = true;
		}

		if (mRefreshPrimaryPersonasCallback != null)
		{
			mRefreshPrimaryPersonasCallback(success);
		}
		mRefreshPrimaryPersonasCallback = null;
	}

	/// <summary>
	/// When Facebook is not logged in or has no authenticator, the callback runs at once with an
	/// UNKNOWN error, and fb may be null in that call.
	/// </summary>
	public void RefreshFacebookUserInfo(NimbleBridge_Authenticator.Callback callback)
	{
		NimbleBridge_Authenticator fb = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook");
		if (mLoggedInFacebook && fb != null)
		{
		}
		else
		{
			callback(fb, new NimbleBridge_Error(NimbleBridge_Error.Code.UNKNOWN, "RefreshFacebookUserInfo: Facebook Authenticator Not Found"));
		}
	}

	/// <summary>
	/// The Windows and macOS editors and Windows players always report the network as OK. Other
	/// platforms ask the network component for STATUS_OK.
	/// </summary>
	public bool IsNetworkOk()
	{
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsPlayer)
		{
			return true;
		}

		return NimbleBridge_Network.GetComponent().GetNetworkStatus() == NimbleBridge_Network.NimbleBridge_Network_Status.STATUS_OK;
	}

	/// <summary>
	/// Logs in again with the anonymous authenticator unless the FacebookWasEnabled pref is 1, in
	/// which case Facebook is used with the standard permissions. This reads the FacebookWasEnabled
	/// key, not FacebookEnabled. The result goes to ForceLoginCallback, which takes no action.
	/// </summary>
	public void ForceLoginReattempt()
	{
		NimbleBridge_Authenticator anon = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("anonymous");
		NimbleBridge_Authenticator fb = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook");

		bool facebookEnabled = PlayerPrefs.GetInt("FacebookWasEnabled") == 1;

		if (!facebookEnabled)
		{
			NimbleBridge_LoginParams login1 = new NimbleBridge_LoginParams();
			anon.Login(login1, new NimbleBridge_Authenticator.Callback(ForceLoginCallback));
		}
		else
		{
			NimbleBridge_LoginParamsFacebookConnect login1 = new NimbleBridge_LoginParamsFacebookConnect(FACEBOOK_PERMISSIONS);
			fb.Login(login1, new NimbleBridge_Authenticator.Callback(ForceLoginCallback));
		}
	}

	public void ForceLoginCallback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error)
	{
	}

	/// <summary>
	/// True if either local login flag is set. It does not query the identity layer.
	/// </summary>
	public bool LoggedIn
	{
		get
		{
			return mLoggedInFacebook || mLoggedInAnonymously;
		}
	}

	public bool LoggedInFacebook
	{
		get
		{
			return mLoggedInFacebook;
		}
		set
		{
			mLoggedInFacebook = value;
		}
	}

	/// <summary>
	/// Facebook takes precedence over anonymous. The string 0 means neither authenticator is both
	/// flagged as logged in and present.
	/// </summary>
	public string PrimaryPid
	{
		get
		{
			NimbleBridge_Authenticator fb = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook");
			NimbleBridge_Authenticator anon = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("anonymous");

			if (mLoggedInFacebook && fb != null)
			{
				return fb.GetPidInfo().GetPid();
			}
			else if (mLoggedInAnonymously && anon != null)
			{
				return anon.GetPidInfo().GetPid();
			}
			else
			{
				return "0";
			}
		}
	}

	public string FacebookUserId
	{
		get
		{
			NimbleBridge_Authenticator fb = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook");
			if (mLoggedInFacebook && fb != null)
			{
				return fb.GetUserInfo().GetUserId();
			}
			else
			{
				return "0";
			}
		}
	}

	/// <summary>
	/// Uses the same precedence as PrimaryPid and returns the id of the last persona in the list.
	/// An empty persona list gives null rather than 0.
	/// </summary>
	public string PrimaryPersonaId
	{
		get
		{
			NimbleBridge_Authenticator fb = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook");
			NimbleBridge_Authenticator anon = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("anonymous");

			NimbleBridge_Authenticator auth = null;

			if (mLoggedInFacebook && fb != null)
			{
				auth = fb;
			}
			else if (mLoggedInAnonymously && anon != null)
			{
				auth = anon;
			}
			else
			{
				return "0";
			}

			NimbleBridge_Persona[] personas = auth.GetPersonas();

			string returnValue = null;
			foreach (NimbleBridge_Persona p in personas)
			{
				returnValue = p.GetPersonaId().ToString();
			}

			return returnValue;
		}
	}

	/// <summary>
	/// Same precedence as PrimaryPid. RequestServerAuthCodeDirect compares the result against the
	/// string 0 to detect that there is no primary authenticator.
	/// </summary>
	public string PrimaryAuthenticator
	{
		get
		{
			NimbleBridge_Authenticator fb = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook");
			NimbleBridge_Authenticator anon = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("anonymous");

			if (mLoggedInFacebook && fb != null)
			{
				return "facebook";
			}
			else if (mLoggedInAnonymously && anon != null)
			{
				return "anonymous";
			}
			else
			{
				return "0";
			}
		}
	}

	/// <summary>
	/// Returns an empty string until the environment reports its data as available. The two
	/// properties below follow the same rule.
	/// </summary>
	public string SynergyId
	{
		get
		{
			NimbleBridge_SynergyEnvironment synergyEnvironment = NimbleBridge_SynergyEnvironment.GetComponent();
			if (synergyEnvironment.IsDataAvailable())
			{
				return synergyEnvironment.GetSynergyId();
			}
			return string.Empty;
		}
	}

	public string HWID
	{
		get
		{
			NimbleBridge_SynergyEnvironment synergyEnvironment = NimbleBridge_SynergyEnvironment.GetComponent();
			if (synergyEnvironment.IsDataAvailable())
			{
				return synergyEnvironment.GetEAHardwareId();
			}
			return string.Empty;
		}
	}

	public string EADeviceId
	{
		get
		{
			NimbleBridge_SynergyEnvironment synergyEnvironment = NimbleBridge_SynergyEnvironment.GetComponent();
			if (synergyEnvironment.IsDataAvailable())
			{
				return synergyEnvironment.GetEADeviceId();
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Android and iPhone players map to their own names. Every other platform, the editors
	/// included, reports pc.
	/// </summary>
	public string PlatformString
	{
		get
		{
			string platform = "pc";

			if (Application.platform == RuntimePlatform.Android)
			{
				platform = "android";
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				platform = "ios";
			}

			return platform;
		}
	}

	/// <summary>
	/// Read from the FacebookInProgress pref, so the flag persists across sessions. HandleLogin
	/// uses it to treat Facebook as enabled and to skip the persona refresh.
	/// </summary>
	public bool FacebookAuthInProgress
	{
		get
		{
			return PlayerPrefs.GetInt("FacebookInProgress") == 1;
		}
	}
}
