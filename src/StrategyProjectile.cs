/*
 * Deactivates a projectile's GameObject once its local x or y goes beyond 500 in either direction;
 * a coordinate of exactly plus or minus 500 stays active.
 */
using TorviVia;

public class StrategyProjectile : StrategyBase {
	private const float DISABLE_DISTANCE = 500;
	private const float DISABLE_DISTANCE_NEG = -500;
	
	public StrategyProjectile() {}
	
	public override void Update(EntityBase entity, float deltatime) {
		if (entity.gameObject.transform.localPosition.x < DISABLE_DISTANCE_NEG ||
			entity.gameObject.transform.localPosition.x > DISABLE_DISTANCE ||
			entity.gameObject.transform.localPosition.y < DISABLE_DISTANCE_NEG ||
			entity.gameObject.transform.localPosition.y > DISABLE_DISTANCE) {
			entity.gameObject.SetActive(false);
		}
	}
}
