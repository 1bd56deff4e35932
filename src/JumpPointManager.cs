using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldLoadedEventArgs : System.EventArgs
{
	public Dictionary<string, object> ActiveMission { get; set; }

	public WorldLoadedEventArgs()
	{
	}
}

/// <summary>
/// Special locations in the world that can teleport units from one point to another.
/// </summary>
public class JumpPoint
{
	public bool Active { get; set; }

	public Vector2 PointA { get; set; }

	public Vector2 PointB { get; set; }

	public float Radius { get; set; }

	public EntityBase Parent { get; set; }

	public UnitCategory AllowedTeams { get; set; }

	public EntityType AllowedEntities { get; set; }

	public JumpPoint(EntityBase parent) : this(parent, new Vector2(), new Vector2(), 1, UnitCategory.All, EntityType.All)
	{
	}

	public JumpPoint(EntityBase parent, Vector2 pointA, Vector2 pointB, float radius, UnitCategory allowedTeams = UnitCategory.All, EntityType allowedEntities = EntityType.All)
	{
		Active = false;
		PointA = pointA;
		PointB = pointB;
		Parent = parent;
		Radius = radius;
		AllowedTeams = allowedTeams;
		AllowedEntities = allowedEntities;
	}

	/// <summary>
	/// Returns the landing point of the jump point based on the takeoff point.
	/// </summary>
	/// <param name="takeoffPoint">The point where the unit is to take off from.</param>
	/// <returns>The location in the world to where the unit will land.</returns>
	public Vector2 GetLandingPoint(Vector2 takeoffPoint)
	{
		// Any takeoff point other than exactly PointA lands on PointA, so an exact equality test
		// is needed for a jump from A to reach B.
		return (PointA == takeoffPoint) ? PointB : PointA;
	}

	/// <summary>
	/// Extra distance in cells added to the jump path, so the unit lands past the landing point
	/// instead of on it.
	/// </summary>
	public float JumpOvershootCells { get; set; }
}

/// <summary>
/// Manages jump points in the world.
/// </summary>
public class JumpPointManager : MonoBehaviour
{
	/// <summary>
	/// Gets the jump points.
	/// </summary>
	public List<JumpPoint> JumpPoints
	{
		get { return mJumpPoints; }
	}

	private List<JumpPoint> mJumpPoints = new List<JumpPoint>();
	private List<JumpRecord> mRecentJumps = new List<JumpRecord>();

	public World World;

	/// <summary>
	/// Seconds added to a jump's duration before the same unit may jump again, so it does not
	/// bounce back the instant it lands on the far pad.
	/// </summary>
	private static float kJumpGracePeriod = 1.0f;
	private static float kJumpHeightClearDistance = 0.5f;	// cells

	/// <summary>
	/// Called once per frame.
	/// </summary>
	public void Update()
	{
		foreach (var jumpPoint in mJumpPoints)
		{
			if (DebugLineManager.sWorld.JumpPoints)
			{
				var color = jumpPoint.Active ? Color.green : Color.red;

				// Draw a trident for each world grid endpoint.
				DrawJumpPoint(jumpPoint.PointA, color);
				DrawJumpPoint(jumpPoint.PointB, color);

				// Draw lines between the two jump point pillars.
                var worldPointA = World.GetInstance().GridToWorldPosition(new Vector2(jumpPoint.PointA.x + 0.5f, jumpPoint.PointA.y + 0.5f));
                var worldPointB = World.GetInstance().GridToWorldPosition(new Vector2(jumpPoint.PointB.x + 0.5f, jumpPoint.PointB.y + 0.5f));
				// The two pads are joined by a white arch whose midpoint is raised one unit, so a
				// pad pair reads as a link and not two loose markers.
				var worldMidpoint = worldPointA + ((worldPointB - worldPointA) * 0.5f);

				worldMidpoint.y += 1;

				Debug.DrawLine(worldPointA, worldMidpoint, Color.white);
				Debug.DrawLine(worldPointB, worldMidpoint, Color.white);
			}

			// Jump points can only be touched if they are active.
			if (jumpPoint.Active)
			{
				// Both ends are checked each frame, so an active pad launches units from either
				// side.
				CheckJumpPoint(jumpPoint.PointA, jumpPoint.Radius, jumpPoint);
				CheckJumpPoint(jumpPoint.PointB, jumpPoint.Radius, jumpPoint);
			}
		}

		// Process time locked jump records.
        for (int index = mRecentJumps.Count - 1; index >= 0; index--)
        {
            var jumpRecord = mRecentJumps[index];

			jumpRecord.CooldownTime -= World.DeltaTime;

			// Can a unit land on this jump point again?
			if (jumpRecord.CooldownTime <= 0)
			{
				// Removing by value here is valid because each record is a distinct object, so
				// only this entry goes.
				mRecentJumps.Remove(jumpRecord);
			}
		}
	}

	/// <summary>
	/// Adds a jump point to the manager.
	/// </summary>
	/// <param name="jumpPoint">The jump point to register.</param>
	public void RegisterJumpPoint(JumpPoint jumpPoint)
	{
		if (!mJumpPoints.Contains(jumpPoint))
		{
			mJumpPoints.Add(jumpPoint);
		}
	}

	/// <summary>
	/// Removes a jump point from the manager.
	/// </summary>
	/// <param name="jumpPoint">The jump point to remove.</param>
	public void UnregisterJumpPoint(JumpPoint jumpPoint)
	{
		if (mJumpPoints.Contains(jumpPoint))
		{
			mJumpPoints.Remove(jumpPoint);
		}
	}

	/// <summary>
	/// Checks the jump point against its parent metrics and against entities
	/// in the world. If a unit of the appropriate type is within the jumppoint
	/// range, we add it to the list of units that can make the jump.
	/// </summary>
	/// <param name="jumpPoint">The jump point to check.</param>
	private void CheckJumpPoint(Vector2 startPoint, float radius, JumpPoint jumpPoint)
	{
		// The cheaper existence test runs first so that the unit list is built only when someone
		// is in range.
		if (World.HasActiveUnitsInRange(startPoint, radius, jumpPoint.AllowedTeams, false, jumpPoint.AllowedEntities))
		{
			var results = World.FindActiveUnitsInRange(startPoint, radius, jumpPoint.AllowedTeams, false, jumpPoint.AllowedEntities);

			// If the unit meets both team and entity restrictions, setup a jump.
			if (results.Count > 0)
			{
				foreach (var unit in results)
				{
					// A unit still in the cooldown list is skipped, which stops it being
					// relaunched every frame while it stands within the radius.
					if (unit.CanJump() && IsUnitEligableForJump(unit))
					{
						SetupJump(unit, startPoint, jumpPoint);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets the arc on the unit's state. The flight time comes from the horizontal distance over
	/// the unit's current speed, so a zero speed gives an infinite time and zero launch values.
	/// </summary>
	private void SetupJump(UnitBase unit, Vector2 takeoffPoint, JumpPoint jumpPoint)
	{
		EntityState entityState = unit.EntityState;
		EntityDefinition parentDefinition = jumpPoint.Parent.EntityDefinition;
		Vector2 landingPoint = jumpPoint.GetLandingPoint(takeoffPoint);
		// Distance is in grid cells, because both points are grid coordinates.
		Vector2 delta = landingPoint - takeoffPoint;

		// Face the unit towards the landing point.
		entityState.AnimationState.FacingDirection = Mathf.Atan2(delta.y, delta.x);

		// Add some overshoot to the unit landing.			
        var distance = delta.magnitude + jumpPoint.JumpOvershootCells;

		// Determine how long the unit needs to be in the air to land on its destination.
		float timeToTravel = distance / entityState.CurrentSpeed;

		// Determine how fast the unit should be coming off of the jump.
        // s = (v0 + v1) / 2 * t, v0 = 0, s = x, x = t / 2 * v1, (s * t) / (t / 2) = v1 where t = 1.0s.
        // Additionally, we add a small amount of clearance off of the entity's height to make sure it makes the jump.
        var jumpInitalVelocity = 2.0f * (parentDefinition.Floors + kJumpHeightClearDistance) / (timeToTravel * 0.5f);
		
		// Determine how much to accelerate towards the landing point.
		var jumpAcceleration = jumpInitalVelocity / (timeToTravel * 0.5f);

		// Update the entity state.
		entityState.JumpVelocity = jumpInitalVelocity;
		entityState.JumpGravity = jumpAcceleration;
		entityState.JumpTimer = timeToTravel;
		entityState.JumpDuration = entityState.JumpTimer;

		// Record the jump (so the unit doesn't jump the same jump point without time passing.
		mRecentJumps.Add(new JumpRecord(jumpPoint, unit, entityState.JumpDuration + kJumpGracePeriod));

		if (unit.IsOfType(EntityType.Hero))
		{
			SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.GameplayHeroJump, unit.gameObject);
		}
	}

	/// <summary>
	/// Units are matched by ID and not by reference. Any live record for the unit blocks a jump
	/// from every pad, not only the pad it used.
	/// </summary>
	private bool IsUnitEligableForJump(UnitBase unit)
	{
		bool retValue = true;
		
		foreach (var jumpRecord in mRecentJumps)
		{
			if (unit.ID == jumpRecord.Jumper.ID && jumpRecord.CooldownTime > 0)
			{
				retValue = false;
				break;
			}
		}
		
		return retValue;
	}
	
	/// <summary>
	/// Draws a jump point near the world point specified.
	/// </summary>
	/// <param name="point">The point to draw.</param>
	private void DrawJumpPoint(Vector2 point, Color color)
	{
        // The half-cell offset centres the marker in its grid cell.
        var worldPoint = World.GetInstance().GridToWorldPosition(new Vector2(point.x + 0.5f, point.y + 0.5f));
        var startPoint = (Vector3)new Vector2(worldPoint.x, worldPoint.y);
        var middlePoint = (Vector3)new Vector2(worldPoint.x, worldPoint.y + 0.6f);
        var endPointA = (Vector3)new Vector2(worldPoint.x + 0.2f, worldPoint.y + 0.3f);
        var endPointB = (Vector3)new Vector2(worldPoint.x - 0.2f, worldPoint.y + 0.3f);

		Debug.DrawLine(startPoint, middlePoint, color);
		Debug.DrawLine(middlePoint, endPointA, color);
		Debug.DrawLine(middlePoint, endPointB, color);
	}
}

internal class JumpRecord
{
	public JumpPoint JumpPoint { get; set; }

	public UnitBase Jumper { get; set; }

	public float CooldownTime { get; set; }

	public JumpRecord(JumpPoint point, UnitBase unit, float cooldown)
	{
		JumpPoint = point;
		Jumper = unit;
		CooldownTime = cooldown;
	}
}
