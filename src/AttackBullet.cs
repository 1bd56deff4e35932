/*
 * Fires pooled bullets and drives the shooter's aim animation. FireShot fetches a projectile by
 * the shooter's current projectile name, falling back to "StandardBullet". It sets the bullet's
 * target, position, damage and team from the shooter, turns animators, rotator and muzzle flash
 * toward the target, and then spawns it. AimBurst plays the aim animation when a warmup is
 * running, and UpdateAim turns the entity toward the burst target cell over that warmup. CancelAim
 * plays the cancel animation under the same warmup condition.
 */
using UnityEngine;
using TorviVia;

public class AttackBullet : AttackBase
{
    public override void FireShot(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
    {
        base.FireShot(entity, targetEntity, targetCell);

        EntityState spawningEntityState = entity.EntityState;
        World curWorld = World.GetInstance();

        string projectileName = (entity.EntityState.CurrentProjectileName != string.Empty) ? entity.EntityState.CurrentProjectileName : "StandardBullet";
        UnitBase bullet = curWorld.ProjectilePool.FetchProjectile(projectileName, entity.EntityDefinition.Level);

        // A null fetch means no projectile was available, and the whole shot is skipped, including
        // its animation and aggro increase.
        if (bullet != null)
        {
            bullet.EntityState.SpawningEntity = entity;

            //if we want to shoot manually, or we don't have a target, we shoot a miss
            if (spawningEntityState.ManualAttackRequested || targetEntity == null || !targetEntity.EntityState.IsAlive)
            {
                // A miss flies in a straight line and explodes on whatever it touches, with no
                // target entity set.
                bullet.EntityState.ChangeAgent(MoveAgent.MOVE_STRAIGHT_LINE);
                bullet.EntityState.ChangeAgent(AttackAgent.ATTACK_EXPLODE_ON_CONTACT);

                // The aim vector is rotated about the spawn cell by a random angle within ±4.5
                // degrees; for a vector (10, 0) and 4.5 degrees, cos≈0.9969 and sin≈0.0785 give
                // (9.97, 0.78).
                Vector2 vTargetMinusStartPos = targetCell - spawningEntityState.SpawnCell;

                float rad = curWorld.AIEngine.RandomRange(-4.5f * Mathf.Deg2Rad, 4.5f * Mathf.Deg2Rad);

                float costheta = Mathf.Cos(rad);
                float sintheta = Mathf.Sin(rad);

                float rotatedVTargetX = vTargetMinusStartPos.x * costheta - vTargetMinusStartPos.y * sintheta;
                float rotatedVTargetY = vTargetMinusStartPos.x * sintheta + vTargetMinusStartPos.y * costheta;

                targetCell = spawningEntityState.SpawnCell + new Vector2(rotatedVTargetX, rotatedVTargetY);
            }
            //otherwise, we shoot at our target tile
            else
            {
                bullet.EntityState.TargetEntity = targetEntity;
            }

            // Both branches reach this line, so a miss travels toward the scattered cell and an
            // aimed shot toward the original one.
            bullet.EntityState.CurrentTargetCell = targetCell;

            bullet.EntityState.CurrentCell = spawningEntityState.SpawnCell;
            // Altitude starts at the shooter's altitude plus the z of its spawn offset; cells and
            // altitude must be set before UpdatePosition places the bullet.
            bullet.EntityState.Altitude = spawningEntityState.Altitude + spawningEntityState.SpawnOffset.z;
            bullet.EntityState.StartCell = bullet.EntityState.CurrentCell;
            bullet.UpdatePosition();

            // Fade in bullet
            SpriteRendererFader fader = bullet.GetComponent<SpriteRendererFader>();

            if (fader != null)
            {
                // An enabled fader fades in at once from transparent; a disabled one is set to
                // fade in automatically after 0.05 seconds once it is enabled.
                if (fader.enabled)
                {
                    fader.AutoStart = false;
                    fader.FadeIn(0.05f, initializeToTransparent: true);
                }
                else
                {
                    fader.DirectionOut = false;
                    fader.AutoStart = true;
                    fader.Delay = 0.05f;
                    fader.enabled = true;
                }
			}

            // Damage is scaled by the bullet's burst duration and the shooter's modifier: burst
            // duration 0.5, shooter damage 20 and modifier 1.5 give 15.
            bullet.EntityDefinition.DamagePerShot = bullet.EntityDefinition.BurstDuration * entity.EntityDefinition.DamagePerShot * entity.EntityState.DamageModification;
            bullet.EntityDefinition.FriendlyFire = entity.EntityDefinition.FriendlyFire;

            // Scale bullet down to size of spawning entity
            bullet.EntityState.AddSpriteScaleMultiplier("spawner", entity.EntityState.CurrentSpriteScale);

			bullet.Team = entity.Team;
            bullet.TeamsAggressiveAgainst = entity.TeamsAggressiveAgainst;

			// Trigger fire in animation
			Animator[] animators = entity.GetComponentsInChildren<Animator>();

			// Atan2 returns -180..180 degrees, so adding 180 maps this grid-space angle into
			// 0..360 for the animator's rotation parameters.
			float spawnTargetAngle = Mathf.Rad2Deg * Mathf.Atan2(targetCell.y - bullet.EntityState.CurrentCell.y, targetCell.x - bullet.EntityState.CurrentCell.x) + 180.0f;
            foreach (Animator animator in animators)
			{
				// Trigger fire
				animator.SetTrigger("Fire");

                // Set rotation because triggering a state out-of-cycle doesn't reset the paramaters
                animator.SetInteger("IRotation", GridUtils.GetDirectionFromAngle(spawnTargetAngle, entity.SpriteState.NumDirections));
				animator.SetFloat("Rotation", spawnTargetAngle);
			}

			// Calculate angle from entity to target and rotate rotator (muzzle fire)
			Vector2 bulletScreenPosition = (Vector2)curWorld.GridToWorldPosition(bullet.EntityState.CurrentCell);
			Vector2 targetScreenPosition = (Vector2)curWorld.GridToWorldPosition(targetCell);

			// This angle is measured between world positions rather than grid cells, so it follows
			// the on-screen direction; the muzzle flash and the bullet use it, while the rotator
			// uses the grid-based offset.
			float worldTargetAngle = 180.0f + Mathf.Atan2(targetScreenPosition.y - bulletScreenPosition.y, targetScreenPosition.x - bulletScreenPosition.x) * Mathf.Rad2Deg;
			float rotationOffset = GridUtils.GetRotationOffsetFromAngle(spawnTargetAngle, entity.SpriteState.NumDirections);

			if (entity.SpriteState.Rotator)
			{
				// Resetting to the identity quaternion first makes the Rotate call absolute
				// instead of adding to the previous shot's rotation.
				entity.SpriteState.Rotator.transform.rotation = new Quaternion();
				entity.SpriteState.Rotator.transform.Rotate(new Vector3(0.0f, 0.0f, 1.0f), rotationOffset);
			}

			if (entity.SpriteState.MuzzleFlash)
			{
				entity.SpriteState.MuzzleFlash.transform.rotation = new Quaternion();
				entity.SpriteState.MuzzleFlash.transform.Rotate(new Vector3(0.0f, 0.0f, 1.0f), worldTargetAngle);
			}

			bullet.transform.rotation = new Quaternion();
			bullet.transform.Rotate(new Vector3(0.0f, 0.0f, 1.0f), worldTargetAngle, Space.World);

            // The bullet is activated before Spawn, and the spawned event fires only after the
            // bullet is fully configured.
            bullet.SetActive(true);
            bullet.Spawn(UnitSpawnOptions.PlaySpawnSfx);

            entity.EntityState.OnProjectileSpawned(bullet, System.EventArgs.Empty);

            // Each shot widens the shooter's aggro radius by the definition's per-shot increase.
            spawningEntityState.CurrentAggroRadius += entity.EntityDefinition.AggroRadiusIncreasePerShot;

            ApplyPerShotFX(entity, bullet.EntityDefinition.DamagePerShot, bullet.EntityState.CurrentExplosionParams);
        }
    }

    public override void AimBurst(EntityBase entity, EntityBase targetEntity, Vector2 targetCell, bool isManual = false)
    {
        base.AimBurst(entity, targetEntity, targetCell, isManual);

        // Trigger aim in animation
        if (entity.EntityState.BurstWarmupTimer > 0.0f)
        {
            Animator[] animators = entity.GetComponentsInChildren<Animator>();
            foreach (Animator animator in animators)
            {
                // Trigger aim
                animator.SetTrigger("Aim");
            }
        }
    }

	public override void UpdateAim(EntityBase entity)
    {
        // Interpolate entity rotation towards target while aiming current projectile
        float fInterpPct = (entity.EntityDefinition.BurstWarmup - entity.EntityState.BurstWarmupTimer) / entity.EntityDefinition.BurstWarmup;
        Vector2 vAttackTarget = entity.EntityState.BurstTargetCell;

        Animator[] animators = entity.GetComponentsInChildren<Animator>();
        if (animators.Length > 0)
        {
            float fDesiredRotation = Mathf.Rad2Deg * Mathf.Atan2(vAttackTarget.y - entity.EntityState.SpawnCell.y, vAttackTarget.x - entity.EntityState.SpawnCell.x) + 180.0f;
            // The first animator's stored rotation is the starting point, so each frame lerps from
            // the previous frame's result toward the target.
            float fCurrentRotation = animators[0].GetFloat("Rotation");

            float newRotation = Mathf.LerpAngle(fCurrentRotation, fDesiredRotation, fInterpPct);
            // LerpAngle can return values outside 0..360, so the result is wrapped back into that
            // range before a direction index is derived from it.
            if (newRotation < 0.0f)
            {
                newRotation += 360.0f;
            }

            if (newRotation > 360.0f)
            {
                newRotation -= 360.0f;
            }


            foreach (Animator animator in animators)
            {
                animator.SetFloat("Rotation", newRotation);

                // Unity doesn't reset parameters when animator switches states until the cycle is complete.
                // Manually set to avoid animations always rotating towards the first direction.
                animator.SetInteger("IRotation", GridUtils.GetDirectionFromAngle(newRotation, entity.SpriteState.NumDirections));
            }

            if (entity.SpriteState.Rotator)
            {
                float rotationOffset = GridUtils.GetRotationOffsetFromAngle(newRotation, entity.SpriteState.NumDirections);

                entity.SpriteState.Rotator.transform.rotation = new Quaternion();
                entity.SpriteState.Rotator.transform.Rotate(new Vector3(0.0f, 0.0f, 1.0f), rotationOffset);
            }
        }
    }

    public override void CancelAim(EntityBase entity)
    {
        base.CancelAim(entity);

        // Cancel is sent only while a warmup is still counting, the same condition AimBurst checks
        // before triggering aim.
        if (entity.EntityState.BurstWarmupTimer > 0.0f)
        {
            Animator[] animators = entity.GetComponentsInChildren<Animator>();
            foreach (Animator animator in animators)
            {
                // Cancel aim
                animator.SetTrigger("CancelAim");
            }
        }
    }
}
