/// <summary>
/// When revealed, this attractor also turns its roads on once and refreshes the terrain quadrant,
/// the roads and the navigation grid.
/// </summary>
public class StrategyHiddenAttractorInvisible : StrategyHiddenAttractorBase {

	public StrategyHiddenAttractorInvisible() : base(false) { }


	protected override void Unhide(EntityBase entity, bool exiting = false) {
		// Do the usual start attracting stuff.
		base.Unhide(entity, exiting);

		// Go ahead.
		if (!entity.EntityState.AreRoadsEnabled) {
			entity.EntityState.AreRoadsEnabled = true;
			Quadrant quad = mWorld.Terrain.GetQuadrant(entity.EntityState.CurrentCell, false);
			// With no quadrant for the cell nothing is refreshed, but the roads flag stays set.
			if (quad != null) {
				quad.Refresh();
				mWorld.Terrain.RefreshRoadsImmediate();
				mWorld.NavigationGrid.RequestRefresh(entity, ChangeType.Addition);
			}
		}
	}



}
