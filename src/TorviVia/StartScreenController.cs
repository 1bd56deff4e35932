using UnityEngine;
using System;

namespace TorviVia
{
    public class StartScreenController : MonoBehaviour
    {
        public UiStartScreen StartScreen;
        public AsyncLoader AsyncLoader;
        public GameObject LoadingIndicator;
        public UiLoadingProgressLabel LoadingProgressLabel;
        public UiTimeDelayedActionManager DelayedActionManager;

        private bool mGameServicesReady = false;

        /// <summary>
        /// Unless "DisableTapToStart" is 1, scene advance is held until the player taps start; with
        /// 1 the start screen is skipped and sign-in alone releases it.
        /// </summary>
        public void Start()
        {
            SundownGameServicesManager.Instance.Initialize();

            //For other scenes such as login, disable the touch to start process
            int disableStart = PlayerPrefs.GetInt("DisableTapToStart");
            if (disableStart != 1)
            {
                AsyncLoader.AdvanceToNextSceneEnabled = false;
            }
            else
            {
                GameServicesSignIn(OnGameServicesInitializedSkipStartScreen);
            }

            //Make sure to reset the entire process upon load
            PlayerPrefs.SetInt("DisableTapToStart", 0);
        }

        public void Update()
        {
            // Shows the start screen once, after loading completes while advance is still held;
            // Show makes the screen active, so this does not repeat.
            if (!StartScreen.gameObject.activeSelf && !AsyncLoader.AdvanceToNextSceneEnabled && AsyncLoader.IsComplete())
            {
                StartScreen.Show(this);
                LoadingIndicator.SetActive(false);

                GameServicesSignIn(OnGameServicesInitialized);
            }
        }

        /*
        * called from ui navigator just after done button is pressed on start screen
        * */
        public bool OnStartPressed()
        {
            //Need to have gpgs up and running before we start
            if (mGameServicesReady)
            {
                AsyncLoader.AdvanceToNextSceneEnabled = true;
                TurnOnLavaLampPostStart();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sign-in is attempted only when "GPGSSignedOut" exists and equals 0; a missing key or 1
        /// marks services ready at once without authenticating.
        /// </summary>
        private void GameServicesSignIn(Action<bool> callback)
        {
            if (PlayerPrefs.HasKey("GPGSSignedOut") && PlayerPrefs.GetInt("GPGSSignedOut") == 0)
            {
                SundownGameServicesManager.Instance.Authenticate(callback);
            }
            else
            {
                mGameServicesReady = true;
            }
        }

        /// <summary>
        /// Ready is set even on failure so the player is never blocked; a failure stores
        /// "GPGSSignedOut" as 1, so later starts skip sign-in.
        /// </summary>
        private void OnGameServicesInitialized(bool success)
        {
            mGameServicesReady = true;
            if (!success)
            {
                PlayerPrefs.SetInt("GPGSSignedOut", 1);
            }
        }

        private void OnGameServicesInitializedSkipStartScreen(bool success)
        {
            OnGameServicesInitialized(success);
            AsyncLoader.AdvanceToNextSceneEnabled = true;
        }

        private void TurnOnLavaLampPostStart()
        {
            //This is so that the lava lamp can continue to play after the start screen
            LoadingProgressLabel.IsEnabled = false;
            if (!LoadingIndicator.activeSelf) LoadingIndicator.SetActive(true);
        }

		public void OnDestroy()
		{
			DelayedActionManager.ClearDelayedAction();
		}


    }
}
