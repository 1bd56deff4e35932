/*
 * IGameService backed by Google Play Games: construction activates the platform, sign-in starts
 * silently and retries interactively on failure, and achievements are unlocked by reporting full
 * progress.
 */
using System;
using GooglePlayGames;
using UnityEngine;

namespace TorviVia
{
    public class GameServiceAndroid : IGameService
    {
        public GameServiceAndroid()
        {
            // Plugin logging follows the build type; Activate makes Play Games the platform behind
            // the Social calls used below.
            PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
            PlayGamesPlatform.Activate();
        }

        private Action<bool> mAuthenticationCompleteCallback;

        public void Authenticate(Action<bool> completeCallback)
        {
            mAuthenticationCompleteCallback = completeCallback;
            // The second argument requests silent sign-in; the caller's callback is stored until
            // OnAuthenticationComplete runs.
            PlayGamesPlatform.Instance.Authenticate(OnAuthenticationComplete, true);
        }

        public bool IsAuthenticated()
        {
            return PlayGamesPlatform.Instance.IsAuthenticated();
        }

        public void UnlockAchievement(string achievementId)
        {
            // 100.0 is full progress, which unlocks the achievement.
            Social.ReportProgress(achievementId, 100.0, OnUnlockAchievementComplete);
        }

        private void OnUnlockAchievementComplete(bool success)
        {
            if (!success)
            {
            }
        }

        private void OnAuthenticationComplete(bool success)
        {
            if (success)
            {
                if (mAuthenticationCompleteCallback != null)
                {
                    mAuthenticationCompleteCallback(success);
                    mAuthenticationCompleteCallback = null;
                }
            }
            else
            {
                // Retries with the interactive overload and passes the caller's callback straight
                // through, so the caller receives the retry's result.
                PlayGamesPlatform.Instance.Authenticate(mAuthenticationCompleteCallback);
            }
        }
    }
}
