/// <summary>
/// While focused, plays its scale tween back and forth; unfocusing only switches the tween to play
/// once, without stopping or rewinding it.
/// </summary>
public class UiFocusableMeter : UiFocusable
{
    public TweenScale ScaleTween;

    public UiFocusableMeter()
    {
    }

    public override void Focus()
    {
        base.Focus();
        ScaleTween.style = UITweener.Style.PingPong;
        ScaleTween.ResetToBeginning();
        ScaleTween.PlayForward();
    }

    public override void Unfocus()
    {
        base.Unfocus();
        ScaleTween.style = UITweener.Style.Once;
    }
}
