/*
 * Turns one raw definition dictionary into a set of agent enum choices that describe a unit's
 * behaviour. The constructor runs Deserialize, which reads the shared name plus eight prefixed
 * keys. Each value it finds goes through a matching Parse method that maps a text label to an enum
 * by the label's position in a fixed array. Missing keys and unknown labels both fall back to that
 * enum's null or none value, so every field is set after construction. The properties expose the
 * results and can overwrite them afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BrainDefinition
{
	private string mName;
    private StrategyAgent mStrategyAgent;
    private TargetAgent mTargetAgent;
    private DestinationAgent mDestinationAgent;
    private NavigationAgent mNavigationAgent;
    private CollisionAgent mCollisionAgent;
    private MoveAgent mMoveAgent;
    private AttackAgent mAttackAgent;
    private ConstructionAgent mConstructionAgent;

    public BrainDefinition(Dictionary<string, object> definition, string prefix)
    {
        Deserialize(definition, prefix);
    }

    /// <summary>
    /// Keys are built by plain concatenation with no separator: with prefix "raider" the strategy
    /// lookup is "raiderstrategy". The name key carries no prefix, so every prefix read from the
    /// same dictionary gets the same name, or an empty one when the key is absent.
    /// </summary>
    private void Deserialize(Dictionary<string, object> definition, string prefix)
    {
        object value = null;

        if (definition.TryGetValue("name",out value))
        {
            Name = Convert.ToString(value);
        }
        else
        {
            Name = string.Empty;
        }

        if (definition.TryGetValue(prefix + "strategy", out value))
        {
            // Convert.ToString turns whatever object the parser produced into text before
            // matching, so a non-string value only matches if its text form equals a label
            // exactly.
            mStrategyAgent = ParseStrategyAgent(Convert.ToString(value));
        }
        else
        {
            // A missing key ends the same way as a key holding the label "Null" or an unknown
            // label, so the result cannot tell these cases apart.
            mStrategyAgent = StrategyAgent.STRATEGY_NULL;
        }

        if (definition.TryGetValue(prefix + "target", out value))
        {
            mTargetAgent = ParseTargetAgent(Convert.ToString(value));
        }
        else
        {
            mTargetAgent = TargetAgent.TARGET_NULL;
        }

        if (definition.TryGetValue(prefix + "destination", out value))
        {
            mDestinationAgent = ParseDestinationAgent(Convert.ToString(value));
        }
        else
        {
            mDestinationAgent = DestinationAgent.DESTINATION_NULL;
        }

        if (definition.TryGetValue(prefix + "navigation", out value))
        {
            mNavigationAgent = ParseNavigationAgent(Convert.ToString(value));
        }
        else
        {
            mNavigationAgent = NavigationAgent.NAVIGATION_NULL;
        }

        if (definition.TryGetValue(prefix+"collision", out value))
        {
            mCollisionAgent = ParseCollisionAgent(Convert.ToString(value));
        }
        else
        {
            // Collision is the one field whose fallback is a none value rather than a null one,
            // matching the "None" label at index 0 of its array.
            mCollisionAgent = CollisionAgent.COLLISION_NONE;
        }

        if (definition.TryGetValue(prefix + "move", out value))
        {
            mMoveAgent = ParseMoveAgent(Convert.ToString(value));
        }
        else
        {
            mMoveAgent = MoveAgent.MOVE_NULL;
        }

        if (definition.TryGetValue(prefix + "attack", out value))
        {
            mAttackAgent = ParseAttackAgent(Convert.ToString(value));
        }
        else
        {
            mAttackAgent = AttackAgent.ATTACK_NULL;
        }

        if (definition.TryGetValue(prefix + "construction", out value))
        {
            mConstructionAgent = ParseConstructionAgent(Convert.ToString(value));
        }
        else
        {
            mConstructionAgent = ConstructionAgent.CONSTRUCTION_NULL;
        }
    }

    /// <summary>
    /// Maps a label to a StrategyAgent by its index: "Raid" sits at position 1, so it returns
    /// (StrategyAgent)1. The cast means the array order must line up with the enum's underlying
    /// values, and inserting or reordering a label shifts every value after it.
    /// </summary>
    private StrategyAgent ParseStrategyAgent(string field)
    {
        string[] strategies = new string[]
        {
            "Null",
            "Raid",
            "RaidHero",
            "Scavenge",
            "RescueSurvivors",
            "Helipad",
            "Enraged",
            "EnragedHealer",
            "EnragedFireman",
            "Build",
            "Defend",
            "Docile",
            "BunkerTower",
            "Dispatch",
            "CollectPC",
            "Hide",
            "Townsfolk",
            "LeaveTown",
            "IntroDestruction",
            "Patrol",
            "SniperChairSit",
            "SniperChairStand",
            "CollectHappinessBuff",
            "AutoDisco",
            "AutoGarage",
            "AutoIceCreamParlor",
            "AutoOilPump",
            "AutoFireHall",
            "AutoPolice",
            "AutoGas",
            "Suicide",
            "BikeZombie",
            "Aggressive",
            "HiddenAttractor",
            "HiddenAttractorVisible",
            "HiddenBlockade",
            "HiddenBlockadeVisible",
            "HiddenDefense",
            "HiddenDefenseRehide",
            "HiddenDefenseVis",
            "HiddenDefenseVisRehide",
            "AutoWaterTower",
            "MachineGun",
            "Projectile",
			"BounceMortar",
			"DefenseTrap",
            "AttractorTrap",
            "EnrageInArea"
        };

        // The linear scan returns the first match, and the labels are unique within the array, so
        // at most one index can match.
        for (int i = 0; i < strategies.Length; i++)
        {
            // Comparison is exact and case sensitive, so "raid" does not match and falls through
            // to STRATEGY_NULL.
            if (field == strategies[i])
            {
                return (StrategyAgent)i;
            }
        }

        return StrategyAgent.STRATEGY_NULL;
    }

    /// <summary>
    /// Uses the same index-to-enum scheme as the strategy parser: "NearestEnemy" at index 2 yields
    /// (TargetAgent)2, and an unmatched label yields TARGET_NULL.
    /// </summary>
    private TargetAgent ParseTargetAgent(string field)
    {
        string[] targets = new string[]
        {
            "Null",
            "WhileEnraged",
            "NearestEnemy",
            "NearestZombie",
			"NearestZombieInsideWall",
			"NearestZombieSticky",
			"NearestFire",
            "Raid",
            "NearbyHumans",
            "NearestBuilding",
			"NearestEntityInRange",
			"NearestDamagedAlly",
			"HighestHpZombieInRange",
            "HighestHpEnemyInRange"
        };

        for (int i = 0; i < targets.Length; i++)
        {
            if (field == targets[i])
            {
                return (TargetAgent)i;
            }
        }

        return TargetAgent.TARGET_NULL;
    }

    /// <summary>
    /// "Wander" at index 1 yields (DestinationAgent)1. The array order must track the enum, and
    /// unmatched labels give DESTINATION_NULL.
    /// </summary>
    private DestinationAgent ParseDestinationAgent(string field)
    {
        string[] destinations = new string[]
        {
            "Null",
            "Wander",
            "TargetPosition",
            "AttackTarget",
            "EnterTarget",
            "Home",
            "Scavenge",
            "Enlist",
            "Helicopter",
            "LandingZone",
            "Build",
            "Enraged",
            "Panicked",
            "PanickedForWater",
            "RandomTravelOnRoads",
            "OutsideWorldOpp",
            "RandomEmpty",
			"Healer"
        };

        for (int i = 0; i < destinations.Length; i++)
        {
            if (field == destinations[i])
            {
                return (DestinationAgent)i;
            }
        }

        return DestinationAgent.DESTINATION_NULL;
    }

    /// <summary>
    /// "PathfindingWalk" at index 2 yields (NavigationAgent)2, and any label not listed gives
    /// NAVIGATION_NULL.
    /// </summary>
    private NavigationAgent ParseNavigationAgent(string field)
    {
        string[] navigations = new string[]
        {
            "Null",
            "Direct",
            "PathfindingWalk",
            "PathfindingDrive"
        };

        for (int i = 0; i < navigations.Length; i++)
        {
            if (field == navigations[i])
            {
                return (NavigationAgent)i;
            }
        }

        return NavigationAgent.NAVIGATION_NULL;
    }

    /// <summary>
    /// Collision groups follow the same positional mapping, so "Defender" at index 2 yields
    /// (CollisionAgent)2.
    /// </summary>
    private CollisionAgent ParseCollisionAgent(string field)
    {
        string[] groups = new string[]
        {
            "None",
            "Worker",
            "Defender",
            "Raider",
            "DocileZombie",
            "EnragedZombie",
            "RaidHero"
        };

        for (int i = 0; i < groups.Length; i++)
        {
            if (field == groups[i])
            {
                return (CollisionAgent)i;
            }
        }

        return CollisionAgent.COLLISION_NONE;
    }

    /// <summary>
    /// Labels are matched per array, so "Aggressive" here gives the move value at index 4, which
    /// has no link to the "Aggressive" entry in the strategy list.
    /// </summary>
    private MoveAgent ParseMoveAgent(string field)
    {
        string[] moves = new string[]
        {
            "Null",
            "Walk",
            "Fly",
            "Hover",
            "Aggressive",
            "Jump",
            "Teleport",
            "Knockback",
            "StraightLine",
            "Drive",
            "Sprint",
            "Drop",
			"Direct",
			"Bounce",
			"BikerJump"
        };

        for (int i = 0; i < moves.Length; i++)
        {
            if (field == moves[i])
            {
                return (MoveAgent)i;
            }
        }

        return MoveAgent.MOVE_NULL;
    }

    /// <summary>
    /// Unlike the other parsers, this one is public and static, so it can map an attack label
    /// without a BrainDefinition instance; "Melee" yields (AttackAgent)1.
    /// </summary>
    public static AttackAgent ParseAttackAgent(string field)
    {
        string[] attacks = new string[]
        {
            "Null",
            "Melee",
            "Squash",
            "Bullet",
            "Explode",
            "ExplodeGround",
            "Mortar",
			"ExplodeOnContact",
			"ProximityDetonate",
            "Extinguish",
			"Exchange",
			"Heal",
			"ExplodeAtMultDest",
			"BounceProjectile",
			"Cone"
        };

        for (int i = 0; i < attacks.Length; i++)
        {
            if (field == attacks[i])
            {
                return (AttackAgent)i;
            }
        }

        return AttackAgent.ATTACK_NULL;
    }

    /// <summary>
    /// "Paused" at index 2 yields (ConstructionAgent)2, and unlisted labels give CONSTRUCTION_NULL.
    /// </summary>
    private ConstructionAgent ParseConstructionAgent(string field)
    {
        string[] constructionStates = new string[]
        {
            "Null",
            "Active",
            "Paused"
        };

        for (int i = 0; i < constructionStates.Length; i++)
        {
            if (field == constructionStates[i])
            {
                return (ConstructionAgent)i;
            }
        }

        return ConstructionAgent.CONSTRUCTION_NULL;
    }

    /// <summary>
    /// Filled from the unprefixed "name" key, so it is the same for every prefix built from one
    /// dictionary.
    /// </summary>
    public string Name
    {
        get { return mName; }
        set { mName = value; }
    }

    /// <summary>
    /// Every agent property has a public setter, so values parsed in Deserialize can be replaced
    /// after construction.
    /// </summary>
    public StrategyAgent StrategyAgent
    {
        get { return mStrategyAgent; }
        set { mStrategyAgent = value; }
    }

    public TargetAgent TargetAgent
    {
        get { return mTargetAgent; }
        set { mTargetAgent = value; }
    }

    public DestinationAgent DestinationAgent
    {
        get { return mDestinationAgent; }
        set { mDestinationAgent = value; }
    }

    public NavigationAgent NavigationAgent
    {
        get { return mNavigationAgent; }
        set { mNavigationAgent = value; }
    }

    public CollisionAgent CollisionAgent
    {
        get { return mCollisionAgent; }
        set { mCollisionAgent = value; }
    }

    public MoveAgent MoveAgent
    {
        get { return mMoveAgent; }
        set { mMoveAgent = value; }
    }

    public AttackAgent AttackAgent
    {
        get { return mAttackAgent; }
        set { mAttackAgent = value; }
    }

    public ConstructionAgent ConstructionAgent
    {
        get { return mConstructionAgent; }
        set { mConstructionAgent = value; }
    }
};
