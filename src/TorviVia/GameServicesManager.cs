/*
 * Self-typed singleton component wrapping an IGameService. Instance creates a persistent
 * GameObject holding a T on first access; Initialize must then run before Authenticate, because
 * only Initialize assigns the service. Authenticate sets AuthenticationInProgress until the
 * service calls back, and PauseManager reads that flag to leave sessions alone during sign-in.
 */
using UnityEngine;
using System;

namespace TorviVia
{
    public class GameServicesManager<T> : MonoBehaviour
        where T : GameServicesManager<T>
    {
        /// <summary>
        /// Typed as T so a subclass such as SundownGameServicesManager gets its own Instance
        /// without casts.
        /// </summary>
        private static T sInstance;
        private IGameService mGameService;
        private bool mAuthenticationInProgress;
        private bool mInitialized;
        private Action<bool> mAuthenticationCompleteCallback;

        public GameServicesManager()
        {
        }

        public void Initialize()
        {
            if (!mInitialized)
            {
                // Repeated Initialize calls keep the first service.
                mGameService = new GameServiceAndroid();
                mInitialized = true;
            }
        }

        public void Authenticate(Action<bool> completionCallback)
        {
            mAuthenticationInProgress = true;
            // A second Authenticate before completion replaces the stored callback, so only the
            // latest caller is notified.
            mAuthenticationCompleteCallback = completionCallback;
            mGameService.Authenticate(OnAuthenticationComplete);
        }

        public bool IsAuthenticated()
        {
            // Returns false before Initialize without touching the service.
            return mInitialized && mGameService.IsAuthenticated();
        }

        public void UnlockAchievement(string achievementId)
        {
            if (mInitialized)
            {
                mGameService.UnlockAchievement(achievementId);
            }
        }

        public void ShowAchievementsUi()
        {
            if (IsAuthenticated())
            {
                Social.ShowAchievementsUI();
            }
        }

        private void OnAuthenticationComplete(bool success)
        {
            // Cleared before the callback runs, so the callback already sees no sign-in in
            // progress.
            mAuthenticationInProgress = false;

            if (mAuthenticationCompleteCallback != null)
            {
                mAuthenticationCompleteCallback(success);
                mAuthenticationCompleteCallback = null;
            }
        }

        public bool AuthenticationInProgress
        {
            get
            {
                return mAuthenticationInProgress;
            }
        }

        public static T Instance
        {
            get
            {
                if (sInstance == null)
                {
                    GameObject go = new GameObject("GameServicesManager");
                    sInstance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }

                return sInstance;
            }
        }
    }
}
