/*
 * Detonates a moving projectile when its path this frame meets a living enemy unit.
 */
using UnityEngine;

public class AttackExplodeOnContact : AttackExplode
{
	public override bool ShouldExplode(EntityBase entity, float deltatime)
	{
        // Explode on contact
        Vector3 startCell = new Vector3(entity.EntityState.CurrentCell.x, entity.EntityState.CurrentCell.y, 0.0f);

        Vector3 rayDirection = entity.EntityState.CurrentTargetCell - new Vector2(entity.EntityState.StartCell.x, entity.EntityState.StartCell.y);
		rayDirection.z = 0.0f;
		rayDirection.Normalize();

		// Only hits within the distance travelled this frame count: speed 10 and deltatime 0.02
		// give 0.2 cells along a ray from the current cell in the StartCell-to-target direction.
		float maxTestRange = entity.EntityState.CurrentSpeed * deltatime;
		float hitDistance = 0.0f;

		Bounds unitBounds = new Bounds();
		Ray rayTest = new Ray(startCell, rayDirection);

		var unitsInScene = mWorld.FindActiveUnitsOfTeams(entity.TeamsAggressiveAgainst);

		foreach (UnitBase unit in unitsInScene)
		{
			unitBounds.center = unit.EntityState.CenterCell + unit.EntityState.RenderOffset;
			unitBounds.extents = new Vector3(0.6f, 0.6f, 0.5f);

			if (unit.EntityState.IsAlive && unitBounds.IntersectRay(rayTest, out hitDistance) && hitDistance <= maxTestRange)
			{
				// The first match in search order becomes TargetEntity, which the base Update then
				// damages when the splash size is zero.
				entity.EntityState.TargetEntity = unit;
				return true;
			}
		}

        return false;
    }
}
