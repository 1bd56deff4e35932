/// <summary>
/// Game mode identifiers used to request transitions; Max is listed last.
/// </summary>
public enum GameModeType
{
    Unknown,
    Build,
    MissionReplay,
    Editor,
    Intro,
    Raid,
    RaidReplay,
    RaidTutorialIntro,
    RaidTutorialMain,
    Testbed,
    PvP,
    BattlePit,
    Max
}

public class GameModeTypeUtils : EnumUtils<GameModeType>
{
}
