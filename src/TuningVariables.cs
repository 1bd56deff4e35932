using UnityEngine;
using System.Collections.Generic;

/* The purpose of this class is to keep track of all tuning variables for the
 * whole application. */

// This is where we need to define all variable names.

// Use of the const modifier here implies that these constants will be available at complile time, and also that they are static. Technically all constant variables here are static, but we don't include "static" modifier to make them easier to access.
// All Keys must be unique!
internal class TuningVariables
{
	// Required by PathFinder to determine how many iterations it can compute per frame. Alter at will to determine preference between speed or smoothness.
	public const string PATHFINDING_QUALITY = "Pathfinding Quality";
	
	// Determines the number of iterations a game frame can use to compute pathfinding. Increase to allow more iterations per game frame, but you may get a choppy scene at a large value. A game frame is dependent upon Application.TargetFrameRate.
	public const string PATHFINDING_CYCLES_PER_FRAME = "Pathfinding Cycles Per Frame";

	// The minimum number of cycles the path finder should allot per owning unit.
	public const string PATHFINDING_MIN_CYCLES_PER_UNIT = "Pathfinding Min Cycles Per Unit";
	// The max cycles pathfinding can use like the cap above, but uses unit relativity.
	public const string PATHFINDING_MAX_CYCLES_PER_UNIT = "Pathfinding Max Cycles Per Unit";
	
	// The gravity that the Hero receives when doing a jump (a hero specific ability).
	public const string JUMP_GRAVITY = "Jump Gravity";

    // The amount of time it takes for townsfolk to update and for passive-resource providing buildings to increment (seconds).
	public const string TOWN_UPDATE_INTERVAL = "Town Update Interval";

    // The amount a base population cap is expanded given how high navigation is, colon is the only valid operator
    public const string TOWNSFOLK_RATIO = "Townsfolk Ratio";
	
	// How frequently hero XP is awarded when the Hero is in the forward base (seconds).
	public const string FREE_HURRY_INTERVAL = "Free Hurry Interval";
	
	public const string TELEMETRY_ENABLED = "Client Telemetry Enabled";
	
	// When all survivors are lost, this is the final "Happiness" level, percent the game re-evaluates on the new world
	public const string ANARCHY_HAPINESS_LEVEL = "Anarchy Happiness Level";

	// How much of a maximum damage penalty a unit will receive upon being dishoused.
	public const string MAX_DAMAGE_PENALTY = "Max Damage Penalty";
	
	// How long it takes for a zombie to look for a survivor "target" before abandoning the gate.
	public const string MAX_ATTRITION_INTERVAL = "Max Attrition Time";
	
	// Popultion loss test: Population = Exp(Relative_happiness*K)
	public const string ATTRITION_EXPONENT = "Attrition Exponent";
	
	// How long an Easter Egg lives before disappearing if the player doesn't collect it
	public const string EASTER_EGG_COLLECTION_TIME = "EasterEgg Collection Time";
	
	// Storage raid properties
	public const string STORAGE_RAID_PERCENT = "Storage Raid Percent";
	public const string STORAGE_RAID_MAX = "Storage Raid Max";
	
	// Collector raid properties
	public const string COLLECTOR_RAID_PERCENT = "Collector Raid Percent";
	public const string COLLECTOR_RAID_MAX = "Collector Raid Max";
	
	// Resource raid modifiers
	public const string RESOURCE_RAID_MOD_PLUS_2 = "Resource Raid Mod+2";
	public const string RESOURCE_RAID_MOD_PLUS_1 = "Resource Raid Mod+1";	
	public const string RESOURCE_RAID_MOD_EQUAL = "Resource Raid Mod";
	public const string RESOURCE_RAID_MOD_MINUS_1 = "Resource Raid Mod-1";
	public const string RESOURCE_RAID_MOD_MINUS_2 = "Resource Raid Mod-2";
	public const string RESOURCE_RAID_MOD_MINUS_3 = "Resource Raid Mod-3"; // and less
	
	public const string OPPONENT_SEARCH_COST = "Opponent Search Cost";
	
	// For PVP. The zombie "bonus" when defendign against a broken shield
	public const string SHIELD_BREAK_BONUS = "Shield Break Bonus";
	
	// The number of steel looters on the attack screen
	public const string STEEL_LOOTER_COUNT = "Steel Looter Count";
	// The number of ammo looters on the attack screen
	public const string AMMO_LOOTER_COUNT = "Ammo Looter Count";
	
	// The levels that the steel looters change at
	public const string STEEL_LOOTER_LEVELS = "Steel Looter Levels";
	// The levels that the ammo looters change at
	public const string AMMO_LOOTER_LEVELS = "Ammo Looter Levels";
	
	// The minimum percent needed to win a raid
	public const string RAID_MIN_WIN_PERCENT = "Min Win Percent";
	
	// The amount of time zombies walk around during a preview.
	public const string RAID_PREVIEW_TIME = "Raid Preview Time";
	
	// The amount of time the player has to win a raid
	public const string RAID_TIME = "Raid Time";
	
	// All the legacy FP related variables
	public const string RESCUE_TIME = "Rescue Time";
	public const string HELICOPTER_MIN_HEALTH = "Helicopter Min Health";
	public const string DECOY_SLOT_UNLOCK_PROGRESSION = "Slot Unlock Progression";
	public const string MAX_POPULATION_LOSS = "Max Population Loss";
	public const string RECALL_DELAY = "Recall Delay";	
	
	// How long before the survivors leave the gate guarding to wander around town
	public const string GATE_GUARD_TIME = "Gate Guard Time";
	
	// How long a zombie walks to the gate before abandoning it
	public const string ABANDON_TIME = "Abandon Time";
	
	// The amount of time in between when an abandoned zombie starts walking towards the gate and when the next zombie is spawned (in seconds).
	public const string ABANDONED_INTER_ZOMBIE_TIME = "Abandoned Inter-Zombie Time";
	
	// The amount of time a survivor will wait around for zombies to arrive before walking to the gate
	public const string ABANDONED_SURVIVOR_WAIT_TIME = "Abandoned Survivor Wait Time";
	
	// if a unit who tries to open a gate task is farther away than this distance then the "HELP" icon appears instead	
	public const string SURVIVOR_GATE_ACTIVATION_RADIUS = "Survivor Gate Activation Radius";
		
	// how long the gate stays open after it's fully opened
	public const string GATE_OPEN_TIME = "Gate Open Time";
	
	// How long it takes for a gate to fully close (after being hacked) in seconds.
	public const string GATE_CLOSE_TIME = "Gate Close Time";
	
	// How strong the shake effect is when the zombie truck is damaged.
	public const string TRUCK_SHAKE = "Truck Shake Amount";
	
	// How long enrgement lasts before taunting fades away
	public const string ENRAGEMENT_TIME = "Enragement Time";	
	
	// How much faster the "in-the-clear" zombies will move after having the final wave attack
	public const string ENRAGED_ZOMBIE_SPEEDUP = "Enraged Zombie Speedup";
	
	// When an enraged zombie is in the line of sight of a survivor than it will become even faster because, hey, the survivor is going to get away!
	public const string ENRAGED_ZOMBIE_SPEEDUP_LOS = "Enraged Zombie Speedup LOS";	

	//outside of walls are more costly to go through, this is the cost value that outside walls returns
	public const string PATHFINDING_TRAVERSAL_COST_OUTSIDE_WALLS = "Pathfinding Cost Outside Walls";
	public const string PATHFINDING_TRAVERSAL_COST_INSIDE_WALLS = "Pathfinding Cost Inside Walls";
	public const string PATHFINDING_TRAVERSAL_COST_MAIN_ROAD = "Pathfinding Cost Main Road";
	public const string PATHFINDING_TRAVERSAL_COST_SECONDARY_ROAD = "Pathfinding Cost Secondary Road";
	
	// The number of seconds an enraged zombie will wait after the pusher leaves their beacon zone.
	public const string IN_THE_CLEAR_SPEEDUP = "In The Clear Speedup";
	
	// Time (in secs) after a unit has left LOS before their indicator fades away
	public const string UNIT_INDICATOR_FADE_DELAY = "Unit Indicator Fade Delay";
	
	public const string HIT_STREAK = "Hit Streak";	
	// The min th required for hit streaks to even show
	public const string HIT_STREAK_MIN_LEVEL = "Min TH Level For Hit Streaks";	
	
	// The number of refuels that decoys receive before finally exploding and dying
	public const string MAX_DECOY_REFUELS = "Max Decoy Refuels";
	
	// The amount of damage spells do per second
	public const string EFFECT_FIRE_DPS_HUMAN = "Fire DPS Human";
	public const string EFFECT_FIRE_DPS_ZOMBIE = "Fire DPS Zombie";
	public const string EFFECT_FIRE_DPS_BUILDING = "Fire DPS Building";
	
	// The amount that fire spells slow things down
	public const string EFFECT_FIRE_SPEEDUP_HUMAN = "Fire Speedup Human";
	public const string EFFECT_FIRE_SPEEDUP_ZOMBIE = "Fire Speedup Zombie";
	
	// Distance the zombie will panic run
	public const string EFFECT_PANIC_RUN_DISTANCE_MIN = "Panic Run Min Distance";		
	public const string EFFECT_PANIC_RUN_DISTANCE_MAX = "Panic Run Max Distance";
	
	// Distance the zombie will move while distracted by a poison spell
	public const string EFFECT_PANIC_WATER_DISTANCE = "Panic Water Distance";		
	
	// Times of the various spells
	public const string EFFECT_DISTRACTED_DURATION = "Distracted Duration";
	public const string EFFECT_WET_DURATION = "Wet Duration";	
	
	// All FlightLine related variables
	public const string FLIGHT_ALTITUDE = "Flight Altitude";
	public const string MAX_PICKUP_ALTITUDE = "Max Pickup Altitude";
	public const string FREEFALL_SPEED = "Freefall Speed";
	
	// How much XP the hero can get in total in a day
	public const string HERO_XP_PER_HOUR = "Hero XP Per Hour";
	// How fast the hero's ability stamps recover
	public const string STAMINA_RECOVERY_RATE = "Stamina Recovery Rate";
	// How fast the hero's ability stamps recover when boosted
	public const string BOOSTED_STAMINA_RECOVERY_RATE = "Boosted Stamina Recovery Rate";
	// How long the boost from purchasable ability stamps lasts		
	public const string STAMINA_BOOST_DURATION = "Stamina Boost Duration";
	// How much it costs to boost the hero's ability stamps
	public const string HERO_STAMINA_BOOST_COST = "Stamina Boost Cost";
	// How much it costs to refill the hero's xp for the day
	public const string HERO_XP_REFILL_COST = "Hero XP Refill Cost";
	
	// Bulk gate opening pathfinding threshold
	public const string ATTRACTION_PATHFINDING_THRESHOLD = "Attraction Pathfinding Threshold";
	
	// The time that the sniper lasts for when fired by the player
	public const string DEFAULT_SNIPER_DURATION = "Default Sniper Duration";
	
	// Added as of Add Golden Eye fire rate upgrades
	public const string SNIPER_DURATIONS = "Sniper Durations";
	
	// The percentage modifier that a towers fire rate will be increased by when construction more
	public const string BUILDING_STACKED_RANGE_INCREASE = "Building Stacked Range Increase";
	
	// This defines where Defenders should be standing when facing barriers
	public const string BARRIER_CONSIDERATION = "Barrier Consideration";
	
	
	public const string AI_MORTAR_INACCURACY = "AI Mortar Inaccuracy";
	public const string AI_MORTAR_INACCURACY_DEVIATION = "AI Mortar Inaccuracy Deviation";
	public const string AI_MORTAR_PREDICTION_MULTIPLIER = "AI Mortar Prediction Multiplier";
	
	// How far away a survivor will be from the gate before it should no longer call for help when enraged
	public const string MAX_ENRAGEMENT_DISTANCE = "Max Enragement Distance";
	
	// How long must a unit be attacked before it's taunted (in secs)
	public const string PUSH_GAMEPLAY_GRACE_PERIOD = "Push Gameplay Grace Period";
	
	// Push gameplay variables
	public const string DAY_PUSH_GAMEPLAY_MIN_ZOMBIE_PERCENT = "Day Push Gameplay Min Zombie Percent"; // Minimum damage percentage required to be inflicted by zombies before countdown to push gameplay begins
	public const string DAY_PUSH_GAMEPLAY_MAX_CHANCE = "Day Push Gameplay Max Chance"; // Maximum percentage to go into push gameplay during the day
	public const string DAY_PUSH_ENRAGEMENT_CONE_SIZE = "Day Push Enragement Cone Size"; // The enragement cone size when pushing in gameplay during the day.
	
	public const string NIGHT_PUSH_GAMEPLAY_MIN_ZOMBIE_PERCENT = "Night Push Gameplay Min Zombie Percent";
	public const string NIGHT_PUSH_GAMEPLAY_MAX_CHANCE = "Night Push Gameplay Max Chance";
	public const string NIGHT_PUSH_ENRAGEMENT_CONE_SIZE = "Night Push Enragement Cone Size";
	
	public const string PULL_ENRAGEMENT_CONE_SIZE = "Pull Enragement Cone Size"; // The enragement cone size when pulling in gameplay.
	
	// Used to throttle how often a player can be notified of objective progress.
	public const string OBJECTIVE_PROGRESS_NOTIFICATION_BUCKETS = "Objective Progress Notification Buckets";

	// Name damage max number of messages to show at one time
	public const string MAX_NON_INTERACTIVE_MESSAGES = "NIM Max Lines";

	// number of seconds that each message lasts for on the screen
	public const string NON_INTERACTIVE_DURATION = "NIM Duration";
	
	// Text Colors for the type of person
	public const string ZOMBIE_TEXT_COLOR   = "Zombie Text Color";
	public const string SURVIVOR_TEXT_COLOR = "Survivor Text Color";
	public const string HERO_TEXT_COLOR     = "Hero Text Color";
	
	// The amount of time the fade transition for text takes
	public const string SIM_TEXT_FADE_TIME = "Sim Text Fade Time";
	
	// How much wait there is between idle messages :)
	public const string MIN_TIME_BETWEEN_MESSAGE = "Min Time Between Message";
	public const string MAX_TIME_BETWEEN_MESSAGE = "Max Time Between Message";
	public const string FLUFF_CRUNCH_RATIO = "Fluff Crunch Ratio";
	
	// The amount of time between the args being re-filtered for the abandon tooltip. It should scale to the zombie's speed. We don't want to flood the event bus every frame with this message.
	public const string ABANDON_WARNING_INTERVAL = "Abandon Warning Interval";
	
	// How far away the player can stand to view the radius indicator of a building
	public const string RADIUS_INDICATOR_FADE_DIST = "Radius Fade Distance";
	
	// How many seconds a mission log event is recorded before disappearing (when charging is done).
	public const string MISSION_LOG_LIFETIME = "Mission Log Lifetime";
	// How many messages are stored in the mission log?
	public const string MISSION_LOG_MAX_ENTRIES = "Mission Log Max Entries";

	public const string RAID_LOG_LIFETIME = "Raid Log Lifetime";
	public const string RAID_LOG_MAX_ENTRIES = "Raid Log Max Entries";
	
	// Name cache settings
	public const string NAME_CACHE_MAX_ENTRIES = "Name Cache Max Entries";

	// Various times when a collection of resources can trigger the "collect" icon to be shown above a building
	public const string COLLECT_ICON_TRIGGER_TIMES = "Collect Icon Trigger Times";
	
	// This string prefix should be concatenated with each TownHall level that the first operation should occur. After each failure those values are read into the system as a level.
	public const string FAILURE_ZOMBIE_COUNT_PREFIX = "Failure Zombie Count Level";
	
	// The time it takes for the world to reset.
	public const string CYCLE_START_TIME = "Cycle Start Time"; // When the day starts
	public const string DAY_NIGHT_DURATION = "Day/Night Duration"; // The time between day/night transitions
	public const string NIGHT_ZOMBIE_DAMAGE_BOOST = "Night Zombie Damage Boost";	// The percent of the base level that zombie damage is increased at night.
	
	// The failure operation count for level 1, 2, etc.		
	public const string MAX_ZOMBIE_COUNT_PREFIX = "Max Zombie Count Level";
	
	public const string DAY_TO_NIGHT_GENERATION_PERCENT = "Day->Night Generation Percent"; // Value that ramps up the zombie numbers going into night.
	public const string NIGHT_TO_DAY_GENERATION_PERCENT = "Night->Day Generation Percent"; // Value that ramps the zombie numbers going into day.
	
	public const string NIGHT_GENERATION_INTERVAL = "Night Generation Interval";
	public const string NIGHT_GENERATION_PERCENT = "Night Generation Percent";
	
	public const string DAY_GENERATION_INTERVAL = "Day Generation Interval";
	public const string DAY_GENERATION_PERCENT = "Day Generation Percent";	
	
	// The amount taken off the price of items when using the discount
	public const string DISCOUNT_REDUCTION_PERCENTAGE = "Discount Reduction Percentage";
	// The amount that the premium currency discount costs
	public const string DISCOUNT_PC_COST_AMOUNT = "Discount PC Cost Amount";
	
	// The amount that the spell restock spell costs in PC
	public const string RESTOCK_SPELL_PC_COST_AMOUNT = "Spell Restock PC Cost Amount";

	// Refund modifiers for buildings and units.
	public const string BUILDING_CONSTRUCTION_REFUND_MODIFIER = "Building Construction Refund Modifier";
	public const string BUILDING_UPGRADE_REFUND_MODIFIER = "Building Upgrade Refund Modifier";
	public const string UNIT_CONSTRUCTION_REFUND_MODIFIER = "Unit Construction Refund Modifier";
	public const string UNIT_UPGRADE_REFUND_MODIFIER = "Unit Upgrade Refund Modifier";

	// The rate of award for world hero xp per second.
	public const string XP_FOR_RAID = "XP For Raid";
	
	// The ratio of mission damage to hero xp gain
	public const string XP_FOR_MISSION = "XP For Mission";
	
	public const string BUILDING_HEAL_PER_SECOND = "Building Heal Per Second";
	public const string HERO_HEAL_PER_SECOND = "Hero Heal Per Second";

	public const string REWARD_POINT_MODIFIER = "Reward Point Modifier";

	public const string RAID_TUTORIAL_01_STATIC_WORLD_ID = "Raid Tutorial 01 Static World Id";
	public const string RAID_TUTORIAL_02_STATIC_WORLD_ID = "Raid Tutorial 02 Static World Id";
	public const string RAID_TUTORIAL_03_STATIC_WORLD_ID = "Raid Tutorial 03 Static World Id";
	public const string RAID_TUTORIAL_04_STATIC_WORLD_ID = "Raid Tutorial 04 Static World Id";

// TuningVariables is a class that stores a set of variables that effect game balance. Ideally these would only be constants and in code only, but designers need to often "tune" these variables to balance the game, and reworking the code every time is impossible. Thus, this class provides a standardized set of variables with convenient access to read these variables. Certain classes (such as Tuning) may supply setters to change the values if the designers had specific needs to alter them at runtime.
	private static TuningVariables  mInstance = null;
	
	// Our generic variable table. They are very agnostic about which object it holds. We could, with more code, provide a subset of types, but the get methods that
	// we offer pretty much cover all the basic types we need anyways.
	Dictionary<string, object> mVariables = new Dictionary<string, object>();
	
	/// <summary>
	/// Cache of comma-split values, filled lazily from the plain table on first indexed read.
	/// </summary>
	Dictionary<string, List<object>> mIndexedVariables = new Dictionary<string, List<object>>();
	
	// Allows everyone to access all tuning variables in a singleton sense,
	public static TuningVariables Instance()
	{
		if(mInstance == null) {
			mInstance = new TuningVariables();
		}
		return mInstance;
	}	
	/// <summary>
	/// Clears the plain table and the cached indexed lists, so indexed reads after a reparse
	/// split the new values.
	/// </summary>
	public void ClearVariables() 
	{
		mVariables.Clear();
		mIndexedVariables.Clear();
	}
	
    /// <summary>
    /// Rows missing a name or value are skipped; a duplicate name throws from AddVariable and stops
    /// the parse, leaving the rows before it loaded.
    /// </summary>
    public void ParseTuningDefinitionsJson( List<object> variables ) {
        ClearVariables();
        if(variables != null) {
            foreach(object var in variables) {
			    Dictionary<string,object> dict = var as Dictionary<string,object>;
			    if(dict != null) {
                    string name = null;
                    object value = null;
				    dict.TryGetValue("name", out value);
					name = System.Convert.ToString(value);					
				    dict.TryGetValue("value", out value);
				    if(name != null && value != null) {
                        // Writes through the singleton, so parsing on a separate instance still
                        // fills the shared one.
                        Instance().AddVariable(name, value);
				    }
			    }
            }
		}
    }
    
	public void AddVariable(string name, object value)
	{
		mVariables.Add( name, value ); // Throws an ArgumentException if the key exists already. This is intentional to alert us at startup time for duplicate variables.
	}
	
	public object GetVariable(string name)
	{
		object obj = null;
		mVariables.TryGetValue( name, out obj );
		return obj;
	}
	/// <summary>
	/// Splits the plain variable on commas without trimming, so "1, 2" gives "1" and " 2"; a
	/// missing or empty variable caches an empty list. Calling it twice for one name throws.
	/// </summary>
	public List<object> AddIndexedVariable(string name)
	{	
		List<object> var = new List<object>();
		// check for comma delimited a array
		string allArgs = GetVariableAsString(name, string.Empty);
        if(!string.IsNullOrEmpty(allArgs)) {
          string[] delimitedValues = allArgs.Split(',');
          foreach(string s in delimitedValues) {
            var.Add(s);
          }
        }

		mIndexedVariables.Add( name, var ); // var needs to exists for the code below to work
		return var;
	}
	
	public object GetIndexedVariable(string name, int index)
	{
		object obj = null;

		// USUALLY Business logic counts from 1, while arrays count from 0
		index--;
		// end usually
		index = System.Math.Max(0, index); // in case someone "forgot"

		List<object> var = null;
		
		mIndexedVariables.TryGetValue( name, out var );
		if(var == null) {
			// Caches even an empty list, so a variable added later under that name is not seen by
			// indexed reads.
			var = AddIndexedVariable(name);
		}
		
		// Out-of-range indices return null, which the typed getters turn into their default.
		if(index < var.Count) {
			obj = var[index];
		}
		
		return obj;
	}	
	public int GetVariableAsInt(string name, int defaultValue=0)
	{
		object obj = GetVariable(name);
		if(obj != null) {
			// Convert throws on a non-numeric string rather than returning the default; only a
			// missing variable gives the default.
			return System.Convert.ToInt32(obj);
		}
		return defaultValue;
	}
	public int GetIndexedVariableAsInt(string name, int index, int defaultValue=0)
	{
		object obj = GetIndexedVariable(name, index);
		if(obj != null) {
			// Elements are strings, so this parses with the current culture; a value like " 2"
			// with a leading space still parses.
			return System.Convert.ToInt32(obj);
		}
        return defaultValue;
	}
    
	public long GetVariableAsLong(string name, long defaultValue=0)
	{
		object obj = GetVariable(name);
		if(obj != null) {
			return System.Convert.ToInt64(obj);
		}
		return defaultValue;
	}
	public long GetIndexedVariableAsLong(string name, int index, long defaultValue=0)
	{
		object obj = GetIndexedVariable(name, index);
		if(obj != null) {
			return System.Convert.ToInt64(obj);
		}
        return defaultValue;
	}
	
	public float GetVariableAsFloat(string name, float defaultValue=0.0f)
	{
		object obj = GetVariable(name);
		if(obj != null) {
			return System.Convert.ToSingle(obj);
		}
        return defaultValue;
	}
	public float GetIndexedVariableAsFloat(string name, int index, float defaultValue=0)
	{
		object obj = GetIndexedVariable(name, index);
		if(obj != null) {
			return System.Convert.ToSingle(obj, System.Globalization.CultureInfo.InvariantCulture);
		}
        return defaultValue;
	}
	
	public string GetVariableAsString(string name, string defaultValue="")
	{
		object obj = GetVariable(name);
		if(obj != null) {
			return System.Convert.ToString(obj);
		}
        return defaultValue;
	}
	public string GetIndexedVariableAsString(string name, int index, string defaultValue="")
	{
		object obj = GetIndexedVariable(name, index);
		if(obj != null) {
			return System.Convert.ToString(obj);
		}
        return defaultValue;
	}
}
