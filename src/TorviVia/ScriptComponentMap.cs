/*
 * Maps script command names to delegates that build the matching ScriptComponent from its parsed
 * arguments. The constructor fills the dictionary once, and each call to GetComponent looks up a
 * command and invokes its delegate, which runs that component's constructor. Any exception raised
 * during the lookup or the construction is caught. In that case a wait component carrying an error
 * message is returned in place of the requested one, so a bad script line still yields a runnable
 * component. The script manager passed in is kept only to build the arguments for that fallback.
 */
using System;
using System.Collections.Generic;

namespace TorviVia
{
	public class ScriptComponentMap
	{
		// The component builder dictionary maps components which can be add in script to 
		// the component itself.
		public Dictionary<string, Func<ScriptArguments, ScriptComponent>> mComponentBuilder;

		#region construction state

		/// <summary>
		/// The dictionary uses the default string comparer, so keys are case-sensitive.
		/// Dictionary.Add throws on a duplicate key, so registering the same command name twice
		/// makes this constructor fail before any later entries are added.
		/// </summary>
		public ScriptComponentMap(ScriptManager scriptManager)
		{
			// Stored for GetComponent's error path, which must create a fresh ScriptArguments and
			// needs a manager to do so.
			mScriptManager = scriptManager;
			mComponentBuilder = new Dictionary<string, Func<ScriptArguments, ScriptComponent>>();			
			
			// When adding a new script component to the tutorial it needs to be added to
			// this component builder dictionary, where the key is the script command name,
			// which must match the name that will appear in the script.  The value is a
			// delegate that creates the new component from its script arguments.
			
			// a
			mComponentBuilder.Add("AddObjective", (ScriptArguments arg) => { return new ScriptAddObjectiveComponent(arg); });
			// Each lambda creates a new component on every call. Two uses of the same command in
			// one script therefore get separate instances, each with its own stored arguments and
			// Complete state.
			mComponentBuilder.Add("AddRaidHero", (ScriptArguments arg) => { return new ScriptAddRaidHeroComponent(arg); });
			
			// b
			mComponentBuilder.Add("BeginScriptMutex", (ScriptArguments arg) => { return new ScriptBeginScriptMutexComponent(arg); });
			
			// c
			mComponentBuilder.Add("CharacterPopup", (ScriptArguments arg) => { return new ScriptCharacterPopupComponent(arg); });
			// Component constructors run inside these lambdas, so an argument that fails to parse
			// in a constructor surfaces as an exception from GetComponent's try block.
			mComponentBuilder.Add("CompleteObjective", (ScriptArguments arg) => { return new ScriptCompleteObjectiveComponent(arg); });
			
			// e
			mComponentBuilder.Add("EnableInput", (ScriptArguments arg) => { return new ScriptEnableInputComponent(arg); });
			mComponentBuilder.Add("EnableWeapons", (ScriptArguments arg) => { return new ScriptEnableWeaponsComponent(arg); });
			// This entry takes no arguments. Its component clears the manager's mutex in Evaluate
			// only when the current mutex holder is the component's own script thread; otherwise
			// it stays incomplete and is checked again on later evaluations.
			mComponentBuilder.Add("EndScriptMutex", (ScriptArguments arg) => { return new ScriptEndScriptMutexComponent(arg); });
			
			// f
			mComponentBuilder.Add("FocusCamera", (ScriptArguments arg) => { return new ScriptFocusCameraComponent(arg); });
			mComponentBuilder.Add("FocusCameraPoint", (ScriptArguments arg) => { return new ScriptFocusCameraPointComponent(arg); });
			// The key, not the class name, is what scripts must use. Here "FocusUi" builds a
			// Tutorial-prefixed class, and the same holds for OpenGate, SetVolatileValue and
			// StartDefense.
			mComponentBuilder.Add("FocusUi", (ScriptArguments arg) => { return new TutorialFocusUiComponent(arg); });
			
			// h
			mComponentBuilder.Add("HideBuildHud", (ScriptArguments arg) => { return new ScriptHideBuildHudComponent(arg); });
			mComponentBuilder.Add("HideScreen", (ScriptArguments arg) => { return new ScriptHideScreen(arg); });
			
			// o
			mComponentBuilder.Add("OpenGate", (ScriptArguments arg) => { return new TutorialOpenGateComponent(arg); });
			
			// p
			mComponentBuilder.Add("Popup", (ScriptArguments arg) => { return new ScriptPopupComponent(arg); });
			
			// r
			mComponentBuilder.Add("RefreshHud", (ScriptArguments arg) => { return new ScriptRefreshHudComponent(arg); });
			mComponentBuilder.Add("ReloadMainWeapon", (ScriptArguments arg) => { return new ScriptReloadMainWeaponComponent(arg); });
			mComponentBuilder.Add("RemoveObjectiveWhenClaimed", (ScriptArguments arg) => { return new ScriptRemoveObjectiveWhenClaimedComponent(arg); });
			
			// s
			mComponentBuilder.Add("SetInvisibleCollider", (ScriptArguments arg) => { return new ScriptSetInvisibleCollider(arg); });
			mComponentBuilder.Add("SetPersistentValue", (ScriptArguments arg) => { return new ScriptSetPersistentValueComponent(arg); });
			mComponentBuilder.Add("SetVolatileValue", (ScriptArguments arg) => { return new TutorialSetVolatileValueComponent(arg); });
			mComponentBuilder.Add("SetUiContentActive", (ScriptArguments arg) => { return new ScriptSetUiContentActiveComponent(arg); });
			mComponentBuilder.Add("SetUnitBrain", (ScriptArguments arg) => { return new ScriptSetUnitBrainComponent(arg); });
			mComponentBuilder.Add("SetUnitHome", (ScriptArguments arg) => { return new ScriptSetUnitHomeComponent(arg); });
			mComponentBuilder.Add("SetUnitPosition", (ScriptArguments arg) => { return new ScriptSetUnitPositionComponent(arg); });
			mComponentBuilder.Add("SetUnitVisible", (ScriptArguments arg) => { return new ScriptSetUnitVisibleComponent(arg); });
			// Position within a letter section has no effect on lookup. Dictionary lookup ignores
			// insertion order, so entries can be added anywhere in this constructor.
			mComponentBuilder.Add("SetTroopToolbarEnabled", (ScriptArguments arg) => { return new ScriptSetTroopToolbarEnabledComponent(arg); });
			mComponentBuilder.Add("ShowNameYourselfScreen", (ScriptArguments arg) => { return new ScriptShowNameYourselfScreenComponent(arg); });
			mComponentBuilder.Add("ShowOverlayText", (ScriptArguments arg) => { return new ScriptShowOverlayTextComponent(arg); });
			mComponentBuilder.Add("ShowRateApp", (ScriptArguments arg) => { return new ScriptShowRateAppComponent(arg); });
			mComponentBuilder.Add("ShowScreen", (ScriptArguments arg) => { return new ScriptShowScreen(arg); });
			mComponentBuilder.Add("ShowSpellHud", (ScriptArguments arg) => { return new ScriptShowSpellHudComponent(arg); });
			mComponentBuilder.Add("ShowStoreCategory", (ScriptArguments arg) => { return new ScriptShowStoreCategoryComponent(arg); });
			mComponentBuilder.Add("ShowTapPoints", (ScriptArguments arg) => { return new ScriptShowTapPoints(arg); });
			mComponentBuilder.Add("SpawnTemporaryUnit", (ScriptArguments arg) => { return new ScriptSpawnTemporaryUnitComponent(arg); });
			mComponentBuilder.Add("SpawnZombieWave", (ScriptArguments arg) => { return new ScriptSpawnZombieWaveComponent(arg); });
			mComponentBuilder.Add("StartDefense", (ScriptArguments arg) => { return new TutorialStartDefenseComponent(arg); });
			mComponentBuilder.Add("StartTapPointsOnElements", (ScriptArguments arg) => { return new ScriptStartTapPointsOnElements(arg); });
			mComponentBuilder.Add("StartTapPointsLoop", (ScriptArguments arg) => { return new ScriptStartTapPointsLoop(arg); });
			mComponentBuilder.Add("SwitchToGameMode", (ScriptArguments arg) => { return new ScriptSwitchToGameModeComponent(arg); });
			
			// w
			mComponentBuilder.Add("Wait", (ScriptArguments arg) => { return new ScriptWaitComponent(arg); });
			mComponentBuilder.Add("WaitOnBuildingAtLocation", (ScriptArguments arg) => { return new ScriptWaitOnBuildingAtLocationComponent(arg); });
			mComponentBuilder.Add("WaitOnBuildingComplete", (ScriptArguments arg) => { return new ScriptWaitOnBuildingCompleteComponent(arg); });
			mComponentBuilder.Add("WaitOnBuildingInfoPressed", (ScriptArguments arg) => { return new ScriptWaitOnBuildingInfoPressed(arg); });
			mComponentBuilder.Add("WaitOnBuildingLevel", (ScriptArguments arg) => { return new ScriptWaitOnBuildingLevelComponent(arg); });
			mComponentBuilder.Add("WaitOnBuildingSelected", (ScriptArguments arg) => { return new ScriptWaitOnBuildingSelectedComponent(arg); });
			mComponentBuilder.Add("WaitOnBuildingUpgradeStarted", (ScriptArguments arg) => { return new ScriptWaitOnBuildingUpgradStartedComponent(arg); });
			mComponentBuilder.Add("WaitOnButtonPressed", (ScriptArguments arg) => { return new ScriptWaitOnButtonPressedComponent(arg); });
			mComponentBuilder.Add("WaitOnDecoySelected", (ScriptArguments arg) => { return new ScriptWaitOnDecoySelectedComponent(arg); });
			mComponentBuilder.Add("WaitOnExplosion", (ScriptArguments arg) => { return new ScriptWaitOnExplosionComponent(arg); });
			mComponentBuilder.Add("WaitOnGameMode", (ScriptArguments arg) => { return new ScriptWaitOnGameModeComponent(arg); });
			mComponentBuilder.Add("WaitOnGateOpen", (ScriptArguments arg) => { return new ScriptWaitOnGateOpenComponent(arg); });
			mComponentBuilder.Add("WaitOnHeroSelected", (ScriptArguments arg) => { return new ScriptWaitOnHeroSelectedComponent(arg); });
			mComponentBuilder.Add("WaitOnMainWeapon", (ScriptArguments arg) => { return new ScriptWaitOnMainWeaponComponent(arg); });
			mComponentBuilder.Add("WaitOnRaidComplete", (ScriptArguments arg) => { return new ScriptWaitOnRaidCompleteComponent(arg); });
			mComponentBuilder.Add("WaitOnRaidMode", (ScriptArguments arg) => { return new ScriptWaitOnRaidModeComponent(arg); });
			mComponentBuilder.Add("WaitOnRaidNextOpponent", (ScriptArguments arg) => { return new ScriptWaitOnRaidNextOpponentComponent(arg); });
			mComponentBuilder.Add("WaitOnRenameHero", (ScriptArguments arg) => { return new ScriptWaitOnRenameHeroComponent(arg); });
			mComponentBuilder.Add("WaitOnScreenOpen", (ScriptArguments arg) => { return new ScriptWaitOnScreenOpenComponent(arg); });
			mComponentBuilder.Add("WaitOnScreensClosed", (ScriptArguments arg) => { return new ScriptWaitOnScreensClosedComponent(arg); });
			mComponentBuilder.Add("WaitOnSpellCast", (ScriptArguments arg) => { return new ScriptWaitOnSpellCastComponent(arg); });
			mComponentBuilder.Add("WaitOnSpellRestock", (ScriptArguments arg) => { return new ScriptWaitOnSpellRestockComponent(arg); });
			mComponentBuilder.Add("WaitOnTroopsInReserve", (ScriptArguments arg) => { return new ScriptWaitOnTroopsInReserveComponent(arg); });
			mComponentBuilder.Add("WaitOnTroopPlaced", (ScriptArguments arg) => { return new ScriptWaitOnTroopPlacedComponent(arg); });
			mComponentBuilder.Add("WaitOnValue", (ScriptArguments arg) => { return new ScriptWaitOnValueComponent(arg); });
			mComponentBuilder.Add("WaitOnZombieOutside", (ScriptArguments arg) => { return new ScriptWaitOnZombieOutsideComponent(arg); });
			// Entries placed out of alphabetical order, like this one, work the same as the
			// others.
			mComponentBuilder.Add("WaitOnHumanUnit", (ScriptArguments arg) => { return new ScriptWaitOnHumanUnitComponent(arg); });
			
			// z
			mComponentBuilder.Add("ZoomCamera", (ScriptArguments arg) => { return new ScriptZoomCameraComponent(arg); });
		}

		#endregion

		#region public interface items

		// Returns the componet matching the script command case sensitive.
		// In the event the command does not exist or the arguments are
		// incorrect, it returns a wait component of one time unit that
		// shows an error text instead.
		//
		// command - name of script command
		// args - script command arguments
		//
		// returns - Instantiated component of type script component, or ScriptWait for error condition.
		public ScriptComponent GetComponent( string command, ScriptArguments args )
		{
			// Two kinds of failure end up in the catch below: a missing key, where the indexer
			// throws KeyNotFoundException, and any exception thrown by the component's constructor
			// while it reads its arguments.
			try
			{
				// For example, "EnableInput" with Args ["true"] runs new
				// ScriptEnableInputComponent. Its constructor calls Convert.ToBoolean on "true"
				// and stores true. With Args ["yes"], Convert.ToBoolean throws FormatException
				// instead, and the fallback wait is returned.
				return mComponentBuilder[command]( args );
			}
			catch ( Exception )
			{
				if ( args.Args.Count > 0 && args.Args[0] != null )
				{
				}

				if ( args.Args.Count > 1 && args.Args[1] != null )
				{
				}

				if ( args.Args.Count > 2 && args.Args[2] != null )
				{
				}

				// A new list is built rather than reusing args.Args, because the caller's
				// arguments are the ones that failed and must not reach the wait component.
				var newArgs = new System.Collections.Generic.List<object>();
				newArgs.Add( 1 );
				newArgs.Add( string.Empty );
				// The command is concatenated as given. A misspelled key therefore appears
				// verbatim in the message, and a null command, whose lookup throws
				// ArgumentNullException, concatenates as an empty string, giving
				// "ScriptComponentMap:  command not found, or invalid arguments".
				newArgs.Add( "ScriptComponentMap: " + command + " command not found, or invalid arguments" );
				newArgs.Add( string.Empty );
				// Reusing args.ScriptThread keeps the fallback wait on the same script thread the
				// failed command belonged to. The first read of args.Args inside this catch
				// already requires args to be non-null; otherwise that read throws out of the
				// catch to the caller.
				return new ScriptWaitComponent( new ScriptArguments( mScriptManager, args.ScriptThread, newArgs ) );
			}

		}

		#endregion

		#region storage items

		/// <summary>
		/// Set once in the constructor and read only by GetComponent's fallback path.
		/// </summary>
		ScriptManager mScriptManager;
		
		#endregion
	};
}
