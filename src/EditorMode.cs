/// <summary>
/// The game mode of the level editor. No code here enters this mode, so only its identity is
/// written; OnActivated, OnDeactivated and IsNightNow stay abstract.
/// </summary>
public abstract class EditorMode : GameModeBase
{
    public override GameModeType GetGameModeType()
    {
        return GameModeType.Editor;
    }

    public override string GetGameModeString()
    {
        return "Editor";
    }
}
