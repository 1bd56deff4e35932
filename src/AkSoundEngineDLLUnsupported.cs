/*
 * Plain enum and struct definitions for sound-engine settings, callbacks, curves and metering,
 * with no logic of their own; UnityEngine is imported only for the GameObject field in
 * AkEventCallbackMsg.
 */
using UnityEngine;

public enum AudioRTPCList : int
{
  DEVICEQUALITYSETTING = 0,
  OBJECTPAN = 1,
  OPTIONS_MUSIC_VOLUME = 2,
  OPTIONS_SFX_VOLUME = 3,
  SS_AIR_FEAR = 4,
  SS_AIR_FREEFALL = 5,
  SS_AIR_FURY = 6,
  SS_AIR_MONTH = 7,
  SS_AIR_PRESENCE = 8,
  SS_AIR_RPM = 9,
  SS_AIR_SIZE = 10, // 0x0000000A
  SS_AIR_STORM = 11, // 0x0000000B
  SS_AIR_TIMEOFDAY = 12, // 0x0000000C
  SS_AIR_TURBULENCE = 13, // 0x0000000D
}
/// <summary>
/// These are bit values, not a sequence: AK_CallbackBits is the low 20 bits (0xFFFFF), so it covers
/// AK_SpeakerVolumeMatrix and AK_MusicSyncAll, while the AK_Enable values start at bit 20, just
/// outside it.
/// </summary>
public enum AkUnsupportedCallbackType : int
{
  AK_SpeakerVolumeMatrix = 16, // 0x00000010
  AK_MusicSyncAll = 32512, // 0x00007F00
  AK_CallbackBits = 1048575, // 0x000FFFFF
  AK_EnableGetSourcePlayPosition = 1048576, // 0x00100000
  AK_EnableGetMusicPlayPosition = 2097152, // 0x00200000
  AK_EnableGetSourceStreamBuffering = 4194304, // 0x00400000
  AK_Monitoring = 536870912, // 0x20000000
  AK_Bank = 1073741824, // 0x40000000
  /// <summary>
  /// 0x22000000 is 0x20000000 plus 0x02000000, so it contains the AK_Monitoring bit, and a mask
  /// test for AK_Monitoring is also true for this value.
  /// </summary>
  AK_AudioInterruption = 570425344, // 0x22000000
}
public enum AkAudioAPI
{
  AkAPI_Default = 1,
  AkAPI_Dummy = 4,
}
public enum AkCurveInterpolation
{
  AkCurveInterpolation_Log3 = 0,
  AkCurveInterpolation_Sine = 1,
  AkCurveInterpolation_Log1 = 2,
  AkCurveInterpolation_InvSCurve = 3,
  AkCurveInterpolation_Linear = 4,
  AkCurveInterpolation_SCurve = 5,
  AkCurveInterpolation_Exp1 = 6,
  AkCurveInterpolation_SineRecip = 7,
  AkCurveInterpolation_Exp3 = 8,
  /// <summary>
  /// Shares value 8 with Exp3, so it is an alias and not a separate curve; converting 8 to a name
  /// may yield either, and Constant at 9 lies past it.
  /// </summary>
  AkCurveInterpolation_LastFadeCurve = 8,
  AkCurveInterpolation_Constant = 9,
}
/// <summary>
/// The sender is a GameObject but info is typed as object, so a receiver must cast info to the type
/// it expects.
/// </summary>
public struct AkEventCallbackMsg
{
  public AkCallbackType type;
  public GameObject sender;
  public object info;
}
public enum AkGroupType
{
  AkGroupType_Switch = 0,
  AkGroupType_State = 1,
}
public enum AkMemPoolAttributes
{
  AkNoAlloc = 0,
  AkMalloc = 1,
  /// <summary>
  /// Each mask equals the single value it masks, 1 for allocation and 8 for block management, so
  /// and-ing with a mask isolates that field.
  /// </summary>
  AkAllocMask = 1,
  AkFixedSizeBlocksMode = 8,
  AkBlockMgmtMask = 8,
}
public enum AkMeteringFlags
{
  AK_NoMetering = 0,
  AK_EnableBusMeter_Peak = 1,
  AK_EnableBusMeter_TruePeak = 2,
  AK_EnableBusMeter_RMS = 4,
  /// <summary>
  /// Each metering flag is its own bit (1, 2, 4, 16), so flags combine with or; 8 has no name.
  /// </summary>
  AK_EnableBusMeter_KPower = 16, // 0x00000010
}
public enum AkNodeType
{
  AkNodeType_Default = 0,
  AkNodeType_Bus = 1,
}
public enum AkBankContent : int
{
  AkBankContent_StructureOnly = 0,
  AkBankContent_All = 1,
}
public enum AkActionOnEventType
{
  AkActionOnEventType_Stop = 0,
  AkActionOnEventType_Pause = 1,
  AkActionOnEventType_Resume = 2,
  AkActionOnEventType_Break = 3,
  AkActionOnEventType_ReleaseEnvelope = 4,
}
public enum AkPositionSourceType
{
  AkUserDef = 0,
  AkGameDef = 1,
}
/// <summary>
/// Numbering starts at 1, so default(AkBusType), which is 0, matches no named member; AkAudioAPI
/// and ErrorLevel also have no member at 0.
/// </summary>
public enum AkBusType
{
  AkBusType_Master = 1,
  AkBusType_Primary = 2,
}
public enum PreparationType
{
  Preparation_Load = 0,
  Preparation_Unload = 1,
}
public enum AkChannelOrdering
{
  ChannelOrdering_Standard = 0,
  ChannelOrdering_RunTime = 1,
}
public enum AkAudioOutputType
{
  AkOutput_Dummy = 4,
  AkOutput_MergeToMain = 8,
  AkOutput_Main = 16, // 0x00000010
  AkOutput_NumOutputs = 32, // 0x00000020
}
public enum AkChannelConfigType
{
  AK_ChannelConfigType_Anonymous = 0,
  AK_ChannelConfigType_Standard = 1,
  AK_ChannelConfigType_Ambisonic = 2,
}
public enum AkPanningRule
{
  AkPanningRule_Speakers = 0,
  AkPanningRule_Headphones = 1,
}
public enum AkPannerType
{
  Ak2D = 0,
  Ak3D = 1,
}
public enum MultiPositionType
{
  MultiPositionType_SingleSource = 0,
  MultiPositionType_MultiSources = 1,
  MultiPositionType_MultiDirections = 2,
}
public enum DynamicSequenceType : int
{
  DynamicSequenceType_SampleAccurate = 0,
  DynamicSequenceType_NormalTransition = 1,
}
public enum ErrorLevel
{
  ErrorLevel_Message = 1,
  ErrorLevel_Error = 2,
  /// <summary>
  /// All is 3, the bitwise or of Message (1) and Error (2).
  /// </summary>
  ErrorLevel_All = 3,
}
public enum RTPCValue_type : int
{
  RTPCValue_Default = 0,
  RTPCValue_Global = 1,
  RTPCValue_GameObject = 2,
  RTPCValue_Unavailable = 3,
}
public enum ChangeType
{
  Addition,
  Deletion,
  Modification,
  Unknown,
}
