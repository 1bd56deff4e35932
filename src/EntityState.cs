/*
 * Holds the runtime state of one game entity: grid position history, health and death, targeting,
 * construction and boost timing, carried resources, burst-attack counters and behaviour flags. The
 * constructor wires up eight agent managers from the scene's AIEngine and a path finder.
 * SetupEntityState must then run to compute max health, fill health, and load speed, offsets,
 * aggro and range values from a definition. Each frame UpdateAgents ticks the agents in a fixed
 * order. ApplyDamage, ApplyHeal, Kill and ResetHealth change health through the clamping
 * CurrentHealth setter. State changes are announced through C# events, and damage, kills and
 * targeting are recorded in an EntityTrackingHistory.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TorviVia;

/// <summary>
/// The constructor builds only what needs no definition; SetupEntityState must follow it before
/// health, speed, aggro or range values mean anything.
/// </summary>
public class EntityState
{
    // Constants
    const float kDestinationTolerance = 0.3f;
    
    // Events
    public event EntityKilledEventHandler EntityKilled;
    /// <summary>
    /// Every event here is raised only after a null check, so with no subscribers the raising
    /// methods skip it and only their other side effects happen.
    /// </summary>
    public event EntityDamageTakenEventHandler EntityDamageTaken;
    public event EntitySpawnedProjectileEventHandler EntitySpawnedProjectile;
    public event EntityEnragedEventHandler EntityEnraged;
    public event ImmortalEntityDefeatedEventHandler ImmortalEntityDefeated;
    public event EntityRebuiltEventHandler EntityRebuilt;
    public event EntityTargetChangedEventHandler EntityTargetChanged;
    public event EntityScaleChangedEventHandler EntityScaleChanged;
    public event EntityDamageDealtEventHandler EntityDamageDealt;
    /// <summary>
    /// EntityDamageHealed reuses the damage-dealt delegate; ApplyHeal passes the health actually
    /// gained after clamping, not the requested amount.
    /// </summary>
    public event EntityDamageDealtEventHandler EntityDamageHealed;
    /// <summary>
    /// Raised only by OnRallyBuffExpired, with Parent as the entity and the caller's time passed
    /// through.
    /// </summary>
    public event EntityTimeEventHandler RallyBuffExpired;

    // Event handlers
    public delegate void EntityDamageDealtEventHandler(EntityBase damager, EntityBase recipient, float amount, EffectSource source, EventArgs e);
    /// <summary>
    /// ApplyDamage passes appliedDamage capped at the health the entity had, and passes
    /// mitigatedDamage as 0 when the hit leaves health at or below zero.
    /// </summary>
    public delegate void EntityDamageTakenEventHandler(EntityBase entity, EffectSource source, float appliedDamage, float mitigatedDamage);
    public delegate void EntityEnragedEventHandler(EntityBase enragedUnit, EventArgs e);
    public delegate void EntityKilledEventHandler(EntityBase sender, EffectSource effectSource, bool suppressVFX, EventArgs e);
    public delegate void EntityRebuiltEventHandler(EntityBase sender, EventArgs e);
    public delegate void EntityScaleChangedEventHandler(EntityBase sender, float newScale, EventArgs e);
    public delegate void EntitySpawnedProjectileEventHandler(EntityBase spawner, UnitBase projectile, EventArgs e);
    public delegate void EntityTargetChangedEventHandler(EntityBase sender, EntityBase oldTarget, EntityBase newTarget, EventArgs e);
    public delegate void EntityTimeEventHandler(EntityBase entity, float time, EventArgs e);
    public delegate void ImmortalEntityDefeatedEventHandler(EntityBase sender, EffectSource effectSource, EventArgs e);

    // Public data
    public bool IsOnFire = false;
    /// <summary>
    /// IsWet, like IsOnFire above, is a public field with no logic in this class; other code reads
    /// and writes it directly.
    /// </summary>
    public bool IsWet = false;
    
    // Private data
    private EntityBase mEntity;
    private EntityBase mSpawningEntity;
    private EntityGroup mEntityGroup;
    /// <summary>
    /// -1 marks max health as never computed. Until UpdateTotalMaxHealth runs, the CurrentHealth
    /// setter clamps any value to this -1 bound, so health must not be set first. Because no real
    /// total equals -1, the first UpdateTotalMaxHealth always sees a change and fills health.
    /// </summary>
    private float mCachedTotalMaxHealth = -1;

    /// <summary>
    /// One agent manager per behaviour layer, all created in the constructor. UpdateAgents ticks
    /// them, and it ticks the construction manager even while the entity is inactive.
    /// </summary>
    private AgentManager mAgentStrategy, mAgentNavigation, mAgentCollision, mAgentDestination, mAgentTarget, mAgentMove, mAgentAttack, mAgentConstruction;
    private EntityAnimationState mAnimationState;
    /// <summary>
    /// mPreviousCell and mPrevious2Cell form a two-step history that the CurrentCell setter shifts
    /// on every assignment.
    /// </summary>
    private Vector2 mCurrentCell, mPreviousCell, mPrevious2Cell, mCenterOffset, mEntranceOffset;
    private Vector3 mSpawnOffset;
    private Vector2 mRenderOffset;
    private Vector2 mCurrentDestinationCell, mCurrentWaypointCell, mPreviousDestinationCell, mStartCell;
    /// <summary>
    /// Stored as a Vector3 but exposed through CurrentTargetCell as a Vector2, so assigning through
    /// the property leaves z at 0.
    /// </summary>
    private Vector3 mCurrentTargetCell;
    private EntityBase mTargetEntity;
    private Vector3 mBurstTargetCell;
    private EntityBase mBurstTargetEntity;
    private Vector2 mLastDamageSourceCell;
    private float mCurrentHealth;
    /// <summary>
    /// Set from World.FrameCount when the entity is killed; reset to 0 when health rises from
    /// exactly zero again.
    /// </summary>
    private int mDeathFrame;
    private bool mImmortal = false;
    private float mCurrentAggroRadius;
    private bool mEnraged = false;
    private float mCurrentSpeed;
    private EntityBase mHome;
    /// <summary>
    /// These times are only stored here; no method in this class reads or advances them.
    /// </summary>
    private DateTime mActionTime, mActionEndTime, mCreationTime;
    private int mConstructionTimeRemaining;
    private ConstructionState mConstructionState;
    private ConstructionType mConstructionType;
    private double mConstructionLength;
    private bool mConstructionHurried, mConstructionDiscountApplied;
    private BuildingBase mConstructionBuilder;
    private SpentResourcesReceipt mConstructionCosts;
    private DateTime mBoostStartTime;
    private TimeSpan mBoostDuration;
    private TimeSpan mAccumulatedBoostDiscount = TimeSpan.Zero;
    /// <summary>
    /// Stays at DateTime.MinValue until AccumulatedBoostDiscount is first assigned, which stamps it
    /// with ServerClock.Now.
    /// </summary>
    private DateTime mLastBoostAccumulationTime = DateTime.MinValue;
    private bool mIsStocked;
    private AIEngine mAIEngine;
    private List<EntityBase> mEntityList;
    private List<GameObject> mGameObjectList;
    
    /// <summary>
    /// Public backing field of Active; either can be written. UpdateAgents skips all agents except
    /// construction while it is false.
    /// </summary>
    public bool bActive = false;
    
    // Burst attack support
    public enum AttackState
    {
        /// <summary>
        /// No method here moves between these states; transitions come only through the
        /// AttackingState setter. Only Aiming and Firing make Attacking true.
        /// </summary>
        Ready,
        Aiming,
        Firing,
        CoolingDown,
        Recharging,
        Depleted
    }
    
    // NEW ATTACK SYSTEM CONTROLS BELLOW //
    // Properties using the new design // 
    // ------------------------------- //
    private bool mAutoAttackEnabled = true;                                     // Does the entity try to auto-attack systematically within its range?
    private bool mManualAttackRequested = false;                                // True if a manual attack on the entityTarget is requested
    private AttackState mAttackingState = AttackState.Ready;                    // Current state for the auto-attack cycle
    private float mTimeSinceLastBurst = 0.0f;                                   // Time since last burst
    private float mTimeSinceLastShot = 0.0f;                                    // Time since last shot
    private int mShotCounter = 0;                                               // Amount of shot within a burst
    private float mBurstWarmupTimer = 0.0f;                                     // The current time in seconds since the warmup has been started
    private int mBurstsAvailable = 0;                                           // Amount of burst the entity has available before needed to recharge
    
    private ExplosionParams mCurrentExplosionParams;                            // Current Explosion Params currently used by this entity
    private bool mAggressive = false;                                           // Is the entity agressive (skip the cloaking part)?
    /// <summary>
    /// Keyed by id so each source can replace or remove its own contribution; DamageModification
    /// sums the values onto a base of 1.
    /// </summary>
    private Dictionary<string, float> mDamageModifiers = new Dictionary<string, float>();
    /// <summary>
    /// DamageMitigation sums these into the fraction of incoming damage that ApplyDamage removes,
    /// unless the hit is true damage.
    /// </summary>
    private Dictionary<string, float> mDamageMitigations = new Dictionary<string, float>();
    /// <summary>
    /// CurrentSpriteScale multiplies these together with the definition's sprite scale.
    /// </summary>
    private Dictionary<string, float> mSpriteScaleMultipliers = new Dictionary<string, float>();
    /// <summary>
    /// Empty means no override, and CurrentProjectileName then falls back to the definition's
    /// projectile name.
    /// </summary>
    private string mCurrentProjectileName = string.Empty;
    
    /// <summary>
    /// The min and max bound only the base radius through the CurrentAggroRadius setter; the extra
    /// radius is added on top without clamping.
    /// </summary>
    private float mMaxBaseAggroRadius;
    private float mMinBaseAggroRadius;
    private float mExtraAggroRadius;

    // Pathfinding
    private PathFinder mPathFinder;
    private int mPathFinderPriority;
    private long mPathGridUpdateTime;
    private float mPathFinderMinRangeSqr;
    private bool mPathRefreshRequested;

    // Entity Types
    // These are basically dynamic to allow changing of the pathfinding system.
    // Note: We don't check ignored entity types during movement, for efficiency.
    private EntityType mImpassibleEntityTypes;
    /// <summary>
    /// Bit masks of EntityType flags tested by the IsType helpers. Each helper that takes a type,
    /// except the two IsTypeDestructable overloads, rejects a type that shares any bit with
    /// mIgnoredEntityTypes.
    /// </summary>
    private EntityType mDestructableEntityTypes;
    private EntityType mIgnoredEntityTypes;
    
    private bool mIsTargetable;  // Can this unit be targeted? For player entities, this is true when the unit has deployed, is not in locker, etc
    private bool mIsAggroEnabled;
    private bool mIsTraversalCostEnabled;
    private bool mAreRoadsEnabled;
    
    /// <summary>
    /// Starts at 0 and is set from the "Flight Altitude" tuning variable in SetupEntityState, only
    /// for Air entities.
    /// </summary>
    private float mAltitude;
    private int mUnitsCarried;
    private ResourceCount mCurrentResources;
    private int mCurrentPremiumCurrency = 0;
    private bool mIsPowerupGiver = false;

    // Jump state
    private float mJumpVelocity;
    private float mJumpGravity;
    private float mJumpTimer;
    private float mJumpDuration;

    // Needs
    private float mNeedsSleep, mNeedsWork, mNeedsFood, mNeedsEntertainment, mNeedsPois;
    private float mNeedTimer;
    
    private float mMaxRange;
    private float mMaxRangeSquared;
    private float mMinRange;
    private float mMinRangeSquared;
    
    /// <summary>
    /// Exposed through AgentStateStore without a setter, so callers read and write this one
    /// dictionary instance.
    /// </summary>
    private Dictionary<string, object> mAgentStateStore = new Dictionary<string, object>();

    private EntityEffectManager mEntityEffectManager;
    private EntityTrackingHistory mEntityTrackingHistory;

    /// <summary>
    /// The scene object named "AIEngine", with an AIEngine component, must exist when any
    /// EntityState is built, because it is looked up by name here.
    /// </summary>
    public EntityState(EntityBase entity)
    {
        mEntity = entity;

        mEntityList = new List<EntityBase>();
        mGameObjectList = new List<GameObject>();

        // Create animation state object
        mAnimationState = new EntityAnimationState();

        // Find AI engine
        mAIEngine = GameObject.Find("AIEngine").GetComponent<AIEngine>();

        // Create agent manager
        mAgentStrategy = mAIEngine.CreateAgentManager(AgentType.AGENT_STRATEGY);
        mAgentDestination = mAIEngine.CreateAgentManager(AgentType.AGENT_DESTINATION);
        mAgentMove = mAIEngine.CreateAgentManager(AgentType.AGENT_MOVE);
        mAgentAttack = mAIEngine.CreateAgentManager(AgentType.AGENT_ATTACK);
        mAgentNavigation = mAIEngine.CreateAgentManager(AgentType.AGENT_NAVIGATION);
        mAgentCollision = mAIEngine.CreateAgentManager(AgentType.AGENT_COLLISION);
        mAgentTarget = mAIEngine.CreateAgentManager(AgentType.AGENT_TARGET);
        mAgentConstruction = mAIEngine.CreateAgentManager(AgentType.AGENT_CONSTRUCTION);

        // The path finder gets this state. OnDestroy shuts it down and clears the reference.
        mPathFinder = new PathFinder(this);

        mAltitude = 0.0f;
        mUnitsCarried = 0;

        mRenderOffset = new Vector2(0.0f, 0.0f);

        // New entities start fully constructed, so IsConstructionComplete is true until this state
        // is changed.
        ConstructionState = global::ConstructionState.State_Complete;
        
        mCurrentResources = new ResourceCount();
        mCurrentPremiumCurrency = 0;

        mCurrentExplosionParams = new ExplosionParams();
        
        // Targeting, aggro, traversal cost, roads and stocked all start enabled.
        mIsTargetable = true;
        mIsAggroEnabled = true;
        mIsTraversalCostEnabled = true;
        mAreRoadsEnabled = true;
        mIsStocked = true;
        
        mEntityTrackingHistory = new EntityTrackingHistory();
    }

    /// <summary>
    /// Raises EntitySpawnedProjectile with Parent, the owning entity, as the spawner.
    /// </summary>
    public virtual void OnProjectileSpawned(UnitBase projectile, EventArgs e)
    {
        if (null != EntitySpawnedProjectile)
        {
            EntitySpawnedProjectile(Parent, projectile, e);
        }
    }
    
    /// <summary>
    /// Called from ApplyDamage when a non-immortal entity's health reaches zero. It first notifies
    /// seven agent managers (not construction), then adds a Killed record to the source entity's
    /// tracking history, then raises EntityKilled. Unlike ApplyDamage, it does not swap a
    /// projectile for its spawner, so a projectile kill is recorded in the projectile's own
    /// history.
    /// </summary>
    protected virtual void OnEntityKilled(EffectSource effectSource, bool suppressVFX, EventArgs e)
    {
        mAgentStrategy.OnKilled(mEntity, effectSource);
        mAgentTarget.OnKilled(mEntity, effectSource);
        mAgentDestination.OnKilled(mEntity, effectSource);
        mAgentCollision.OnKilled(mEntity, effectSource);
        mAgentNavigation.OnKilled(mEntity, effectSource);
        mAgentMove.OnKilled(mEntity, effectSource);
        mAgentAttack.OnKilled(mEntity, effectSource);

        if (null != effectSource && null != effectSource.Entity)
        {
            effectSource.Entity.EntityState.EntityTrackingHistory.RegisterEntity (EntityTrackingType.Killed, mEntity);
        }
        
        if (null != EntityKilled)
        {
            EntityKilled(mEntity, effectSource, suppressVFX, e);
        }
    }

    /// <summary>
    /// When this runs, ApplyDamage has already put health back at float.Epsilon.
    /// </summary>
    protected virtual void OnImmortalEntityDefeated(EffectSource effectSource, EventArgs e)
    {
        if (null != ImmortalEntityDefeated)
        {
            ImmortalEntityDefeated(mEntity, effectSource, e);
        }
    }
    
    /// <summary>
    /// Called by the CurrentHealth setter whenever health leaves exactly zero. That includes the
    /// first fill during setup and the immortal reset to float.Epsilon.
    /// </summary>
    protected virtual void OnEntityRebuilt(EventArgs e)
    {
        if (null != EntityRebuilt)
        {
            EntityRebuilt(mEntity, e);
        }
    }

    //////////////////////////////////////////////////////////////////////////////
    // OnEntityTargetChanged
    //  - register the newly targeted entity with our entity tracking history
    //////////////////////////////////////////////////////////////////////////////
    protected virtual void OnEntityTargetChanged(EntityBase oldTarget, EntityBase newTarget, EventArgs e)
    {
        // Register it as being targeted by us
        if (null != newTarget)
        {
            mEntityTrackingHistory.RegisterEntity (EntityTrackingType.Targeted, newTarget);
        }
        
        // Notify anyone who cares that this entity has a new target
        if (null != EntityTargetChanged)
        {
            EntityTargetChanged(mEntity, oldTarget, newTarget, e);
        }
    }

    /// <summary>
    /// Parameter order is (e, newScale), while the event itself is raised with (sender, newScale,
    /// e).
    /// </summary>
    protected virtual void OnEntityScaleChanged(EventArgs e, float newScale) 
    {
        if (null != EntityScaleChanged)
        {
            EntityScaleChanged(mEntity, newScale, e);
        }
    }
    
    /// <summary>
    /// Changes no health; it only forwards the given attacker and recipient to EntityDamageDealt
    /// subscribers.
    /// </summary>
    public virtual void OnEntityDamageDealt(EntityBase attacker, EntityBase recipient, float amount, EffectSource source, EventArgs e)
    {
        if (null != EntityDamageDealt)
        {
            EntityDamageDealt(attacker, recipient, amount, source, e);
        }
    }
    
    /// <summary>
    /// ApplyHeal calls this with the healer taken from source.Entity and the amount after clamping.
    /// </summary>
    public virtual void OnEntityDamageHealed(EntityBase healer, EntityBase recipient, float amount, EffectSource source, EventArgs e)
    {
        if (null != EntityDamageHealed)
        {
            EntityDamageHealed(healer, recipient, amount, source, e);
        }
    }
    
    public virtual void OnRallyBuffExpired (float time, EventArgs e)
    {
        if (null != RallyBuffExpired)
        {
            RallyBuffExpired (Parent, time, e);
        }
    }
    
    // Setup entity
    public void SetupEntityState(EntityGroup group, EntityDefinition definition, DateTime creationTime)
    {
        // Must run once after construction and before any damage, healing or speed recalculation.
        // It creates the effect manager that RecalculateMovementSpeed needs and computes the max
        // health that bounds CurrentHealth.
        CreationTime = creationTime;
        this.EntityGroup = group;
        
        mEntityEffectManager = new EntityEffectManager(this);
        
        // Max health must come first, because the setter clamps to TotalMaxHealth and that is -1
        // until now. Moving the cache off -1 already fills health and raises EntityRebuilt; the
        // next line then sets the same value and changes nothing.
        UpdateTotalMaxHealth ();
        CurrentHealth = TotalMaxHealth;
        
        mCurrentSpeed = definition.MovementSpeed;
        CenterOffset = new Vector2(definition.Width / 2f, definition.Height / 2f);
        EntranceOffset = definition.EntranceOffset;
        SpawnOffset = definition.SpawnOffset;

        // Min and max are set before CurrentAggroRadius because its setter clamps into that range;
        // the radius starts at the minimum.
        mMaxBaseAggroRadius = definition.MaxAggroRadius;
        mMinBaseAggroRadius = definition.MinAggroRadius;
        CurrentAggroRadius = mMinBaseAggroRadius;

        // The MinRange and MaxRange setters also store squared values, so distance checks can skip
        // square roots.
        MinRange = definition.MinRange;
        MaxRange = definition.MaxRange;

        ConstructionCosts = new SpentResourcesReceipt(definition.BuildCosts, definition.PremiumCurrencyBuildCost);

        if (definition.IsOfType(EntityType.Air))
        {
            Altitude = TuningVariables.Instance().GetVariableAsFloat("Flight Altitude", 0.0f);
        }
    }
    
    /// <summary>
    /// The order is strategy, target, destination, collision, navigation, move, attack, so within
    /// one tick strategy and targeting run before movement and attack. Construction is ticked
    /// whether or not the entity is Active.
    /// </summary>
    public void UpdateAgents(EntityBase entity, float deltatime)
    {
        if(Active)
        {
            mAgentStrategy.Update(entity, deltatime);
            mAgentTarget.Update(entity, deltatime);
            mAgentDestination.Update(entity, deltatime);
            mAgentCollision.Update(entity, deltatime);
            mAgentNavigation.Update(entity, deltatime);
            mAgentMove.Update(entity, deltatime);
            mAgentAttack.Update(entity, deltatime);
        }
        
        mAgentConstruction.Update(entity, deltatime);
    }

    /// <summary>
    /// Returns true only when this call kills the entity. Mitigation applies unless isTrueDamage is
    /// set or there are no mitigation entries. Example: damage 100 with entries 0.2 and 0.1 removes
    /// 30, leaving 70. The damager is recorded in tracking history even when the entity is already
    /// defeated.
    /// </summary>
    public bool ApplyDamage(float damage, EffectSource source, bool suppressVFX = false, bool isTrueDamage = false)
    {
        // Read before any change, so a hit on an entity already defeated (health 0, or an immortal
        // at float.Epsilon) changes no health and raises no health events.
        bool wasDefeated = IsDefeated;
        bool killedTarget = false;

        float playerMitigation = 0.0f;
        if (!isTrueDamage && mDamageMitigations.Count > 0)
        {
            // Mathf.Max keeps a negative total mitigation from adding damage.
            playerMitigation = Mathf.Max(damage * DamageMitigation, 0.0f);
            damage -= playerMitigation;
        }

        // Track the entity that did this damage to us
        if (null != source && null != source.Entity)
        {
            EntityBase damager = source.Entity;
                    
            // Reassign who is behind an attack if its a projectile (so the player gets the credit)
            if (null != source.Entity.EntityState.SpawningEntity && source.Entity.IsOfType(EntityType.Projectile))
            {
                // Damage from a projectile is credited to the entity that spawned it, when one is
                // set.
                damager = source.Entity.EntityState.SpawningEntity;
            }
        
            mEntityTrackingHistory.RegisterEntity (EntityTrackingType.Damaged, damager);
        }

        if(!wasDefeated)
        {
            // Example: health 50 and damage 70 give appliedDamage 50. The setter then clamps
            // health to 0 instead of -20.
            float appliedDamage = Mathf.Min(damage, CurrentHealth);
            CurrentHealth -= damage;

            if (null != EntityDamageTaken)
            {
                EntityDamageTaken(Parent, source, appliedDamage, mCurrentHealth <= 0.0f ? 0.0f : playerMitigation);
            }
            
            // Reached only on the hit that takes health to zero, since later hits fail the
            // defeated check above.
            if (mCurrentHealth <= 0.0f)
            {
                if(mImmortal)
                {
                    // An immortal is held at float.Epsilon. IsAlive counts that as alive and
                    // IsDefeated as defeated, so later hits are skipped. Because health rises here
                    // from exactly 0, EntityRebuilt is raised before ImmortalEntityDefeated.
                    CurrentHealth = float.Epsilon;
                    OnImmortalEntityDefeated(source, EventArgs.Empty);
                    killedTarget = false;
                }
                else
                {
                    // The death frame is stored before the kill handlers run, so they can already
                    // read DeathFrame.
                    mDeathFrame = global::World.FrameCount;
                    OnEntityKilled(source, suppressVFX, EventArgs.Empty);
                    killedTarget = true;
                }
            }
        }

        if (global::DebugLog.Instance.EnableVerboseReplayLogging)
        {	
            // Determine damage source data
            long damageSourceUnitID = 0;
            string damageSourceUnitType = "unknown";
            if ((source != null) && (source.Entity != null))
            {
                damageSourceUnitID = source.Entity.ID;
                damageSourceUnitType = source.Entity.EntityDefinition.Name;
                
                if (source.Entity.IsOfType(EntityType.Projectile))
                {
                    damageSourceUnitID = 1;
                }
            }
            
            // Determine damage target data
            long damageTargetUnitID = Parent.ID;
            string damageTargetUnitType = Parent.EntityDefinition.Name;
            if (damageTargetUnitType.StartsWith("Wall"))
            {
                damageTargetUnitID = 1;
            }
        }	
        
        return killedTarget;
    }

    /// <summary>
    /// Heals through the clamping setter and reports only the health actually gained. Example: at
    /// 90 of 100, healing 25 reports 10, and healing at full health raises no event. source must be
    /// non-null whenever health rises, because source.Entity is read. Healing from exactly 0 also
    /// raises EntityRebuilt.
    /// </summary>
    public void ApplyHeal(float amount, EffectSource source)
    {
        float previousHealth = CurrentHealth;
        CurrentHealth += amount;
        float healedAmount = CurrentHealth - previousHealth;

        if (healedAmount > 0)
        {
            OnEntityDamageHealed(source.Entity, Parent, healedAmount, source, EventArgs.Empty);
        }
    }
    
    /// <summary>
    /// Refills health to the cached max; if health was 0 this also raises EntityRebuilt.
    /// </summary>
    public void ResetHealth()
    {
        CurrentHealth = TotalMaxHealth;
    }

    /// <summary>
    /// Deals the whole current health as true damage, so mitigation is skipped. A defeated entity
    /// is left unchanged, and an immortal one ends at float.Epsilon instead of dying.
    /// </summary>
    public void Kill(EffectSource damageSource, bool suppressVFX=false)
    {
        ApplyDamage(CurrentHealth, damageSource, suppressVFX, true);
    }
    
    /// <summary>
    /// Tears down seven agents (not construction) and the path finder. PathFinder is null
    /// afterwards, so nothing may path through this state once this has run.
    /// </summary>
    public void OnDestroy()
    {
        mAgentStrategy.OnDestroy(mEntity);
        mAgentTarget.OnDestroy(mEntity);
        mAgentDestination.OnDestroy(mEntity);
        mAgentCollision.OnDestroy(mEntity);
        mAgentNavigation.OnDestroy(mEntity);
        mAgentMove.OnDestroy(mEntity);
        mAgentAttack.OnDestroy(mEntity);
        
        mPathFinder.ShutDown();
        mPathFinder = null;
    }

    /// <summary>
    /// Needs the effect manager from SetupEntityState. It multiplies the definition's base speed,
    /// not the current speed, so repeated calls do not compound.
    /// </summary>
    public void RecalculateMovementSpeed()
    {
        mCurrentSpeed = Parent.EntityDefinition.MovementSpeed * mEntityEffectManager.GetTotalMoveSpeedMultiplier();
    }

    public EntityBase TargetEntity
    {
        get { return mTargetEntity; }
        set
        {
            // Assigning the same target does nothing. OnEntityTargetChanged, including its
            // Targeted record in tracking history, runs only when EntityTargetChanged has a
            // subscriber.
            if (mTargetEntity != value)
            {
                EntityBase oldTarget = mTargetEntity;
                mTargetEntity = value;
                
                if (null != EntityTargetChanged)
                {
                    OnEntityTargetChanged(oldTarget, value, EventArgs.Empty);
                }
            }
        }
    }

    public Vector2 CurrentTargetCell
    {
        get { return mCurrentTargetCell; }
        // The Vector2 is widened into the Vector3 field with z set to 0.
        set { mCurrentTargetCell = new Vector2(value.x, value.y); }
    }

    public Vector2 LastDamageSourceCell
    {
        get { return mLastDamageSourceCell; }
        set { mLastDamageSourceCell = value; }
    }

    /// <summary>
    /// Uses the same Vector3 storage pattern as CurrentTargetCell: the getter returns x and y, and
    /// the setter writes z as 0.
    /// </summary>
    public Vector2 BurstTargetCell
    {
        get { return new Vector2(mBurstTargetCell.x, mBurstTargetCell.y); }
        set { mBurstTargetCell = new Vector3(value.x, value.y); }
    }

    public EntityBase BurstTargetEntity
    {
        get { return mBurstTargetEntity; }
        set { mBurstTargetEntity = value; }
    }

    /// <summary>
    /// All resource methods go through ResourceCount's indexer. Store adds and Remove subtracts the
    /// given amount, with no checks in this class.
    /// </summary>
    public int GetCurrentResources(ResourceType type)
    {
        return mCurrentResources[type];
    }

    public int PrimaryResourceCount
    {
        get { return mCurrentResources.PrimaryResourceCount; }
    }

    public void SetCurrentResources(ResourceType type, int resourcecount)
    {
        mCurrentResources[type] = resourcecount;
    }
    
    public void StoreResources(ResourceType type, int resourcecount)
    {
        mCurrentResources[type] += resourcecount;
    }
    
    public void RemoveResources(ResourceType type, int resourcecount)
    {
        mCurrentResources[type] -= resourcecount;
    }
    
    /// <summary>
    /// Adds the counts of every type listed by ResourceTypeUtil.Values.
    /// </summary>
    public int GetTotalResources()
    {
        int total = 0;

        foreach (ResourceType type in ResourceTypeUtil.Values)
        {
            total += mCurrentResources[type];
        }
        
        return total;
    }

    public void StorePremiumCurrency(int amount)
    {
        mCurrentPremiumCurrency += amount;
    }
    
    public void RemovePremiumCurrency(int amount)
    {
        mCurrentPremiumCurrency -= amount;
    }

    /// <summary>
    /// True when types shares any bit with the destructable mask; the ignored mask is not
    /// consulted.
    /// </summary>
    public bool IsTypeDestructable(EntityType types)
    {
        return !((types & DestructableEntityTypes) == 0);
    }

    public bool IsTypeDestructable(EntityBase entity)
    {
        return (entity.IsOfType(DestructableEntityTypes));
    }

    /// <summary>
    /// Any ignored bit disqualifies. With destructable mask A and ignored mask B, types A|B returns
    /// false while A alone returns true.
    /// </summary>
    public bool IsTypeDestructableAndNotIgnored(EntityType types)
    {
        return ((types & DestructableEntityTypes) != 0) && ((types & IgnoredEntityTypes) == 0);
    }

    public bool IsTypeDestructableAndNotIgnored(EntityBase entity)
    {
        return (entity.IsOfType(DestructableEntityTypes)) && !(entity.IsOfType(IgnoredEntityTypes));
    }

    /// <summary>
    /// Same rule as IsTypeDestructableAndNotIgnored, tested against the impassible mask.
    /// </summary>
    public bool IsTypeImpassible(EntityType types)
    {
        return ((types & ImpassibleEntityTypes) != 0) && ((types & IgnoredEntityTypes) == 0);
    }

    public bool IsTypeImpassible(EntityBase entity)
    {
        return (entity.IsOfType(ImpassibleEntityTypes)) && !(entity.IsOfType(IgnoredEntityTypes));
    }

    /// <summary>
    /// The two masks are combined first, so matching either one is enough; an ignored bit still
    /// rejects.
    /// </summary>
    public bool IsTypeDestructableOrImpassible(EntityType types)
    {
        return ((types & (DestructableEntityTypes | ImpassibleEntityTypes)) != 0) && ((types & IgnoredEntityTypes) == 0);
    }

    public bool IsTypeDestructableOrImpassible(EntityBase entity)
    {
        return (entity.IsOfType(DestructableEntityTypes | ImpassibleEntityTypes)) && !(entity.IsOfType(IgnoredEntityTypes));
    }
    
    /// <summary>
    /// True when either mask has any bit set; ignored types play no part.
    /// </summary>
    public bool HasDestructableOrImpassibleTypes()
    {
        return ((DestructableEntityTypes | ImpassibleEntityTypes) != 0);
    }
    
    /// <summary>
    /// Keeps exactly one EntityUpgraded subscription, on the current home. It detaches from the old
    /// home before attaching to the new one, so reassigning the same home detaches and reattaches
    /// it.
    /// </summary>
    public EntityBase Home
    {
        get { return mHome; }
        set
        {
            if (mHome != null)
            {
                mHome.EntityUpgraded -= new EntityBase.EntityUpgradedEventHandler(Home_EntityUpgraded);
            }

            mHome = value;

            if (mHome != null)
            {
                mHome.EntityUpgraded += new EntityBase.EntityUpgradedEventHandler(Home_EntityUpgraded);
            }
        }
    }

    /// <summary>
    /// When the home is upgraded into a new entity, Home follows it, which moves the subscription
    /// to the replacement.
    /// </summary>
    private void Home_EntityUpgraded(EntityBase sender, EntityBase newEntity, EventArgs args)
    {
        Home = newEntity;
    }

    /// <summary>
    /// If no strategy agent is active yet, a zero-length update selects one first. The current
    /// agent must be a StrategyBase; its Enrage result becomes the flag. EntityEnraged fires only
    /// when enraging succeeds, and calling again while enraged does nothing.
    /// </summary>
    public void Enrage()
    {
        if (mAgentStrategy.CurrentAgent == null)
        {
            mAgentStrategy.Update(mEntity, 0f);
        }

        if (!mEnraged)
        {
            mEnraged = (mAgentStrategy.CurrentAgent as StrategyBase).Enrage(mEntity);

            if (mEnraged && EntityEnraged != null)
            {
                EntityEnraged(mEntity, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Mirrors Enrage: the flag clears only when the strategy's Becalm returns true, and no event
    /// is raised.
    /// </summary>
    public void Becalm()
    {
        if (mAgentStrategy.CurrentAgent == null)
        {
            mAgentStrategy.Update(mEntity, 0f);
        }
        
        if (mEnraged)
        {
            mEnraged = !(mAgentStrategy.CurrentAgent as StrategyBase).Becalm(mEntity);
        }
    }

    /// <summary>
    /// Writing this directly bypasses the strategy agent and raises no event.
    /// </summary>
    public bool Enraged
    {
        get { return mEnraged; }
        set { mEnraged = value; }
    }

    /// <summary>
    /// Each overload casts its enum to the int agent index of the matching manager.
    /// </summary>
    public void ChangeAgent(StrategyAgent agentid)
    {
        mAgentStrategy.ChangeAgent((int)agentid);
    }

    public void ChangeAgent(NavigationAgent agentid)
    {
        mAgentNavigation.ChangeAgent((int)agentid);
    }

    public void ChangeAgent(CollisionAgent agentid)
    {
        mAgentCollision.ChangeAgent((int)agentid);
    }

    public void ChangeAgent(DestinationAgent agentid)
    {
        mAgentDestination.ChangeAgent((int)agentid);
    }

    public void ChangeAgent(TargetAgent agentid)
    {
        mAgentTarget.ChangeAgent((int)agentid);
    }
    
    public void ChangeAgent(MoveAgent agentid)
    {
        mAgentMove.ChangeAgent((int)agentid);
    }

    public void ChangeAgent(AttackAgent agentid)
    {
        mAgentAttack.ChangeAgent((int)agentid);
    }
    
    public void ChangeAgent(ConstructionAgent agentid)
    {
        mAgentConstruction.ChangeAgent((int)agentid);
    }

    /// <summary>
    /// Example: at (5.2, 7.25) with destination (5, 7), both axis gaps are within 0.3, so this
    /// returns true.
    /// </summary>
    public bool AtDestination()
    {
        float x = Mathf.Abs(mCurrentCell.x - mCurrentDestinationCell.x);
        float y = Mathf.Abs(mCurrentCell.y - mCurrentDestinationCell.y);

        return x <= kDestinationTolerance && y <= kDestinationTolerance;
    }

    public bool AtWaypoint()
    {
        float x = Mathf.Abs(mCurrentCell.x - mCurrentWaypointCell.x);
        float y = Mathf.Abs(mCurrentCell.y - mCurrentWaypointCell.y);

        return x <= kDestinationTolerance && y <= kDestinationTolerance;
    }

    public bool AtPreviousCell()
    {
        float x = Mathf.Abs(mCurrentCell.x - mPreviousCell.x);
        float y = Mathf.Abs(mCurrentCell.y - mPreviousCell.y);

        return x <= kDestinationTolerance && y <= kDestinationTolerance;
    }

    /// <summary>
    /// Uses Vector2 equality, not kDestinationTolerance, so a waypoint merely near the destination
    /// does not count.
    /// </summary>
    public bool CurrentWaypointIsDestination()
    {
        return mCurrentWaypointCell == mCurrentDestinationCell;
    }

    /// <summary>
    /// Compares this entity's entrance cell with the other entity's current cell.
    /// </summary>
    public bool IsAtEntrance(EntityState otherEntity)
    {
        float x = Mathf.Abs(EntranceCell.x - otherEntity.CurrentCell.x);
        float y = Mathf.Abs(EntranceCell.y - otherEntity.CurrentCell.y);

        return x <= kDestinationTolerance && y <= kDestinationTolerance;
    }

    /// <summary>
    /// Measures from this entity's entrance cell, not its current cell.
    /// </summary>
    public bool IsAt(Vector2 gridPosition)
    {
        float x = Mathf.Abs(EntranceCell.x - gridPosition.x);
        float y = Mathf.Abs(EntranceCell.y - gridPosition.y);

        return x <= kDestinationTolerance && y <= kDestinationTolerance;
    }

    /// <summary>
    /// Tests whether CenterCell lies in an axis-aligned box centred on cellCenter, edges included,
    /// widened by tolerance on every side. Example: centre (10, 10), width 4, height 2, tolerance
    /// 0.5 accepts x from 7.5 to 12.5 and y from 8.5 to 11.5.
    /// </summary>
    public bool IsWithinBounds(Vector2 cellCenter, float width, float height, float tolerance = 0)
    {
        var halfWidth = width * 0.5f;
        var halfHeight = height * 0.5f;

        var cc = CenterCell;

        return cc.x <= cellCenter.x + halfWidth + tolerance &&
               cc.x >= cellCenter.x - halfWidth - tolerance &&
               cc.y >= cellCenter.y - halfHeight - tolerance &&
               cc.y <= cellCenter.y + halfHeight + tolerance;
    }
    
    // Properties
    public bool Active
    {
        get { return bActive; }
        set { bActive = value; }
    }

    public Vector2 CurrentCell
    {
        get { return mCurrentCell; }
        // Every assignment shifts the history, even with an unchanged value, so after repeated
        // identical assignments all three cells can be equal.
        set { mPrevious2Cell = PreviousCell; mPreviousCell = mCurrentCell; mCurrentCell = value; }
    }

    public Vector2 PreviousCell
    {
        get { return mPreviousCell; }
        // Pushes the old previous cell into Previous2Cell without touching the current cell.
        set { mPrevious2Cell = PreviousCell; mPreviousCell = value; }
    }

    public Vector2 Previous2Cell
    {
        get { return mPrevious2Cell; }
    }

    public Vector2 CenterCell
    {
        get { return CurrentCell + CenterOffset; }
    }
    
    public Vector2 EntranceCell
    {
        get { return CurrentCell + EntranceOffset; }
    }

    /// <summary>
    /// Centre cell plus the x and y of SpawnOffset (z dropped) plus the render offset.
    /// </summary>
    public Vector2 SpawnCell
    {
        get { return CenterCell + new Vector2(SpawnOffset.x, SpawnOffset.y) + RenderOffset; }
    }
    
    public Vector2 RenderOffset
    {
        get { return mRenderOffset; }
        set { mRenderOffset = value; }
    }

    public Vector2 CenterOffset
    {
        get{ return mCenterOffset; }
        set{ mCenterOffset = value; }
    }
    
    public Vector2 EntranceOffset
    {
        get{ return mEntranceOffset; }
        set{ mEntranceOffset = value; }
    }
    
    public Vector3 SpawnOffset
    {
        get{ return mSpawnOffset; }
        set{ mSpawnOffset = value; }
    }

    public DateTime ActionTime
    {
        get { return mActionTime; }
        set { mActionTime = value; }
    }
    
    public DateTime ActionEndTime
    {
        get { return mActionEndTime; }
        set { mActionEndTime = value; }
    }
    
    public DateTime CreationTime
    {
        get { return mCreationTime; }
        set { mCreationTime = value; }
    }
    
    public int ConstructionTimeRemaining
    {
        get { return mConstructionTimeRemaining; }
        set { mConstructionTimeRemaining = value; }
    }

    public ConstructionState ConstructionState
    {
        get { return mConstructionState; }
        set { mConstructionState = value; }
    }

    public bool IsConstructionComplete
    {
        get { return mConstructionState == ConstructionState.State_Complete; }
    }

    public ConstructionType ConstructionType
    {
        get { return mConstructionType; }
        set { mConstructionType = value; }
    }

    public double ConstructionLength
    {
        get { return mConstructionLength; }
        set { mConstructionLength = value; }
    }

    public bool ConstructionHurried
    {
        get { return mConstructionHurried; }
        set { mConstructionHurried = value; }
    }
    
    public bool ConstructionDiscountApplied
    {
        get { return mConstructionDiscountApplied; }
        set { mConstructionDiscountApplied = value; }
    }

    public SpentResourcesReceipt ConstructionCosts
    {
        get { return mConstructionCosts; }
        set { mConstructionCosts = value; }
    }

    public BuildingBase ConstructionBuilder
    {
        get { return mConstructionBuilder; }
        set { mConstructionBuilder = value; }
    }

    public DateTime BoostStartTime
    {
        get { return mBoostStartTime; }
        set { mBoostStartTime = value; }
    }
    
    public TimeSpan BoostDuration
    {
        get { return mBoostDuration; }
        set { mBoostDuration = value; }
    }
    
    /// <summary>
    /// Computed on each read, so it tracks any later change to the start time or duration.
    /// </summary>
    public DateTime BoostEndTime
    {
        get { return mBoostStartTime + mBoostDuration; }
    }

    public TimeSpan AccumulatedBoostDiscount
    {
        get { return mAccumulatedBoostDiscount; }
        // Assigning the discount also stamps LastBoostAccumulationTime with ServerClock.Now.
        set { mAccumulatedBoostDiscount = value; LastBoostAccumulationTime = ServerClock.Now; }
    }

    public DateTime LastBoostAccumulationTime
    {
        get { return mLastBoostAccumulationTime; }
        set { mLastBoostAccumulationTime = value; }
    }

    public bool IsStocked
    {
        get { return mIsStocked; }
        set { mIsStocked = value; }
    }

    public Vector2 CurrentDestinationCell
    {
        get { return mCurrentDestinationCell; }
        set { mCurrentDestinationCell = value; }
    }
    
    public Vector2 CurrentWaypointCell
    {
        get { return mCurrentWaypointCell; }
        set { mCurrentWaypointCell = value; }
    }

    public List<EntityBase> EntityList
    {
        get { return mEntityList; }
        set { mEntityList = value; }
    }

    public List<GameObject> GameObjectList
    {
        get { return mGameObjectList; }
        set { mGameObjectList = value; }
    }

    public AgentManager AgentStrategy
    {
        get { return mAgentStrategy; }
        set { mAgentStrategy = value; }
    }

    public AgentManager AgentNavigation
    {
        get { return mAgentNavigation; }
        set { mAgentNavigation = value; }
    }

    public AgentManager AgentCollision
    {
        get { return mAgentCollision; }
        set { mAgentCollision = value; }
    }

    public AgentManager AgentDestination
    {
        get { return mAgentDestination; }
        set { mAgentDestination = value; }
    }

    public AgentManager AgentTarget
    {
        get { return mAgentTarget; }
        set { mAgentTarget = value; }
    }

    public AgentManager AgentMove
    {
        get { return mAgentMove; }
        set { mAgentMove = value; }
    }

    public AgentManager AgentAttack
    {
        get { return mAgentAttack; }
        set { mAgentAttack = value; }
    }

    public AgentManager AgentConstruction
    {
        get { return mAgentConstruction; }
        set { mAgentConstruction = value; }
    }

    public Dictionary<string, object> AgentStateStore
    {
        get { return mAgentStateStore; }
    }

    public EntityAnimationState AnimationState
    {
        get { return mAnimationState; }
        set { mAnimationState = value; }
    }

    /// <summary>
    /// Max health is the definition's value plus, for a building with a stack top, the stack top's
    /// definition value. Whenever the total changes, health is refilled to the new max, so earlier
    /// damage is dropped. Example: a building at 300 of 700 that loses a 200-health stack top goes
    /// to 500 of 500.
    /// </summary>
    public void UpdateTotalMaxHealth()
    {
        float previousTotalMaxHealth = mCachedTotalMaxHealth;
        
        // Total HP is the [Parent's] max HP + [StackTop's] max HP, if it has one
        mCachedTotalMaxHealth = Parent.EntityDefinition.MaxHealth;
        
        if (Parent is BuildingBase)
        {
            BuildingBase building = Parent as BuildingBase;
            if (building.StackTop != null)
            {
                mCachedTotalMaxHealth += building.StackTop.EntityDefinition.MaxHealth;
            }
        }
        
        // If our max health has changed in this calculation, recalculate current health vs the new max health
        if (previousTotalMaxHealth != mCachedTotalMaxHealth)
        {
            CurrentHealth = TotalMaxHealth;
        }
    }

    public float TotalMaxHealth
    { 
        get { return mCachedTotalMaxHealth; }
    }

    public float CurrentHealth
    {
        get { return mCurrentHealth; }
        private set
        {
            // Clamps into the range 0 to TotalMaxHealth; if the clamped value equals the current
            // one, nothing happens.
            float boundedValue = Mathf.Min(Mathf.Max (0, value), TotalMaxHealth);
        
            if (boundedValue != mCurrentHealth)
            {
                // Any rise from exactly zero counts as a revival: DeathFrame resets and
                // EntityRebuilt is raised.
                bool isComingBackFromDeath = (mCurrentHealth == 0);
                mCurrentHealth = boundedValue;
                
                if (isComingBackFromDeath)
                {
                    // we came back from the dead
                    mDeathFrame = 0;
                    OnEntityRebuilt(EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Read-only outside; only ApplyDamage and the CurrentHealth setter change it.
    /// </summary>
    public int DeathFrame
    {
        get { return mDeathFrame; }
    }

    /// <summary>
    /// Read by ApplyDamage and IsDefeated at the moment of each hit or check, so toggling it
    /// mid-fight takes effect on the next hit.
    /// </summary>
    public bool Immortal
    {
        get { return mImmortal; }
        set { mImmortal = value; }
    }

    // Health testers
    public bool IsAlive
    {
        get { return mCurrentHealth > 0; }
    }

    /// <summary>
    /// An immortal held at float.Epsilon counts as defeated, while IsAlive stays true.
    /// </summary>
    public bool IsDefeated
    {
        get { return mCurrentHealth == 0 || (mImmortal && mCurrentHealth == float.Epsilon); }
    }

    public bool IsMoving
    {
        get { return AnimationState.IsMoving; }
    }

    /// <summary>
    /// The getter adds the extra radius outside the clamp. Example: with base min 3, max 8 and
    /// extra 2, setting 10 stores 8 and reads back 10.
    /// </summary>
    public float CurrentAggroRadius
    {
        get { return mCurrentAggroRadius + CurrentExtraAggroRadius; }
        set { mCurrentAggroRadius = Mathf.Clamp(value, mMinBaseAggroRadius, mMaxBaseAggroRadius); }
    }

    public float CurrentExtraAggroRadius
    {
        get { return mExtraAggroRadius; }
        set { mExtraAggroRadius = value; }
    }

    /// <summary>
    /// Read-only; set in SetupEntityState and by RecalculateMovementSpeed.
    /// </summary>
    public float CurrentSpeed
    {
        get { return mCurrentSpeed; }
    }

    public Vector2 PreviousDestinationCell
    {
        get { return mPreviousDestinationCell; }
        set { mPreviousDestinationCell = value; }
    }

    public PathFinder PathFinder
    {
        get { return mPathFinder; }
        set { mPathFinder = value; }
    }

    public int PathFinderPriority
    {
        get { return mPathFinderPriority; }
        set { mPathFinderPriority = value; }
    }

    public long PathGridUpdateTime
    {
        get { return mPathGridUpdateTime; }
        set { mPathGridUpdateTime = value; }
    }

    public float PathFinderMinRangeSqr
    {
        get { return mPathFinderMinRangeSqr; }
        set { mPathFinderMinRangeSqr = value; }
    }

    public bool PathRefreshRequested
    {
        get { return mPathRefreshRequested; }
        set { mPathRefreshRequested = value; }
    }

    public EntityType ImpassibleEntityTypes
    {
        get { return mImpassibleEntityTypes; }
        set { mImpassibleEntityTypes = value; }
    }

    public EntityType DestructableEntityTypes
    {
        get { return mDestructableEntityTypes; }
        set { mDestructableEntityTypes = value; }
    }

    public EntityType IgnoredEntityTypes
    {
        get { return mIgnoredEntityTypes; }
        set { mIgnoredEntityTypes = value; }
    }

    public bool AutoAttackEnabled
    {
        get { return mAutoAttackEnabled; }
        set { mAutoAttackEnabled = value; }
    }

    public bool ManualAttackRequested
    {
        get { return mManualAttackRequested; }
        set { mManualAttackRequested = value; }
    }

    public AttackState AttackingState
    {
        get { return mAttackingState; }
        set { mAttackingState = value; }
    }

    /// <summary>
    /// Only the Aiming and Firing phases count; Ready, CoolingDown, Recharging and Depleted do not.
    /// </summary>
    public bool Attacking
    {
        get { return (AttackingState == AttackState.Firing || AttackingState == AttackState.Aiming); }
    }

    /// <summary>
    /// False without a target; otherwise Parent.TargetInRange decides.
    /// </summary>
    public bool InRangeOfTarget
    {
        get
        {
            if (TargetEntity)
            {
                return Parent.TargetInRange(TargetEntity);
            }
            else
            {
                return false;
            }
        }
    }

    public bool Aggressive
    {
        get { return mAggressive; }
        set { mAggressive = value; }
    }
    
    public ExplosionParams CurrentExplosionParams
    {
        get { return mCurrentExplosionParams; }
        set { mCurrentExplosionParams = value; }
    }

    public float TimeSinceLastBurst
    {
        get { return mTimeSinceLastBurst; }
        set { mTimeSinceLastBurst = value; }
    }

    public float TimeSinceLastShot
    {
        get { return mTimeSinceLastShot; }
        set { mTimeSinceLastShot = value; }
    }

    public int ShotCounter
    {
        get { return mShotCounter; }
        set { mShotCounter = value; }
    }

    public float BurstWarmupTimer
    {
        get { return mBurstWarmupTimer; }
        set { mBurstWarmupTimer = value; }
    }

    public int BurstsAvailable
    {
        get { return mBurstsAvailable; }
        set { mBurstsAvailable = value; }
    }

    /// <summary>
    /// Re-adding an id overwrites its value rather than stacking, so each id contributes once.
    /// </summary>
    public void AddDamageModifier(string id, float value)
    {
        if (!mDamageModifiers.ContainsKey(id))
        {
            mDamageModifiers.Add(id, value);
        }
        else
        {
            mDamageModifiers[id] = value;
        }
    }

    public void RemoveDamageModifier(string id)
    {
        if (mDamageModifiers.ContainsKey(id))
        {
            mDamageModifiers.Remove(id);
        }
    }

    /// <summary>
    /// Modifiers are additive fractions on a base of 1. Example: entries 0.25 and 0.1 give 1.35.
    /// Zombies get an extra tuning-variable boost, defaulting to 0, while the game mode reports
    /// night.
    /// </summary>
    public float DamageModification
    {
        get
        {
            float totalModifier = 1.0f;
            
            foreach (var entry in mDamageModifiers)
            {
                totalModifier += entry.Value;
            }
            
            // Make zombies slightly stronger at night
            if (mEntity.IsOfType(EntityType.Zombie) && global::CurrentGameMode.Instance.GameMode.IsNightNow())
            {
                totalModifier += TuningVariables.Instance().GetVariableAsFloat("Night Zombie Damage Boost", 0f);
            }

            return totalModifier;
        }
    }

    public void AddDamageMitigation(string id, float value)
    {
        if (!mDamageMitigations.ContainsKey(id))
        {
            mDamageMitigations.Add(id, value);
        }
        else
        {
            mDamageMitigations[id] = value;
        }
    }

    public void RemoveDamageMitigation(string id)
    {
        if (mDamageMitigations.ContainsKey(id))
        {
            mDamageMitigations.Remove(id);
        }
    }

    /// <summary>
    /// Sum of all entries, which ApplyDamage uses as the fraction of damage removed.
    /// </summary>
    public float DamageMitigation
    {
        get
        {
            float totalMitigation = 0f;
            
            foreach (var entry in mDamageMitigations)
            {
                totalMitigation += entry.Value;
            }
            
            return totalMitigation;
        }
    }
    
    /// <summary>
    /// Raises EntityScaleChanged with the recomputed scale on every call, even when the id already
    /// held this value.
    /// </summary>
    public void AddSpriteScaleMultiplier(string id, float value)
    {
        if (!mSpriteScaleMultipliers.ContainsKey(id))
        {
            mSpriteScaleMultipliers.Add(id, value);
        }
        else
        {
            mSpriteScaleMultipliers[id] = value;
        }

        OnEntityScaleChanged(EventArgs.Empty, CurrentSpriteScale);
    }

    /// <summary>
    /// The event is raised only when the id was present and removed.
    /// </summary>
    public void RemoveSpriteScaleMultiplier(string id)
    {
        if (mSpriteScaleMultipliers.ContainsKey(id))
        {
            mSpriteScaleMultipliers.Remove(id);

            OnEntityScaleChanged(EventArgs.Empty, CurrentSpriteScale);
        }
    }

    public void SetProjectileOverride(string projectileName)
    {
        mCurrentProjectileName = projectileName;
    }
    
    public void ClearProjectileOverride()
    {
        mCurrentProjectileName = string.Empty;
    }

    /// <summary>
    /// Multiplies the definition's sprite scale by every multiplier. Example: base 1 with 1.5 and
    /// 0.8 gives 1.2.
    /// </summary>
    public float CurrentSpriteScale
    {
        get
        {
            float totalSpriteScale = Parent.EntityDefinition.SpriteScale;
            
            foreach (var entry in mSpriteScaleMultipliers)
            {
                totalSpriteScale *= entry.Value;
            }
            
            return totalSpriteScale;
        }
    }

    public float Altitude
    {
        get { return mAltitude; }
        set { mAltitude = value; }
    }

    public Vector2 StartCell
    {
        get { return mStartCell; }
        set { mStartCell = value; }
    }

    public int UnitsCarried
    {
        get { return mUnitsCarried; }
        set { mUnitsCarried = value; }
    }
    
    public EntityGroup EntityGroup
    {
        get { return mEntityGroup; }
        set { mEntityGroup = value; }
    }
    
    public EntityBase Parent
    {
        get { return mEntity; }
        set { mEntity = value; }
    }

    public int CurrentPremiumCurrency
    {
        get { return mCurrentPremiumCurrency; }
        set { mCurrentPremiumCurrency = value; }
    }

    public EntityEffectManager EntityEffectManager
    {
        get { return mEntityEffectManager; }
    }

    public float JumpVelocity
    {
        get { return mJumpVelocity; }
        set { mJumpVelocity = value; }
    }

    public float JumpGravity
    {
        get { return mJumpGravity; }
        set { mJumpGravity = value; }
    }

    public float JumpTimer
    {
        get { return mJumpTimer; }
        set { mJumpTimer = value; }
    }

    public float JumpDuration
    {
        get { return mJumpDuration; }
        set { mJumpDuration = value; }
    }

    /// <summary>
    /// True while JumpTimer is positive; a timer at zero or below means not jumping.
    /// </summary>
    public bool Jumping
    {
        get { return JumpTimer > 0; }
    }

    public float NeedsSleep
    {
        get { return mNeedsSleep; }
        set { mNeedsSleep = value; }
    }

    public float NeedsWork
    {
        get { return mNeedsWork; }
        set { mNeedsWork = value; }
    }

    public float NeedsFood
    {
        get { return mNeedsFood; }
        set { mNeedsFood = value; }
    }

    public float NeedsEntertainment
    {
        get { return mNeedsEntertainment; }
        set { mNeedsEntertainment = value; }
    }

    public float NeedsPois
    {
        get { return mNeedsPois; }
        set { mNeedsPois = value; }
    }

    public float NeedTimer
    {
        get { return mNeedTimer; }
        set { mNeedTimer = value; }
    }

    public float MinRange
    {
        get { return mMinRange; }
        // Writing the property keeps the squared copy in step; in this class the backing fields
        // are written only here and by the MaxRange setter below.
        set { mMinRange = value; mMinRangeSquared = value * value; }
    }

    public float MinRangeSquared
    {
        get { return mMinRangeSquared; }
    }

    public float MaxRange
    {
        get { return mMaxRange; }
        set { mMaxRange = value; mMaxRangeSquared = value * value; }
    }

    public float MaxRangeSquared
    {
        get { return mMaxRangeSquared; }
    }

    /// <summary>
    /// An empty override falls back to the definition's projectile name.
    /// </summary>
    public string CurrentProjectileName
    {
        get { return mCurrentProjectileName == string.Empty ? Parent.EntityDefinition.ProjectileName : mCurrentProjectileName; }
    }

    public bool IsTargetable
    {
        get { return mIsTargetable; }
        set { mIsTargetable = value; }
    }

    public bool IsAggroEnabled
    {
        get { return mIsAggroEnabled; }
        set { mIsAggroEnabled = value; }
    }

    public bool IsTraversalCostEnabled
    {
        get { return mIsTraversalCostEnabled; }
        set { mIsTraversalCostEnabled = value; }
    }

    public bool AreRoadsEnabled
    {
        get { return mAreRoadsEnabled; }
        set { mAreRoadsEnabled = value; }
    }

    /// <summary>
    /// ApplyDamage reads this on projectile sources to credit damage to the spawner.
    /// </summary>
    public EntityBase SpawningEntity
    {
        get { return mSpawningEntity; }
        set { mSpawningEntity = value; }
    }

    /// <summary>
    /// OnEntityKilled adds Killed records to the killer's copy of this history, and
    /// OnEntityTargetChanged adds Targeted records to this one.
    /// </summary>
    public EntityTrackingHistory EntityTrackingHistory
    {
        get { return mEntityTrackingHistory; }
    }

    public bool IsPowerupGiver
    {
        get { return mIsPowerupGiver; }
        set { mIsPowerupGiver = value; }
    }
}
