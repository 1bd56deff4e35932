/// <summary>
/// The game mode of the scripted intro. No code here enters this mode: it is only a field's type,
/// so every member stays abstract.
/// </summary>
public abstract class IntroMode : GameModeBase
{
}
