/*
 * Keeps a table of behaviour instances, one row per agent category (strategy, destination, move,
 * navigation, collision, target, attack, construction), and owns the seeded random generator that
 * other code draws from. Awake runs Setup, which fills each row through the AddState overloads;
 * every overload casts its enum id to an int slot index. CreateAgentManager hands one category's
 * row array to a new AgentManager, so rows hold null slots until Awake has run. The random helpers
 * all share one System.Random; SetRandomSeed and ResetRandom rebuild it from mSeed and reset the
 * world's deterministic volatile ids along with it.
 */
using System.Diagnostics;
using System;
using System.Reflection;

public class AIEngine : UnityEngine.MonoBehaviour
{
	public const int MAX_AGENTS_PER_TYPE = 50;
	
	/// <summary>
	/// Builds an empty table and a generator seeded with 0, so draws follow a fixed sequence even
	/// if SetRandomSeed is never called.
	/// </summary>
	public AIEngine()
	{
		// One row per AgentType below NUM_AGENT_TYPES, each with MAX_AGENTS_PER_TYPE slots; an enum id
		// of 50 or more in any category would throw IndexOutOfRangeException in AddState.
		mAgents = new AgentBase[(int)AgentType.NUM_AGENT_TYPES][];
		for (int i = 0; i < mAgents.Length; ++i)
		{
			// Slots start as null; any id that Setup never registers stays null in its row.
			mAgents[i] = new AgentBase[MAX_AGENTS_PER_TYPE];
		}
		// A default of 0 means ResetRandom before any SetRandomSeed replays the seed-0 sequence.
		mSeed = 0;
		mRandom = new System.Random(mSeed);
	}

	/// <summary>
	/// Registers one instance per enum id in each category. A second AddState with the same
	/// category and id replaces the first, and the order of calls matters only in that case.
	/// </summary>
	private void Setup()
	{
		// STRATEGY
		AddState(new StrategyNull(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_NULL);
		AddState(new StrategyRaid(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_RAID);
		AddState(new StrategyRaidHero(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_RAID_HERO);
		AddState(new StrategyDefend(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_DEFEND);
		AddState(new StrategyScavenge(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_SCAVENGE);
		AddState(new StrategyCollectPremiumCurrency(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_COLLECTPC);
		AddState(new StrategyRescueSurvivors(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_RESCUESURVIVORS);
		AddState(new StrategyHelipad(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HELIPAD);
		AddState(new StrategyEnraged(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_ENRAGED);
		AddState(new StrategyEnragedHealer(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_ENRAGED_HEALER);
		AddState(new StrategyEnragedFireman(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_ENRAGED_FIREMAN);
		AddState(new StrategyBuild(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_BUILD);
		AddState(new StrategyDocile(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_DOCILE);
		AddState(new StrategyBunkerTower(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_BUNKER_TOWER);
		AddState(new StrategyDispatch(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_DISPATCH);
		AddState(new StrategyHide(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HIDE);
		AddState(new StrategyTownsfolk(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_TOWNSFOLK);
		AddState(new StrategyLeaveTown(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_LEAVETOWN);
		AddState(new StrategyIntroDestruction(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_INTRODESTRUCTION);

		AddState(new StrategyPatrol(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_PATROL);
		AddState(new StrategySniperChairSit(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_SNIPERCHAIRSIT);
		AddState(new StrategySniperChairStand(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_SNIPERCHAIRSTAND);
		AddState(new StrategyCollectHappinessBuff(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_COLLECTHAPPINESSBUFF);
		AddState(new StrategyAutoDisco(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_AUTODISCO);
		AddState(new StrategyAutoGarage(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_AUTOGARAGE);
		AddState(new StrategyAutoIceCreamParlor(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_AUTOICECREAMPARLOR);
		AddState(new StrategyAutoOilPump(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_AUTOOILPUMP);
		AddState(new StrategyAutoFireHall(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_AUTOFIREHALL);
		AddState(new StrategyAutoPoliceStation(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_AUTOPOLICESTATION);
		AddState(new StrategyAutoGasStation(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_AUTOGASSTATION);
		AddState(new StrategySuicide(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_SUICIDE);
		AddState(new StrategyBikerZombie(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_BIKERZOMBIE);
		AddState(new StrategyAggressive(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_AGGRESSIVE);
		AddState(new StrategyHiddenAttractorInvisible(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HIDDENATTRACTOR);
		AddState(new StrategyHiddenAttractorVisible(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HIDDENATTRACTORVIS);
		AddState(new StrategyHiddenBlockadeInvisible(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HIDDENBLOCKADE);
		AddState(new StrategyHiddenBlockadeVisible(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HIDDENBLOCKADEVIS);
		AddState(new StrategyHiddenDefenseInvisible(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HIDDENDEFENSE);
		AddState(new StrategyHiddenDefenseInvisibleRehide(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HIDDENDEFENSE_REHIDE);
		AddState(new StrategyHiddenDefenseVisible(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HIDDENDEFENSEVIS);
		AddState(new StrategyHiddenDefenseVisibleRehide(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_HIDDENDEFENSEVIS_REHIDE);
		AddState(new StrategyWaterTower(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_WATERTOWER);
		AddState(new StrategyMachineGun(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_MACHINEGUN);
		AddState(new StrategyProjectile(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_PROJECTILE);
		AddState(new StrategyBounceMortar(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_BOUNCEMORTAR);
		AddState(new StrategyDefenseTrap(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_DEFENSETRAP);
		AddState(new StrategyAttractorTrap(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_ATTRACTORTRAP);
		AddState(new StrategyEnrageInArea(), AgentType.AGENT_STRATEGY, StrategyAgent.STRATEGY_ENRAGE_IN_AREA);
		
		// DESTINATION
		AddState(new DestinationNull(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_NULL);
		AddState(new DestinationWander(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_WANDER);
		AddState(new DestinationTargetPosition(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_TARGETPOSITION);
		AddState(new DestinationAttackTarget(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_ATTACKTARGET);
		AddState(new DestinationEnterTarget(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_ENTERTARGET);
		AddState(new DestinationHome(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_HOME);
		AddState(new DestinationScavenge(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_SCAVENGE);
		AddState(new DestinationHelicopter(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_HELICOPTER);
		AddState(new DestinationEnlist(),  AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_ENLIST);
		AddState(new DestinationLandingZone(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_LANDINGZONE);
		AddState(new DestinationBuild(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_BUILD);
		AddState(new DestinationEnraged(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_ENRAGED);
		AddState(new DestinationPanicked(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_PANICKED);
		AddState(new DestinationPanickedForWater(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_PANICKEDFORWATER);
		AddState(new DestinationRandomTravelOnRoads(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_RANDOMTRAVELONROADS);
		AddState(new DestinationOutsideWorldOpposite(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_OUTSIDEWORLDOPPOSITE);
		AddState(new DestinationRandomEmpty(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_RANDOMEMPTY);
		AddState(new DestinationHealer(), AgentType.AGENT_DESTINATION, DestinationAgent.DESTINATION_HEALER);

		// MOVEMENT
		AddState(new MoveNull(), AgentType.AGENT_MOVE, MoveAgent.MOVE_NULL);
		AddState(new MoveWalk(), AgentType.AGENT_MOVE, MoveAgent.MOVE_WALK);
		AddState(new MoveFly(), AgentType.AGENT_MOVE, MoveAgent.MOVE_FLY);
		AddState(new MoveHover(), AgentType.AGENT_MOVE, MoveAgent.MOVE_HOVER);
		AddState(new MoveJump(), AgentType.AGENT_MOVE, MoveAgent.MOVE_JUMP);
		AddState(new MoveAggressive(), AgentType.AGENT_MOVE, MoveAgent.MOVE_AGGRESSIVE);
		AddState(new MoveTeleport(), AgentType.AGENT_MOVE, MoveAgent.MOVE_TELEPORT);
		AddState(new MoveKnockback(), AgentType.AGENT_MOVE, MoveAgent.MOVE_KNOCKBACK);
		AddState(new MoveStraightLine(), AgentType.AGENT_MOVE, MoveAgent.MOVE_STRAIGHT_LINE);
		AddState(new MoveDrive(), AgentType.AGENT_MOVE, MoveAgent.MOVE_DRIVE);
		AddState(new MoveSprint(), AgentType.AGENT_MOVE, MoveAgent.MOVE_SPRINT);
		AddState(new MoveDrop(), AgentType.AGENT_MOVE, MoveAgent.MOVE_DROP);
		AddState(new MoveDirect(), AgentType.AGENT_MOVE, MoveAgent.MOVE_DIRECT);
		AddState(new MoveBounce(), AgentType.AGENT_MOVE, MoveAgent.MOVE_BOUNCE);
		AddState(new MoveBikerJump(), AgentType.AGENT_MOVE, MoveAgent.MOVE_BIKER_JUMP);

		// NAVIGATION
		AddState(new NavigationNull(), AgentType.AGENT_NAVIGATION, NavigationAgent.NAVIGATION_NULL);
		AddState(new NavigationDirect(), AgentType.AGENT_NAVIGATION, NavigationAgent.NAVIGATION_DIRECT);
		AddState(new NavigationPathfindingWalk(), AgentType.AGENT_NAVIGATION, NavigationAgent.NAVIGATION_PATHFINDING_WALK);
		AddState(new NavigationPathfindingDrive(), AgentType.AGENT_NAVIGATION, NavigationAgent.NAVIGATION_PATHFINDING_DRIVE);
			
		// COLLISION
		AddState(new CollisionNone(), AgentType.AGENT_COLLISION, CollisionAgent.COLLISION_NONE);
		AddState(new CollisionWorker(), AgentType.AGENT_COLLISION, CollisionAgent.COLLISION_WORKER);
		AddState(new CollisionDefender(), AgentType.AGENT_COLLISION, CollisionAgent.COLLISION_DEFENDER);
		AddState(new CollisionRaider(), AgentType.AGENT_COLLISION, CollisionAgent.COLLISION_RAIDER);
		AddState(new CollisionDocileZombie(), AgentType.AGENT_COLLISION, CollisionAgent.COLLISION_DOCILEZOMBIE);
		AddState(new CollisionEnragedZombie(),AgentType.AGENT_COLLISION, CollisionAgent.COLLISION_ENRAGEDZOMBIE);
		AddState(new CollisionRaidHero(), AgentType.AGENT_COLLISION, CollisionAgent.COLLISION_RAIDHERO);
			
		// TARGETING
		AddState(new TargetNull(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NULL);
		AddState(new TargetWhileEnraged(), AgentType.AGENT_TARGET, TargetAgent.TARGET_WHILEENRAGED);
		AddState(new TargetNearestEnemy(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NEARESTENEMY);
		AddState(new TargetNearestZombie(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NEARESTZOMBIE);
		AddState(new TargetNearestZombieInsideWall(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NEARESTZOMBIEINSIDEWALL);
        AddState(new TargetNearestZombieSticky(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NEARESTZOMBIESTICKY);
        AddState(new TargetNearestFire(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NEARESTFIRE);
		AddState(new TargetRaid(), AgentType.AGENT_TARGET, TargetAgent.TARGET_RAID);
		AddState(new TargetNearbyHumans(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NEARBYHUMANS);
		AddState(new TargetNearestBuilding(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NEARESTBUILDING);
		AddState(new TargetNearestEntityInRange(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NEARESTENTITYINRANGE);
		AddState(new TargetNearestDamagedAlly(), AgentType.AGENT_TARGET, TargetAgent.TARGET_NEARESTDAMAGEDALLY);
		AddState(new TargetHighestHealthZombieInRange(), AgentType.AGENT_TARGET, TargetAgent.TARGET_HIGHESTHEALTHZOMBIEINRANGE);
		AddState(new TargetHighestHealthEnemyInRange(), AgentType.AGENT_TARGET, TargetAgent.TARGET_HIGHESTHEALTHENEMYINRANGE); 

        // ATTACK
		AddState(new AttackNull(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_NULL);
		AddState(new AttackMelee(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_MELEE);
		AddState(new AttackExchange(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_EXCHANGE);
		AddState(new AttackSquash(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_SQUASH);
		AddState(new AttackBullet(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_BULLET);
        AddState(new AttackExplodeAtDestination(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_EXPLODE_AT_DESTINATION);
        AddState(new AttackExplodeAtDestinationGround(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_EXPLODE_AT_DESTINATION_GROUND);
		AddState(new AttackExplodeOnContact(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_EXPLODE_ON_CONTACT);
		AddState(new AttackMortar(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_MORTAR);
		AddState(new AttackProximityDetonate(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_PROXIMITY_DETONATE);
		AddState(new AttackExtinguish(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_EXTINGUISH);
		AddState(new AttackHeal(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_HEAL);
		AddState(new AttackExplodeAtMultDestinations(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_EXPLODE_AT_MULT_DEST);
		AddState(new AttackBounceProjectile(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_BOUNCE_PROJECTILE);
		AddState(new AttackCone(), AgentType.AGENT_ATTACK, AttackAgent.ATTACK_CONE);
		
		// CONSTRUCTION
		AddState(new ConstructionNull(), AgentType.AGENT_CONSTRUCTION, ConstructionAgent.CONSTRUCTION_NULL);
		AddState(new ConstructionActive(), AgentType.AGENT_CONSTRUCTION, ConstructionAgent.CONSTRUCTION_ACTIVE);
		AddState(new ConstructionPaused(), AgentType.AGENT_CONSTRUCTION, ConstructionAgent.CONSTRUCTION_PAUSED);
	}

	/// <summary>
	/// Unity calls Awake once when this component is loaded, so the table is filled before this
	/// object's own Start and before any later CreateAgentManager call.
	/// </summary>
	public void Awake()
	{
		Setup();
	}


	/// <summary>
	/// The type value indexes the outer array directly, so a value at or past NUM_AGENT_TYPES
	/// throws IndexOutOfRangeException.
	/// </summary>
	public AgentManager CreateAgentManager(AgentType type)
	{
		// Passes the row array itself, not a new array, to the AgentManager constructor.
		AgentManager retVal = new AgentManager(mAgents[(int)type]);
		return retVal;
	}
    
    /// <summary>
    /// Add an AI State to the system.
    /// </summary>
    /// <param name="agent">Instantiated behaviour</param>
    /// <param name="type">Category the behaviour belongs to</param>
    /// <param name="agentid">Index of the behaviour within its category</param>
    protected void AddState(AgentBase agent, AgentType type, int agentid)
    {
        // Overwrites whatever the slot held, with no check. A negative id, or an id of
        // MAX_AGENTS_PER_TYPE or more, throws IndexOutOfRangeException.
        mAgents[(int)type][agentid] = agent;
    }

	/// <summary>See AddState(AgentBase, AgentType, int)</summary>
	public void AddState(AgentBase agent, AgentType type, StrategyAgent agentid)
	{
		// Nothing checks that type matches the enum's category; AGENT_MOVE with a StrategyAgent id
		// would write into the move row. The same holds for each overload below.
		AddState(agent, type, (int)agentid);
	}
	
	/// <summary>See AddState(AgentBase, AgentType, int)</summary>
	public void AddState(AgentBase agent, AgentType type, DestinationAgent agentid)
	{
		AddState(agent, type, (int)agentid);
	}
	
	/// <summary>See AddState(AgentBase, AgentType, int)</summary>
	public void AddState(AgentBase agent, AgentType type, TargetAgent agentid)
	{
		AddState(agent, type, (int)agentid);
	}
	
	/// <summary>See AddState(AgentBase, AgentType, int)</summary>
	public void AddState(AgentBase agent, AgentType type, NavigationAgent agentid)
	{
		AddState(agent, type, (int)agentid);
	}
	
	/// <summary>See AddState(AgentBase, AgentType, int)</summary>
	public void AddState(AgentBase agent, AgentType type, CollisionAgent agentid)
	{
		AddState(agent, type, (int)agentid);
	}

    /// <summary>See AddState(AgentBase, AgentType, int)</summary>
    public void AddState(AgentBase agent, AgentType type, MoveAgent agentid)
    {
        AddState(agent, type, (int)agentid);
    }

	/// <summary>See AddState(AgentBase, AgentType, int)</summary>
	public void AddState(AgentBase agent, AgentType type, AttackAgent agentid)
	{
		AddState(agent, type, (int)agentid);
	}
	
	/// <summary>See AddState(AgentBase, AgentType, int)</summary>
	public void AddState(AgentBase agent, AgentType type, ConstructionAgent agentid)
	{
		AddState(agent, type, (int)agentid);
	}

    /// <summary>
    /// Takes an integer from min up to but excluding max; for example (0, 3) yields 0, 1 or 2.
    /// System.Random.Next returns min when min equals max and throws ArgumentOutOfRangeException
    /// when min is greater than max.
    /// </summary>
    public int RandomRange(int min, int max)
    {
        
        int rand = mRandom.Next(min, max);

		
		// Runs only when all three flags are set (a debug build, RandomLogging, and verbose replay
		// logging on DebugLog), so release builds skip the stack walk.
		if(UnityEngine.Debug.isDebugBuild && mRandomLogging && DebugLog.Instance.EnableVerboseReplayLogging)
		{
			// Frame 1 is the method that called RandomRange, not RandomRange itself.
			StackFrame sf = new StackFrame(1, true);
			string fn = sf.GetMethod().ReflectedType + "." + sf.GetMethod().Name;
		}

		return rand;
    }

    /// <summary>
    /// Scales NextDouble, which lies in [0, 1), onto the span from min to max. For example, with
    /// min -5, max 5 and a draw of 0.25: 0.25 × 10 − 5 = −2.5. If min is greater than max the span
    /// is negative and the result lies between max and min, with no exception.
    /// </summary>
    public float RandomRange(float min, float max)
    {
		// The difference is taken in double, so spans wider than the float range (such as
		// float.MinValue to float.MaxValue) do not overflow to infinity.
		double diff = (double)max - (double)min;
		double d = mRandom.NextDouble();
		double num = d * diff + (double)min;
		// The double result lies below max, but rounding it to float can land exactly on max.
		float randF = (float)num;

		
		// Same debug-only caller lookup as the integer overload.
		if(UnityEngine.Debug.isDebugBuild && mRandomLogging && DebugLog.Instance.EnableVerboseReplayLogging)
		{
			StackFrame sf = new StackFrame(1, true);
			string fn = sf.GetMethod().ReflectedType + "." + sf.GetMethod().Name;
		}
		
		return randF;
    }

    /// <summary>
    /// Draws x and y in [-1, 1) and scales the vector to length 1, so every result points in some
    /// direction at unit length. Unity's normalized gives the zero vector for a (0, 0) draw.
    /// </summary>
    public UnityEngine.Vector2 RandomInsideUnitCircle()
    {
        return new UnityEngine.Vector2(this.RandomRange(-1.0f, 1.0f), this.RandomRange(-1.0f, 1.0f)).normalized;
    }

    /// <summary>
    /// Averages 8 uniform integer draws, each in [-maxDeviation, maxDeviation), which bunches the
    /// results around mean in a bell shape. For example, mean 10 and maxDeviation 4: draws summing
    /// to 13 give 13 / 8 = 1, so the result is 11. Results stay within [mean - maxDeviation, mean +
    /// maxDeviation - 1]. A maxDeviation of 0 always returns mean, and a negative one throws
    /// ArgumentOutOfRangeException from Next.
    /// </summary>
    public int NormallyDistributedRandomRange(int mean, int maxDeviation)
    {
		const int numSamples = 8;		// number of samples to take, increase for more normal distributedness
		int result = 0;
		
		// Assuming any range produces an even distribution of values
        for (int i = 0; i < numSamples; i++)
        {
            // The sum of 8 draws overflows int once maxDeviation is above about int.MaxValue / 8.
            result += mRandom.Next(-maxDeviation, maxDeviation);
        }

		// Integer division truncates toward zero, so small sums such as -7 or 7 both add 0 to
		// mean.
		return (result / numSamples) + mean;
    }
	
	
    /// <summary>
    /// Float form of the same 8-draw average. Each draw goes through RandomRange(float, float), so
    /// the draws pass through its debug logging and stay within [-maxDeviation, maxDeviation). A
    /// negative maxDeviation swaps the bounds instead of throwing.
    /// </summary>
    public float NormallyDistributedRandomRange(float mean, float maxDeviation)
    {
		const int numSamples = 8;		// number of samples to take, increase for more normal distributedness
		float result = 0.0f;
		
		// Assuming any range produces an even distribution of values
        for (int i = 0; i < numSamples; i++)
        {
            // With maxDeviation 2, draws of 1.0, -0.5 and six zeros sum to 0.5; 0.5 / 8 = 0.0625
            // is then added to mean.
            result += RandomRange(-maxDeviation, maxDeviation);
        }
		return (result / numSamples) + mean;
    }
	
	
    /// <summary>
    /// Rebuilds the generator, so the next draws start the sequence for this seed from its
    /// beginning. World.Instance must already exist, since the id reset goes through it.
    /// </summary>
    public void SetRandomSeed(int seed)
    {
        // Kept so that ResetRandom and GetRandomSeed can reuse this seed later.
        mSeed = seed;
        mRandom = new System.Random(mSeed);
        // The id manager reset runs each time the generator is rebuilt, both here and in
        // ResetRandom.
        World.Instance.IdManager.ResetDeterministicVolatileIds();
    }

    /// <summary>
    /// Restarts the sequence from the stored seed. For example, after SetRandomSeed(42) and any
    /// number of draws, the first draw after ResetRandom equals the first draw made after
    /// SetRandomSeed(42).
    /// </summary>
    public void ResetRandom()
    {
        // A new System.Random with the same seed yields the same sequence as before.
        mRandom = new System.Random(mSeed);
        World.Instance.IdManager.ResetDeterministicVolatileIds();
    }

    /// <summary>
    /// Returns the seed most recently set, or 0 if SetRandomSeed has never been called.
    /// </summary>
    public int GetRandomSeed()
    {
        return mSeed;
    }
	
	/// <summary>
	/// Turns the caller lookup in both RandomRange overloads on or off. It only has an effect in
	/// debug builds when DebugLog's verbose replay logging is also on.
	/// </summary>
	public bool RandomLogging
	{
		get { return mRandomLogging; }
		set { mRandomLogging = value; }
	}
	

    /// <summary>
    /// Indexed as [(int)AgentType][enum id]; each row has MAX_AGENTS_PER_TYPE slots.
    /// </summary>
    private AgentBase[][] mAgents;
    // Might need multiple of these, one for the view, one for the "simulation"
    private System.Random mRandom;
    /// <summary>
    /// The only seed that ResetRandom uses to rebuild mRandom.
    /// </summary>
    private int mSeed;
	
	/// <summary>
	/// False by default, so the debug caller lookup stays off until RandomLogging is set.
	/// </summary>
	private bool mRandomLogging;

}
