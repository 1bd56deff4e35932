/*
 * Hidden attractor that tints buildings instead of hiding them.
 */
using UnityEngine;

public class StrategyHiddenAttractorVisible : StrategyHiddenAttractorBase {
	
	public StrategyHiddenAttractorVisible() : base(true) { }
}
