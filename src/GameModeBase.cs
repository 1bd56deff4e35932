using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each mode is an ActivatedBehavior, and CurrentGameMode enables and disables its GameObject.
/// IsNightNow decides whether day or night sprites are loaded during a transition.
/// </summary>
public abstract class GameModeBase : ActivatedBehavior 
{
    /// <summary>
    /// Gets the type of the game mode.
    /// </summary>
    /// <returns>The game mode type.</returns>
    public abstract GameModeType GetGameModeType();

    /// <summary>
    /// Gets the game mode string.
    /// </summary>
    /// <returns>The game mode string.</returns>
    public abstract string GetGameModeString();

    /// <summary>
    /// Determines whether it is night now.
    /// </summary>
    /// <returns><c>true</c> if night now <c>false</c> otherwise.</returns>
    public abstract bool IsNightNow();

    /// <summary>
    /// Called before preparing for a transition, i.e. preparing to destroy objects that need to be prepped for this.
    /// </summary>
    public virtual void BeforeTransition()
    {
    }

    /// <summary>
    /// Determines if a game mode lets scripts update
    /// </summary>
    /// <returns><c>true</c> if the game mode natively lets scripts update <c>false</c> otherwise.</returns>
    virtual public bool CanUpdateScripts()
    {
        // By default a mode does not let scripts update; a mode that does must override this.
        return false;
    }

    /// <summary>
    /// Determines whether a script thread will update in this game mode
    /// </summary>
    /// <param name="scriptThread"> A ScriptThread for the game mode to check</param>
    /// <returns>
    /// <c>true</c> if the mode in question should update its scripts <c>false</c> otherwise.
    /// </returns>
    virtual public bool ShouldUpdateScript(ScriptThread scriptThread)
    {
        // A thread runs when its groups include "All" or this mode's string, so the string
        // returned by GetGameModeString must match the group names used by scripts.
        return scriptThread.Groups.Contains("All") || scriptThread.Groups.Contains(this.GetGameModeString());
    }

    /// <summary>
    /// Update the Variables that are different in the game mode 
    /// </summary>
    /// <param name="volatileVariables">The dictionary associating ones variable name (string) to its value (int)</param>
    virtual public void UpdateScriptVariables(Dictionary<string, int> volatileVariables)
    {

    }
}
