/// <summary>
/// The game mode of the scripted intro. No code here enters this mode, so only its identity is
/// written; OnActivated, OnDeactivated and IsNightNow stay abstract.
/// </summary>
public abstract class IntroMode : GameModeBase
{
    public override GameModeType GetGameModeType()
    {
        return GameModeType.Intro;
    }

    public override string GetGameModeString()
    {
        return "Intro";
    }
}
