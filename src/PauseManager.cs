/*
 * Reacts to the app losing and regaining the foreground. On pause it records the UTC time, closes
 * ZalrizoOffersManager and ZalrizoTermsManager sessions, raises ApplicationPaused, flushes queued
 * server requests and pauses audio. On resume it resumes audio, abandons transmitted requests and
 * then either reloads the login scene after 60 seconds or more away, or fetches an auth code and
 * posts /session/resume. Several steps are skipped while the login conductor, the purchase manager
 * or the game services manager report a flow in progress. Quitting is treated as a final pause,
 * followed by a flush and telemetry shutdown.
 */
using Telemetry;
using UnityEngine;
using System;
using System.Collections.Generic;

public class PauseManager : MonoBehaviour
{
    /// <summary>
    /// Holds DateTime's default value until the first pause, so a resume with no recorded pause
    /// counts as a very long absence.
    /// </summary>
    private DateTime mPausedDateTime;
    private TimeSpan PAUSEMANAGER_RESET_TIMEOUT = new TimeSpan(0, 0, 60); //60 seconds

    public delegate void ApplicationPausedEventHandler(PauseManager sender, bool pauseStatus);

    public event ApplicationPausedEventHandler ApplicationPaused;

    /// <summary>
    /// Raises ApplicationPaused; the null check skips the call when there are no subscribers.
    /// </summary>
    public virtual void OnApplicationPaused(bool pauseStatus)
    {
        if (ApplicationPaused != null)
        {
            ApplicationPaused(this, pauseStatus);
        }
    }

    // Use this for initialization
    void Start()
    {
        if (DebugMenu.Instance != null)
        {
            // Registered only when a DebugMenu exists at Start.
            DebugMenu.Instance.RegisterDebugMenuItem("PauseMan", "Force pause/resume", DEBUG_ForceApplicationPauseResume, true);
        }

        mPausedDateTime = new DateTime();
    }

    void OnApplicationQuit()
    {        
        // Subscribers see quit as a pause, then pending requests are flushed before telemetry is
        // terminated.
        OnApplicationPaused(true);
        ServerRequestManager.Instance.SafeFlush();
        TelemetryManager<SundownTelemetryManager>.Instance.Terminate();
    }

    void DEBUG_ForceApplicationPauseResume(DebugMenuButtonInfo buttonInfo)
    {
        // Back-to-back pause and resume make the measured absence near zero, so the resume path
        // re-authenticates instead of reloading login.
        OnApplicationPause(true);
        OnApplicationPause(false);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {        
            // Recorded before any guard, so the resume timer measures from the latest pause.
            mPausedDateTime = DateTime.UtcNow;
            // Sessions stay open while GameServicesManager reports sign-in in progress; the resume
            // branch below likewise skips renewal in that state.
            if(!TorviVia.GameServicesManager<TorviVia.SundownGameServicesManager>.Instance.AuthenticationInProgress)
            {
                TorviVia.ZalrizoOffersManager.Instance().CloseSession();
                TorviVia.ZalrizoTermsManager.Instance().CloseSession();
            }
        }

        OnApplicationPaused(pauseStatus);

        // don't perform these additional operations if the call originates from Nimble auth or FP
        if (ServerRequestManager.Instance != null
            && !SundownNimbleLoginConductor.Instance.FacebookAuthInProgress
            && !SundownNimbleMTXManager.Instance.FirstPartyPurchaseInProgress)
        {
            // Pause flushes queued requests; resume abandons requests that were already
            // transmitted.
            if (pauseStatus)
            {
                ServerRequestManager.Instance.SafeFlush();
            }
            else
            {
                ServerRequestManager.Instance.AbandonTransmittedRequests();
            }
        }

        // trigger event: Pause / Resume all audio
        SundownAudioManager audioManager = SundownAudioManager.Instance;
        // Audio pause and resume run regardless of the auth and purchase guards above.
        if (null != audioManager)
        {
            if (pauseStatus)
            {
                audioManager.PauseAll();
            }
            else
            {
                audioManager.ResumeAll();
            }
        }

        // don't perform session renewal if game has resumed from Facebook login
        if (!pauseStatus
            && !SundownNimbleLoginConductor.Instance.FacebookAuthInProgress
            && !SundownNimbleMTXManager.Instance.FirstPartyPurchaseInProgress
            && !TorviVia.GameServicesManager<TorviVia.SundownGameServicesManager>.Instance.AuthenticationInProgress)
        {
            // Time away since the last recorded pause; e.g. a pause 65 s ago gives 65 s, which
            // meets the 60 s limit.
            TimeSpan timeout = DateTime.UtcNow - mPausedDateTime;

            // pause pop up exist, don't take user back to start scene
            bool sceneTransitionDisabled = false;
            // Found by GameObject name; if that AsyncLoader is held with AdvanceToNextSceneEnabled
            // false, the login reload is suppressed and the flag restored so its Update can
            // release the ui scene.
            GameObject asyncLoaderObject = GameObject.Find("AsyncLoader");
            if(null != asyncLoaderObject)
            {
                AsyncLoader asyncLoader = asyncLoaderObject.GetComponent<AsyncLoader>();
                if(null != asyncLoader && false == asyncLoader.AdvanceToNextSceneEnabled)
                {
                    sceneTransitionDisabled = true;

                    // re-enabling here to continue game
                    asyncLoader.AdvanceToNextSceneEnabled = true;
                }
            }
            
            // The UI Root is deactivated before Destroy so it stops at once, since Destroy
            // completes at frame end.
            if (!sceneTransitionDisabled && timeout >= PAUSEMANAGER_RESET_TIMEOUT)
            {
                // Closes UIRoot
                GameObject uiRoot = GameObject.Find("UI Root");
                if (uiRoot != null)
                {
                    uiRoot.SetActive(false);
                    Destroy(uiRoot);
                }                

                // bypass login; disable tap to start
                PlayerPrefs.SetInt("DisableTapToStart", 1);
                // DisableTapToStart is written before the scene load so the login scene can read
                // it.
                Application.LoadLevel("login");
            }
            else
            {
                // resume
                SundownNimbleLoginConductor.Instance.RequestServerAuthCodeDirect(ResumeSession_RequestAuthCodeCallback);
                // Reopens the terms session closed on pause; the auth code requested just above
                // arrives later in ResumeSession_RequestAuthCodeCallback.
                TorviVia.ZalrizoTermsManager.Instance().InitializeSession();

                if (sceneTransitionDisabled)
                {
                    // Set only when a held AsyncLoader was released on this resume.
                    PlayerPrefs.SetInt("DelayedReboot", 1);
                }
            }
        }
    }

    /// <summary>
    /// Builds the token used off mobile; e.g. account 42 and passkey abc give token "42.abc" with
    /// type Passcode.
    /// </summary>
    private Dictionary<string, object> createPasscodeToken(string accountId, string passkey)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("type", "Passcode");
        // the passcode is stored as a combination of the account id & the passkey
        payload.Add("token", String.Format("{0}.{1}", accountId, passkey));
        return payload;
    }

    /// <summary>
    /// Wraps the server auth code as the token used on Android and iOS.
    /// </summary>
    private Dictionary<string, object> createAuthCodeToken(string authcode)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("type", "Nucleus");
        payload.Add("token", authcode);
        return payload;
    }

    void ResumeSession_RequestAuthCodeCallback(NimbleBridge_Authenticator authenticator, string code, string serverId, string scope, NimbleBridge_Error error)
    {        
        // Only the code is forwarded, paired with the account id and passkey stored in
        // SundownEncryptedPlayerPrefs; the other callback arguments are not consulted.
        ResumeSession(SundownEncryptedPlayerPrefs.GetAccountId(), SundownEncryptedPlayerPrefs.GetPassKey(), code);
    }    

    void ResumeSession(string accountId, string passkey, string authCode)
    {
        Dictionary<string, object> token = createAuthCodeToken(authCode);
        // Android and iOS keep the auth-code token; every other platform reports "pc" and swaps in
        // the passcode token.
        String devicePlatform = "pc";
        if (Application.platform == RuntimePlatform.Android)
        {
            devicePlatform = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            devicePlatform = "ios";
        }
        else
        {
            token = createPasscodeToken(accountId, passkey);
        }

        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("accountId", accountId.ToString());
        payload.Add("passkey", passkey);
        payload.Add("deviceId", SundownNimbleLoginConductor.Instance.EADeviceId);
        payload.Add("platform", devicePlatform);
        payload.Add("token", token);
        payload.Add("sessionTag", ServerRequestManager.Instance.SessionTag);
        ServerRequest request = new ServerRequest(ServerRequest.Method.POST, "/session/resume", payload);
        request.RequestSucceeded += new ServerRequest.RequestSucceededEventHandler(OnResumeSessionSucceeded);
        request.RequestFailed += new ServerRequest.RequestFailedEventHandler(OnResumeSessionFailed);
        // Enqueued rather than sent here; the handlers fire when ServerRequestManager completes
        // the request.
        ServerRequestManager.Instance.Enqueue(request);
        NimbleBridge_Identity.GetComponent().SetAuthenticationConductor(SundownNimbleLoginConductor.Instance);
    }

    private void OnResumeSessionSucceeded(ServerRequest sender, RequestResultEventArgs e)
    {
        // Detaches both handlers so the request keeps no reference back to this manager.
        sender.ClearAllListeners();

        Dictionary<string, object> jsonObject = MiniJSON.Json.Deserialize(e.ResponsePayload) as Dictionary<string, object>;
        // The clock and session id are updated only if all three keys are present; HasValidSession
        // below is set either way.
        if (jsonObject.ContainsKey("accountId")
            && jsonObject.ContainsKey("sessionId")
            && jsonObject.ContainsKey("serverTime"))
        {
            object sessionId = null;
            object accountId = null;
            object serverTime = null;
            jsonObject.TryGetValue("sessionId", out sessionId);
            jsonObject.TryGetValue("accountId", out accountId);
            jsonObject.TryGetValue("serverTime", out serverTime);

            // serverTime is converted through Int64 before ServerClock turns it into a DateTime.
            ServerClock.ServerTimeStamp = ServerClock.ToDateTime(Convert.ToInt64(serverTime));
            SundownEncryptedPlayerPrefs.SetSessionId(sessionId.ToString());
        }
        ServerRequestManager.Instance.HasValidSession = true;
    }

    private void OnResumeSessionFailed(ServerRequest sender, RequestResultEventArgs e)
    {
        sender.ClearAllListeners();

        if (World.Instance != null)
        {
            // The HTTP code and message go to ServerSync; with no World, nothing else happens.
            World.Instance.ServerSync.OnServerError(e.HttpCode, e.ErrorMessage);
        }
    }
}
