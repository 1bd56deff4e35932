/*
 * Fires mortar-style projectiles by taking one from the projectile pool and copying the firing
 * entity's team, damage, start cell, sprite scale, explosion settings and air/ground targeting
 * onto it. For AI shots (no manual attack requested), the target cell is first moved to lead a
 * moving target and then scattered at random before launch. Manual shots keep the exact cell and
 * show a reticle there instead. Enter fills the static tuning fields and the wall distance from
 * the world, so it must run before FireShot. These fields are static, so every mortar shares them.
 */
using UnityEngine;

public class AttackMortar : AttackBase
{
    #region Data Members
    /// <summary>
    /// Half the perimeter wall width, set in Enter. ApplyInaccuracy divides by it, so scatter grows
    /// with how far the target is from the mortar.
    /// </summary>
    static float WALL_DISTANCE = 34f;
    /// <summary>
    /// Upper bound on scatter. ApplyInaccuracy wraps the random value into [0, MAX_INACCURACY) with
    /// a modulo.
    /// </summary>
    static float MAX_INACCURACY = 5.0f;
    static float INACCURACY_DEVIATION = 10.0f;
    static float PREDICTION_MULTIPLIER = 1.0f;
    #endregion
        
    #region Methods
    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
        // A wall 68 wide gives 34, so a target 17 cells from the mortar's center gets half the
        // full scatter.
        WALL_DISTANCE = mWorld.PerimeterWall.Width/2f;
        MAX_INACCURACY = TuningVariables.Instance().GetVariableAsFloat("AI Mortar Inaccuracy", MAX_INACCURACY);
        INACCURACY_DEVIATION = TuningVariables.Instance().GetVariableAsFloat("AI Mortar Inaccuracy Deviation", INACCURACY_DEVIATION);
        PREDICTION_MULTIPLIER = TuningVariables.Instance().GetVariableAsFloat("AI Mortar Prediction Multiplier", PREDICTION_MULTIPLIER);
    }
    
    //--------------------------------------------------------------------------------------------
    //  Override Methods
    //--------------------------------------------------------------------------------------------
    
    public override void FireShot(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
    {
        base.FireShot(entity, targetEntity, targetCell);

        EntityState state = entity.EntityState;
        // GetProjectile returns null when the pool yields nothing. In that case there is no
        // launch, no animation trigger and no aggro increase.
        UnitBase bullet = GetProjectile(entity, targetEntity, targetCell);
        if (bullet != null)
        {
            // Only AI shots get prediction and scatter. A manual shot keeps the cell the player
            // picked.
            if (state.ManualAttackRequested == false)
            {
                if (targetEntity != null)
                {
                    // Lead is only computed against an actual entity, using the bullet's current
                    // speed as its flight speed.
                    targetCell = ApplyPrediction(entity, targetEntity, targetCell, bullet.EntityState.CurrentSpeed);
                }
                // Scatter is applied after prediction, so it offsets the predicted cell. The
                // result is written back because GetProjectile stored the unadjusted cell.
                targetCell = ApplyInaccuracy(entity, targetCell);
                bullet.EntityState.CurrentTargetCell = targetCell;
            }

            LaunchProjectile(entity, targetEntity, bullet, targetCell);
            entity.EntityState.OnProjectileSpawned(bullet, System.EventArgs.Empty);

            // Every child animator gets the "Fire" trigger.
            Animator[] animators = entity.GetComponentsInChildren<Animator>();
            foreach (Animator animator in animators)
            {
                animator.SetTrigger("Fire");
            }

            // Aggro radius only grows here and builds up with each shot.
            state.CurrentAggroRadius += entity.EntityDefinition.AggroRadiusIncreasePerShot;
        }
    }
    
    //--------------------------------------------------------------------------------------------
    
    protected virtual void LaunchProjectile(EntityBase entity, EntityBase targetEntity, UnitBase bullet, Vector2 targetCell)
    {
        EntityState state = entity.EntityState;
        // Activates the pooled bullet before a reticle is shown. This method is virtual, so
        // subclasses can change how the bullet launches.
        bullet.SetActive(true);
        
        ShowReticle(state, bullet, targetCell);
    }
    
    protected void ShowReticle(EntityState state, EntityBase bullet, Vector2 targetCell)
    {
        // Reticles are only shown for manual attacks.
        if (state.ManualAttackRequested)
        {
            GameObject reticle;
            if (bullet.EntityDefinition.SplashSize > 0f)
            {
               reticle = mWorld.ReticleManager.GetReticleForProjectile(bullet.EntityDefinition.Name, bullet.EntityDefinition.SplashSize);
            }
            else
            {
                // A projectile with no positive splash size gets a reticle of size 2.0.
                reticle = mWorld.ReticleManager.GetReticleForProjectile(bullet.EntityDefinition.Name, 2.0f);
            }
            
            if (reticle != null)
            {
                // The reticle is added to the bullet's GameObjectList, linking it to that bullet.
                bullet.EntityState.GameObjectList.Add(reticle);
                reticle.SetActive(true);
                reticle.transform.position = World.GetInstance().GridToWorldPosition(targetCell);
            }
        }
    }

    protected UnitBase GetProjectile(EntityBase entity, EntityBase targetEntity, Vector2 targetCell)
    {
        // An empty CurrentProjectileName falls back to "MortarRound". The fetch also uses the
        // firing entity's level.
        string projectileName = (entity.EntityState.CurrentProjectileName != string.Empty) ? entity.EntityState.CurrentProjectileName : "MortarRound";
        UnitBase projectile = World.GetInstance().ProjectilePool.FetchProjectile(projectileName, entity.EntityDefinition.Level);
        if (projectile != null)
        {
            projectile.Spawn(UnitSpawnOptions.PlaySpawnSfx);
            projectile.EntityState.TargetEntity = targetEntity;
            projectile.EntityState.SpawningEntity = entity;

            // This is the unadjusted cell. FireShot overwrites it for AI shots.
            projectile.EntityState.CurrentTargetCell = targetCell;

            // The projectile starts at the spawner's SpawnCell, and that cell is also recorded as
            // StartCell.
            projectile.EntityState.CurrentCell = entity.EntityState.SpawnCell;
            projectile.EntityState.StartCell = projectile.EntityState.CurrentCell;
            
            SpriteRendererFader fader = projectile.GetComponent<SpriteRendererFader>();
            if (fader != null)
            {
                // A fader that is already enabled fades in over 0.05 right away. Otherwise it is
                // set to fade in automatically after a 0.05 delay and then enabled.
                if (fader.enabled)
                {
                    fader.AutoStart = false;
                    fader.FadeIn(0.05f, true);
                }
                else
                {
                    fader.DirectionOut = false;
                    fader.AutoStart = true;
                    fader.Delay = 0.05f;
                    fader.enabled = true;
                }
            }
            // Damage is the projectile's BurstDuration times the spawner's DamagePerShot times
            // DamageModification; for example 2 × 10 × 1.5 = 30.
            projectile.EntityDefinition.DamagePerShot = projectile.EntityDefinition.BurstDuration * entity.EntityDefinition.DamagePerShot 
                                                      * entity.EntityState.DamageModification;
            projectile.EntityDefinition.FriendlyFire = entity.EntityDefinition.FriendlyFire;
            projectile.Team = entity.Team;
            projectile.TeamsAggressiveAgainst = entity.TeamsAggressiveAgainst;
            projectile.EntityState.AddSpriteScaleMultiplier("spawner", entity.EntityState.CurrentSpriteScale);
            
            // explicitly set the world coordinate to be the same as the cell coordinate
            projectile.transform.position = World.GetInstance().GridToWorldPosition(projectile.EntityState.CurrentCell);
            
            projectile.EntityState.CurrentExplosionParams = entity.EntityState.CurrentExplosionParams;
            if (targetEntity != null)
            {
                // An Air-type target makes the projectile target air; any other target, or no
                // target, gives ground.
                projectile.EntityDefinition.Targets = targetEntity.IsOfType(EntityType.Air) ? EntityTargetType.Air : EntityTargetType.Ground;
            }
            else
            {
                projectile.EntityDefinition.Targets = EntityTargetType.Ground;
            }
        }        
        return projectile;
    }
    
    private Vector2 ApplyInaccuracy(EntityBase entity, Vector2 originalTargetCell)
    {
        // The distance is measured from the mortar's CenterCell and is not clamped. A target
        // beyond WALL_DISTANCE gives a farness above 1.
        var distanceToWall = (originalTargetCell - entity.EntityState.CenterCell).magnitude;
        var farness = distanceToWall / WALL_DISTANCE; // 0-1 on zero being adjacent to mortar and 1 being on the wall
        
        // The absolute value of the random draw keeps the scatter non-negative.
        var inaccuracyDegrees = Mathf.Abs(mWorld.AIEngine.NormallyDistributedRandomRange(0, INACCURACY_DEVIATION));
        // Worked example: a draw of 12.3 wraps to 2.3 with a cap of 5, and a farness of 0.5 gives
        // a 1.15-cell offset.
        inaccuracyDegrees %= MAX_INACCURACY;
        inaccuracyDegrees *= farness; // Less near.
        
        // The offset has length inaccuracyDegrees in cell units along a random direction. A zero
        // random vector normalizes to zero, giving no offset.
        var possibleTargetCell = mWorld.AIEngine.RandomInsideUnitCircle().normalized;    // random normal vector
        possibleTargetCell.x = originalTargetCell.x + (possibleTargetCell.x * inaccuracyDegrees);
        possibleTargetCell.y = originalTargetCell.y + (possibleTargetCell.y * inaccuracyDegrees);
        return possibleTargetCell;
    }
    
    private Vector2 ApplyPrediction(EntityBase entity, EntityBase targetEntity, Vector2 originalTargetCell, float projectileSpeed)
    {
        // A stationary target, or a multiplier of 0 or less, returns the original cell unchanged.
        if (PREDICTION_MULTIPLIER > 0 && targetEntity.EntityState.IsMoving == true)
        {
            // Only the direction of recent movement is used (Previous2Cell to CurrentCell), so
            // jumps in distance between cells don't change the size of the lead.
            var targetMovement = (targetEntity.EntityState.CurrentCell - targetEntity.EntityState.Previous2Cell);
            var bulletPath = targetEntity.EntityState.CurrentCell - entity.EntityState.SpawnCell;
            
            // Flight time to the target's current cell; for example, a distance of 10 at speed 5
            // gives 2.
            var timeSpentTravelling = bulletPath.magnitude / projectileSpeed;
            
            var guessOfTargetMovement = targetEntity.EntityState.CurrentSpeed * timeSpentTravelling;
            
            // Second estimate: project the target forward by the guessed distance and re-time the
            // flight to that point.
            var bulletPathWithTargetMovement = (targetEntity.EntityState.CurrentCell + targetMovement.normalized * guessOfTargetMovement);
            var guessOfBulletPath = bulletPathWithTargetMovement - entity.EntityState.SpawnCell;
            
            var guessOfTimeSpentTravelling = guessOfBulletPath.magnitude / projectileSpeed;
            var newTimeCandidate = guessOfTimeSpentTravelling - timeSpentTravelling;
            
            // meh, the prediction-angular-error is SOMETIMES negative.
            var predictionAngularError = (newTimeCandidate - timeSpentTravelling) / guessOfTargetMovement;
            // Worked example: with t=2, a target speed of 1 (guess 2) and a re-timed flight of
            // 2.2, newTimeCandidate is 0.2. The error is (0.2-2)/2 = -0.9, and the lead is -2/-0.9
            // ≈ 2.22 cells before scaling.
            var predictionMultiplier = (-timeSpentTravelling / predictionAngularError);
            predictionMultiplier *= PREDICTION_MULTIPLIER;
            
            // This branch ignores originalTargetCell. The result is the target's current cell
            // pushed along its movement direction.
            var finalPredictedTarget = targetEntity.EntityState.CurrentCell + targetMovement.normalized * predictionMultiplier;
            
            return finalPredictedTarget;
        }
        
        return originalTargetCell;
    }

    #endregion
}
