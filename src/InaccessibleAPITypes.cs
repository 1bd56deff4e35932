/*
 * Interfaces, delegates and two small structs for sound, music callbacks, audio-route
 * notifications, server requests, symmetric encryption and NimbleBridge authentication and social
 * callbacks. Nothing here has a body, so implementers supply all behavior. Some values pass from
 * one member to another, such as the bank ID that LoadSoundBank returns through out and that
 * UnloadSoundBank takes back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void MTXTransactionCallback(NimbleBridge_MTXTransaction transaction);
/// <summary>
/// Three conductor interfaces derive from NimbleBridge_AuthenticationConductor and differ in what
/// their login and logout handlers receive: a migration resolver, a generic resolver, or nothing.
/// </summary>
public interface NimbleBridge_AuthenticationDrivenMigrationConductor : NimbleBridge_AuthenticationConductor
{
  void HandleLogin(NimbleBridge_MigrationLoginResolver resolver);
  void HandleLogout();
  void HandlePendingMigration(NimbleBridge_PendingMigrationResolver resolver);
}
internal interface NimbleBridge_Callback
{
  void Callback(IntPtr id);
}
/// <summary>
/// Pairs a length with an IntPtr; the garbage collector does not track memory behind an IntPtr, so
/// whoever fills bytes decides its lifetime.
/// </summary>
internal struct NimbleBridge_Data
{
  public int length;
  public IntPtr bytes;
}
public interface NimbleBridge_GenericAuthenticationConductor : NimbleBridge_AuthenticationConductor
{
  void HandleLogin(NimbleBridge_GenericLoginResolver resolver);
  void HandleLogout(NimbleBridge_GenericLogoutResolver resolver);
}
/// <summary>
/// Stored as a byte; Invalid is 0 and therefore the default value, and Default is an alias for DES
/// (1).
/// </summary>
public enum EncryptionType : byte
{
  Invalid,
  DES,
  Default = DES,
}
public delegate void FacebookCallback(bool success, NimbleBridge_Error error);
public delegate void FacebookFriendsCallback(List<object> friends, NimbleBridge_Error error);
public delegate void NimbleUserSearchCallback(NimbleBridge_User[] users, NimbleBridge_Error error);
public delegate void NimbleFriendInvitationCallback(bool sentSuccessfully, NimbleBridge_Error error);
public delegate void NetworkConnectionCallback(NimbleBridge_NetworkConnectionHandle handle);
public interface NimbleBridge_LogSource
{
  string GetLogSourceTitle();
}
/// <summary>
/// One length serves both keys and values, so both pointers are read with the same count.
/// </summary>
internal struct NimbleBridge_Map
{
  public int length;
  public IntPtr keys;
  public IntPtr values;
}
public interface NimbleBridge_PlainAuthenticationConductor : NimbleBridge_AuthenticationConductor
{
  void HandleLogin();
  void HandleLogout();
}
public delegate void NotificationCallback(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener);
public interface IAudioPluginManager
{
  /// <summary>
  /// The output-change handler is optional and defaults to null, so a caller may register only for
  /// other-app audio changes.
  /// </summary>
  void RegisterForNotifications(OtherAppAudioStateChanged otherAppAudioStateChangedNotification, AudioOutputChanged audioOutputChangedNotification = null);
  bool IsOtherAppAudioPlaying();
  string GetAudioOutputType();
}
public delegate void AudioOutputChanged(string audioOutputType);
public delegate void OtherAppAudioStateChanged(bool isUserBGMPlaying);
public interface IMusicCallback
{
  void Initialize();
  /// <summary>
  /// Every callback defaults to null; bar, beat and grid share PostMusicTempoCallback, whose float
  /// argument matches MusicCallbackBar, MusicCallbackBeat and MusicCallbackGrid.
  /// </summary>
  void SetMusicCallbacks(PostMusicMessageCallback userCueCallback = null, PostMusicTempoCallback barCallback = null, PostMusicTempoCallback beatCallback = null, PostMusicTempoCallback gridCallback = null);
  void PostMusicEvent(string eventMane, GameObject targetObject);
  void MusicCallbackUserCue(string callbackText);
  void MusicCallbackBar(float barDuration);
  void MusicCallbackBeat(float beatDuration);
  void MusicCallbackGrid(float gridDuration);
}
public delegate void PostMusicMessageCallback(string callbackText);
public delegate void PostMusicTempoCallback(float duration);
public interface IServerRequestManager
{
  string ServerEndpoint { get; set; }
  event ServerRequestFailedHandler ServerRequestFailed;
  event EventHandler ServerUnreachable;
  event EventHandler NetworkRestored;
  void Enqueue(ServerRequest request);
  void Retry(ServerRequest request);
  void CancelAllPendingRequests();
  void Flush();
  void AbandonTransmittedRequests();
  void OnUpdate(float aDt);
}
public interface ISoundEngine
{
  void Initialize();
  void RegisterGameObject(GameObject obj);
  void PostEvent(string eventName, GameObject targetObject = null);
  void SetRTPCValue(string key, float value, GameObject targetObject = null);
  void SetState(string key, string value);
  void SetSwitch(string key, string value, GameObject targetObject = null);
  void EngineSuspend();
  void EngineResume();
  void LoadSoundBank(string bankNames, out uint bankID);
  void UnloadSoundBank(uint bankID);
  void Mute(bool muteState);
}
public interface ISymmetricCipher
{
  /// <summary>
  /// The Encrypt overloads differ only in the out type, so the declared type of the caller's
  /// variable selects raw bytes or base64 text; Decrypt reports success through its bool.
  /// </summary>
  void Encrypt(string plainText, out byte[] encryptedData);
  void Encrypt(string plainText, out string base64EncryptedData);
  bool Decrypt(byte[] encryptedData, out string plainText);
  bool Decrypt(string base64EncryptedData, out string plainText);
}
