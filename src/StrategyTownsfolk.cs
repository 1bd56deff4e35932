/*
 * Runs a townsperson's routine from four random basic needs plus a point-of-interest need, all
 * kept within 0 to 1. Each Update either advances a POI visit stored in AgentStateStore under
 * KEY_CURRENT_POI or, when idle, chooses between the most attractive POI and a building for the
 * strongest need. The townsperson then walks there, hides on arrival and waits a random time
 * before choosing again. NeedTimer, TargetEntity and the Hidden flag together decide when a new
 * choice is due, so changing any of them changes when townsfolk plan again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

public class StrategyTownsfolk : StrategyBase
{
	World mWorld;
	/// <summary>
	/// The four POI-gain constants define a straight line from a gain of 0 at 0 active POIs up to
	/// 0.3 at 20 or more; see GetPoiNeedGain.
	/// </summary>
	private static float MIN_POI_NEED_GAIN = 0.0f;
	private static int MIN_POI_NEED_THRESHOLD = 0;

	private static string KEY_CURRENT_POI = "tfcurpoi";

	private static float MAX_POI_NEED_GAIN = 0.3f;
	private static int MAX_POI_NEED_THRESHOLD = 20;

	public override void Enter(EntityBase entity, float deltatime)
	{		
		base.Enter(entity, deltatime);

		// Starting needs are spread across the whole range so that townsfolk entering together do
		// not all pick the same errand.
		entity.EntityState.NeedsFood = World.Instance.AIEngine.RandomRange(0f, 1f);
		entity.EntityState.NeedsWork = World.Instance.AIEngine.RandomRange(0f, 1f);
		entity.EntityState.NeedsSleep = World.Instance.AIEngine.RandomRange(0f, 1f);
		entity.EntityState.NeedsEntertainment = World.Instance.AIEngine.RandomRange(0f, 1f);
		entity.EntityState.NeedsPois = World.Instance.AIEngine.RandomRange(0f, 1f);

		entity.EntityState.NeedTimer = 0.0f;

		entity.EntityState.TargetEntity = null;
		entity.EntityState.Aggressive = false;

		mWorld = World.GetInstance ();
	}

	public override void Update(EntityBase entity, float deltatime)
	{		
		EntityState state = entity.EntityState;

		// update our timer
		state.NeedTimer = Mathf.Max(0f, state.NeedTimer - deltatime);

		// A stored visit takes over Update completely until UpdatePoiProgress returns false, which
		// ends the visit and clears the key.
		if (state.AgentStateStore.ContainsKey(KEY_CURRENT_POI))
		{
			PoiInteractionState poiUseState = state.AgentStateStore[KEY_CURRENT_POI] as PoiInteractionState;

			if (!PoiVisitHelper.UpdatePoiProgress(entity, poiUseState))
			{
				OnFinishedWithPoi(state, poiUseState);
			}
		}
		else
		{
			bool started = false;

			float maxPoiNeedValue;
			// The most attractive POI and its need value are looked up on every idle frame, even
			// when the value ends up unused.
			PointOfInterestBase poi = mWorld.PoiManager.GetMostAttractiveAvailablePoiFor(entity, out maxPoiNeedValue, true);

			//Set desired POI if need is high enough
			if (maxPoiNeedValue > 0 && maxPoiNeedValue > Mathf.Max(new float[] { state.NeedsFood, state.NeedsWork, state.NeedsSleep, state.NeedsEntertainment }))
			{
				// A POI wins at once, even in the middle of an errand, when its value is positive
				// and above all four basic needs; NeedsPois is not part of this comparison.
				started = true;
			}
			else if (NeedsNewTarget(state))
			{
				// indicate that we're not going anywhere right now
				state.TargetEntity = null;

				// Ensure the visual entity is visible
				entity.Show();

				// increase our needs
				state.NeedsFood = Mathf.Min(1f, state.NeedsFood + World.Instance.AIEngine.RandomRange(0f, 0.4f));
				state.NeedsWork = Mathf.Min(1f, state.NeedsWork + World.Instance.AIEngine.RandomRange(0f, 0.4f));
				state.NeedsSleep = Mathf.Min(1f, state.NeedsSleep + World.Instance.AIEngine.RandomRange(0f, 0.4f));
				state.NeedsEntertainment = Mathf.Min(1f, state.NeedsEntertainment + World.Instance.AIEngine.RandomRange(0f, 0.4f));
				// NeedsPois grows by GetPoiNeedGain instead of a random step, so more active POIs
				// make townsfolk seek one sooner; every need is capped at 1, so 0.8 plus 0.3 gives
				// 1.
				state.NeedsPois = Mathf.Min(1f, state.NeedsPois + GetPoiNeedGain());
			
				float maxNeedValue = Mathf.Max(new float[] { state.NeedsFood, state.NeedsWork, state.NeedsSleep, state.NeedsEntertainment });
				
				// Re-checks the POI against the raised needs; here >= lets a tie go to the POI.
				if (poi != null && maxPoiNeedValue >= maxNeedValue)
				{
					started = true;
				}
				else
				{				
					// find the user his most important need
					if (state.NeedsPois >= maxNeedValue && (poi = mWorld.PoiManager.GetRandomAvailablePoiExcludeRecent(entity)) != null)
					{
						// Otherwise a random POI not visited recently is tried when the POI need
						// matches or beats the strongest basic need; poi is reassigned inside the
						// condition so the started branch below uses it.
						started = true;
					}
					else if (maxNeedValue == state.NeedsSleep)
					{
						// Ties go to the first match in the order sleep, work, food,
						// entertainment, and the chosen need is reset to 0; sleep always targets
						// Home, while the other needs fall back to Home when GetTargetBuilding
						// finds no building.
						state.TargetEntity = state.Home;
						state.NeedsSleep = 0f;
					}		
					else if (maxNeedValue == state.NeedsWork)
					{				
						state.TargetEntity = GetTargetBuilding(EntityType.Work);

						if (state.TargetEntity == null)
						{
							state.TargetEntity = state.Home;
						}
							
						state.NeedsWork = 0f;
					}
					else if (maxNeedValue == state.NeedsFood)
					{
						state.TargetEntity = GetTargetBuilding(EntityType.Food);

						if (state.TargetEntity == null)
						{
							state.TargetEntity = state.Home;
						}

						state.NeedsFood = 0f;
					}
					else if (maxNeedValue == state.NeedsEntertainment)
					{
						state.TargetEntity = GetTargetBuilding(EntityType.Entertainment);

						if (state.TargetEntity == null)
						{
							state.TargetEntity = state.Home;
						}

						state.NeedsEntertainment = 0f;
					}					
				}
				
				if (state.TargetEntity != null)
				{
					state.CurrentTargetCell = state.TargetEntity.GetEntranceCell(entity);
				}
				else
				{					
					state.CurrentTargetCell = state.CurrentCell;				
				}
			}

			// some locations are handled differently
			if (started)
			{				
				// If the chosen POI is inactive or full, nothing is claimed and no movement is set
				// on this frame.
				if (poi.IsActive && poi.HasAvailableInteractionPosition ())
				{
					state.TargetEntity = null;
					state.NeedsPois = 0f;
					
					// The interaction position is claimed using the current cell, and its approach
					// position becomes the walk goal; TargetEntity stays null during a POI visit.
					PoiInteractionState poiUseState = new PoiInteractionState(poi, poi.ClaimInteractionPosition (state.CurrentCell), mWorld);
					state.AgentStateStore.Add (KEY_CURRENT_POI, poiUseState);						
					state.CurrentTargetCell = poiUseState.InteractionPosition.ApproachPosition;
					OnStartMovingToPoi (state);
				}
			}
			else if (!state.AnimationState.IsPanicked)
			{
				// Panicked townsfolk keep their current agents; otherwise both helpers run, and
				// each one changes the agent only when the current ID differs from the value it
				// checks.
				SetDestinationEnterTarget(state);
				SetNavigationPathfindingWalk(state);
			}
		}

		if (null != state.TargetEntity && entity.Hidden)
		{
			state.CurrentCell = state.TargetEntity.EntityState.EntranceCell; // It is Hidden so keeps the state.CurrentCell at the doorstep.
		}

		// If we have arrived at our target hide the visual entity used to represent the townsfolk
		if (state.TargetEntity != null)
		{
			// Arrival requires NeedTimer to be 0 so the hide happens once; the new timer of 1 to
			// 10, counted down by deltatime at the top of Update, then holds NeedsNewTarget off
			// until it runs out.
			if (state.NeedTimer == 0 && state.TargetEntity.EntityState.IsAtEntrance(state))
			{
				entity.Hide();
				state.NeedTimer = World.Instance.AIEngine.RandomRange(1.0f, 10.0f);
			}
		}
	}

	private bool NeedsNewTarget(EntityState state)
	{
		// A new target is due only after the timer expires and either there is no target, or the
		// townsperson has arrived and is hidden, meaning its stay inside is over.
		return state.NeedTimer <= 0f && (null == state.TargetEntity || (state.TargetEntity != null && state.TargetEntity.EntityState.IsAtEntrance(state) && state.Parent.Hidden));			
	}

	private void OnStartMovingToPoi(EntityState state)
	{
		// set our agent to walk to that location
		SetDestinationTargetPosition(state);
	}

	private void OnFinishedWithPoi(EntityState state, PoiInteractionState interactionState)
	{		
		interactionState.CleanUp ();

		// indicate that we've arrived at our destination
		state.TargetEntity = null;
		state.NeedTimer = 0f;

		// we've seen the place, remove our reference to it.
		state.AgentStateStore.Remove (KEY_CURRENT_POI);
	}

	private void SetDestinationEnterTarget(EntityState state)
	{		
		// Skipping ChangeAgent when the ID already matches lets Update call these helpers every
		// frame without calling ChangeAgent again each time.
		if (state.AgentDestination.CurrentAgentID != 4)
		{
			state.ChangeAgent (DestinationAgent.DESTINATION_ENTERTARGET);
		}
	}

	private void SetDestinationTargetPosition(EntityState state)
	{
		if (state.AgentDestination.CurrentAgentID != 2)
		{
			state.ChangeAgent (DestinationAgent.DESTINATION_TARGETPOSITION);
		}
	}

	private void SetNavigationPathfindingWalk(EntityState state)
	{
		if (state.AgentNavigation.CurrentAgentID != 2)
		{
			state.ChangeAgent (NavigationAgent.NAVIGATION_PATHFINDING_WALK);
		}
	}

	private float GetPoiNeedGain()
	{
		int poiCount = mWorld.PoiManager.GetNumActivePois();

		if (poiCount >= MAX_POI_NEED_THRESHOLD)
		{
			return MAX_POI_NEED_GAIN;
		}

		if (poiCount <= MIN_POI_NEED_THRESHOLD)
		{
			return MIN_POI_NEED_GAIN;
		}

		// Example: 10 active POIs give (10 - 0) / (20 - 0) = 0.5, so the gain is 0.3 * 0.5 + 0 =
		// 0.15.
		float value = (float)(poiCount - MIN_POI_NEED_THRESHOLD) / (float)(MAX_POI_NEED_THRESHOLD - MIN_POI_NEED_THRESHOLD);

		return (MAX_POI_NEED_GAIN - MIN_POI_NEED_GAIN) * value + MIN_POI_NEED_GAIN;
	}
	
	private EntityBase GetTargetBuilding(EntityType type)
	{
		EntityBase target = null;

		List<BuildingBase> targets = World.GetInstance().BuildingList.FilterBuildings(type, EntityType.None);
		// Buildings under construction are gathered first and removed afterwards, because a List
		// cannot be changed while foreach runs over it.
		List<BuildingBase> removeTargets = new List<BuildingBase>();

		//filter out buildings under construction
		foreach (BuildingBase other in targets)
		{
			if (other.EntityState.ConstructionState == ConstructionState.State_InProgress)
			{
				removeTargets.Add(other);
			}
		}

		foreach (BuildingBase other in removeTargets)
		{
			targets.Remove(other);
		}
	
		//set target
		if (targets.Count > 0)
		{
			// The target stays null when no matching building exists or every match is under
			// construction; callers then fall back to Home.
			target = targets[World.Instance.AIEngine.RandomRange(0, targets.Count)];
		}

		return target;
	}

	public override void Exit (EntityBase entity, float deltatime)
	{
		base.Exit (entity, deltatime);	
		
		// Ensure the visual entity is visible
		entity.Show();

		// We break being in any Point of Interest, we need to remove our reference to it so it doesn't run us over twice.
		if (entity.EntityState.AgentStateStore.ContainsKey(KEY_CURRENT_POI))
		{
			(entity.EntityState.AgentStateStore[KEY_CURRENT_POI] as PoiInteractionState).CleanUp ();
		}
		// Runs after CleanUp so a later Enter starts with no visit in progress.
		entity.EntityState.AgentStateStore.Remove (KEY_CURRENT_POI);
	}
}
