// Stand-in for the Google Play Games plugin (GooglePlayGames.PlayGamesPlatform): a local player signs in,
// achievement progress is kept in memory, callbacks run at once.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        bool mAuthenticated, mConsented;
        /// <summary>Achievement id → best progress reported (100 = unlocked).</summary>
        public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();

        /// <summary>Makes this the platform behind UnityEngine.Social.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>A silent sign-in succeeds only for a player who signed in before and has not signed out.</summary>
        public void Authenticate(Action<bool> callback, bool silent = false)
        {
            mAuthenticated = !silent || mConsented;
            mConsented |= mAuthenticated;
            Log("Authenticate" + (silent ? " (silent): " : ": ") + mAuthenticated);
            callback?.Invoke(mAuthenticated);
        }

        public bool IsAuthenticated() => mAuthenticated;

        public void SignOut() => mAuthenticated = mConsented = false;

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (mAuthenticated)
            {
                Achievements[achievementID] = Math.Max(progress, Achievements.GetValueOrDefault(achievementID));
                Log("ReportProgress " + achievementID + " " + progress);
            }
            callback?.Invoke(mAuthenticated);
        }

        public void ShowAchievementsUI() => Log("Achievements: " + string.Join(", ", Achievements));

        static void Log(string message)
        {
            if (DebugLogEnabled) Debug.Log("PlayGamesPlatform: " + message);
        }
    }
}
