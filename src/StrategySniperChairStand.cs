/*
 * Drives a sniper stand building. On entry it either retires a stand whose timed action has
 * already ended, or it poses every child Animator and makes the stand aggressive. While the stand
 * is aiming, it draws a laser line from the stand to its target. The laser is a LineRenderer taken
 * lazily from the world's VFX pool and kept in AgentStateStore under KEY_LASERSIGHT; it is hidden,
 * not returned, when aiming stops, and is handed back to the pool only in Exit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

public class StrategySniperChairStand : StrategyBase
{
	private string KEY_LASERSIGHT = "laserSight";
	private readonly float LASER_HEIGHT_OFFSET = 4f;
	private readonly float LASER_TARGET_OFFSET = 4f;

	private readonly float DEFAULT_STAND_DIRECTION = 80f;

	public override void Enter(EntityBase entity, float deltatime)
	{
		base.Enter(entity, deltatime);

		System.DateTime endTime = entity.GetActionEndTime();
		// The MinValue check keeps a stand with no set end time from being retired; otherwise,
		// once the end time is before ServerClock.Now, the stand is hidden and deactivated.
		if (entity.EntityState.Active && endTime != DateTime.MinValue && endTime < ServerClock.Now)
		{
			entity.EntityState.Aggressive = false;
			entity.Hide();
			entity.EntityState.Active = false;
		}
		else
		{
			Animator[] animators = entity.GetComponentsInChildren<Animator>();
			foreach (Animator animator in animators)
			{
				animator.SetFloat("Rotation", DEFAULT_STAND_DIRECTION);
				animator.SetTrigger("Stand");
			}

			entity.EntityState.Aggressive = true;
		}
	}

	public override void Update(EntityBase entity, float deltatime)
	{
		base.Update(entity, deltatime);

		EntityState state = entity.EntityState;

		if (state.AttackingState == EntityState.AttackState.Aiming && state.TargetEntity != null)
		{
			LineRenderer laserSight;
			if (state.AgentStateStore.ContainsKey(KEY_LASERSIGHT))
			{
				laserSight = state.AgentStateStore[KEY_LASERSIGHT] as LineRenderer;
			}
			else
			{
				laserSight = World.Instance.VFX.GetLaserSight();
				state.AgentStateStore.Add(KEY_LASERSIGHT, laserSight);
			}

			if (laserSight != null)
			{
				if (!laserSight.gameObject.activeSelf)
				{
					laserSight.gameObject.SetActive(true);
				}

				// The laserSight GameObject is in local space. Need to adjust its position for that.
				Vector3 dir = state.TargetEntity.gameObject.transform.localPosition - entity.gameObject.transform.localPosition;
				// Example: a stand at (0,0,0) and a target at (10,0,0) give dirNorm (1,0,0), so
				// start is (4,4,0) and end is (9,4,0); if both share a position, dirNorm is zero
				// and only the height offset applies.
				Vector3 dirNorm = dir.normalized;

				Vector3 start = entity.gameObject.transform.localPosition;
				start.y += LASER_HEIGHT_OFFSET;
				start += dirNorm * LASER_TARGET_OFFSET;					// offset the start position to give the illusion that it starts at the end of the cannon.

				Vector3 end = state.TargetEntity.gameObject.transform.localPosition;
				end.y += LASER_HEIGHT_OFFSET;
				end -= dirNorm;											// offset the end position so the laser doesnt appear to go inside the target.

				laserSight.SetPosition(0, start);
				laserSight.SetPosition(1, end);
			}
		}
		else if (state.AgentStateStore.ContainsKey(KEY_LASERSIGHT))
		{
			// Leaving the aiming state only deactivates the line; the stored renderer is reused
			// when aiming resumes.
			LineRenderer laserSight = state.AgentStateStore[KEY_LASERSIGHT] as LineRenderer;
			if (laserSight != null && laserSight.gameObject.activeSelf)
			{
				laserSight.gameObject.SetActive(false);
			}
		}
	}

	public override void Exit (EntityBase entity, float deltatime)
	{
		base.Exit (entity, deltatime);

		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_LASERSIGHT))
		{
			LineRenderer laserSight = entity.EntityState.AgentStateStore[KEY_LASERSIGHT] as LineRenderer;
			
			if (laserSight != null)
			{
				World.Instance.VFX.ReleaseLaserSight (laserSight.gameObject);
			}

			entity.EntityState.AgentStateStore.Remove(KEY_LASERSIGHT);
		}
	}
}
