/// <summary>
/// The game mode of the level editor. No code here enters this mode: it is only a field's type,
/// so every member stays abstract.
/// </summary>
public abstract class EditorMode : GameModeBase
{
}
