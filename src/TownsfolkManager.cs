using UnityEngine;
using System.Collections.Generic;

//Responsible for spawning and maintaining the proper number of townsfolk
public class TownsfolkManager {
	/// <summary>
	/// Upper bound for CalculateTownsfolkCount, whatever the population.
	/// </summary>
	const int MAX_TOWNSFOLK = 20;

	public EntityGroup CurrentEntityGroup {
		get { 
			return mCurrentEntityGroup; 
		}

		set {
			// Agents are only reset on a real change, so assigning the same group again costs
			// nothing.
			if(mCurrentEntityGroup != value) {
				mCurrentEntityGroup = value;

				foreach(UnitBase townsperson in mTownsfolk.Units) {
					// Townsfolk with no home are already leaving town and keep that agent.
					if(townsperson.EntityState.Home != null) {
						BrainDefinition brainDefinition = BrainDefinitionsModel.Instance().GetDefinition(mCurrentEntityGroup, townsperson.EntityDefinition.BrainId);
						townsperson.SetInitialAgents(brainDefinition);
					}
				}
			}
		}
	}
	
	EntityGroup mCurrentEntityGroup;
	World mWorld;
	UnitList mTownsfolk; //The current list of townsfolk

	public void Initialize(EntityGroup entityGroup) {
		mWorld = World.GetInstance();
		mTownsfolk = mWorld.Townsfolk;

		mWorld.Population.PopulationChanged += Population_PopulationChanged;

		mCurrentEntityGroup = entityGroup;
		// mWorld is set above, so this first reconcile runs rather than returning early.
		ReconcileTownsfolk();
		mWorld.DebugMenu.RegisterDebugMenuItem("Townsfolk", "Toggle Behavior", DEBUG_ToggleBehavior);
	}

	public void ShutDown() {
		//Clears all ther units from the unit list because we are about to destroy the whole list
		if(mTownsfolk) {
			mTownsfolk.Clear();
		}

		mTownsfolk = null;
		mWorld = null;
	}

	void DEBUG_ToggleBehavior(DebugMenuButtonInfo buttonInfo) {
		if(CurrentEntityGroup == EntityGroup.Build) {
			CurrentEntityGroup = EntityGroup.Defend;
		} else {
			CurrentEntityGroup = EntityGroup.Build;
		}
	}

	public void ReconcileTownsfolk() {
		if(mWorld == null) {
			return;
		}

		//How many townsfolk should there be?
		int townsFolkCount = CalculateTownsfolkCount();

		//If we have less than we need, we need to spawn more
		List<UnitBase> townspeople = GetActiveTownsfolk();

		// Only alive townsfolk that still have a home count, so those leaving town are replaced.
		if(townsFolkCount > townspeople.Count) {
			//Get a female and male definition
			UnitTemplate maleTemplate = UnitTemplateModel.Instance().GetTemplateByName("TownsfolkMale");
			UnitTemplate femaleTemplate = UnitTemplateModel.Instance().GetTemplateByName("TownsfolkFemale");

			List<BuildingBase> buildings = mWorld.BuildingList.FilterBuildings(EntityType.Bunker | EntityType.Housing);
			// With no bunker or housing to spawn at, no townsfolk are created even if the count is
			// short.
			if(buildings.Count == 0) {
				return;
			}

			for(int count = townspeople.Count; count < townsFolkCount; ++count) {
				// Roughly even split between male and female templates.
				UnitTemplate template = World.Instance.AIEngine.RandomRange(0.0f, 1.0f) >= 0.5f ? maleTemplate : femaleTemplate;
				UnitDefinition definition = template.FindDefinitionByLevel(1);

				// Assumes the int overload of RandomRange excludes the upper bound, so the index
				// stays within the list.
				BuildingBase home = buildings[World.Instance.AIEngine.RandomRange(0, buildings.Count)];
				UnitBase unit = mWorld.UnitFactory.CreateUnit(definition, home.EntityState.EntranceCell, mCurrentEntityGroup, 0L);
				unit.EntityState.Home = home;

				mTownsfolk.AddUnit(unit, UnitSpawnOptions.None);
			}
		} 
		else if(townsFolkCount < townspeople.Count) {
			//We have too many townspeople so we want to start removing some
			for(int index = townspeople.Count - 1; index >= townsFolkCount; --index) {
				// Clearing Home makes them inactive, so the next reconcile no longer counts them.
				townspeople[index].EntityState.Home = null;
				townspeople[index].EntityState.ChangeAgent(StrategyAgent.STRATEGY_LEAVETOWN);
			}
		}
	}

	bool IsTownspersonActive(UnitBase townsperson) {
		return (townsperson.EntityState.IsAlive && townsperson.EntityState.Home != null);
	}

	void Population_PopulationChanged(Population sender, int oldValue, int newValue) {
		//Reconcile the amount of townsfolk that is supposed to be on the map
		ReconcileTownsfolk();
	}

	List<UnitBase> GetActiveTownsfolk() {
		List<UnitBase> activeTownspeople = new List<UnitBase>();
		foreach(UnitBase townsperson in mTownsfolk.Units) {
			if(IsTownspersonActive(townsperson)) {
				activeTownspeople.Add(townsperson);
			}
		}

		return activeTownspeople;
	}
	
	int CalculateTownsfolkCount() {
		//The number of townsfolk scales with the total population
		int townsfolkCount = Mathf.CeilToInt(mWorld.Population.TotalPopulation * TuningVariables.Instance().GetVariableAsFloat("Townsfolk Ratio", 0.0f));

		//We want to make sure we always have at least 1 townsfolk
		townsfolkCount = Mathf.Clamp(townsfolkCount, 1, MAX_TOWNSFOLK);
		
		return townsfolkCount;
	}
}
