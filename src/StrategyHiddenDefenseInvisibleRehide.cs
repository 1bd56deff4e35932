/// <summary>
/// Defense variant that hides outright and rehides once its bursts are gone.
/// </summary>
public class StrategyHiddenDefenseInvisibleRehide : StrategyHiddenDefenseBase {
	
	public StrategyHiddenDefenseInvisibleRehide() : base(false, true) { }
}
