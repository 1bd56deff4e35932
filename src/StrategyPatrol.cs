/*
 * Drives a soldier's patrol routine. Before any mission has been dispatched, the soldier stands at
 * its home entrance facing a fixed direction. After that, Update flips its attack agent at random
 * 2 to 5 second intervals. Whenever it has arrived, or has no destination, it counts down an idle
 * timer, then raises three need levels by random amounts. It follows whichever need is highest: a
 * random food building, a random entertainment building, or a work spot that SetupWorkState picks
 * just inside the perimeter wall.
 */
using System.Collections.Generic;
using TorviVia;
using UnityEngine;

public class StrategyPatrol : StrategyBase {
	public StrategyPatrol() {}
	
	private const int RESELECT_DIRECTION_MULTIPLIER = 4;
		
	private const float MIN_TARGET_TIME = 2f;
	private const float MAX_TARGET_TIME = 5f;
	
	private const float MIN_WORK_GAIN = 0.3f;
	private const float MAX_WORK_GAIN = 0.7f;
	private const float WORK_IDLE = 4f;
	
	private const float MIN_FOOD_GAIN = 0f;
	private const float MAX_FOOD_GAIN = 0.25f;
	private const float FOOD_IDLE = 2.0f;
	
	private const float MIN_ENTERTAINMENT_GAIN = 0f;
	private const float MAX_ENTERTAINMENT_GAIN = 0.1f;
	private const float ENTERTAINMENT_IDLE = 5.0f;
	
	private const float DEFAULT_IDLE_FACING_DIRECTION = 1.5f * Mathf.PI;
	
	public override void Enter(EntityBase entity, float deltatime) {
		base.Enter(entity, deltatime);
		
		entity.EntityState.ChangeAgent(AttackAgent.ATTACK_BULLET);
		entity.EntityState.CurrentTargetCell = entity.EntityState.Home.GetEntranceCell(entity);

		// Zero timers make the first post-dispatch update flip the attack agent and, once the
		// soldier is at its destination, pick one straight away. NeedsWork at 1 outweighs the food
		// and entertainment gains, which are capped at 0.25 and 0.1, so work is chosen first.
		entity.EntityState.NeedTimer = 0;
		
		entity.EntityState.NeedsSleep = 0;
		
		entity.EntityState.NeedsWork = 1;
		entity.EntityState.NeedsFood = 0;
		entity.EntityState.NeedsEntertainment = 0;
	}
	
	public override void Update(EntityBase entity, float deltatime) {
		base.Update(entity, deltatime);
		EntityState state = entity.EntityState;
		
		if (World.GetInstance().MissionHistory.HasAnyMissionBeenDispatched()) {
			
			state.NeedTimer -= deltatime;
			
			if (state.NeedTimer <= 0f) {
				// The agent goes to bullet when the current agent ID is 0 and to null for any
				// other ID.
				if (state.AgentAttack.CurrentAgentID == 0) {
					entity.EntityState.ChangeAgent(AttackAgent.ATTACK_BULLET);
					
				}
				else {
					entity.EntityState.ChangeAgent(AttackAgent.ATTACK_NULL);
				}
				
				state.NeedTimer = World.Instance.AIEngine.RandomRange(MIN_TARGET_TIME, MAX_TARGET_TIME);
			}
			
			// NeedsSleep doubles as the idle countdown. It runs down only while the soldier is at
			// its destination or its destination is the zero vector.
			if (state.AtDestination() || state.CurrentDestinationCell == Vector2.zero) {
				state.NeedsSleep -= deltatime;
				
				if (state.NeedsSleep <= 0f) {
					// Each gain is capped at 1; for example, work at 0.8 plus a gain of 0.5
					// becomes 1.
					state.NeedsWork = Mathf.Min(1f, state.NeedsWork + World.Instance.AIEngine.RandomRange(StrategyPatrol.MIN_WORK_GAIN, StrategyPatrol.MAX_WORK_GAIN));
					state.NeedsFood = Mathf.Min(1f, state.NeedsFood + World.Instance.AIEngine.RandomRange(StrategyPatrol.MIN_FOOD_GAIN, StrategyPatrol.MAX_FOOD_GAIN));
					state.NeedsEntertainment = Mathf.Min(1f, state.NeedsEntertainment + World.Instance.AIEngine.RandomRange(StrategyPatrol.MIN_ENTERTAINMENT_GAIN, StrategyPatrol.MAX_ENTERTAINMENT_GAIN));
					
					float dominantNeed = Mathf.Max(state.NeedsFood, state.NeedsWork, state.NeedsEntertainment);
					
					// The checks are exact matches in this order, so ties go to work, then food,
					// then entertainment.
					if (dominantNeed == state.NeedsWork) {
						state.NeedsWork = 0f;
						
						SetupWorkState(state);
					}
					else if (dominantNeed == state.NeedsFood) {
						state.NeedsFood = 0f;
						// If no food building exists, SetupWorkState overwrites this idle time
						// with the work idle time.
						state.NeedsSleep = FOOD_IDLE;
						
						List<BuildingBase> foodBuildings = World.GetInstance().BuildingList.FilterBuildings(EntityType.Food, EntityType.None);
						if (foodBuildings.Count > 0) {
							state.CurrentDestinationCell = foodBuildings[World.Instance.AIEngine.RandomRange(0, foodBuildings.Count)].GetEntranceCell(entity);
						}
						else {
							SetupWorkState(state);
						}
					}
					else if (dominantNeed == state.NeedsEntertainment) {
						state.NeedsEntertainment = 0f;
						state.NeedsSleep = ENTERTAINMENT_IDLE;
						
						List<BuildingBase> entertainmentBuildings = World.GetInstance().BuildingList.FilterBuildings(EntityType.Entertainment, EntityType.None);
						if (entertainmentBuildings.Count > 0) {
							state.CurrentDestinationCell = entertainmentBuildings[World.Instance.AIEngine.RandomRange(0, entertainmentBuildings.Count)].GetEntranceCell(entity);
						}
						else {
							SetupWorkState(state);
						}
					}
				}
			}
		}
		else {
			state.CurrentDestinationCell = state.Home.GetEntranceCell(entity);
			state.AnimationState.FacingDirection = DEFAULT_IDLE_FACING_DIRECTION;
		}
	}
	
	/// <summary>
	/// Picks a cell just inside the perimeter wall for the soldier to walk to, weighting its
	/// current quadrant four times the others. The cell is replaced by the position GetNearbyRoad
	/// returns, and it steps two cells inward if that position lands on a gate or wall.
	/// </summary>
	private void SetupWorkState(EntityState state) {
		World world = World.GetInstance();
		state.NeedsSleep = WORK_IDLE;
		
		// Decide what quadrant to work in. The soldier's most likely to work in his own quadrant
		Direction soldierQuadrant = world.GetQuadrant(state.CurrentCell);
		
		Dictionary<Direction, int> quadrants = new Dictionary<Direction, int>();
		quadrants.Add(Direction.North, 25);
		quadrants.Add(Direction.South, 25);
		quadrants.Add(Direction.East, 25);
		quadrants.Add(Direction.West, 25);
		
		// The soldier's own quadrant becomes 100 against 25 for each of the others, for a total of
		// 175, so it is picked 100/175, about 57% of the time.
		quadrants[soldierQuadrant] = quadrants[soldierQuadrant] * RESELECT_DIRECTION_MULTIPLIER;
		
		int totalWeight = 0;
		foreach (KeyValuePair<Direction, int> quad in quadrants) {
			totalWeight += quad.Value;
		}
		
		int resultWeight = World.Instance.AIEngine.RandomRange(0, totalWeight);
		int tempWeight = 0;
		// The result stays North only if no running weight exceeds the draw.
		Direction resultDirection = Direction.North;
		
		foreach (KeyValuePair<Direction, int> quad in quadrants) {
			tempWeight += quad.Value;
			// The first quadrant whose running weight exceeds the draw is chosen; the draw stops
			// one short of the total.
			if (resultWeight < tempWeight) {
				resultDirection = quad.Key;
				break;
			}
		}
		
		int minX = 0;
		int maxX = 0;
		int minY = 0;
		int maxY = 0;
		
		// Each case fixes one coordinate on a strip just inside the wall and spans the other. For
		// example, StartX 10 and Width 40 give North x from 12 to 47 at y = StartY + Height - 2.
		switch (resultDirection) {
			case Direction.North :
				minX = world.PerimeterWall.StartX + 2;
				maxX = world.PerimeterWall.StartX + world.PerimeterWall.Width - 3;
				maxY = minY = world.PerimeterWall.StartY + world.PerimeterWall.Height - 2;
				break;
			case Direction.South :
				minX = world.PerimeterWall.StartX + 2;
				maxX = world.PerimeterWall.StartX + world.PerimeterWall.Width - 3;
				maxY = minY = world.PerimeterWall.StartY + 1;
				break;
			case Direction.East :
				minY = world.PerimeterWall.StartY + 2;
				maxY = world.PerimeterWall.StartY + world.PerimeterWall.Height - 3;
				maxX = minX = world.PerimeterWall.StartX + world.PerimeterWall.Width - 2;
				break;
			case Direction.West :
				minY = world.PerimeterWall.StartY + 2;
				maxY = world.PerimeterWall.StartY + world.PerimeterWall.Height - 3;
				maxX = minX = world.PerimeterWall.StartX + 1;
				break;
		}
		
		int targetRandomX = World.Instance.AIEngine.RandomRange(minX, maxX);
		int targetRandomY = World.Instance.AIEngine.RandomRange(minY, maxY);
		
		// Try to get to an empty area/road
		Vector2 emptySpot = World.Instance.Terrain.GetNearbyRoad(new Vector2(targetRandomX, targetRandomY), Terrain.RoadType.Secondary);
		targetRandomX = (int)emptySpot.x;
		targetRandomY = (int)emptySpot.y;
		
		// A gate or wall cell is stepped two cells back toward the interior for the chosen
		// quadrant; for example, a North cell moves down by 2 in y.
		if ((world.NavigationGrid.EntityTypeGrid.GridValue(targetRandomX, targetRandomY) & EntityType.Gate) != EntityType.None
			|| (world.NavigationGrid.EntityTypeGrid.GridValue(targetRandomX, targetRandomY) & EntityType.Wall) != EntityType.None) {
				
			switch (resultDirection) {
				case Direction.North :
					targetRandomY -= 2;
					break;
				case Direction.South :
					targetRandomY += 2;
					break;
				case Direction.East :
					targetRandomX -= 2;
					break;
				case Direction.West :
					targetRandomX += 2;
					break;
			}
		}
		
		// Adding 0.5 aims at the middle of the chosen cell.
		state.CurrentDestinationCell = new Vector2(targetRandomX + 0.5f, targetRandomY + 0.5f);
	}
	
	public override void Exit(EntityBase entity, float deltatime) {
		base.Exit(entity, deltatime);
	}
}
