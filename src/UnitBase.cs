/*
 * Runs a unit's presence in the world. Setup names the object, loads its animation set into the
 * sprite state and subscribes to the kill, immortal-defeat and scale events, and OnDestroy removes
 * those subscriptions. Each frame, UpdateEntity ticks effects, position, agents and animation, and
 * UpdateAnimation picks an animation by priority but re-evaluates it at most four times a second
 * unless attacking or jumping changes. A kill creates death visuals chosen by entity type and then
 * calls Despawn, which clears the health bar and raises DespawnRequested. Upgrade queries go
 * through the unit template model by definition name and level.
 */
using TorviVia;
using UnityEngine;

public class UnitBase : EntityBase
{
    /// <summary>
    /// Parent of the sprite renderers; UpdateScale writes its x and y scale, and a null container
    /// turns scaling into a no-op.
    /// </summary>
    public GameObject SpriteContainer;
    public UnitSpriteState UnitSpriteState;

    /// <summary>
    /// Frame index in a walk or run cycle on which Jumper units play the dribble sound.
    /// </summary>
    private static readonly int kDribbleImpactAnimFrame = 3;
    /// <summary>
    /// Used both as the size of the vehicle death explosion visual and as the radius of the
    /// explosion event sent to the world.
    /// </summary>
    private const float VEHICLE_DEATH_EXPLOSION_RADIUS = 1.2f;

    public delegate void UnitDespawnRequestEventHandler(UnitBase sender, System.EventArgs e);
    /// <summary>
    /// Raised at the end of every Despawn call; subscribers run synchronously before Despawn
    /// returns.
    /// </summary>
    public event UnitDespawnRequestEventHandler DespawnRequested;

    /// <summary>
    /// Seconds since the animation choice was last re-evaluated; reset to zero after each
    /// evaluation.
    /// </summary>
    private float mTimeSinceStateChange = 0.0f;
    /// <summary>
    /// Attacking and jumping values as of the last evaluation. A change in either forces an
    /// immediate re-evaluation regardless of the timer.
    /// </summary>
    private bool mWasAttacking = false;
    private bool mWasJumping = false;

    /// <summary>
    /// Must run before the unit updates, because it loads the animation set into UnitSpriteState
    /// and subscribes the three handlers that OnDestroy removes.
    /// </summary>
    public override void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);
        // For example, a definition named Runner at level 2 with ID 17 gives the object name
        // "Runner Lvl 2 17".
        name = definition.Name + " Lvl " + definition.Level + " " + ID;
        EntityAnimationSetDefinition animSetDef =
            EntityAnimationModel.Instance().GetDefinitionById(EntityDefinition.AnimationSetId);
        UnitSpriteState.Setup(animSetDef, EntityDefinition.SpritePrefix, EntityDefinition.ShadowType);
        UnitSpriteState.SetAttackDetails(definition.BurstDuration, definition.ShotsPerBurst);
        // Each handler added here needs a matching removal in OnDestroy; otherwise the entity
        // state's event keeps a delegate pointing at the destroyed unit.
        EntityState.EntityKilled += OnKilled;
        EntityState.ImmortalEntityDefeated += OnImmortalEntityDefeated;
        EntityState.EntityScaleChanged += OnScaleChanged;
        // Applies the definition's scale at once; later changes arrive through OnScaleChanged.
        UpdateScale(definition.SpriteScale);
    }

    /// <summary>
    /// Removes the same three handlers that Setup added.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        EntityState.EntityKilled -= OnKilled;
        EntityState.ImmortalEntityDefeated -= OnImmortalEntityDefeated;
        EntityState.EntityScaleChanged -= OnScaleChanged;
    }

    /// <summary>
    /// Chooses death visuals in a fixed order: zombie, human, vehicle, then the stationary
    /// attractor by name. Only the first matching branch runs. When suppressVFX is set, no visual
    /// is created, but Despawn with the death sound still runs.
    /// </summary>
    protected virtual void OnKilled(EntityBase sender, EffectSource killer, bool suppressVFX, System.EventArgs e)
    {
        if (!suppressVFX)
        {
            if (IsOfType(EntityType.Zombie))
            {
                // A squashed zombie leaves a squashed sprite and plays the squash sound; any other
                // zombie death leaves a ghost.
                if (EntityState.AnimationState.IsSquashed)
                {
                    GameObject go = mWorld.VFX.CreateSquashedUnitVFX();
                    go.transform.localPosition = transform.localPosition;

                    // Depth uses the same sum as the live sprite: cell x plus cell y plus both
                    // render offsets, minus altitude. For example, cell (4,6) with zero offsets
                    // and altitude 1 gives 9, so the effect layers where the unit stood.
                    global::SpriteState.SetDepth(go.GetComponent<SpriteRenderer>(),
                        EntityState.CurrentCell.x + EntityState.RenderOffset.x +
                        EntityState.CurrentCell.y + EntityState.RenderOffset.y -
                        EntityState.Altitude);

                    SquashedUnitVFX squashedEffect = go.GetComponent<SquashedUnitVFX>();
                    float facingDirection;
                    // The squashed sprite takes the killer's facing when the killer is an entity.
                    // Otherwise it uses the unit's own facing turned by pi radians, which is the
                    // reverse direction.
                    if (killer.Type == EffectSource.EffectSourceType.Entity && killer.Entity != null)
                    {
                        facingDirection = killer.Entity.EntityState.AnimationState.FacingDirection;
                    }
                    else
                    {
                        facingDirection = EntityState.AnimationState.FacingDirection + Mathf.PI;
                    }
                    squashedEffect.Initialize(EntityDefinition.SpritePrefix,
                        EntityState.AnimationState.FacingDirection,
                        facingDirection);
                    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.GameplaySquashed);
                }
                else
                {
                    GameObject go = mWorld.VFX.CreateGhost();
                    go.transform.localPosition = transform.localPosition;

                    global::SpriteState.SetDepth(go.GetComponent<SpriteRenderer>(),
                        EntityState.CurrentCell.x + EntityState.RenderOffset.x +
                        EntityState.CurrentCell.y + EntityState.RenderOffset.y -
                        EntityState.Altitude);

                    GhostVFX ghostEffect = go.GetComponent<GhostVFX>();
                    ghostEffect.Initialize(EntityState.AnimationState.FacingDirection, false);
                }
            }
            else if (IsOfType(EntityType.Human))
            {
                // A human leaves both a tombstone and a ghost at its position, and the ghost is
                // initialized with true where a zombie's ghost gets false.
                GameObject tombstone = mWorld.VFX.CreateTombstone();
                tombstone.transform.localPosition = transform.localPosition;

                global::SpriteState.SetDepth(tombstone.GetComponent<SpriteRenderer>(),
                    EntityState.CurrentCell.x + EntityState.RenderOffset.x +
                    EntityState.CurrentCell.y + EntityState.RenderOffset.y -
                    EntityState.Altitude);

                GameObject go = mWorld.VFX.CreateGhost();
                go.transform.localPosition = transform.localPosition;

                // The ghost's depth is 0.5 away from the tombstone's, so the two never share a
                // depth.
                global::SpriteState.SetDepth(go.GetComponent<SpriteRenderer>(),
                    EntityState.CurrentCell.x + EntityState.RenderOffset.x +
                    EntityState.CurrentCell.y + EntityState.RenderOffset.y -
                    EntityState.Altitude - 0.5f);

                GhostVFX ghostEffect = go.GetComponent<GhostVFX>();
                ghostEffect.Initialize(EntityState.AnimationState.FacingDirection, true);
            }
            else if (IsOfType(EntityType.Vehicle))
            {
                Explosion explosion = mWorld.VFX.GetExplosion();
                // The explosion and scorch mark sit at the cell's world position, ignoring render
                // offset and altitude, while the other effects copy the unit's transform.
                explosion.transform.position = mWorld.GridToWorldPosition(EntityState.CurrentCell);
                explosion.Explode(VEHICLE_DEATH_EXPLOSION_RADIUS);

                // Lets the world react to a blast at the same cell and radius as the visual.
                mWorld.DispatchExplosionEvent(EntityState.CurrentCell, VEHICLE_DEATH_EXPLOSION_RADIUS, 0.0f, null);

                GameObject scorchMark = mWorld.VFX.CreateScorchMark();
                scorchMark.transform.position = mWorld.GridToWorldPosition(EntityState.CurrentCell);
            }
            else if (EntityDefinition.Name == "ZombieAttractorStationary")
            {
                // The stationary attractor is matched by its definition name, not its type, and
                // leaves a skeleton sprite.
                GameObject go = mWorld.VFX.CreateCowSkeleton();
                go.transform.localPosition = transform.localPosition;

                global::SpriteState.SetDepth(go.GetComponent<SpriteRenderer>(),
                    EntityState.CurrentCell.x + EntityState.RenderOffset.x +
                    EntityState.CurrentCell.y + EntityState.RenderOffset.y -
                    EntityState.Altitude);
            }
        }

        // Runs for every kill, so despawning and the death sound happen even when visuals were
        // suppressed or no branch matched.
        Despawn(UnitDespawnOptions.PlayDeathSfx);
    }

    /// <summary>
    /// A defeated immortal entity only plays the death sound; this handler does not despawn it.
    /// </summary>
    protected virtual void OnImmortalEntityDefeated(EntityBase sender, EffectSource effectSource,
        System.EventArgs e)
    {
        SundownAudioManager.Instance.PlayUnitDeathSfx(this);
    }

    private void OnScaleChanged(EntityBase sender, float newScale, System.EventArgs e)
    {
        UpdateScale(newScale);
    }

    /// <summary>
    /// Places the unit at its logical cell and keeps its shadow on the ground.
    /// </summary>
    public override void UpdatePosition()
    {
        // The sprite is placed at the cell plus render offset and lifted by altitude.
        Vector3 position = mWorld.GridToWorldPosition(EntityState.CurrentCell.x + EntityState.RenderOffset.x,
            EntityState.CurrentCell.y + EntityState.RenderOffset.y,
            EntityState.Altitude);

        transform.position = position;
        if (null != SpriteState.Shadow)
        {
            // When the unit is airborne, the shadow goes to the same spot at altitude zero so it
            // stays on the ground beneath the unit. At zero or negative altitude, it shares the
            // unit's position.
            if (EntityState.Altitude > 0.0f)
            {
                Vector3 groundedPosition = mWorld.GridToWorldPosition(EntityState.CurrentCell.x + EntityState.RenderOffset.x,
                    EntityState.CurrentCell.y + EntityState.RenderOffset.y,
                    0.0f);
                SpriteState.Shadow.transform.position = groundedPosition;
            }
            else
            {
                SpriteState.Shadow.transform.position = position;
            }
        }
    }

    /// <summary>
    /// Per-frame update of effects, position, agents, animation, fade and health bar.
    /// </summary>
    public override void UpdateEntity()
    {
        base.UpdateEntity();

        // Effects tick only while the unit is alive, but position, agents, fade and the health bar
        // still update for dead units.
        if (EntityState.IsAlive)
        {
            EntityState.EntityEffectManager.Update(World.DeltaTime);
        }

        UpdatePosition();

        float DeltaTime = World.DeltaTime;

        // Unit AI
        EntityState.UpdateAgents(this, DeltaTime);

        // Debug
        UpdateAgentDebugInformation();

        // Animate sprite unless unit is hidden
        if (EntityState.Active && !Hidden)
        {
            // Hidden or inactive units skip this block, so their animation timer and throttle
            // state stand still until they are shown again.
            UpdateAnimation(EntityState.AnimationState, EntityState.CurrentCell);
            UnitSpriteState.SetDepth(EntityState.CurrentCell.x + EntityState.RenderOffset.x +
                EntityState.CurrentCell.y + EntityState.RenderOffset.y -
                EntityState.Altitude);
        }

        // Fade and health bar update whatever the unit's visibility.
        UnitSpriteState.UpdateFade();
        UpdateHealthBar();
    }

    /// <summary>
    /// Handle updates to animations, including Sfx, and sprite offsets.
    /// </summary>
    public void UpdateAnimation(EntityAnimationState animationState, Vector2 newPos)
    {
        // At 60 frames per second, for example, roughly fifteen frames accumulate before the timer
        // passes 0.25 and triggers a re-evaluation.
        mTimeSinceStateChange += World.DeltaTime;

        bool needSpriteStateUpdate = false;

        // Throttle sprite animation change updates to once per quarter second
        if (mTimeSinceStateChange > 0.25f ||
            EntityState.Attacking != mWasAttacking ||
            EntityState.Jumping != mWasJumping)
        {
            // Projectiles do not reset animations, they are controlled by the building which fires them
            // Projectiles can have death effects (e.g. fireball) so the animation needs to persist a while
            if (IsOfType(EntityType.Projectile))
            {
                if (UnitSpriteState.CurrentAnimationType != EntityAnimationSetDefinition.EntityAnimationType.Idle)
                {
                    UnitSpriteState.SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Idle);
                    needSpriteStateUpdate = true;
                }
            }
            else
            {
                // Only query the attacking/jumping state 4 times a second
                mWasAttacking = EntityState.Attacking;
                mWasJumping = EntityState.Jumping;

                // Attempt to play animations with a priority system
                if (animationState.IsDancing)
                {
                    if (UnitSpriteState.CurrentAnimationType != EntityAnimationSetDefinition.EntityAnimationType.Dance)
                    {
                        UnitSpriteState.SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Dance);
                        needSpriteStateUpdate = true;
                    }
                }
                else if (animationState.IsPanicked || animationState.IsShocked)
                {
                    if (UnitSpriteState.CurrentAnimationType != EntityAnimationSetDefinition.EntityAnimationType.Panic)
                    {
                        UnitSpriteState.SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Panic);
                        needSpriteStateUpdate = true;
                    }
                }
                else if (mWasAttacking)
                {
                    // A unit with no attack animations keeps whatever animation it already had
                    // while attacking.
                    if (UnitSpriteState.HasAttackAnimations &&
                        UnitSpriteState.CurrentAnimationType != EntityAnimationSetDefinition.EntityAnimationType.Attack)
                    {
                        UnitSpriteState.SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Attack);
                        needSpriteStateUpdate = true;
                    }
                }
                else if (animationState.IsMoving)
                {
                    if (mWasJumping)
                    {
                        if (UnitSpriteState.CurrentAnimationType != EntityAnimationSetDefinition.EntityAnimationType.Jump)
                        {
                            UnitSpriteState.SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Jump);
                            needSpriteStateUpdate = true;
                        }
                    }
                    else if (UnitSpriteState.HasWalkAnimations == false ||
                            EntityState.CurrentSpeed > (EntityDefinition.MovementSpeed + 0.01f) ||
                            animationState.IsPanicked)
                    {
                        // Run is chosen when there are no walk animations or when current speed
                        // exceeds the definition speed by more than 0.01. For example, a
                        // definition speed of 1.0 and a current speed of 1.02 picks run.
                        if (UnitSpriteState.CurrentAnimationType != EntityAnimationSetDefinition.EntityAnimationType.Run)
                        {
                            UnitSpriteState.SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Run);
                            needSpriteStateUpdate = true;
                        }
                    }
                    else
                    {
                        if (UnitSpriteState.CurrentAnimationType != EntityAnimationSetDefinition.EntityAnimationType.Walk)
                        {
                            UnitSpriteState.SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Walk);
                            needSpriteStateUpdate = true;
                        }
                    }
                }
                else if (animationState.IsInteracting)
                {
                    if (UnitSpriteState.CurrentAnimationType != EntityAnimationSetDefinition.EntityAnimationType.Interaction)
                    {
                        UnitSpriteState.SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Interaction);
                        needSpriteStateUpdate = true;
                    }
                }
                else
                {
                    if (UnitSpriteState.CurrentAnimationType != EntityAnimationSetDefinition.EntityAnimationType.Idle)
                    {
                        UnitSpriteState.SetAnimationType(EntityAnimationSetDefinition.EntityAnimationType.Idle);
                        needSpriteStateUpdate = true;
                    }
                }
            }

            // Reset after every evaluation, including the projectile branch.
            mTimeSinceStateChange = 0.0f;
        }

        // Update the actual sprite renderer components
        global::SpriteState.DirectionOffset curDirectionOffset = UnitSpriteState.CurrentAnimationDirection;
        // Direction and frame are captured before the sprite state updates, so the checks below
        // can detect a frame step or direction change caused by that update.
        int curAnimFrame = UnitSpriteState.CurrentAnimFrame;
        UnitSpriteState.UpdateAnimation(ID, animationState.FacingDirection, EntityState.Altitude,
            animationState.IsShocked);

        // Checked only when the frame changes, so the dribble plays once per cycle rather than on
        // every call spent on the impact frame.
        if (IsOfType(EntityType.Jumper) && curAnimFrame != UnitSpriteState.CurrentAnimFrame)
        {
            UpdateDribbleSfx();
        }

        if (needSpriteStateUpdate ||
            curDirectionOffset != UnitSpriteState.CurrentAnimationDirection)
        {
            EntityAnimationParametersDefinition curParams = UnitSpriteState.CurrentAnimationParameters;
            // If the current direction has no listed offset, the previous SpawnOffset stays in
            // place.
            if (curParams != null && curParams.ProjectileSpawnOffsets.ContainsKey(UnitSpriteState.CurrentAnimationDirection))
            {
                Vector3 offset = curParams.ProjectileSpawnOffsets[UnitSpriteState.CurrentAnimationDirection];
                EntityState.SpawnOffset = new Vector3(offset.x, offset.y, offset.z);
            }
        }
    }

    /// <summary>
    /// Plays the unit's spawn sound effect when requested by the spawn options.
    /// </summary>
    public virtual void Spawn(UnitSpawnOptions spawnOptions = UnitSpawnOptions.None)
    {
        // The flag is tested with a bitwise AND, so other flags combined with PlaySpawnSfx do not
        // stop the sound.
        if ((spawnOptions & UnitSpawnOptions.PlaySpawnSfx) != 0)
        {
            SundownAudioManager.Instance.PlayUnitSpawnSfx(this);
        }
    }

    /// <summary>
    /// Removes the unit's health bar, optionally plays the death sound effect and raises
    /// the despawn request event.
    /// </summary>
    public virtual void Despawn(UnitDespawnOptions despawnOptions = UnitDespawnOptions.None)
    {
        if ((despawnOptions & UnitDespawnOptions.PlayDeathSfx) != 0)
        {
            SundownAudioManager.Instance.PlayUnitDeathSfx(this);
        }

        // Ensure the unit's health bar is removed
        if (mHealthBar != null)
        {
            // The health bar is unregistered through a scene object found by name. If that object
            // is missing, the reference is still cleared.
            GameObject overlayGo = GameObject.Find("UiFaceplateManager");
            if (overlayGo != null)
            {
                TorviVia.UiFaceplateManager overlay = overlayGo.GetComponent<TorviVia.UiFaceplateManager>();
                overlay.UnregisterForHealthBar(this, string.Empty);
            }
            mHealthBar = null;
        }

        if (null != DespawnRequested)
        {
            DespawnRequested(this, new System.EventArgs());
        }
    }

    /// <summary>
    /// Returns the next level's research cost, or an empty count when no definition exists one
    /// level up.
    /// </summary>
    public virtual ResourceCount GetUpgradeResourceCount()
    {
        UnitDefinition upgradeDefinition = GetUpgradeDefinition();
        if (upgradeDefinition == null)
        {
            // Empty count if there is no upgrade
            return new ResourceCount();
        }

        return upgradeDefinition.ResearchCost;
    }

    public virtual UnitDefinition GetUpgradeDefinition()
    {
        // Asks the template for level + 1, so a level 3 unit yields the level 4 definition.
        return UnitTemplateModel.Instance()
            .GetTemplateByName(EntityDefinition.Name)
            .FindDefinitionByLevel(EntityDefinition.Level + 1);
    }

    public virtual UnitDefinition GetMaxLevelDefinition()
    {
        return UnitTemplateModel.Instance()
            .GetTemplateByName(EntityDefinition.Name)
            .GetHighestLevelDefinition();
    }
    
    /// <summary>
    /// Returns true if the unit can jump. Whether a unit is capable of jumping is stored as
    /// an entity state because it is a capability-based trait (as opposed to being class-based).
    /// </summary>
    public virtual bool CanJump()
    {
        // Returns false while a jump is under way, and for any unit whose definition type is not
        // equal to Jumper.
        return !EntityState.Jumping && EntityType.Jumper == EntityDefinition.EntityType;
    }

    /// <summary>
    /// Renders the unit invisible.
    /// </summary>
    public override void Hide()
    {
        // The guard keeps repeated calls from calling the sprite state's Hide more than once.
        if (!Hidden)
        {
            UnitSpriteState.Hide();
            Hidden = true;
        }
    }

    /// <summary>
    /// Sets the model's renderer back to visible. See Hide().
    /// </summary>
    public override void Show()
    {
        if (Hidden)
        {
            UnitSpriteState.Show();
            Hidden = false;
        }
    }

    /// <summary>
    /// Sets the sprite container's horizontal and vertical scale to the given value.
    /// </summary>
    private void UpdateScale(float scale)
    {
        if (SpriteContainer != null)
        {
            Vector3 localScale = SpriteContainer.transform.localScale;
            // Only x and y change; z keeps its current value.
            localScale.x = localScale.y = scale;

            SpriteContainer.transform.localScale = localScale;
        }
    }

    private void UpdateDribbleSfx()
    {
        if (UnitSpriteState.CurrentAnimationType == EntityAnimationSetDefinition.EntityAnimationType.Walk ||
            UnitSpriteState.CurrentAnimationType == EntityAnimationSetDefinition.EntityAnimationType.Run)
        {
            // Plays the dribble sound only on the impact frame of a walk or run cycle.
            if (kDribbleImpactAnimFrame == UnitSpriteState.CurrentAnimFrame)
            {
                SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.GameplayZombieDribble);
            }
        }
    }

    /// <summary>
    /// Swaps out the unit's asset at runtime. Demo/test use only.
    /// </summary>
    public void DEBUG_OverrideAsset(string assetPrefix, string animationSetId, float scale, float movementspeed)
    {
        // Replaces the animation set by id with a generic shadow and scales the whole transform
        // rather than the sprite container. The new speed is written into EntityDefinition before
        // movement speed is recalculated.
        UnitSpriteState.Setup(EntityAnimationModel.Instance().EntityAnimationSets[animationSetId], assetPrefix, EntityShadowType.Generic);
        transform.localScale = new Vector3(scale, scale, 1.0f);

        EntityDefinition.MovementSpeed = movementspeed;
        EntityState.RecalculateMovementSpeed();
    }

    public bool IsHero
    {
        get
        {
            // Determined only by the definition name.
            return EntityDefinition.Name == "Hero";
        }
    }
}
