/*
 * Enums that classify game entities, their behavior agents, resources, construction, replay
 * actions and audio events. Only EntityType is a bit-flag set; the rest number their members from
 * 0 unless they are given values. Members whose value is 0, such as the NULL or None entries, are
 * what an uninitialised field holds.
 */
using System;

/// <summary>
/// Each named member is one bit, from Air at bit 0 to LotCornerInner at bit 50, so a value can
/// combine categories; for example, Building | Wall is 12. The ulong base is needed because values
/// from TertiaryRoad (2^31) up overflow int.
/// </summary>
[Flags]
public enum EntityType : ulong
{
  None = 0,
  Air = 1,
  Unit = 2,
  Building = 4,
  Wall = 8,
  Bunker = 16, // 0x0000000000000010
  Gate = 32, // 0x0000000000000020
  Factory = 64, // 0x0000000000000040
  Storage = 128, // 0x0000000000000080
  Camp = 256, // 0x0000000000000100
  Graveyard = 512, // 0x0000000000000200
  Outskirts = 1024, // 0x0000000000000400
  Builder = 2048, // 0x0000000000000800
  Armed = 4096, // 0x0000000000001000
  Human = 8192, // 0x0000000000002000
  Survivor = 16384, // 0x0000000000004000
  Zombie = 32768, // 0x0000000000008000
  Projectile = 65536, // 0x0000000000010000
  ResearchLab = 131072, // 0x0000000000020000
  Housing = 262144, // 0x0000000000040000
  Decoration = 524288, // 0x0000000000080000
  Barricade = 1048576, // 0x0000000000100000
  MainRoad = 2097152, // 0x0000000000200000
  SecondaryRoad = 4194304, // 0x0000000000400000
  Food = 8388608, // 0x0000000000800000
  Entertainment = 16777216, // 0x0000000001000000
  Work = 33554432, // 0x0000000002000000
  Temporary = 67108864, // 0x0000000004000000
  Jumper = 134217728, // 0x0000000008000000
  Attractor = 268435456, // 0x0000000010000000
  Vehicle = 536870912, // 0x0000000020000000
  Grass = 1073741824, // 0x0000000040000000
  TertiaryRoad = 2147483648, // 0x0000000080000000
  AmmoFactory = 4294967296, // 0x0000000100000000
  AmmoStorage = 8589934592, // 0x0000000200000000
  SteelFactory = 17179869184, // 0x0000000400000000
  SteelStorage = 34359738368, // 0x0000000800000000
  Exploding = 68719476736, // 0x0000001000000000
  Infiltrator = 137438953472, // 0x0000002000000000
  Rubble = 274877906944, // 0x0000004000000000
  Roadless = 549755813888, // 0x0000008000000000
  RoadPlaceable = 1099511627776, // 0x0000010000000000
  Trap = 2199023255552, // 0x0000020000000000
  Hero = 4398046511104, // 0x0000040000000000
  JumpPoint = 8796093022208, // 0x0000080000000000
  Healer = 17592186044416, // 0x0000100000000000
  PassiveExtinguisher = 35184372088832, // 0x0000200000000000
  StackBase = 70368744177664, // 0x0000400000000000
  LockedTerrain = 140737488355328, // 0x0000800000000000
  PCGenerator = 281474976710656, // 0x0001000000000000
  LotCornerOuter = 562949953421312, // 0x0002000000000000
  LotCornerInner = 1125899906842624, // 0x0004000000000000
  /// <summary>
  /// All sets all 64 bits, including bits 51 to 63, which have no name, so and-ing with All leaves
  /// any value unchanged and HasFlag(All) is true only when every bit is set.
  /// </summary>
  All = ulong.MaxValue, // 0xFFFFFFFFFFFFFFFF
}
public enum AgentType
{
  AGENT_STRATEGY,
  AGENT_DESTINATION,
  AGENT_TARGET,
  AGENT_NAVIGATION,
  AGENT_MOVE,
  AGENT_ATTACK,
  AGENT_CONSTRUCTION,
  AGENT_COLLISION,
  /// <summary>
  /// Equals 8, the number of agent kinds listed before it, rather than naming an agent kind itself.
  /// </summary>
  NUM_AGENT_TYPES,
}
public enum DestinationAgent
{
  DESTINATION_NULL,
  DESTINATION_WANDER,
  DESTINATION_TARGETPOSITION,
  DESTINATION_ATTACKTARGET,
  DESTINATION_ENTERTARGET,
  DESTINATION_HOME,
  DESTINATION_SCAVENGE,
  DESTINATION_ENLIST,
  DESTINATION_HELICOPTER,
  DESTINATION_LANDINGZONE,
  DESTINATION_BUILD,
  DESTINATION_ENRAGED,
  DESTINATION_PANICKED,
  DESTINATION_PANICKEDFORWATER,
  DESTINATION_RANDOMTRAVELONROADS,
  DESTINATION_OUTSIDEWORLDOPPOSITE,
  DESTINATION_RANDOMEMPTY,
  DESTINATION_HEALER,
}
public enum NavigationAgent
{
  NAVIGATION_NULL,
  NAVIGATION_DIRECT,
  NAVIGATION_PATHFINDING_WALK,
  NAVIGATION_PATHFINDING_DRIVE,
}
public enum MoveAgent
{
  MOVE_NULL,
  MOVE_WALK,
  MOVE_FLY,
  MOVE_HOVER,
  MOVE_AGGRESSIVE,
  MOVE_JUMP,
  MOVE_TELEPORT,
  MOVE_KNOCKBACK,
  MOVE_STRAIGHT_LINE,
  MOVE_DRIVE,
  MOVE_SPRINT,
  MOVE_DROP,
  MOVE_DIRECT,
  MOVE_BOUNCE,
  MOVE_BIKER_JUMP,
}
public enum CollisionAgent
{
  COLLISION_NONE,
  COLLISION_WORKER,
  COLLISION_DEFENDER,
  COLLISION_RAIDER,
  COLLISION_DOCILEZOMBIE,
  COLLISION_ENRAGEDZOMBIE,
  COLLISION_RAIDHERO,
}
public enum AttackAgent
{
  ATTACK_NULL,
  ATTACK_MELEE,
  ATTACK_SQUASH,
  ATTACK_BULLET,
  ATTACK_EXPLODE_AT_DESTINATION,
  ATTACK_EXPLODE_AT_DESTINATION_GROUND,
  ATTACK_MORTAR,
  ATTACK_EXPLODE_ON_CONTACT,
  ATTACK_PROXIMITY_DETONATE,
  ATTACK_EXTINGUISH,
  ATTACK_EXCHANGE,
  ATTACK_HEAL,
  ATTACK_EXPLODE_AT_MULT_DEST,
  ATTACK_BOUNCE_PROJECTILE,
  ATTACK_CONE,
}
public enum ConstructionAgent
{
  CONSTRUCTION_NULL,
  CONSTRUCTION_ACTIVE,
  CONSTRUCTION_PAUSED,
}
public enum ResourceType
{
  Ammo,
  Steel,
}
/// <summary>
/// Type_None at 0 is the default; Type_Any is 3 and Type_NotUsed is 4.
/// </summary>
public enum ConstructionType
{
  Type_None,
  Type_New,
  Type_Upgrade,
  Type_Any,
  Type_NotUsed,
}
/// <summary>
/// State_Paused is 0, so an unset ConstructionState reads as paused rather than as placement.
/// </summary>
public enum ConstructionState
{
  State_Paused,
  State_Placement,
  State_InProgress,
  State_Complete,
}
/// <summary>
/// Numbered Happy 0, Unhappy 1 and Anarchy 2.
/// </summary>
public enum HappinessLevel
{
  Happy,
  Unhappy,
  Anarchy,
}
public enum EntityShadowType
{
  None,
  Generic,
  Blob,
}
public enum AggroImmunityType
{
  None = 0,
  Units = 1,
  Buildings = 2,
  /// <summary>
  /// Both is 3, the bitwise or of Units (1) and Buildings (2), so it equals the two immunities
  /// combined.
  /// </summary>
  Both = Buildings | Units, // 0x00000003
}
public enum EntityTrackingType
{
  Killed,
  Targeted,
  Damaged,
}
public enum EntityTargetType
{
  All,
  Ground,
  Air,
}
public enum EffectRemovalSourceType
{
  Default,
  Water,
}
public enum EntityGroup
{
  Build,
  Raider,
  Raidee,
  Defend,
  /// <summary>
  /// Offense and Build both equal 0, so they compare equal, and converting 0 to a name may give
  /// either.
  /// </summary>
  Offense = Build, // the player's own town: hero, army, research and missions load with it
}
public enum ScrimType
{
  None,
  Standard,
  TopLevel,
  Invisible,
}
public enum EntityLimitedBurstType
{
  No,
  ManualOnly,
  Yes,
}
/// <summary>
/// End is 3 and is not the last value; OpenGate through HeroHurry are numbered 4 to 9.
/// </summary>
public enum ReplayAction
{
  Start,
  UnpauseZombies,
  PlaceUnit,
  End,
  OpenGate,
  FireShot,
  ManualReload,
  ActivateDecoy,
  RestockDecoys,
  HeroHurry,
}
/// <summary>
/// Values 0, 1 and 2 line up numerically with MultiPositionType's SingleSource, MultiSources and
/// MultiDirections.
/// </summary>
public enum MultiPositionTypeLabel
{
  Simple_Mode = 0,
  Large_Mode = 1,
  MultiPosition_Mode = 2,
}
/// <summary>
/// 36 members numbered implicitly from 0 in alphabetical order; adding a name mid-list shifts every
/// later value by one.
/// </summary>
public enum AudioEventList
{
  PAUSE_ALL_GLOBAL,
  PLAY_ANIMATE_IN,
  PLAY_ANIMATE_OUT,
  PLAY_BJORN_GUIDE_LOOP,
  PLAY_BOUNCE,
  PLAY_DESTROY_GOO,
  PLAY_HALOCOLLISION,
  PLAY_LOADING_SPLASH_IN,
  PLAY_LOADING_SPLASH_OUT,
  PLAY_MUSIC,
  PLAY_ODE_TO_JOY,
  PLAY_RAINBOW_IN,
  PLAY_RISING_LOOP,
  PLAY_SCORE_LOOP,
  PLAY_SLIME_HIT_1,
  PLAY_SLIME_HIT_2,
  PLAY_SLIME_LOOP,
  PLAY_STAR_1,
  PLAY_STAR_2,
  PLAY_STAR_3,
  PLAY_STYLE_SHOT,
  PLAY_UI_BUTTON_BUY,
  PLAY_UI_BUTTON_GENERIC,
  PLAY_UI_BUTTON_GIVE_UP,
  PLAY_UI_BUTTON_REPLAY,
  PLAY_UI_BUTTON_UNLOCK,
  PLAY_UI_TEST,
  RESETLEVELRTPCS,
  RESUME_ALL_GLOBAL,
  STOP_ALL_LEVEL_LOOPS,
  STOP_BJORN_GUIDE_LOOP,
  STOP_MUSIC,
  STOP_ODE_TO_JOY,
  STOP_RISING_LOOP,
  STOP_SCORE_LOOP,
  STOP_SLIME_LOOP,
}
