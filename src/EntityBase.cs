using UnityEngine;

using System;
using System.Collections.Generic;

using TorviVia;

/// <summary>
/// Common base for every in-game entity: identity, state, agents, health bar, combat and resource
/// helpers.
/// </summary>
public class EntityBase : MonoBehaviour
{
    private EntityDefinition mEntityDefinition;
    private EntityState mEntityState;

    protected bool mHidden = false;

    public long ID = 0;

    protected UiHealthBar mHealthBar;
	
	public StrategyAgent CurrentStrategyAgent = StrategyAgent.None;
	public DestinationAgent CurrentDestinationAgent = DestinationAgent.DESTINATION_NULL;
	public MoveAgent CurrentMoveAgent = MoveAgent.MOVE_NULL;
	public AttackAgent CurrentAttackAgent = AttackAgent.ATTACK_NULL;
	public NavigationAgent CurrentNavigationAgent = NavigationAgent.NAVIGATION_NULL;
	public CollisionAgent CurrentCollisionAgent = CollisionAgent.COLLISION_NONE;
	public TargetAgent CurrentTargetAgent = TargetAgent.None;

    public SpriteRenderer Sprite;
    public SpriteState SpriteState;

    protected World mWorld;

    #region upgrade events
    public event EntityUpgradeStartedEventHandler EntityUpgradeStarted;
    public delegate void EntityUpgradeStartedEventHandler(EntityBase sender, EntityDefinition targetDefinition, EventArgs args);

    public event EntityUpgradedEventHandler EntityUpgraded;
    public delegate void EntityUpgradedEventHandler(EntityBase sender, EntityBase newEntity, EventArgs args);

    /// <summary>
    /// Notifies all listeners that an upgrade of the entity has started
    /// </summary>
    /// <param name="targetDefinition">definition the entity is upgraded to</param>
    protected virtual void OnEntityUpgradeStarted(EntityDefinition targetDefinition)
    {
        if (EntityUpgradeStarted != null)
        {
            EntityUpgradeStarted(this, targetDefinition, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Notifies all listeners that the entity has been upgraded
    /// </summary>
    /// <param name="newEntity">entity that replaces this one</param>
    /// <param name="args">event arguments</param>
    protected virtual void OnEntityUpgraded(BuildingBase newEntity, EventArgs args)
    {
        if (EntityUpgraded != null)
        {
            EntityUpgraded(this, newEntity, args);
        }
    }
    #endregion

    public EntityDefinition EntityDefinition
    {
        get { return mEntityDefinition; }
    }

    public EntityState EntityState
    {
        get { return mEntityState; }
        set { mEntityState = value; }
    }

    public World World
    {
        get { return mWorld; }
    }

    public EntityTeam Team
    {
        get;
        set;
    }

    public EntityTeam TeamsAggressiveAgainst
    {
        get;
        set;
    }

    /// <summary>
    /// Setup for an entity per gameplay
    /// this gets called from the spawner of the object
    /// </summary>
	public virtual void Setup(EntityDefinition definition, long id = 0)
	{
		mWorld = World.GetInstance();

        SpriteState = GetComponent<SpriteState>();
		
		if (id == 0)
		{
			// An id of 0 means a new entity and a fresh id is assigned; a nonzero id restores a
			// saved entity.
			ID = mWorld.IdManager.AssignId();
		}
		else
		{
			ID = id;
		}
		mEntityDefinition = definition;
    }

    public virtual void OnEntityStateSetup()
    {
    }

	/// <summary>
	/// Creates the entity state and subscribes to its damage notifications
	/// </summary>
	private void Awake()
	{
        // Awake runs before Setup, so EntityState exists before any setup or subclass code reads
        // it.
        EntityState = new EntityState(this);

        // Removing first keeps a single subscription for the handler.
        EntityState.EntityDamageTaken -= OnDamageTaken;
        EntityState.EntityDamageTaken += OnDamageTaken;
	}

	public virtual void OnDestroy()
	{
        EntityState.EntityDamageTaken -= OnDamageTaken;
        EntityState.OnDestroy();

		DestroyEntityList();
		
		if(mHealthBar != null)
		{
			GameObject uiManager = GameObject.Find("UiFaceplateManager");

			if(uiManager != null)
			{
				uiManager.GetComponent<UiFaceplateManager>().UnregisterForHealthBar(this, "");
			}
			
			mHealthBar = null;
		}
	}

    public void DestroyEntityList()
    {
        // Destroy all child entities
        foreach (EntityBase entity in EntityState.EntityList)
        {
            entity.EntityState.Parent = null;
            entity.EntityState.Active = false;
            entity.gameObject.SetActive(false);

			GameObject.Destroy(entity.gameObject);
        }
        EntityState.EntityList.Clear();
    }

    /////////////////
    // Serialization
	
	public virtual void SerializeAdditionalData(Dictionary<string, object> buildingDict)
	{
	}
	
	public virtual void DeserializeAdditionalData(Dictionary<string, object> buildingDict)
	{
	}

    ///////////////////
    // Update methods

    public virtual void UpdateEntity()
    {
        foreach (EntityBase entity in EntityState.EntityList)
        {
            entity.UpdateEntity();
        }
    }

    public virtual void LateUpdateEntity()
    {
    }
	
	public void UpdateHealthBar()
	{
		if(mHealthBar)
		{
			// The bar updates only for damageable entities below full health, and only when a
			// value changed by more than 0.001.
			if(IsDamageable && EntityState.CurrentHealth < EntityState.TotalMaxHealth)
			{
				if( Mathf.Abs(mHealthBar.Health - EntityState.CurrentHealth) > 0.001f ||
				    Mathf.Abs(mHealthBar.MaxHealth - EntityState.TotalMaxHealth) > 0.001f)
				{
                    mHealthBar.MaxHealth = EntityState.TotalMaxHealth;
                    mHealthBar.Health = EntityState.CurrentHealth;
					
					mHealthBar.Show();
				}
			}
			else if(!IsDamageable)
			{
				mHealthBar.Hide();
			}
			
			mHealthBar.UpdateExternal();
		}
	}

    /// <summary>
    /// Updates the physical position of the entity
    /// </summary>
    public virtual void UpdatePosition()
    {
        Vector3 newPosition = mWorld.GridToWorldPosition(EntityState.CurrentCell.x, EntityState.CurrentCell.y);
        transform.position = newPosition;
    }

	/// <summary>
	/// Updates the debug information.
	/// </summary>
	protected void UpdateAgentDebugInformation()
	{
		CurrentStrategyAgent = (StrategyAgent)EntityState.AgentStrategy.CurrentAgentID;
		CurrentTargetAgent = (TargetAgent)EntityState.AgentTarget.CurrentAgentID;
		CurrentDestinationAgent = (DestinationAgent)EntityState.AgentDestination.CurrentAgentID;
		CurrentNavigationAgent = (NavigationAgent)EntityState.AgentNavigation.CurrentAgentID;
		CurrentCollisionAgent = (CollisionAgent)EntityState.AgentCollision.CurrentAgentID;
		CurrentMoveAgent = (MoveAgent)EntityState.AgentMove.CurrentAgentID;
		CurrentAttackAgent = (AttackAgent)EntityState.AgentAttack.CurrentAgentID;
	}

    public bool TargetInRange(EntityBase entity)
    {
        Vector2 closestPoint = entity.GetClosestCell(this);

        return CellInRange(closestPoint);
    }

    /// <summary>
    /// Indicates of the target to be attacked is in range of this entity
    /// </summary>
    public virtual bool CellInRange(Vector2 target)
    {
        Vector2 diff = target - EntityState.CenterCell;
        float distSquared = diff.sqrMagnitude;

        if (distSquared <= EntityState.MaxRangeSquared && distSquared >= EntityState.MinRangeSquared)
        {
            return true;
        }

        return false;
    }

    public virtual Vector2 GetClosestTargetCell(EntityBase attackingEntity)
    {
        return GetClosestTargetCell(attackingEntity.EntityState.CenterCell);
    }

    public virtual Vector2 GetClosestTargetCell(Vector2 attackingFromCell, bool attackerIsAirUnit = false)
    {
        return EntityState.CenterCell;
    }

    public virtual Vector2 GetClosestCell(EntityBase attackingEntity)
    {
        return EntityState.CenterCell;
    }

    public virtual Vector2 GetTargetCell(EntityBase attackingEntity)
    {
        return EntityState.CenterCell;
    }

    public virtual Vector2 GetEntranceCell(EntityBase attackingEntity)
    {
        return EntityState.EntranceCell;
    }

    public virtual DateTime GetActionEndTime()
    {
        return EntityState.ActionEndTime;
    }

    public int GetHurryCost()
    {
        // Whole minutes left, rounded up, less the free interval and floored at 0; e.g. 130 s with
        // a free interval of 2 is ceil(2.17)=3 minus 2, or 1 minute.
        int timeMinutesLeft = Mathf.Max(0, Mathf.CeilToInt(EntityState.ConstructionTimeRemaining / 60f) - TuningVariables.Instance().GetVariableAsInt("Free Hurry Interval", 0)); // assume the first interval is free

		return PricingVariables.Instance().GetPrice(PricingVariables.Category.Buildings, timeMinutesLeft);
    }

    public virtual void OnConstructionComplete()
    {
    }

    //
    // Derived Combat Stats
    //

    /// <summary>
    /// Returns the length of time between shots during a burst
    /// </summary>
    public float ShotCooldown
    {
        // BurstDuration spread evenly over the burst, e.g. 1 s over 4 shots gives 0.25 s.
        get { return EntityDefinition.BurstDuration / EntityDefinition.ShotsPerBurst; }
    }

    /// <summary>
    /// Returns the length of time between shots during a manually issued burst
    /// </summary>
    public float ManualShotCooldown
    {
        get { return EntityDefinition.ManualBurstDuration / EntityDefinition.ShotsPerBurst; }
    }

    /// <summary>
    /// Returns the total amount of damage that will be dealt during a single burst
    /// </summary>
    public float DamagePerBurst
    {
        get { return EntityDefinition.DamagePerShot * EntityDefinition.ShotsPerBurst; }
    }

    /// <summary>
    /// Returns the total amount of damage that will be dealt in a single second
    /// </summary>
    public float DamagePerSecond
    {
        // Damage of one burst over the cooldown between bursts, e.g. 40 per burst with a 2 s
        // cooldown gives 20.
        get { return DamagePerBurst / EntityDefinition.BurstCooldown; }
    }


    //
    // Resource capacity methods and properties
    //

    public int GetResourceCapacity(ResourceType type)
    {
        return EntityDefinition.ResourceCapacity[type];
    }

    public int PrimaryResourceCapacity
    {
        get { return EntityDefinition.ResourceCapacity.PrimaryResourceCount; }
    }

    public int GetSpareResourceCapacity(ResourceType type)
    {
        // Negative when the entity holds more than its capacity.
        return GetResourceCapacity(type) - EntityState.GetCurrentResources(type);
    }

    public int GetPremiumCurrencyCapacity()
    {
        return EntityDefinition.PremiumCurrencyCapacity;
    }

    public int GetSparePremiumCurrencyCapacity()
    {
        return GetPremiumCurrencyCapacity() - EntityState.CurrentPremiumCurrency;
    }

    public void ChangeEntityGroup(EntityGroup group)
    {
        // change the agents
        var newBrainDef = BrainDefinitionsModel.Instance().GetDefinition(group, EntityDefinition.BrainId);
        // Agents change before EntityGroup is set, so SetInitialAgents may still read the old
        // group.
        SetInitialAgents(newBrainDef);

        // change the group (do this last incase we need to ref the old group in SetInitialAgets)
        EntityState.EntityGroup = group;
    }

    public void SetInitialAgents(BrainDefinition definition)
    {
        if (definition != null)
        {
            EntityState.ChangeAgent(definition.StrategyAgent);
            EntityState.ChangeAgent(definition.TargetAgent);
            EntityState.ChangeAgent(definition.DestinationAgent);
            EntityState.ChangeAgent(definition.NavigationAgent);
            EntityState.ChangeAgent(definition.CollisionAgent);
            EntityState.ChangeAgent(definition.MoveAgent);
            EntityState.ChangeAgent(definition.AttackAgent);
            EntityState.ChangeAgent(definition.ConstructionAgent);
        }
    }

    public bool IsOfType(EntityType type)
    {
        return EntityDefinition.IsOfType(type);
    }

    public virtual void Hide()
    {
        if (!Hidden)
        {
            SpriteState.Hide();
            Hidden = true;
        }
    }
    public virtual void Show()
    {
        if (Hidden)
        {
            SpriteState.Show();
            Hidden = false;
        }
    }

    public bool IsAggressiveAgainst(EntityTeam otherTeam)
    {
        // Teams are bit flags; any shared bit makes this entity aggressive toward the other team.
        return (otherTeam & TeamsAggressiveAgainst) != 0;
    }

    public bool PrefersTarget(EntityBase other)
    {
        // All preferred types are merged into one flag mask, so a target matching any of them
        // counts.
        EntityType types = EntityType.None;
        foreach(var type in EntityDefinition.PreferredBuildingTargets)
        {
            types |= type;
        }

        return other.IsOfType(types);
    }

    //
    // Overrides and Properties
    //

    /// <summary>
    /// Determines whether the specified object can be targeted by enemy entities for attack.
    /// </summary>
    public virtual bool IsDamageable
    {
        get 
        { 
            return EntityState.Active && 
                    EntityState.IsAlive && 
                    EntityState.IsTargetable; 
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="EntityBase"/> is hidden.
    /// </summary>
    public bool Hidden
    {
        get { return mHidden; }
        set { mHidden = value; }
    }

    /// <summary>
    /// Sets the active
    /// </summary>
    public void SetActive(bool active)
    {
        EntityState.Active = active;
        gameObject.SetActive(active);
    }

    /// <summary>
    /// Takes the entity that is being updated, and retains the contents and
    /// applies them to the new entity
    /// </summary>
    /// <param name="currentEntity"></param>
    /// <param name="newEntity"></param>
    protected virtual void TransferEntityState(EntityState currentEntity, EntityState newEntity)
    {
        foreach (ResourceType type in ResourceTypeUtil.Values)
        {
            // Resources are copied per type so an upgraded entity keeps its stored amounts and
            // timers.
            newEntity.SetCurrentResources(type, currentEntity.GetCurrentResources(type));            
        }

        newEntity.BoostDuration = currentEntity.BoostDuration;
        newEntity.BoostStartTime = currentEntity.BoostStartTime;
        newEntity.AccumulatedBoostDiscount = currentEntity.AccumulatedBoostDiscount;
        newEntity.ActionEndTime = currentEntity.ActionEndTime;
    }

    #region event handlers
    /// <summary>
    /// Registers a health bar for the entity once it takes damage
    /// </summary>
    private void OnDamageTaken(EntityBase entity, EffectSource source, float appliedDamage, float mitigatedDamage)
    {
        // this handles the case when entities are attacked after being placed and not just hovered over to show faceplate

        // check if the player is attacking a harmless monster (might need to modify this once we have a tool tp for thier build) 
        // or a hero... those have their own health bars always shown
        if (mHealthBar == null && (!IsOfType(EntityType.Hero) && !IsOfType(EntityType.Projectile)))
        {
            mHealthBar = GameObject.Find("UiFaceplateManager").GetComponent<UiFaceplateManager>().RegisterForHealthBar(this, "");
            mHealthBar.Initialize(this, true);
        }
    }
    #endregion
}
