/*
 * Drives the title screen. Show opens an offers session, registers for the offer wall's scrim and
 * close notifications, shows the offers and activates the screen. Hide closes the session, stops
 * the pulses and fades the screen out. Update restarts the pulse tweens on a fixed interval and
 * quits the application on Escape. A background tap starts the game through the controller, but a
 * tap while the offer scrim is up is ignored.
 */
using UnityEngine;


namespace TorviVia
{
    public class UiStartScreen : MonoBehaviour
    {
        private const float TIME_BETWEEN_PULSES = 2.5f;


        public TweenAlpha ScreenFadeTween;
        public UITweener[] PulseTweeners;


        private StartScreenController mStartScreenController;
        /// <summary>
        /// Starting at zero makes the first pulse fire on the first Update.
        /// </summary>
        private float mPulseTimer = 0;
        private bool mIsPulseEnabled = true;
        /// <summary>
        /// Cleared by the scrim notification and set again when the offer wall closes;
        /// OnBackgroundPressed ignores taps while it is false and offers are displayed.
        /// </summary>
        private bool mIsOffersScrimHidden = true;


        #region Public Methods


        public void Show( StartScreenController startScreenController )
        {
            mStartScreenController = startScreenController;

            ZalrizoOffersManager.Instance().InitializeSession();

            // The handler method names are passed as strings, so they must match the method names
            // of OnOffersReleased and OnOffersClosed below.
            Offers.registerForOffersNotification( Offers.OffersCallbackIdentifier.OfferWallShowScrim, "StartScreen", "OnOffersReleased" );
            Offers.registerForOffersNotification( Offers.OffersCallbackIdentifier.OfferWallClosed, "StartScreen", "OnOffersClosed" );

            ZalrizoOffersManager.Instance().ShowOffers();

            gameObject.SetActive( true );
        }


        public void Hide()
        {
            ZalrizoOffersManager.Instance().HideOffers();
            ZalrizoOffersManager.Instance().CloseSession();

            mIsPulseEnabled = false;

            ScreenFadeTween.ResetToBeginning();
            ScreenFadeTween.PlayReverse();
        }
        
        
        public void Update()
        {
            if( mIsPulseEnabled )
            {
                mPulseTimer -= Time.deltaTime;
                if( mPulseTimer <= 0 )
                {
                    mPulseTimer = TIME_BETWEEN_PULSES;

                    foreach( UITweener tween  in PulseTweeners )
                    {
                        tween.ResetToBeginning();
                        tween.PlayForward();
                    }
                }
            }


            // handle android back button
            HandleBackButton();
        }
        
        
        #endregion


        #region Events


        public void OnBackgroundPressed()
        {
            // the first tap after offers are displayed will just hide the offers scrim.
            if( mIsOffersScrimHidden || !ZalrizoOffersManager.Instance().AreOffersDisplayed )
            {
                // Hides only when the controller accepts the start; a false return leaves the
                // screen up and plays no sound.
                if( mStartScreenController.OnStartPressed() )
                {
                    Hide();

                    // play ui button sfx
                    SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );
                }
            }
        }


        public void OnOffersReleased( string message )
        {
            mIsOffersScrimHidden = false;
        }
        
        
        public void OnOffersClosed( string message )
        {
            mIsOffersScrimHidden = true;
        }
        
        
        #endregion


        #region Private Methods
        
                
        private void HandleBackButton()
        {
            // android back button handling
            if( Input.GetKeyDown( KeyCode.Escape ) )
            {
                Application.Quit();
            }
        }
        
        
        #endregion
    }
    
}
