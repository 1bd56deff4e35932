using UnityEngine;
using System.Collections.Generic;
using TorviVia;

/// <summary>
/// Shared target selection for defenders and attackers: nearest building, nearest or healthiest
/// enemy, attraction by aggro, and preferred target types.
/// </summary>
public class TargetBase : AgentBase {

    private const int FramesPerUpdate = 10; // Must be less than the frame period for any resource spawning intervals

    public enum TargetArea { Everywhere, InsideWall }

    /// <summary>
    /// These static fields are set on each Enter, so the static finders must only be called after
    /// some TargetBase has entered.
    /// </summary>
    protected static World mWorld { get; set; }
    protected static ZombieHorde Horde { get; set; }

    protected BuildingList BuildingList { get; set; }

    protected HumanTroops AttackerTroops { get; set; }
    protected HumanTroops DefenderTroops { get; set; }

    protected UnitList Townsfolk { get; set; }

    protected TargetIndicationManager TargetIndicationManager { get; set; }

    protected static string SOURCE_ID_DISTRACTION         = "enrdst";
    private float      mAttractionPathfindingThreshold   = 100f;

    public TargetBase() {
			// Reads the tuning value, falling back to 0; the 100 initializer is always
			// overwritten.
			mAttractionPathfindingThreshold = TuningVariables.Instance().GetVariableAsFloat("Attraction Pathfinding Threshold", 0);
    }

    public override void Enter(EntityBase entity, float deltatime) {
        base.Enter(entity, deltatime);

        mWorld = World.GetInstance();
        this.BuildingList = mWorld.BuildingList;
        this.AttackerTroops = mWorld.AttackerTroops;
        this.DefenderTroops = mWorld.DefenderTroops;
        this.Townsfolk = mWorld.Townsfolk;
        Horde = mWorld.Horde;
        this.TargetIndicationManager = mWorld.TargetIndicationManager;
    }

    /// <summary>
    /// Range is squared; walls, bunkers, gates and decorations are excluded, as are dead buildings
    /// and buildings where IsCurrentlyStackedTop is true. Returns null if none are found.
    /// </summary>
    protected BuildingBase GetNearestDefendingBuilding(EntityBase entity, float withinRangeSquared = float.MaxValue) {
        EntityState state = entity.EntityState;
        BuildingBase nearestBuilding = null;
        Vector2 cell = state.CenterCell;
        float minRange = withinRangeSquared;

        List<BuildingBase> buildings = this.BuildingList.FilterBuildings(EntityType.All, EntityType.Wall | EntityType.Bunker | EntityType.Gate | EntityType.Decoration);
        foreach(BuildingBase building in buildings) {
            if(building.EntityState.IsAlive && !building.IsCurrentlyStackedTop() && CanTargetEntity(entity, building)) {
                Vector2 diff = building.EntityState.CenterCell - cell;
                float distSq = diff.sqrMagnitude;
                // A strict less-than keeps the first building found when two are at equal
                // distance.
                if(distSq < minRange) {
                    minRange = distSq;
                    nearestBuilding = building;
                }
            }
        }

        return nearestBuilding;
    }

    /// <summary>
    /// maxrange is unsquared and is squared here; for example, 5 becomes 25. Targets inside the
    /// entity's minimum-range dead zone are skipped.
    /// </summary>
    public static UnitBase GetNearestZombieTarget(EntityBase entity, float maxrange, TargetArea area = TargetArea.Everywhere) {
        EntityState state = entity.EntityState;
        UnitBase nearestTarget = null;
        Vector2 cell = state.CenterCell;
        float minRange = maxrange * maxrange;

        float myDeadZone = entity.EntityState.MinRangeSquared;

        var units = Horde.Units;
        for( int i = 0; i < units.Count; ++i ) {
            var unit = units[i];
            EntityState targetState = unit.EntityState;
            if( CanTargetEntity(entity, unit) ) {
                if( area == TargetArea.Everywhere
                    || (area == TargetArea.InsideWall && mWorld.PerimeterWall.IsPointInsideWall(targetState.CurrentCell)) ) {

                    Vector2 diff = unit.EntityState.CurrentCell - cell;
                    float distSq = diff.sqrMagnitude;
                    if( distSq < minRange && distSq > myDeadZone) {
                        minRange = distSq;
                        nearestTarget = unit;
                    }
                }
            }
        }

        return nearestTarget;
    }



    public static UnitBase GetHighestHealthZombie(EntityBase entity, float maxrange, TargetArea area = TargetArea.Everywhere) {
        return GetHighestHealthTarget(entity, Horde.Units, maxrange, area);
    }

    /// <summary>
    /// Unlike the zombie version, this considers every active unit on the teams the entity is
    /// aggressive against.
    /// </summary>
    public static UnitBase GetHighestHealthEnemy(EntityBase entity, float maxrange, TargetArea area = TargetArea.Everywhere) {
        List<UnitBase> potentialTargets = mWorld.FindActiveUnitsOfTeams(entity.TeamsAggressiveAgainst);
        return GetHighestHealthTarget( entity, potentialTargets, maxrange, area);
    }

    /// <summary>
    /// Starts from health -1, so zero-health units still qualify. Each accepted unit must have
    /// higher health than the best so far, or equal health and be closer than the best so far;
    /// ties in health go to the nearest unit.
    /// </summary>
    private static UnitBase GetHighestHealthTarget(EntityBase entity, List<UnitBase> potentialTargets, float maxrange, TargetArea area = TargetArea.Everywhere) {
        EntityState state = entity.EntityState;
        UnitBase highestHealthTarget = null;
        Vector2 cell = state.CenterCell;
        float highestHealth = -1;

        float myDeadzone = entity.EntityState.MinRangeSquared;
        
        float minRange = maxrange * maxrange;

        float distance = float.MaxValue;

        foreach(var unit in potentialTargets) {
			EntityState targetState = unit.EntityState;
			if (CanTargetEntity(entity, unit))
			{
				if (unit.EntityState.CurrentHealth >= highestHealth)
				{
					if (area == TargetArea.Everywhere || (area == TargetArea.InsideWall && mWorld.PerimeterWall.IsPointInsideWall(targetState.CurrentCell)))
					{
						Vector2 diff = unit.EntityState.CurrentCell - cell;
						float distSq = diff.sqrMagnitude;
						// Unlike GetNearestZombieTarget, the outer range is inclusive here.
						if (distSq <= minRange && distSq > myDeadzone)
						{
							if (unit.EntityState.CurrentHealth > highestHealth || distSq < distance)
							{
								distance = distSq;
								highestHealth = unit.EntityState.CurrentHealth;
								highestHealthTarget = unit;
							}
						}
					}
				}
			}
        }

        return highestHealthTarget;
    
    }
    
    public delegate bool EntityFilterFunction(EntityBase filteringEntity, EntityBase filterCandidate);

    /// <summary>
    /// Assumes AggroList.Entities is sorted by descending AggroStrength; the early break relies on
    /// that order. Within the highest-aggro tier that has a valid target, the closest reachable one
    /// wins.
    /// </summary>
    protected EntityBase FindAttractionTarget(EntityBase entity, EntityState state, EntityFilterFunction customFilter = null, 
   float rangeOverride = -1f, TargetArea targetArea = TargetArea.Everywhere, float minRangeSquared = 0f) {
        EntityBase target = null;
        int highestAggro = -1;
        float closestValidDistance = float.MaxValue;

        Vector2 measurementCell = GetMeasurementCell(entity);

        foreach(EntityBase potentialTarget in mWorld.AggroList.Entities) {
            int potentialAggro = potentialTarget.EntityDefinition.AggroStrength;

            // Once a target is found, meeting a lower aggro means every remaining entry is lower
            // too.
            if((null != target) && (potentialAggro < highestAggro)) {
                // We've gone through all potential targets of the highest aggro type, and haven't found a single valid target.
                break;
            }

            if(    potentialTarget.EntityState.IsAlive
                && !potentialTarget.Hidden
                && potentialTarget.EntityState.IsAggroEnabled
                && entity.IsAggressiveAgainst(potentialTarget.Team)
                && CanTargetEntity(entity, potentialTarget)) {

                // If they can target it, then it's possible that they can survive the target's attack,
                // though it also depends on factors like how many less-powerful attackers would be involved
                // for each more-powerful unit type in the aggro list

                if(null != customFilter) {
                    if(!customFilter(entity, potentialTarget)) {
                        continue;
                    }
                }

                //If we're only searching within a limited area, reject anything not inside the wall
                if(( targetArea != TargetArea.Everywhere )
                    && ( !mWorld.PerimeterWall.IsPointInsideWall(potentialTarget.EntityState.CurrentCell) ) ) {
                    continue;
                }

                bool wasPreviousTarget = ( null != state.TargetEntity )
                    && ( state.TargetEntity.ID == potentialTarget.ID );

                Vector2 targetMeasurementCell;
                targetMeasurementCell = GetMeasurementCell(potentialTarget);

                Vector2 distanceToCell; distanceToCell = targetMeasurementCell - measurementCell;
                float distanceSquared; distanceSquared = distanceToCell.sqrMagnitude;

                // A positive rangeOverride replaces the target's own aggro radius; the default of
                // -1 means use the target's radius.
                var range = rangeOverride > 0 ? rangeOverride : potentialTarget.EntityState.CurrentAggroRadius;
                var immune = entity.EntityDefinition.IsImmuneToAggroFrom(potentialTarget);
                // An entity immune to this target is never in aggro range, though a distracted
                // entity may still keep it as its previous target.
                var inAggroRange = immune ? false : distanceSquared <= (range * range);
                var inDeadZone = distanceSquared < minRangeSquared;
                var isCloser = distanceSquared < closestValidDistance;

                if (inDeadZone) {
                    continue;
                }

                // A distracted entity keeps its previous target even when it is out of range or
                // farther than the best so far.
                if((wasPreviousTarget && entity.EntityState.EntityEffectManager.HasEffectOfType(EntityEffectType.Distracted))
                        || (inAggroRange && isCloser)) {
                    // In order to be attracted to a target, we have to be able to reach it.
                    // If it's a non-units, that's always possible (buildings are always reachable -- either they are defensible or destroyable).
                    // For units, if they are low enough aggro, and the path to them is clear, we can go after them.
                    // If they're immune to our aggro, or if they are higher aggro, or a path to them is not available,
                    // then we cannot attract towards them.

                    bool withinRange = false;

                    var targetIsAUnit = potentialTarget.IsOfType(EntityType.Unit);
                    // Only unit targets with aggro below the tuned threshold need a path check;
                    // higher aggro counts as always reachable.
                    var possiblyUnreachableTarget = (potentialAggro < mAttractionPathfindingThreshold);
                    var iAmABuildingOrAirEntity = entity.IsOfType(EntityType.Building) || entity.IsOfType(EntityType.Air);

                    // If it's a building or other non-unit, then we're good to go.
                    // If it's an air unit, it's also allways go time.
                    if ((!targetIsAUnit) || (!possiblyUnreachableTarget) || iAmABuildingOrAirEntity) {
                        withinRange = true;
                    }
                    else {
                        // Check the path between entity and target, by checking the path for entity with a target of target
                        // If the path is clear before it gets inside the targets personal space, then the target is reachable.

                        var result = entity.EntityState.PathFinder.GetObstaclesInDirectPath(entity.EntityState.CurrentCell, potentialTarget.GetTargetCell(entity), PathFinder.ObstacleType.Destructible | PathFinder.ObstacleType.Impassible);
                        if((result & PathFinder.ObstacleType.Impassible) == 0 
                            && (result & PathFinder.ObstacleType.Destructible) == 0) {
                            withinRange = true;
                        }
                    }


                    if(withinRange) {
                        target = potentialTarget;
                        highestAggro = potentialAggro;
                        closestValidDistance = distanceSquared;
                    }
                }
            }
        }
       

        return target;
    }

    /// <summary>
    /// Used as a custom filter: it accepts only humans with no obstacle, or only a cost change, on
    /// the direct line from the filtering entity.
    /// </summary>
    protected bool IsValidHumanTarget(EntityBase filteringEntity, EntityBase target) {
        if(target.IsOfType(EntityType.Human)) {
            var result = filteringEntity.EntityState.PathFinder.GetObstaclesInDirectPath(filteringEntity.EntityState.CurrentCell, target.EntityState.CenterCell, PathFinder.ObstacleType.Destructible | PathFinder.ObstacleType.Impassible);
            return (result == PathFinder.ObstacleType.None || PathFinder.ObstacleType.CostChange == result);
        }

        return false;
    }

    /// <summary>
    /// A stacked building is measured from its stack base, so every part of a stack gives the same
    /// distance.
    /// </summary>
    protected Vector2 GetMeasurementCell(EntityBase entity) {
        Vector2 cell;

        if(entity.IsOfType(EntityType.Building)) {
            var building = entity as BuildingBase;
            if(null == building.StackBase) {
                cell = entity.EntityState.CenterCell;
            }
            else {
                cell = building.StackBase.EntityState.CenterCell;
            }
        }
        else {
            cell = entity.EntityState.CenterCell;
        }

        return cell;
    }

    /// <summary>
    /// Preference lists are ordered by priority. The first building type with any match sets the
    /// index, then units of that type or earlier can replace it: an earlier index always wins, and
    /// an equal index wins only when closer.
    /// </summary>
    protected EntityBase FindNearestPreferredTarget(EntityBase entity) {
        EntityState state = entity.EntityState;

        EntityBase nearestPreferredTarget = null;
        float distanceOfClosestPreferredTarget = float.MaxValue;
        int preferredTargetIndex = 0;

        // Buildings
        for(int i = 0; i < entity.EntityDefinition.PreferredBuildingTargets.Count; i++) {
			// Town-team entities never pick preferred buildings.
			if (entity.Team != EntityTeam.Town && entity.EntityDefinition.PreferredBuildingTargets[i] != EntityType.None)
			{
				List<BuildingBase> targetBuildings = mWorld.BuildingList.FilterBuildings(entity.EntityDefinition.PreferredBuildingTargets[i], EntityType.None);
				foreach (BuildingBase building in targetBuildings)
				{
					if (building.EntityState.IsAlive && !building.Hidden)
					{
						// Storerooms & Factories are always selected, others need to be complete.
						if (building.IsOfType(EntityType.Factory | EntityType.Storage) || building.EntityState.ConstructionState == ConstructionState.State_Complete)
						{
							if (entity.IsAggressiveAgainst(building.Team) && CanTargetEntity(entity, building))
							{
								Vector2 distance = (building.GetTargetCell(entity) - state.CurrentCell);
								float distanceSq = distance.sqrMagnitude;

								if (distanceSq < distanceOfClosestPreferredTarget)
								{
									nearestPreferredTarget = building;
									distanceOfClosestPreferredTarget = distanceSq;
								}
							}
						}
					}
				}
			}

			// If there's at least one building of this type, select it.
			// We've already figured out which building is closest.
			if(nearestPreferredTarget != null) {
				preferredTargetIndex = i;
				break;
			}
		}

		// Units
		for(int i = 0; i < entity.EntityDefinition.PreferredUnitTargets.Count; i++) {
            if(entity.EntityDefinition.PreferredUnitTargets[i] != EntityType.None) {
			   List<UnitBase> preferredUnitTargets = mWorld.FindActiveUnitsOfTeams(entity.TeamsAggressiveAgainst);
			
                foreach(UnitBase unit in preferredUnitTargets) {
                    if(unit.EntityState.IsAlive && !unit.Hidden && unit.IsOfType(entity.EntityDefinition.PreferredUnitTargets[i])) {
                        if(CanTargetEntity(entity, unit)) {
                            Vector2 distance = (unit.GetTargetCell(entity) - state.CurrentCell);
                            float distanceSq = distance.sqrMagnitude;

                            // After iterating over the buildings, we've recorded whether we found a preferred target building
                            // in the first preferred target type, second, etc. If we found one of type 2, we don't care about
                            // distances to things of type 3 or 4. Type 3 units are only preferred if we didn't find a type 2 building 
                            // or unit, and type 4's only if we didn't find type 3's, etc.
                            if((distanceSq < distanceOfClosestPreferredTarget && i == preferredTargetIndex) || i < preferredTargetIndex) {
                                nearestPreferredTarget = unit;
                                distanceOfClosestPreferredTarget = distanceSq;
                                preferredTargetIndex = i;
                            }
                        }
                    }
                }
            }

			// If there's at least one unit of this type, select it.
			// We've already figured out which unit is closest.
			if(nearestPreferredTarget != null && i >= preferredTargetIndex) {
				break;
			}

		}

		return nearestPreferredTarget;
    }

    /// <summary>
    /// A target must be damageable, not hidden, of a type the targeter does not ignore, free of any
    /// ignored effect and ignored resistance, and not a trap unless it is an attractor, and it must
    /// match the targeter's air or ground mode.
    /// </summary>
    public static bool CanTargetEntity(EntityBase targeter, EntityBase potentialTarget) {

        // The targeter must be able to target the entity type (e.g. air or ground) and must be able to damage it...
        bool canTarget = false;

        if(potentialTarget.IsDamageable) {
            if(!potentialTarget.Hidden) {
                if(!targeter.EntityDefinition.IgnoresTargetsOfType(potentialTarget.EntityDefinition.EntityType)) {
                    // An IgnoredTargetEffects of None skips the effect check, since
                    // HasEffectOfType(None) would not mean the same thing.
                    if(EntityEffectType.None == targeter.EntityDefinition.IgnoredTargetEffects ||
                       !potentialTarget.EntityState.EntityEffectManager.HasEffectOfType(targeter.EntityDefinition.IgnoredTargetEffects)){

                        if ((targeter.EntityDefinition.IgnoredTargetEffectResistances & potentialTarget.EntityDefinition.EntityEffectResistances) == 0) {                        
                            // Targets buildings and non-traps,  or Decorative traps (Relics / Attractors)
                            if (!potentialTarget.IsOfType(EntityType.Trap) || potentialTarget.IsOfType(EntityType.Attractor))
                            {
                                canTarget = targeter.EntityDefinition.Targets == EntityTargetType.All
                                              || (targeter.EntityDefinition.Targets == EntityTargetType.Ground && !potentialTarget.IsOfType(EntityType.Air))
                                              || (targeter.EntityDefinition.Targets == EntityTargetType.Air && potentialTarget.IsOfType(EntityType.Air));
                            }
                        }
                    }
                }
            }
        }

        return canTarget;
    }

    /// <summary>
    /// This is the same as CanTargetEntity but without the ignored type, effect and resistance
    /// checks.
    /// </summary>
    public static bool CanTargetBlockingEntity(EntityBase targeter, EntityBase potentialTarget) {
        bool canTarget = false;

        if (potentialTarget.IsDamageable) {
            if (!potentialTarget.Hidden) {
                if (!potentialTarget.IsOfType(EntityType.Trap) || potentialTarget.IsOfType(EntityType.Attractor)) {
                    canTarget = targeter.EntityDefinition.Targets == EntityTargetType.All
                                  || (targeter.EntityDefinition.Targets == EntityTargetType.Ground && !potentialTarget.IsOfType(EntityType.Air))
                                  || (targeter.EntityDefinition.Targets == EntityTargetType.Air && potentialTarget.IsOfType(EntityType.Air));
                }
            }
        }
        return canTarget;
    }

    public virtual bool ShouldUpdateTarget(EntityBase entity) {

        // Targets are reconsidered every 10 frames, staggered by entity ID; for example, ID 4
        // updates on frames 6, 16, 26.
        if((World.FrameCount + entity.ID) % FramesPerUpdate == 0) {
            return true;
        }


        return false;
    }

}
