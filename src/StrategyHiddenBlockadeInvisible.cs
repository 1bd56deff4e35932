/// <summary>
/// Blockade variant that always hides the entity outright on Enter.
/// </summary>
public class StrategyHiddenBlockadeInvisible : StrategyHiddenBlockadeBase {

	public StrategyHiddenBlockadeInvisible() : base(false) { }
}
