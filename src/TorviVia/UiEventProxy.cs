using UnityEngine;

namespace TorviVia
{
	/// <summary>
	/// Ui event handlers
	/// </summary>
	public delegate void UiEventHandler();
	/// <summary>
	/// Ui spell button pressed handler
	/// </summary>
	public delegate void UiSpellButtonPressedHandler(int buttonIndex);
	/// <summary>
	/// Ui replay play button pressed handler
	/// </summary>
	public delegate void UiReplayPlayButtonPressedHandler(bool isPaused);
	/// <summary>
	/// Ui raid troop tool button selected handler
	/// </summary>
	public delegate void UiRaidTroopToolButtonSelected(string name);
	/// <summary>
	/// Ui raid troop tool button enable status changed handler
	/// </summary>
	public delegate void UiRaidTroopToolButtonEnableStatusChanged(string name, bool enabled);
	
	/// <summary>
	/// This class extends MonoBehavior to allow for UI elements (such as buttons on a panel) to
	/// broadcast events for which other code can listen and respond.
	/// </summary>
	public class UiEventProxy : MonoBehaviour
	{
		/// <summary>
		/// Occurs when navigate to build mode requested.
		/// </summary>
		public event UiEventHandler NavigateToBuildModeRequested;
		/// <summary>
		/// Occurs when navigate to raid mode requested.
		/// </summary>
		public event UiEventHandler NavigateToRaidModeRequested;
		/// <summary>
		/// Occurs when navigate to raid replay requested.
		/// </summary>
		public event UiEventHandler NavigateToRaidReplayRequested;		
		/// <summary>
		/// Occurs when navigate to mission replay requested.
		/// </summary>
		public event UiEventHandler NavigateToMissionReplayRequested;
		/// <summary>
		/// Occurs when input disabled.
		/// </summary>
		public event UiEventHandler InputDisabled;
		/// <summary>
		/// Occurs when input enabled.
		/// </summary>
		public event UiEventHandler InputEnabled;
		/// <summary>
		/// Occurs when finish construction requested.
		/// </summary>
		public event UiEventHandler FinishConstructionRequested;
		/// <summary>
		/// Occurs when restock building requested.
		/// </summary>
		public event UiEventHandler RestockBuildingRequested;		
		/// <summary>
		/// Occurs when restock all buildings requested.
		/// </summary>
		public event UiEventHandler RestockAllBuildingsRequested;
		/// <summary>
		/// Spell button was pressed for button index.
		/// </summary>
		public event UiSpellButtonPressedHandler SpellButtonPressed;
		/// <summary>
		/// Raid mode troop toolbar button was selected by name.
		/// </summary>
		public event UiRaidTroopToolButtonSelected RaidModeTroopToolButtonSelected;
		/// <summary>
		/// The enabled state of a raid mode troop toolbar button has been changed.
		/// </summary>
		public event UiRaidTroopToolButtonEnableStatusChanged RaidModeTroopToolButtonEnableStatusChanged;
		/// <summary>
		/// Occurs when defense finished.
		/// </summary>
		public event UiEventHandler DefenseFinished;		
		/// <summary>
		/// Occurs when raid start requested.
		/// </summary>
		public event UiEventHandler RaidStartRequested;
		/// <summary>
		/// Occurs when raid cancel requested.
		/// </summary>
		public event UiEventHandler RaidCancelRequested;
		/// <summary>
		/// Occurs when raid next requested.
		/// </summary>		
		public event UiEventHandler RaidNextRequested;
		/// <summary>
		/// Occurs when raid timer expired.
		/// </summary>
		public event UiEventHandler RaidTimerExpired;
		/// <summary>
		/// Occurs when replay end button pressed.
		/// </summary>
		public event UiEventHandler ReplayEndButtonPressed;
		/// <summary>
		/// Occurs when replay play button pressed.
		/// </summary>
		public event UiReplayPlayButtonPressedHandler ReplayPlayButtonPressed;
		/// <summary>
		/// Occurs when a bunker reload is requested.
		/// </summary>
		public event UiEventHandler BunkerReloadRequested;
		/// <summary>
		/// Occurs when a hero hurry button has been pressed.
		/// </summary>
		public event UiEventHandler HeroHurryButtonPressed;

		/// <summary>
		/// Dispatchs the navigate to build mode event.
		/// </summary>
		public void Dispatch_NavigateToBuildModeEvent()
		{
			// The null check skips dispatch when nothing is subscribed; invoking an event with no
			// handlers would throw a NullReferenceException.
			if (this.NavigateToBuildModeRequested != null) this.NavigateToBuildModeRequested();
		}

		/// <summary>
		/// Dispatchs the navigate to raid mode event.
		/// </summary>
		public void Dispatch_NavigateToRaidModeEvent()
		{
			// Handlers run synchronously in subscription order, so the button press does not
			// return until every listener has finished.
			if (this.NavigateToRaidModeRequested != null) this.NavigateToRaidModeRequested();
		}

		/// <summary>
		/// Dispatchs the navigate to raid replay mode event.
		/// </summary>
		public void Dispatch_NavigateToRaidReplayModeEvent()
		{
			// The event is read twice, once for the check and once for the call, so a handler
			// removed in between on another thread could leave it null; Unity UI callbacks run on
			// the main thread, where this does not arise.
			if ( this.NavigateToRaidReplayRequested != null ) this.NavigateToRaidReplayRequested();
		}
		
		/// <summary>
		/// Dispatchs the navigate to mission replay mode event.
		/// </summary>
		public void Dispatch_NavigateToMissionReplayModeEvent()
		{
			if(this.NavigateToMissionReplayRequested != null) this.NavigateToMissionReplayRequested();
		}

		/// <summary>
		/// Dispatch the Input Disabled event.
		/// </summary>
		public void Dispatch_InputDisabledEvent()
		{
			// Disable and enable are separate events with no count kept here, so listeners must
			// pair them themselves if several sources toggle input.
			if (this.InputDisabled != null) this.InputDisabled();
		}

		/// <summary>
		/// Dispatch the Input Enabled event.
		/// </summary>
		public void Dispatch_InputEnabledEvent()
		{
			if (this.InputEnabled != null) this.InputEnabled();
		}

		/// <summary>
		/// Dispatch the Finish Construction event.
		/// </summary>
		public void Dispatch_FinishConstructionEvent()
		{
			if (this.FinishConstructionRequested != null) this.FinishConstructionRequested();
		}

		/// <summary>
		/// Dispatch the Restock Building event.
		/// </summary>
		public void Dispatch_RestockBuildingEvent()
		{
			if (this.RestockBuildingRequested != null) this.RestockBuildingRequested();
		}

		/// <summary>
		/// Dispatch the Restock All Buildings event.
		/// </summary>
		public void Dispatch_RestockAllBuildingsEvent()
		{
			if (this.RestockAllBuildingsRequested != null) this.RestockAllBuildingsRequested();
		}

		/// <summary>
		/// Dispatch the Spell Button Pressed event.
		/// </summary>
		/// <param name='buttonIndex'>
		/// Button index.
		/// </param>
		public void Dispatch_SpellButtonPressedEvent(int buttonIndex)
		{
			// The index is passed through unchecked; handlers must range-check it against their
			// own spell list.
			if (this.SpellButtonPressed != null) this.SpellButtonPressed(buttonIndex);
		}

		/// <summary>
		/// Dispatch the Raid Mode Troop Tool Button Selected event.
		/// </summary>
		public void Dispatch_RaidTroopToolButtonSelected(string selectedName)
		{
			// The name is passed through as given, including null or empty, so listeners do the
			// matching against troop names themselves.
			if (this.RaidModeTroopToolButtonSelected != null) this.RaidModeTroopToolButtonSelected(selectedName);
		}
		
		/// <summary>
		/// Dispatch the Raid Mode Troop Tool Button Enabled Status Changed event.
		/// </summary>
		public void Dispatch_RaidModeTroopToolButtonEnableStatusChanged(string selectedName, bool enabled)
		{
			// Announces a change to a button's enabled state; the proxy does not track that state,
			// so repeated calls with the same value each reach the listeners.
			if (this.RaidModeTroopToolButtonEnableStatusChanged != null) this.RaidModeTroopToolButtonEnableStatusChanged(selectedName,enabled);
		}

		/// <summary>
		/// Dispatch the Defense Finished event.
		/// </summary>
		public void Dispatch_DefenseFinished()
		{
			// An exception thrown by one handler stops any handlers subscribed after it from
			// running.
			if (this.DefenseFinished != null) this.DefenseFinished();	
		}
		
		/// <summary>
		/// Dispatch the Raid Start Requested event.
		/// </summary>
		public void Dispatch_RaidStartRequested()
		{
			if (this.RaidStartRequested != null) this.RaidStartRequested();
		}

		/// <summary>
		/// Dispatch the Raid Cancel Requested event.
		/// </summary>
		public void Dispatch_RaidCancelRequested()
		{
			if (this.RaidCancelRequested != null) this.RaidCancelRequested();
		}

		/// <summary>
		/// Dispatch the Raid Next Requested event.
		/// </summary>
		public void Dispatch_RaidNextRequested()
		{
			if (this.RaidNextRequested != null) this.RaidNextRequested();
		}

		/// <summary>
		/// Dispatch the Raid Timer Expired event.
		/// </summary>
		public void Dispatch_RaidTimerExpired()
		{
			if (this.RaidTimerExpired != null) this.RaidTimerExpired();
		}

		/// <summary>
		/// Dispatch the Replay End Button Pressed event.
		/// </summary>
		public void Dispatch_ReplayEndButtonPressed()
		{
			if (this.ReplayEndButtonPressed != null) this.ReplayEndButtonPressed();
		}

		/// <summary>
		/// Dispatch the Replay Play Button Pressed event.
		/// </summary>
		/// <param name='isPaused'>
		/// Is paused.
		/// </param>
		public void Dispatch_ReplayPlayButtonPressed(bool isPaused)
		{
			// Passes the caller's paused flag unchanged; whether it means the state before or
			// after the press is left to the caller and its listeners.
			if (this.ReplayPlayButtonPressed != null) this.ReplayPlayButtonPressed(isPaused);
		}

		/// <summary>
		/// Dispatch the Bunker Reload Requested event.
		/// </summary>
		public void Dispatch_BunkerReloadRequested()
		{
			if (this.BunkerReloadRequested != null) this.BunkerReloadRequested();
		}

		/// <summary>
		/// Dispatch hero hurry button pressed even
		/// </summary>
		public void Dispatch_HeroHurryButtonPressed()
		{
			if (this.HeroHurryButtonPressed != null) this.HeroHurryButtonPressed();	
		}
	}
}
