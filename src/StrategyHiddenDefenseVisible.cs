/*
 * Defense variant that tints buildings and never rehides.
 */
using UnityEngine;

public class StrategyHiddenDefenseVisible : StrategyHiddenDefenseBase {
	
	public StrategyHiddenDefenseVisible() : base(true, false) { }
}
