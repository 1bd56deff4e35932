/*
 * Runs an entity's attack cycle as a per-frame state machine over its EntityState. In the Ready
 * state it picks a manual or automatic target; Aiming counts down a warmup, Firing spaces shots by
 * a cooldown until the burst's shot count is reached, and CoolingDown or Recharging bring the
 * entity back to Ready. Enter caches the world's collections and preloads the timers and counters,
 * Update advances the timers and dispatches on AttackingState, and Exit closes any open burst. The
 * virtual burst, shot and aim methods keep the counters and transitions so subclasses can extend
 * each step. The FX helpers read AttackFX flags on the definition and spawn effects, units,
 * buildings or status effects through mWorld, so Enter must have run before they are called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

public class AttackBase : AgentBase
{
	/// <summary>
	/// Script variable name that the Cure effect sets to 1 the first time it finds the variable at
	/// 0.
	/// </summary>
	private const string SCRIPT_VARIABLE_ZOMBIE_CURED = "NarrativeZombieCured";

	/// <summary>
	/// Filled in Enter; the FX helpers dereference it, so it is null until the state has been
	/// entered.
	/// </summary>
	protected World mWorld = null;

	protected ZombieHorde Horde
	{
		get;
		set;
	}
	protected BuildingList BuildingList
	{
		get;
		set;
	}
	protected HumanTroops DefenderTroops
	{
		get;
		set;
	}
	protected HumanTroops AttackerTroops
	{
		get;
		set;
	}

	public AttackBase()
	{
	}

	/// <summary>
	/// Dumps the remaining shots of a limited-burst entity and forces a full recharge. It acts only
	/// when the entity is not already recharging and ShotCounter is below ShotsPerBurst.
	/// ShotCounter is left at ShotsPerBurst by Enter and Exit and reset to 0 by BeginBurst and
	/// EndBurst, so a burst must have started since then.
	/// </summary>
	public static void ManualReload(EntityBase entity)
	{
		EntityState state = entity.EntityState;

		if (state.AttackingState != EntityState.AttackState.Recharging && state.ShotCounter < entity.EntityDefinition.ShotsPerBurst)
		{
			if (entity.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.Yes || entity.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.ManualOnly)
			{
				// Zeroing TimeSinceLastBurst restarts the recharge clock. The Recharging case in
				// Update then refills BurstsAvailable only after a full ShotRechargePeriod from
				// this call.
				state.ShotCounter = 0;
				state.BurstsAvailable = 0;
				state.TimeSinceLastBurst = 0.0f;
				state.AttackingState = EntityState.AttackState.Recharging;
				state.ManualAttackRequested = false;
			}
		}
	}

	public override void Enter(EntityBase entity, float deltatime)
	{
		base.Enter(entity, deltatime);

		mWorld = World.GetInstance();
		BuildingList = mWorld.BuildingList;
		DefenderTroops = mWorld.DefenderTroops;
		AttackerTroops = mWorld.AttackerTroops;
		Horde = mWorld.Horde;

		EntityState state = entity.EntityState;

		// The timers are preloaded to their full cooldown and warmup values and the burst count to
		// capacity, so the entity does not start out waiting for a cooldown or recharge.
		state.TimeSinceLastBurst = entity.EntityDefinition.BurstCooldown;
		state.TimeSinceLastShot = entity.ShotCooldown;
		state.BurstWarmupTimer = entity.EntityDefinition.BurstWarmup;
		// Setting the counter to ShotsPerBurst keeps ManualReload's condition false until a burst
		// actually begins.
		state.ShotCounter = entity.EntityDefinition.ShotsPerBurst;
		state.BurstsAvailable = entity.EntityDefinition.BurstCapacity;
	}

	public override void Exit(EntityBase entity, float deltatime)
	{
		base.Exit(entity, deltatime);

		// EndBurst does its own null checks, so it is called before the guard below. It sets
		// ShotCounter to 0, and the lines below then overwrite that with a full counter and full
		// bursts.
		EndBurst(entity);

		if (entity != null && entity.EntityState != null)
		{
			entity.EntityState.ShotCounter = entity.EntityDefinition.ShotsPerBurst;
			entity.EntityState.BurstsAvailable = entity.EntityDefinition.BurstCapacity;
		}
	}

	public override void Update(EntityBase entity, float deltatime)
	{
		EntityState state = entity.EntityState;

		// Both timers advance every frame, even while attacking is prevented or the entity is
		// jumping, so cooldowns keep running during those periods.
		state.TimeSinceLastBurst += deltatime;
		state.TimeSinceLastShot += deltatime;

		if (state.EntityEffectManager.IsAttackingPrevented || state.Jumping)
		{
			// End the burst if we're in the middle of shooting.
			if (state.AttackingState != EntityState.AttackState.Ready)
			{
				EndBurst(entity);
			}

			// Stop attacking if we've been disabled.
			return;
		}

		// There is no case for Depleted, so once EndBurst puts an entity there Update leaves it in
		// that state.
		switch (state.AttackingState)
		{
			case EntityState.AttackState.Ready:
			{
				if (state.ManualAttackRequested)
				{
					// A manual request needs unlimited bursts or at least one burst left; the
					// ManualOnly exemption applies only to the automatic branch below.
					if (entity.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.No || state.BurstsAvailable > 0)
					{
						if (entity.EntityDefinition.ManualBurstWarmup > 0.0f)
						{
							// Manual aiming passes true so that AimBurst uses ManualBurstWarmup
							// instead of BurstWarmup.
							AimBurst(entity, state.TargetEntity, state.CurrentTargetCell, true);
						}
						else
						{
							BeginBurst(entity, state.TargetEntity, state.CurrentTargetCell);
						}
					}
				}
				else if (state.AutoAttackEnabled)
				{
					// Automatic attacks ignore the burst count for ManualOnly entities, so only
					// manual attacks use up their limited bursts.
					if (entity.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.No ||
						entity.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.ManualOnly ||
						state.BurstsAvailable > 0)
					{
						EntityBase target = FindTarget(entity);

						if (target != null)
						{
							if (entity.EntityDefinition.BurstWarmup > 0.0f)
							{
								AimBurst(entity, target, target.GetTargetCell(entity));
							}
							else
							{
								BeginBurst(entity, target, target.GetTargetCell(entity));
							}
						}
					}
				}
			}
			break;

			case EntityState.AttackState.Aiming:
			{
				// Any null, dead or out-of-range burst target falls through to the retarget branch
				// below.
				EntityBase target = state.BurstTargetEntity;

				if (target != null && target.EntityState.IsAlive && entity.TargetInRange(target))
				{
					// Example: with a 0.5 s warmup and 0.2 s frames the timer reads 0.3, then 0.1,
					// then -0.1, and the burst begins on the third frame.
					state.BurstWarmupTimer -= deltatime;

					if (state.BurstWarmupTimer <= 0.0f)
					{
						// Firing is aimed at the target's current CenterCell rather than the cell
						// stored when aiming began, so a target that moved is still hit.
						BeginBurst(entity, target, target.EntityState.CenterCell);
					}
					else
					{
						UpdateAim(entity);
					}
				}
				else
				{
					// Target entity was killed.  Find another target.
					EntityBase newTarget = FindTarget(entity);

					if (newTarget == null)
					{
						CancelAim(entity);
					}
					else
					{
						// ReAimBurst restarts the full automatic BurstWarmup, so switching targets
						// costs a complete warmup again.
						ReAimBurst(entity, newTarget, newTarget.EntityState.CenterCell);
					}
				}
			}
			break;

			case EntityState.AttackState.Firing:
			{
				float shotCooldown = state.ManualAttackRequested ? entity.ManualShotCooldown : entity.ShotCooldown;
				// The end-of-burst check sits inside this cooldown test, so the burst ends one
				// cooldown after its last shot. BeginBurst does not reset TimeSinceLastShot, so
				// the first shot can fire on the first Firing frame if enough time has passed.
				if (state.TimeSinceLastShot > shotCooldown)
				{
					if (state.ShotCounter < entity.EntityDefinition.ShotsPerBurst)
					{
						// Shots go ahead when auto-attack is off, when the burst target is still
						// alive, or when the shot was requested manually. Otherwise SkipShot uses
						// up the slot without firing, so the burst still ends after ShotsPerBurst
						// slots.
						if (!state.AutoAttackEnabled || (state.BurstTargetEntity != null && state.BurstTargetEntity.EntityState.IsAlive) || state.ManualAttackRequested)
						{
							if (state.AutoAttackEnabled && !state.ManualAttackRequested)
							{
								// Set burst target cell.
								state.BurstTargetCell = state.BurstTargetEntity.GetClosestCell(entity);
							}

							FireShot(entity, state.BurstTargetEntity, state.BurstTargetCell);
						}
						else
						{
							SkipShot(entity);
						}
					}
					else
					{
						// Burst ended.
						EndBurst(entity);
					}
				}
			}
			break;

			case EntityState.AttackState.CoolingDown:
			{
				// EndBurst clears ManualAttackRequested before this state is entered. The manual
				// cooldown therefore applies only if a new manual request has been set since the
				// burst ended.
				float burstCooldown = state.ManualAttackRequested ? entity.EntityDefinition.ManualBurstCooldown : entity.EntityDefinition.BurstCooldown;
				// TimeSinceLastBurst was zeroed in BeginBurst, so the cooldown is measured from
				// the start of the burst and includes the time spent firing.
				if (state.TimeSinceLastBurst > burstCooldown)
				{
					// Cooldown is finished.
					EndCooldown(entity);
				}
			}
			break;

			case EntityState.AttackState.Recharging:
			{
				// After a normal burst this period is also counted from BeginBurst; after
				// ManualReload it is counted from the reload.
				if (state.TimeSinceLastBurst > entity.EntityDefinition.ShotRechargePeriod)
				{
					// Recharge is finished.
					state.BurstsAvailable = entity.EntityDefinition.BurstCapacity;
					EndCooldown(entity);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Picks a target in strict priority order: the intended target (or the base of its stack) if
	/// in range, then the blocking entity at the first node of the current path, then the entity on
	/// the current cell. Returns null when none qualifies.
	/// </summary>
	protected virtual EntityBase FindTarget(EntityBase entity)
	{
		EntityBase target = null;

		EntityState state = entity.EntityState;
		
		// Attack the entity we're standing on, if any.
		EntityBase entityToAttack = World.GetInstance().NavigationGrid.EntityReferenceGrid.GridValue(state.CurrentCell);
		EntityBase priorityTarget = state.TargetEntity;

		// check to see if building has a stack base, this is so we target walls
		// that a re blocking on the bottom of a stacked wall
		if (priorityTarget != null && priorityTarget is BuildingBase)
		{
			BuildingBase priorityBuildingTarget = priorityTarget as BuildingBase;
			if (priorityBuildingTarget.StackBase != null)
			{
				// For a stacked building the stack base is aimed at instead, since that is the
				// piece that sits on the ground cell.
				priorityTarget = priorityBuildingTarget.StackBase;
			}
		}

		// Attack the entity we eventually want to attack if that entity is in range
		if (priorityTarget != null && entity.TargetInRange(priorityTarget))
		{
			target = priorityTarget;
		}
		// Attack an entity along our stated path of movement if we are close enough.
		else if (state.PathFinder.HasSolution)
		{
			EntityBase entityAlongPath = state.PathFinder.Solution[0].EntityAtNode;

			// Don't attack non-destructable entities or entities that don't block our movement
			if (entityAlongPath != null && state.IsTypeDestructable(entityAlongPath) && entityAlongPath.EntityState.IsTraversalCostEnabled
				&& TargetBase.CanTargetBlockingEntity(entity, entityAlongPath)
				&& entity.TargetInRange(entityAlongPath))
			{
				target = entityAlongPath;

				if (DebugLineManager.sAI.AttackBaseTarget)
				{
					// Debug aid that draws a yellow X across the target's closest cell for one
					// second.
					Debug.DrawLine(World.GetInstance().GridToWorldPosition(target.GetClosestTargetCell(entity).x + 0.2f, target.GetClosestTargetCell(entity).y + 0.2f),
						World.GetInstance().GridToWorldPosition(target.GetClosestTargetCell(entity).x + 0.8f, target.GetClosestTargetCell(entity).y + 0.8f), Color.yellow, 1.0f);
					Debug.DrawLine(World.GetInstance().GridToWorldPosition(target.GetClosestTargetCell(entity).x + 0.8f, target.GetClosestTargetCell(entity).y + 0.2f),
						World.GetInstance().GridToWorldPosition(target.GetClosestTargetCell(entity).x + 0.2f, target.GetClosestTargetCell(entity).y + 0.8f), Color.yellow, 1.0f);
				}
			}
		}
		// Attack an entity that happens to be located at our current position.
		else if (entityToAttack != null && state.IsTypeDestructable(entityToAttack) && entityToAttack.EntityState.IsTraversalCostEnabled
			&& TargetBase.CanTargetEntity(entity, entityToAttack)
			&& entity.TargetInRange(entityToAttack))
		{
			target = entityToAttack;
		}

		return target;
	}

	/// <summary>
	/// Stores the burst target entity and cell, then delegates to the single-argument overload that
	/// starts the burst.
	/// </summary>
	public virtual void BeginBurst(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
	{
		EntityState state = entity.EntityState;

		state.BurstTargetEntity = targetEntity;
		state.BurstTargetCell = targetCell;

		BeginBurst(entity);
	}

	public virtual void BeginBurst(EntityBase entity)
	{
		EntityState state = entity.EntityState;

		// TimeSinceLastBurst restarts here, and the CoolingDown and Recharging checks both measure
		// from this moment.
		state.AttackingState = EntityState.AttackState.Firing;
		state.TimeSinceLastBurst = 0.0f;
		state.ShotCounter = 0;
		// One burst is consumed on every start, including for unlimited entities, whose count is
		// never checked.
		state.BurstsAvailable--;

		state.AnimationState.SetFacingDirectionByGridPositions(entity.EntityState.CurrentCell, state.BurstTargetCell);
		
		ApplyPerBurstFX(entity);
	}

	/// <summary>
	/// Closes a burst and chooses what follows it. CoolingDown is chosen when bursts are unlimited,
	/// when a ManualOnly entity fired automatically, or when bursts remain. Otherwise the entity is
	/// Depleted if there is no recharge period, or Recharging if there is. Example: with a capacity
	/// of 2 and type Yes, the first burst leaves 1 and cools down; the second leaves 0 and
	/// recharges when ShotRechargePeriod &gt; 0.
	/// </summary>
	public virtual void EndBurst(EntityBase entity)
	{
		if (entity != null && entity.EntityState != null)
		{
			entity.EntityState.ShotCounter = 0;

			if (entity.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.No ||
				(!entity.EntityState.ManualAttackRequested && entity.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.ManualOnly) ||
				entity.EntityState.BurstsAvailable > 0)
			{
				entity.EntityState.AttackingState = EntityState.AttackState.CoolingDown;
			}
			else if (entity.EntityDefinition.ShotRechargePeriod <= 0.0f)
			{
				entity.EntityState.AttackingState = EntityState.AttackState.Depleted;
			}
			else
			{
				entity.EntityState.AttackingState = EntityState.AttackState.Recharging;
			}

			// The manual request is cleared at the end of every burst, so each manual attack has
			// to be requested again.
			entity.EntityState.ManualAttackRequested = false;
		}
	}

	public virtual void EndCooldown(EntityBase entity)
	{
		entity.EntityState.AttackingState = EntityState.AttackState.Ready;
	}

	/// <summary>
	/// The base version only updates the timing and the counter and plays the attack sound. Update
	/// ends a burst only when ShotCounter reaches ShotsPerBurst, so an override that skips the base
	/// call must still increment the counter or the burst never ends.
	/// </summary>
	public virtual void FireShot(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
	{
		EntityState state = entity.EntityState;

		state.TimeSinceLastShot = 0.0f;
		state.ShotCounter++;

		SundownAudioManager.Instance.PlayEntityAttackSfx(entity);
	}

	/// <summary>
	/// Uses up a shot slot and its cooldown without firing or playing a sound.
	/// </summary>
	public virtual void SkipShot(EntityBase entity)
	{
		EntityState state = entity.EntityState;

		state.TimeSinceLastShot = 0.0f;
		state.ShotCounter++;
	}

	public virtual void AimBurst(EntityBase entity, EntityBase targetEntity, Vector2 targetCell, bool isManual = false)
	{
		EntityState state = entity.EntityState;

		state.BurstTargetEntity = targetEntity;
		state.BurstTargetCell = targetCell;
		// The manual flag only selects which warmup length loads the timer that the Aiming case
		// counts down.
		state.BurstWarmupTimer = isManual ? entity.EntityDefinition.ManualBurstWarmup : entity.EntityDefinition.BurstWarmup;
		state.AttackingState = EntityState.AttackState.Aiming;
	}

	/// <summary>
	/// Used when the aimed target is lost. It always loads the automatic BurstWarmup, even when the
	/// original aim was manual.
	/// </summary>
	public virtual void ReAimBurst(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
	{
		EntityState state = entity.EntityState;

		state.BurstTargetEntity = targetEntity;
		state.BurstTargetCell = targetCell;
		state.BurstWarmupTimer = entity.EntityDefinition.BurstWarmup;
		state.AttackingState = EntityState.AttackState.Aiming;
	}

	/// <summary>
	/// Called every Aiming frame while the warmup is still running, so subclasses can track the
	/// target during the warmup.
	/// </summary>
	public virtual void UpdateAim(EntityBase entity)
	{
		// Do nothing.  Default behavior.
	}

	/// <summary>
	/// Returns to Ready without touching BurstsAvailable, so a cancelled aim does not use up a
	/// burst.
	/// </summary>
	public virtual void CancelAim(EntityBase entity)
	{
		entity.EntityState.AttackingState = EntityState.AttackState.Ready;
	}

	/// <summary>
	/// Each AttackFX flag is tested independently, so one shot can trigger several of the effects
	/// below in order.
	/// </summary>
	protected void ApplyPerShotFX(EntityBase entity, float damage, ExplosionParams explosionParams = null)
	{
		// Explosion FX
		bool doExplosionFX = entity.EntityDefinition.HasAttackFxType(AttackFX.ExplosionVFX);
		bool doSelfExplosionFX = entity.EntityDefinition.HasAttackFxType(AttackFX.ExplosionSelfVFX);
		if (doExplosionFX || doSelfExplosionFX)
		{
			// Add a camera shake animation
			mWorld.Camera.GetComponent<AnimateBase>().StartAnimation();

			// Add an explosion animation
			Explosion explosion = mWorld.VFX.GetExplosion();
			// ExplosionVFX explodes at the target cell and ExplosionSelfVFX at the attacker's
			// center; when both flags are set, the target cell is used.
			Vector2 explodeCell = doExplosionFX ? entity.EntityState.CurrentTargetCell : entity.EntityState.CenterCell;
			explosion.transform.position = mWorld.GridToWorldPosition(explodeCell);
			float splashSize = 0.0f;
			// The outer radius of tapered explosion params takes precedence over the definition's
			// SplashSize.
			if (explosionParams == null || explosionParams.TaperedExplosionParams == null)
			{
				splashSize = entity.EntityDefinition.SplashSize;			
			}
			else
			{
				splashSize = explosionParams.TaperedExplosionParams.OuterRadius;
			}
			explosion.Explode(splashSize);

			// Scorch the earth where the explosion lands (don't scorch when it kills airborne entity)
			if (entity.EntityState.TargetEntity == null || !entity.EntityState.TargetEntity.IsOfType(EntityType.Air))
			{
				// The event passes the entity's CurrentExplosionParams, not the explosionParams
				// argument.
				mWorld.DispatchExplosionEvent(explodeCell, splashSize, damage, entity.EntityState.CurrentExplosionParams);
			}
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.CamShake))
		{
			// Add a camera shake animation
			mWorld.Camera.GetComponent<AnimateBase>().StartAnimation();
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.FireworkExplosionVFX))
		{
			GameObject effect = mWorld.VFX.CreateAirFireworksExplosion();
			effect.transform.position = entity.gameObject.transform.position;
			effect.SetActive(true);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.WeDance))
		{
			// The dance field always lasts a fixed 8 seconds, whatever the entity's level.
			float duration = 8.0f;
			WeDanceField weDance = mWorld.WorldEffectManager.CreateDanceFieldEffect(entity.EntityState.CurrentTargetCell, entity.EntityDefinition.SplashSize, duration, entity.TeamsAggressiveAgainst);
			weDance.gameObject.SetActive(true);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.WeOilSlick))
		{
			// The oil slick always uses the level-1 spell definition for its speed multiplier and
			// durations.
			SpellDefinition spellDef = SpellTemplateModel.Instance().GetTemplateByName("OilSlick").FindDefinitionByLevel(1);
			// A projectile credits the slick to the entity that spawned it; any other entity
			// credits itself.
			EntityBase sourceEntity = entity.IsOfType(EntityType.Projectile) ? entity.EntityState.SpawningEntity : entity;
			WeOilSlick slick = mWorld.WorldEffectManager.CreateOilSlickEffect(entity.EntityState.CurrentTargetCell, entity.EntityDefinition.SplashSize, spellDef.MoveSpeedMultiplier, spellDef.Duration1, spellDef.Duration2, spellDef.Duration3, entity.TeamsAggressiveAgainst, sourceEntity);
			slick.gameObject.SetActive(true);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.Crate))
		{
			// Always cast barricade spells at level 2 or less, because the forts will look dumb shooting
			// a bunch of level 15 (or whatever) barricades like crazy
			int spellLevel = (Mathf.CeilToInt(entity.EntityDefinition.Level / 2.0f));
			if (entity.EntityState.SpawningEntity != null)
			{
				// Use the spawning entity's level if possible (fort is the spawning entity)
				spellLevel = Mathf.CeilToInt((entity.EntityState.SpawningEntity.EntityDefinition.Level / 2.0f));
			}
			BarricadeSpell.StandaloneCast(World.GetInstance(), entity.EntityState.CurrentTargetCell, spellLevel, 2);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.HealArea))
		{
			List<UnitBase> units = mWorld.FindActiveUnitsInRange(entity.EntityState.CurrentTargetCell, entity.EntityDefinition.SplashSize);
			foreach (UnitBase u in units)
			{
				// The team values are tested as bit flags; a zero AND means the unit is not a team
				// this entity attacks, so its health is reset to full.
				if ((entity.TeamsAggressiveAgainst & u.Team) == 0)
				{
					// Heal only allied units
					u.EntityState.ResetHealth();
				}
			}
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.FireArea))
		{
			GameObject oilFire = mWorld.VFX.GetOilFire();
			TimedGameObjectDeactivator deactivator = oilFire.GetComponent<TimedGameObjectDeactivator>();
			if (deactivator != null)
			{
				oilFire.transform.localPosition = World.Instance.GridToWorldPosition(entity.EntityState.CurrentTargetCell);
				// SplashSize is doubled to turn the radius into a diameter before the fudge factor
				// scales it.
				float fireSize = (entity.EntityDefinition.SplashSize * 2.0f) * WeOilSlick.FIRE_SIZE_FUDGE_FACTOR;
				oilFire.transform.localScale = new Vector3(fireSize, fireSize, 1.0f);
				oilFire.SetActive(true);

				// The fire is switched off after 0.8 s. Without a TimedGameObjectDeactivator on
				// the object, it is neither placed nor activated.
				deactivator.DeactivateAfterDelay(0.8f);
				deactivator.enabled = true;
			}
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.Cow))
		{
			// The point is clamped into the world first so the inside/outside wall test and spawn
			// placement use a valid cell.
			Vector2 targetCell = mWorld.ClampPointInsideWorld(entity.EntityState.CurrentTargetCell);
			bool isInsideWall = mWorld.PerimeterWall.IsPointInsideWall(targetCell);

			// Always cast Cow spells at level 2 or less, because the forts will look dumb shooting
			// a bunch of level 15 (or whatever) cows like crazy
			int spellLevel = (Mathf.CeilToInt(entity.EntityDefinition.Level / 2.0f));
			if (entity.EntityState.SpawningEntity != null)
			{
				// Use the spawning entity's level if possible (fort is the spawning entity)
				spellLevel = Mathf.CeilToInt((entity.EntityState.SpawningEntity.EntityDefinition.Level / 2.0f));
			}

			if (isInsideWall)
			{
				BuildingTemplate cowTemplate = BuildingTemplateModel.Instance().GetTemplateByName("CowTemp");
				if (cowTemplate != null)
				{
					BuildingDefinition cowDefinition = cowTemplate.FindDefinitionByLevel(spellLevel);
					if (cowDefinition != null)
					{
						// The building goes at the nearest empty location to the target, not
						// necessarily the target cell itself.
						Vector2 emptyCell = mWorld.BuildingList.FindEmptyBuildingLocation(targetCell, cowDefinition);
						BuildingBase cowBuilding = mWorld.BuildingFactory.CreateSpellBuilding(cowDefinition, emptyCell, EntityGroup.Defend);
						mWorld.BuildingList.AddBuilding(cowBuilding);
						cowBuilding.TeamsAggressiveAgainst = entity.TeamsAggressiveAgainst;

						if (cowBuilding is RangeIndicatedBuilding)
						{
							RangeIndicatedBuilding rib = cowBuilding as RangeIndicatedBuilding;
							rib.CurrentMode = RangeIndicatedBuilding.Mode.NearestEnemyAttraction;
							rib.RangeIndicatesAttraction = true;
						}
					}
				}
			}
			else
			{
				// Outside the wall the point is pushed clear of the wall before a stationary unit
				// is spawned into the defender troops.
				targetCell = mWorld.PerimeterWall.ClampPointOutsideWall(targetCell);
				UnitTemplate cowUnitTemplate = UnitTemplateModel.Instance().GetTemplateByName("ZombieAttractorStationary");
				if (cowUnitTemplate != null)
				{
					UnitDefinition cowUnitDefinition = cowUnitTemplate.FindDefinitionByLevel(spellLevel);
					if (cowUnitDefinition != null)
					{
						// Both branches give the spawned cow this entity's hostility mask and,
						// when the spawned object supports it, switch it into nearest-enemy
						// attraction mode.
						UnitBase cowUnit = mWorld.DefenderTroops.AddUnit(cowUnitDefinition, EntityGroup.Defend, targetCell, false, UnitSpawnOptions.None);
						cowUnit.TeamsAggressiveAgainst = entity.TeamsAggressiveAgainst;

						if (cowUnit is RangeIndicatedUnit)
						{
							RangeIndicatedUnit rib = cowUnit as RangeIndicatedUnit;
							rib.CurrentMode = RangeIndicatedUnit.Mode.NearestEnemyAttraction;
							rib.RangeIndicatesAttraction = true;
						}
					}
				}
			}
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.ImpactCrate))
		{
			GameObject impact = mWorld.VFX.CreateCrateImpact();
			// Each impact flag places its own VFX object at the current target cell and activates
			// it.
			impact.transform.localPosition = World.Instance.GridToWorldPosition(entity.EntityState.CurrentTargetCell);
			impact.SetActive(true);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.ImpactBball))
		{
			GameObject impact = mWorld.VFX.CreateBballImpact();
			impact.transform.localPosition = World.Instance.GridToWorldPosition(entity.EntityState.CurrentTargetCell);
			impact.SetActive(true);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.ImpactCure))
		{
			GameObject impact = mWorld.VFX.CreateCureImpact();
			impact.transform.localPosition = World.Instance.GridToWorldPosition(entity.EntityState.CurrentTargetCell);
			impact.SetActive(true);
		}

        if (entity.EntityDefinition.HasAttackFxType(AttackFX.ImpactShock))
        {
            GameObject impact = mWorld.VFX.CreateShockImpact();
            impact.transform.localPosition = World.Instance.GridToWorldPosition(entity.EntityState.CurrentTargetCell);
            impact.SetActive(true);
        }

        if (entity.EntityDefinition.HasAttackFxType(AttackFX.ImpactHeal))
        {
            GameObject impact = mWorld.VFX.CreateHealImpact();
            impact.transform.localPosition = World.Instance.GridToWorldPosition(entity.EntityState.CurrentTargetCell);
            impact.SetActive(true);
        }

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.ImpactCow))
		{
			GameObject impact = mWorld.VFX.CreateCowImpact();
			impact.transform.localPosition = World.Instance.GridToWorldPosition(entity.EntityState.CurrentTargetCell);
			impact.SetActive(true);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.ImpactWaterBalloon))
		{
			GameObject impact = mWorld.VFX.CreateWaterBalloonImpact();
			impact.transform.localPosition = World.Instance.GridToWorldPosition(entity.EntityState.CurrentTargetCell);
			impact.SetActive(true);
		}
	}

	/// <summary>
	/// Applies the status effects of a single hit to one target. Each flag is checked on its own,
	/// and most skip dead targets or airborne units.
	/// </summary>
	protected void ApplyPerTargetFX(EntityBase entity, EntityBase target)
	{
		if (entity.EntityDefinition.HasAttackFxType(AttackFX.Knockback))
		{
			// The source cell is recorded for every target, but only living ground units are
			// switched to the knockback move agent.
			target.EntityState.LastDamageSourceCell = entity.EntityState.CurrentCell;

			if (target.EntityState.IsAlive && target.IsOfType(EntityType.Unit) && !target.IsOfType(EntityType.Air))
			{
				target.EntityState.ChangeAgent(MoveAgent.MOVE_KNOCKBACK);
			}
		}

		// Wet targets cannot be ignited. Units get a human or zombie ignite group; anything else
		// gets an ignite effect whose damage comes from the tuning variable, defaulting to 0.
		if (entity.EntityDefinition.HasAttackFxType(AttackFX.Ignite) && target.EntityState.IsAlive && !target.EntityState.IsWet)
		{
			if (target.IsOfType(EntityType.Unit))
			{
				if (target.IsOfType(EntityType.Human))
				{
					EntityEffectGroup.CreateIgnitedHumanEffectGroup(EntityEffectBase.SOURCE_ID_FIRE, target.EntityState.EntityEffectManager, new EffectSource(entity));
				}
				else
				{
					EntityEffectGroup.CreateIgnitedZombieEffectGroup(EntityEffectBase.SOURCE_ID_FIRE, target.EntityState.EntityEffectManager, new EffectSource(entity));
				}
			}
			else
			{
				target.EntityState.EntityEffectManager.ApplyOrRefreshIgnitedEffect(
					EntityEffectBase.SOURCE_ID_FIRE,
					new EffectSource(entity),
					TuningVariables.Instance().GetVariableAsFloat("Fire DPS Building", 0.0f),
					-1.0f
				);
			}
		}

		// Instantly kills a living ground unit with its death VFX suppressed.
		if (entity.EntityDefinition.HasAttackFxType(AttackFX.Fall) && target.EntityState.IsAlive && target.IsOfType(EntityType.Unit) && !target.IsOfType(EntityType.Air))
		{
			target.EntityState.Kill(new EffectSource(entity), suppressVFX: true);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.Wet) && target.EntityState.IsAlive)
		{
			// The duration comes from tuning and defaults to 2 seconds, and the target's current
			// on-fire flag is passed along with it.
			target.EntityState.EntityEffectManager.ApplyOrRefreshWetEffect(EntityEffectBase.SOURCE_ID_WET, TuningVariables.Instance().GetVariableAsFloat("Wet Duration", 2.0f), target.EntityState.IsOnFire);
		}

        // Replaces a living zombie with a civilian of the same level on the same cell, then kills
        // the zombie quietly. The civilian's kind depends on the zombie definition's name suffix.
        if (entity.EntityDefinition.HasAttackFxType(AttackFX.Cure) && target.EntityState.IsAlive && target.IsOfType(EntityType.Zombie))
        {
            string unitType;
            if (target.EntityDefinition.Name.EndsWith("SpeedyZombie") || target.EntityDefinition.Name.EndsWith("HippieZombie"))
            {
                unitType = "CivilianFemale";
            }
            else
            {
                unitType = "CivilianMale";
            }

            // The civilian is added to the attacker troops but then set to the Town team, hostile
            // to the Horde and homed at the bunker. Its facing and previous cell are copied from
            // the zombie so it takes the zombie's place smoothly.
            UnitBase cure = mWorld.AttackerTroops.AddUnit(unitType, target.EntityDefinition.Level,
                EntityGroup.Defend, target.EntityState.CurrentCell, false, UnitSpawnOptions.None);
            cure.Team = EntityTeam.Town;
            cure.TeamsAggressiveAgainst = EntityTeam.Horde;
            cure.EntityState.Home = mWorld.Bunker;
            cure.EntityState.AnimationState.FacingDirection = target.EntityState.AnimationState.FacingDirection;
            cure.EntityState.PreviousCell = target.EntityState.PreviousCell;

            target.EntityState.Kill(new EffectSource(entity), suppressVFX: true);

            // If this is our first zombie cured...
            if (mWorld.ScriptManager.GetScriptVariable(SCRIPT_VARIABLE_ZOMBIE_CURED) == 0)
            {
                // Set the script variable to serve as a trigger for narrative
                mWorld.ScriptManager.SetVolatileScriptVariable(SCRIPT_VARIABLE_ZOMBIE_CURED, 1);
            }
        }

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.Squash) && target.IsOfType(EntityType.Unit) && !target.IsOfType(EntityType.Air))
		{
			// The squashed flag is set even on a target that is already dead; only a living target
			// is killed.
			target.EntityState.AnimationState.IsSquashed = true;

			if (target.EntityState.IsAlive)
			{
				target.EntityState.Kill(new EffectSource(entity));
			}
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.Shock))
		{
			// Building the source id from this entity's ID keeps shocks from different attackers
			// as separate effect sources.
			string sourceId = "shck" + entity.ID.ToString();
			// Can't count on this shock being from a building, so
			// set the effect damage manually by casting the fort attack damage
			// up by the fort improvement bonus
			float effectDamage = ((entity.EntityState.SpawningEntity == null) ?
				entity.EntityDefinition.DamagePerShot :
				entity.EntityState.SpawningEntity.EntityDefinition.DamagePerShot *
				entity.EntityState.SpawningEntity.EntityState.DamageModification);

			// A target that is already shocked is skipped, so the effect is not refreshed by
			// repeated hits.
			if (target.EntityState.IsAlive && target.IsOfType(EntityType.Unit) && !target.IsOfType(EntityType.Air)
				&& !target.EntityState.EntityEffectManager.HasEffectOfType(EntityEffectType.Shocked))
			{
				target.EntityState.EntityEffectManager.ApplyOrRefreshShockedEffect(
					sourceId,
					new EffectSource(entity),
					effectDamage,
					1.6f, // Hardcoded for now
					entity.EntityDefinition.SplashSize,
					entity.TeamsAggressiveAgainst
				);
			}
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.FlowerSpray))
		{
			GameObject flowerPing = mWorld.VFX.CreateFlowerPingVFX(entity.EntityDefinition.Level);
			if (flowerPing != null)
			{
				// Parenting the ping to the target makes it follow the target as it moves.
				flowerPing.transform.parent = target.gameObject.transform;	
				flowerPing.transform.localPosition = Vector3.zero;
			}
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.WeRally) && target.IsOfType(EntityType.Zombie))
		{
			// Uses the rally spell at this entity's level; if the template or that level is
			// missing, nothing happens.
			SpellTemplate rallyTemplate = SpellTemplateModel.Instance().GetTemplateByName("HeroRally");
			if (rallyTemplate != null)
			{
				SpellDefinition rallyDef = rallyTemplate.FindDefinitionByLevel(entity.EntityDefinition.Level);
				if (rallyDef != null)
				{
					Vector3 worldPosition = mWorld.GridToWorldPosition(target.EntityState.CurrentCell);					
					GameObject rallyVFX = mWorld.VFX.CreateRallyVFX();
					rallyVFX.transform.localPosition = worldPosition;
					EntityEffectGroup.CreateOrRefreshRallyBuffEffectGroup(target.EntityState.EntityEffectManager, rallyDef.Duration1, rallyDef.MoveSpeedMultiplier,
						rallyDef.Damage1, rallyDef.Damage2, rallyDef.Radius2);

					if (!target.EntityState.Enraged)
					{
						// Rally enrages the zombies
						target.EntityState.Enrage();
					}
				}
			}
		}
	}

	/// <summary>
	/// Called once from BeginBurst at the start of every burst, as opposed to once per shot.
	/// </summary>
	protected void ApplyPerBurstFX(EntityBase entity)
	{
		if (entity.EntityDefinition.HasAttackFxType(AttackFX.SpinFireworkVFX))
		{
			GameObject fireworks = mWorld.VFX.CreateSpinFireworksExplosion(entity.EntityDefinition.BurstDuration);
			fireworks.transform.parent = entity.gameObject.transform;
			fireworks.transform.localPosition = Vector3.zero;
			fireworks.SetActive(true);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.ScorchMark))
		{
			GameObject scorchMark = mWorld.VFX.CreateScorchMark();
			scorchMark.transform.position = mWorld.GridToWorldPosition(entity.EntityState.CenterCell);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.BubbleSpray) && entity.EntityState.TargetEntity != null)
		{
			Vector2 targetCell = entity.EntityState.TargetEntity.EntityState.CurrentCell;
			// Angle in degrees from the attacker's cell to its TargetEntity's cell; a target one
			// cell right and one up gives Atan2(1, 1) = 45.
			float angle = Mathf.Atan2(targetCell.y - entity.EntityState.CurrentCell.y, targetCell.x - entity.EntityState.CurrentCell.x) * Mathf.Rad2Deg;

			GameObject bubbleSpray = mWorld.VFX.CreateBubbleSprayVFX(angle);
			bubbleSpray.transform.position = entity.gameObject.transform.position;
			bubbleSpray.SetActive(true);
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.FlowerSpray) && entity.EntityState.TargetEntity != null)
		{
			Vector2 targetCell = entity.EntityState.TargetEntity.EntityState.CurrentCell;
			float angle = Mathf.Atan2(targetCell.y - entity.EntityState.CurrentCell.y, targetCell.x - entity.EntityState.CurrentCell.x) * Mathf.Rad2Deg;

			GameObject flowerSpray = mWorld.VFX.CreateFlowerSprayVFX(angle, entity.EntityDefinition.Level);
			if (flowerSpray != null)
			{
				flowerSpray.transform.position = entity.gameObject.transform.position;
			}
		}

		if (entity.EntityDefinition.HasAttackFxType(AttackFX.InstaZombie))
		{
			EntityBase target = entity.EntityState.TargetEntity;
			// Only non-hero humans that are not already being zombified get the effect.
			if (target != null && target.IsOfType(EntityType.Human) && !target.IsOfType(EntityType.Hero) && !target.EntityState.EntityEffectManager.HasEffectOfType(EntityEffectType.Zombify))
			{
				target.EntityState.EntityEffectManager.ApplyOrStackZombifyEffect(EntityEffectBase.SOURCE_ID_ZOMBIFY, 2.0f, 1);
			}
		}
	}

	/// <summary>
	/// Plays the hit sound, scales the amount for bonus target types, applies it, and then reports
	/// the hit to the attacker.
	/// </summary>
	protected void ApplyDamage(EntityBase attacker, EntityBase recipient, float amount, EffectSource source, bool isTrueDamage = false)
	{
		SundownAudioManager.Instance.PlayEntityHitSfx(recipient);

		// Apply bonus damage to applicable target types.
		if (recipient.IsOfType(attacker.EntityDefinition.BonusDamageTargets))
		{
			// Example: 20 damage against a bonus target type with a multiplier of 1.5 becomes 30.
			// The attacker's damage-dealt callback also receives the multiplied amount.
			amount *= attacker.EntityDefinition.BonusDamageMultiplier;
		}

		recipient.EntityState.ApplyDamage(amount, source, isTrueDamage: isTrueDamage);

		attacker.EntityState.OnEntityDamageDealt(attacker, recipient, amount, source, EventArgs.Empty);
	}
}
