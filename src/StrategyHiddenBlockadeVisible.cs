using UnityEngine;

/// <summary>
/// Blockade variant that tints buildings instead of hiding them.
/// </summary>
public class StrategyHiddenBlockadeVisible : StrategyHiddenBlockadeBase {
	
	public StrategyHiddenBlockadeVisible() : base(true) { }
}
