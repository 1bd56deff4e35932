/*
 * Gives fire hall buildings a timed effect that switches their attack agent to the mortar agent,
 * with a green timer bar shown over each one for as long as the effect lasts. The constructor
 * gathers targets by the template's required building name, or takes one given building, and
 * subscribes to each target's kill event. Cast and CastForBuilding pass targets to
 * ActivateFireHall, which stores a timer bar by building ID and hooks the effect's disposal to
 * OnSpellEffectEnded, where the bar is unregistered. A killed building is unsubscribed, loses its
 * effect and leaves the target list, and Dispose does the same for every remaining target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace TorviVia
{
	public class ExtinguishSpell : Spell
	{
		private World mWorld;
		private UiFaceplateManager mFaceplateManager;
		private List<RangeIndicatedBuilding> mFireHallBuildings;
		private Dictionary<long, UiTimerBar> mTimerBars;		// Key is the associated building's ID. Maintained separately from mFireHallBuildings b/c building is destroyed during duration.
		private List<BuildingBase> mWaterTowerBuildings;
		
		private EntityTeam mFriendlyTeams = EntityTeam.Town;
		private bool mDynamicRangeIndicatorEnabled;


		private bool mIsSpellActive;		// Set to true iff at least one fire hall has an active spell effect on it. Used to update a fire hall's radius indicator color while the spell is active.
		/// <summary>
		/// Source ID that the effect is applied under in ActivateFireHall and removed by in
		/// EndSpellEffect; both must use the same value or the removal finds nothing.
		/// </summary>
		private static string AGENT_CHANGE_SOURCE_ID = "fhs";
	
		public ExtinguishSpell(World world, SpellTemplate template, int highestBuildingLevel, bool enableDynamicRangeIndicator = false, EntityTeam friendlyTeams = EntityTeam.Town, RangeIndicatedBuilding singleBuildingOnly = null) : base(template, highestBuildingLevel)
		{
			mWorld = world;
			// The faceplate manager is found by scene object name at construction, so an object
			// with that name and component must already exist in the scene.
			mFaceplateManager = GameObject.Find("UiFaceplateManager").GetComponent<UiFaceplateManager>();
			mFireHallBuildings = new List<RangeIndicatedBuilding>();
			if (singleBuildingOnly == null)
			{
				// Build the target list
				List<BuildingBase> buildings = mWorld.BuildingList.FindBuildingsWithName(template.RequiredBuildingName);
				foreach (BuildingBase building in buildings)
				{
					mFireHallBuildings.Add(building as RangeIndicatedBuilding);
					
					// Subscribe to targets' destruction events
					building.EntityState.EntityKilled += OnBuildingDestroyed;
				}
			} 
			else
			{
				mFireHallBuildings.Add(singleBuildingOnly);
				singleBuildingOnly.EntityState.EntityKilled += OnBuildingDestroyed;
			}

			mWaterTowerBuildings = new List<BuildingBase>();
			foreach (var name in template.AssociatedBuildingNames) {
				mWaterTowerBuildings.AddRange ( mWorld.BuildingList.FindBuildingsWithName (name) );
			}

			mDynamicRangeIndicatorEnabled = enableDynamicRangeIndicator;
			mFriendlyTeams = friendlyTeams;
			mTimerBars = new Dictionary<long, UiTimerBar> ();
		}

		public override bool Cast()
		{
			base.Cast();
			if (mFireHallBuildings != null && mFireHallBuildings.Count > 0)
			{				
				foreach (RangeIndicatedBuilding building in mFireHallBuildings)
				{
					ActivateFireHall(building);
				}
				return true;
			}
			return false;
		}
		
		// Can be called by scripts to allow conditional initiation of the spell
		public void CastForBuilding(BuildingBase building, bool putOnCooldown=false)
		{
			// Buildings whose definition name differs from the template's required building name
			// are ignored. The base cast, which starts the cooldown, runs only when putOnCooldown
			// is true, so a scripted cast can leave the spell ready.
			if(building.EntityDefinition.Name == mSpellTemplate.RequiredBuildingName)
			{
				if(putOnCooldown)
					base.Cast ();
			
				ActivateFireHall(building);
			}
		}

		private void ActivateFireHall(BuildingBase building)
		{
			// Stats come from the definition for the building's own level, and Duration1 sets both
			// the effect's length and the timer bar's length below, keeping the bar in step with
			// the effect.
			SpellDefinition definition = mSpellTemplate.FindDefinitionByLevel( building.EntityDefinition.Level );
			
			EeTimedAgentChange effect = building.EntityState.EntityEffectManager.ApplyOrRefreshTimedAttackAgentChangeEffect (AGENT_CHANGE_SOURCE_ID, definition.Duration1, AttackAgent.ATTACK_MORTAR);
			// run timer bar
			UiTimerBar timerBar = mFaceplateManager.RegisterForTimerBar (building, string.Empty);
			// Indexer assignment replaces any bar already stored for this building ID, so
			// recasting on an active hall keeps one entry per building.
			mTimerBars [building.ID] = timerBar;
			timerBar.Initialize (building, "ui_bar_solid_green", "ui_bar_bg_black", false, true, definition.Duration1, 80, -450, false);
			building.BuildingMoved -= timerBar.UpdatePosition;
			building.BuildingMoved += timerBar.UpdatePosition;
			timerBar.Show ();
			
			// Only range-indicated buildings that got a non-null effect are hooked to
			// OnSpellEffectEnded, so only their timer bars are unregistered there.
			if (building is RangeIndicatedBuilding && effect != null)
			{					
				effect.OnDisposedEvent += OnSpellEffectEnded;
			}

			mIsSpellActive = true;

            SundownAudioManager.Instance.PlayDecoyActivateSfx(building);
        }


		private void EndSpellEffect(EntityBase fireHall)
		{
			fireHall.EntityState.EntityEffectManager.RemoveEffect (AGENT_CHANGE_SOURCE_ID);
		}

		/// <summary>
		/// Runs when an effect hooked in ActivateFireHall is disposed: it unhooks the bar's move
		/// handler, unregisters the bar and forgets it. The ContainsKey check makes a second call
		/// for the same building do nothing.
		/// </summary>
		private void OnSpellEffectEnded(EntityEffectBase effect, EntityState hostState)
		{
			if (hostState.Parent is BuildingBase) {
				BuildingBase building = hostState.Parent as BuildingBase;
				if (mTimerBars.ContainsKey (building.ID)) {
					building.BuildingMoved -= mTimerBars [building.ID].UpdatePosition;
					mFaceplateManager.UnregisterForTimerBar (building);
					mTimerBars.Remove (building.ID);
				}
			}


			if (hostState.Parent is RangeIndicatedBuilding)
            {
				mIsSpellActive = false;
                SundownAudioManager.Instance.PlayDecoyDeactivateSfx(hostState.Parent);
            }
		}

		public override bool Cast (UnityEngine.Vector3 worldPosition) {
			return false;
		}
		
		public override void UpdateSpell()
		{
			base.UpdateSpell();

			if (mDynamicRangeIndicatorEnabled) {
				if (mIsSpellActive || IsAvailable ()) {

					List<UnitBase> enemyUnits = mWorld.FindActiveUnitsOfTeams (mFriendlyTeams);

					List<UnitBase> onFireList = new List<UnitBase> ();
					foreach (UnitBase enemy in enemyUnits) {
						if (enemy.EntityState.IsOnFire) {
							onFireList.Add (enemy);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unsubscribes first so this runs once per building, then removes the effect and drops the
		/// building from the targets; once the last hall is gone, IsAvailable and CanRestock return
		/// false.
		/// </summary>
		private void OnBuildingDestroyed(EntityBase sender, EffectSource effectSource, bool suppressVFX, EventArgs e)
		{
			// remove spell effect
            sender.EntityState.EntityKilled -= OnBuildingDestroyed;
			EndSpellEffect(sender);

			RangeIndicatedBuilding building = sender as RangeIndicatedBuilding;
			if(mFireHallBuildings.Contains( building ))
			{
				mFireHallBuildings.Remove( building );
			}
		}
		
		public override bool IsAvailable()
		{
			return base.IsAvailable () && mFireHallBuildings.Count > 0;
		}
		
		public override bool CanRestock()
		{
			return mFireHallBuildings.Count > 0;
		}

		public override void Dispose () {
			foreach(var fireHall in mFireHallBuildings)
			{
				fireHall.EntityState.EntityKilled -= OnBuildingDestroyed;
				EndSpellEffect( fireHall );
			}
			mFireHallBuildings.Clear();
			mWaterTowerBuildings.Clear ();
		}
	}
	
}
