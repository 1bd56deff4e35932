/// <summary>
/// Defense variant that hides outright and never rehides.
/// </summary>
public class StrategyHiddenDefenseInvisible : StrategyHiddenDefenseBase {

	public StrategyHiddenDefenseInvisible() : base(false, false) { }
}
