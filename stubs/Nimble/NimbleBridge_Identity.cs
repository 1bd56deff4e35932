// Stand-in for the EA Nimble SDK's bridge (NimbleBridge_*): identity with a local anonymous and Facebook
// account, login/logout resolvers for the game's conductor, Synergy environment, Facebook session, in-app
// messages, log, network status and errors. Replies come, as from the native SDK, on a later frame
// through the bridge object (NimbleBridge_Pump).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using UnityEngine;

/// <summary>The SDK's bridge object: runs the queued replies on the main thread, every frame.</summary>
public class NimbleBridge_Pump : MonoBehaviour
{
    static readonly Queue<Action> sPending = new Queue<Action>();
    static NimbleBridge_Pump sInstance;

    internal static void Post(Action reply)
    {
        sPending.Enqueue(reply);
        if (sInstance == null)
        {
            GameObject go = new GameObject("NimbleBridge");
            DontDestroyOnLoad(go);
            sInstance = go.AddComponent<NimbleBridge_Pump>();
        }
    }

    /// <summary>Runs the replies queued so far (later ones wait for the next call).</summary>
    public static void Run()
    {
        for (int n = sPending.Count; n > 0; n--) sPending.Dequeue()();
    }

    void Update() => Run();
}

public interface NimbleBridge_AuthenticationConductor { }

public enum NimbleBridge_ErrorCodes
{
    UNKNOWN,
    NETWORK_ERROR,
    REQUEST_TIMEOUT,
    MTX_BILLING_NOT_AVAILABLE = 10001,
    MTX_ITEM_ALREADY_OWNED,
    MTX_USER_CANCELLED,
    MTX_NON_CRITICAL_INTERRUPTION,
    MTX_TRANSACTION_PENDING,
    MTX_PLATFORM_ERROR,
    MTX_IOS_DEFERRED_PURCHASE,
}

/// <summary>Replies always carry an error object; "no error" is one whose IsNull() is true.</summary>
public class NimbleBridge_Error
{
    public static class Code
    {
        public const NimbleBridge_ErrorCodes UNKNOWN = NimbleBridge_ErrorCodes.UNKNOWN;
    }

    internal static readonly NimbleBridge_Error None = new NimbleBridge_Error();
    readonly bool mNull;
    readonly NimbleBridge_ErrorCodes mCode;
    readonly string mReason;

    NimbleBridge_Error() { mNull = true; }

    public NimbleBridge_Error(NimbleBridge_ErrorCodes code, string reason)
    {
        mCode = code;
        mReason = reason;
    }

    public bool IsNull() => mNull;
    public NimbleBridge_ErrorCodes GetCode() => mCode;
    public string GetReason() => mReason;
}

public static class NimbleBridge_Log
{
    public static void LOGDS(string source, string message) => Debug.Log("[" + source + "] " + message);
}

public class NimbleBridge_LoginParams { }

public class NimbleBridge_LoginParamsFacebookConnect : NimbleBridge_LoginParams
{
    public readonly string[] Permissions;
    public NimbleBridge_LoginParamsFacebookConnect(string[] permissions) { Permissions = permissions; }
}

public class NimbleBridge_PidInfo
{
    readonly string mPid;
    internal NimbleBridge_PidInfo(string pid) { mPid = pid; }
    public string GetPid() => mPid;
    public string GetCountry() => RegionInfo.CurrentRegion.TwoLetterISORegionName;
}

public class NimbleBridge_UserInfo
{
    readonly string mUserId;
    internal NimbleBridge_UserInfo(string userId) { mUserId = userId; }
    public string GetUserId() => mUserId;
    public string GetUsername() => Environment.UserName;
    public string GetDisplayName() => Environment.UserName;
    public string GetEmail() => string.Empty;
    public string GetDateOfBirth() => string.Empty;
}

public class NimbleBridge_Persona
{
    readonly long mId;
    internal NimbleBridge_Persona(long id) { mId = id; }
    public long GetPersonaId() => mId;
}

/// <summary>One account ("anonymous" or "facebook") of this machine's local identity.</summary>
public class NimbleBridge_Authenticator
{
    public delegate void Callback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error);
    public delegate void ServerAuthCodeCallback(NimbleBridge_Authenticator authenticator, string authCode, string serverClientId, string scope, NimbleBridge_Error error);

    readonly string mId;
    internal bool mLoggedIn;
    static int sCodes;

    internal NimbleBridge_Authenticator(string id) { mId = id; }

    public string GetAuthenticatorId() => mId;
    public NimbleBridge_PidInfo GetPidInfo() => new NimbleBridge_PidInfo(NimbleBridge_SynergyEnvironment.LocalId(mId + "/pid"));
    public NimbleBridge_UserInfo GetUserInfo() => new NimbleBridge_UserInfo(NimbleBridge_SynergyEnvironment.LocalId(mId + "/user"));
    public NimbleBridge_Persona[] GetPersonas() => new[] { new NimbleBridge_Persona(long.Parse(NimbleBridge_SynergyEnvironment.LocalId(mId + "/persona"))) };

    /// <summary>Logs in; the identity's conductor hears of it before the callback runs.</summary>
    public void Login(NimbleBridge_LoginParams loginParams, Callback callback)
    {
        bool wasIn = mLoggedIn;
        mLoggedIn = true;
        NimbleBridge_Pump.Post(() =>
        {
            if (!wasIn) NimbleBridge_Identity.GetComponent().OnLogin(this);
            callback?.Invoke(this, NimbleBridge_Error.None);
        });
    }

    public void Logout(Callback callback)
    {
        bool wasIn = mLoggedIn;
        mLoggedIn = false;
        NimbleBridge_Pump.Post(() =>
        {
            if (wasIn) NimbleBridge_Identity.GetComponent().OnLogout(this);
            callback?.Invoke(this, wasIn ? NimbleBridge_Error.None : NotLoggedIn());
        });
    }

    public void RefreshPersonas(Callback callback) => Reply(callback);
    public void RefreshUserInfo(Callback callback) => Reply(callback);

    /// <summary>Hands out a new one-time code for the game's server.</summary>
    public void RequestServerAuthCode(string serverClientId, string scope, ServerAuthCodeCallback callback)
    {
        string code = mLoggedIn ? GetPidInfo().GetPid() + "." + ++sCodes : null;
        NimbleBridge_Pump.Post(() => callback?.Invoke(this, code, serverClientId, scope, code != null ? NimbleBridge_Error.None : NotLoggedIn()));
    }

    void Reply(Callback callback)
    {
        NimbleBridge_Error error = mLoggedIn ? NimbleBridge_Error.None : NotLoggedIn();
        NimbleBridge_Pump.Post(() => callback?.Invoke(this, error));
    }

    NimbleBridge_Error NotLoggedIn() => new NimbleBridge_Error(NimbleBridge_Error.Code.UNKNOWN, "Authenticator " + mId + " is not logged in");
}

public class NimbleBridge_Identity
{
    static readonly NimbleBridge_Identity sInstance = new NimbleBridge_Identity();
    readonly NimbleBridge_Authenticator[] mAuthenticators = { new NimbleBridge_Authenticator("anonymous"), new NimbleBridge_Authenticator("facebook") };
    NimbleBridge_AuthenticationConductor mConductor;
    /// <summary>The account the conductor made primary (Highlight/Resolve).</summary>
    public string PrimaryAuthenticatorId { get; internal set; }

    public static NimbleBridge_Identity GetComponent() => sInstance;

    public NimbleBridge_Authenticator GetAuthenticatorById(string id) => Array.Find(mAuthenticators, a => a.GetAuthenticatorId() == id);

    public NimbleBridge_Authenticator[] GetLoggedInAuthenticators() => Array.FindAll(mAuthenticators, a => a.mLoggedIn);

    internal string[] LoggedInIds() => Array.ConvertAll(GetLoggedInAuthenticators(), a => a.GetAuthenticatorId());

    /// <summary>The anonymous account logs in by itself once a conductor is set; a new conductor hears of
    /// every account already logged in.</summary>
    public void SetAuthenticationConductor(NimbleBridge_AuthenticationConductor conductor)
    {
        bool changed = conductor != mConductor;
        mConductor = conductor;
        if (!mAuthenticators[0].mLoggedIn) mAuthenticators[0].Login(new NimbleBridge_LoginParams(), null);
        else if (changed) foreach (NimbleBridge_Authenticator a in GetLoggedInAuthenticators()) NimbleBridge_Pump.Post(() => OnLogin(a));
    }

    internal void OnLogin(NimbleBridge_Authenticator a) => Conduct("HandleLogin", new NimbleBridge_GenericLoginResolver(this, a.GetAuthenticatorId()));

    internal void OnLogout(NimbleBridge_Authenticator a)
    {
        if (PrimaryAuthenticatorId == a.GetAuthenticatorId()) PrimaryAuthenticatorId = null;
        Conduct("HandleLogout", new NimbleBridge_GenericLogoutResolver(this, a.GetAuthenticatorId()));
    }

    /// <summary>A generic conductor (the game declares its interface) takes the resolver in HandleLogin/HandleLogout.</summary>
    void Conduct(string handler, object resolver) =>
        mConductor?.GetType().GetMethod(handler, new[] { resolver.GetType() })?.Invoke(mConductor, BindingFlags.DoNotWrapExceptions, null, new[] { resolver }, null);
}

public class NimbleBridge_GenericLoginResolver
{
    readonly NimbleBridge_Identity mIdentity;
    readonly string mId;
    internal NimbleBridge_GenericLoginResolver(NimbleBridge_Identity identity, string id) { mIdentity = identity; mId = id; }
    public string[] GetLoggedInAuthenticatorIds() => mIdentity.LoggedInIds();
    public string GetLoggingInAuthenticatorId() => mId;
    /// <summary>Makes the account logging in the primary one.</summary>
    public void Highlight() => mIdentity.PrimaryAuthenticatorId = mId;
    /// <summary>Leaves the account logged in but not primary.</summary>
    public void Ignore() { }
}

public class NimbleBridge_GenericLogoutResolver
{
    readonly NimbleBridge_Identity mIdentity;
    readonly string mId;
    internal NimbleBridge_GenericLogoutResolver(NimbleBridge_Identity identity, string id) { mIdentity = identity; mId = id; }
    public string GetLoggingOutAuthenticatorId() => mId;
    public string[] GetStillLoggedInAuthenticatorIds() => mIdentity.LoggedInIds();
    /// <summary>Makes the given account the primary one.</summary>
    public void Resolve(string authenticatorId) => mIdentity.PrimaryAuthenticatorId = authenticatorId;
}

public class NimbleBridge_MigrationLoginResolver { }
public class NimbleBridge_PendingMigrationResolver { }
public class NimbleBridge_User { }
public class NimbleBridge_NetworkConnectionHandle { }

/// <summary>This machine's ids, stable from run to run.</summary>
public class NimbleBridge_SynergyEnvironment
{
    static readonly NimbleBridge_SynergyEnvironment sInstance = new NimbleBridge_SynergyEnvironment();
    public static NimbleBridge_SynergyEnvironment GetComponent() => sInstance;
    public bool IsDataAvailable() => true;
    public string GetSynergyId() => LocalId("synergy");
    public string GetEAHardwareId() => LocalId("hardware");
    public string GetEADeviceId() => LocalId("device");

    /// <summary>A 12-digit id from the machine name and the salt (FNV-1a).</summary>
    internal static string LocalId(string salt)
    {
        ulong h = 14695981039346656037UL;
        foreach (char c in Environment.MachineName + "/" + salt) { h ^= c; h *= 1099511628211UL; }
        return (h % 1000000000000UL).ToString(CultureInfo.InvariantCulture);
    }
}

public class NimbleBridge_Facebook
{
    static readonly NimbleBridge_Facebook sInstance = new NimbleBridge_Facebook();
    public static NimbleBridge_Facebook GetComponent() => sInstance;
    public bool HasOpenSession() => NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook").mLoggedIn;
}

/// <summary>No in-app messages are waiting, so nothing shows.</summary>
public class NimbleBridge_InAppMessage
{
    static readonly NimbleBridge_InAppMessage sInstance = new NimbleBridge_InAppMessage();
    public static NimbleBridge_InAppMessage GetComponent() => sInstance;
    public void ShowInAppMessage() { }
}

public class NimbleBridge_Network
{
    public enum NimbleBridge_Network_Status { STATUS_NONE, STATUS_OK }
    static readonly NimbleBridge_Network sInstance = new NimbleBridge_Network();
    public static NimbleBridge_Network GetComponent() => sInstance;
    /// <summary>This machine's state: OK while a network interface other than loopback is up.</summary>
    public NimbleBridge_Network_Status GetNetworkStatus() =>
        NetworkInterface.GetIsNetworkAvailable() ? NimbleBridge_Network_Status.STATUS_OK : NimbleBridge_Network_Status.STATUS_NONE;
}
