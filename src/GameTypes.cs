#if false // duplicate of GameModeType.cs, the copy the code builds
public enum GameModeType
{
  Build,
  Defend,
  MissionReplay,
  Intro,
  Raid,
  RaidTutorialIntro,
  RaidTutorialMain,
  RaidReplay,
  Testbed,
  Editor,
}
#endif
public enum RaidState
{
  State_Loading,
  State_Browsing,
  State_InitializingGameplay,
  State_Raiding,
  State_Rescuing,
  State_Summary,
  State_Transitioning,
}
/// <summary>
/// Names overlap with RaidState, but the numbers do not: State_Rescuing is 4 there and 3 here, so a
/// cast between them mixes states.
/// </summary>
public enum ReplayState
{
  State_Loading,
  State_Browsing,
  State_Replay,
  State_Rescuing,
  State_Summary,
  State_Transitioning,
}
