/*
 * Defense variant that tints buildings and hides once its bursts are gone.
 */
using UnityEngine;

public class StrategyHiddenDefenseVisibleRehide : StrategyHiddenDefenseBase {
	
	public StrategyHiddenDefenseVisibleRehide() : base(true, true) { }
}
