/*
 * A lazily created singleton around the static calls of the Offers class. Two flags track whether
 * a session is open and whether the offers UI is active, so each Offers call is made only on a
 * change of state. ShowOffers opens a session itself when needed, and HideOffers does nothing
 * unless both flags are set. CloseSession hides the UI before closing the session. The flags only
 * reflect calls made through this class.
 */
using UnityEngine;

namespace TorviVia
{
    class ZalrizoOffersManager
    {
        private static ZalrizoOffersManager mInstance = null;

        public static ZalrizoOffersManager Instance()
        {
            if (mInstance == null)
            {
                mInstance = new ZalrizoOffersManager();
            }
            return mInstance;
        }

        private bool mIsSessionInitialized = false;
        private bool mAreOffersDisplayed = false;

        public void InitializeSession()
        {
            if (!mIsSessionInitialized)
            {
                // orientation param examples:
                //  landscape - landscape (both left and right)
                //  portrait - portrait (both normal and upside-down)
                //  universal - combination of landscape and portrait, i.e. no forced orientation

                Offers.initialiseOffersSession(
                          "universal",
                          Offers.OffersInterfaceOrientationMask.OFFERS_LANDSCAPE_LEFT_ORIENTATION_MASK |
                          Offers.OffersInterfaceOrientationMask.OFFERS_LANDSCAPE_RIGHT_ORIENTATION_MASK,
                          Offers.OffersAndroidStoreType.OFFERS_STORE_GOOGLE);

                // Frame interval and update method are set once here, right after the session
                // opens, and not again on ShowOffers.
                Offers.setOffersFrameInterval(Offers.OffersUIFrameInterval.OFFERS_FRAME_INTERVAL_30_PER_SECOND);

                // This is more effort to implement, but results in a nicer effect.
                Offers.setOffersUpdateMethod(Offers.OffersUIUpdateMethod.OFFERS_UPDATE_VSYNC);

                // The flag is set only after all three calls return, so an exception above leaves
                // the session marked closed and the next call tries again.
                mIsSessionInitialized = true;
            }
        }

        public void ShowOffers()
        {
            if (!mAreOffersDisplayed)
            {
                if (!mIsSessionInitialized)
                {
                    InitializeSession();
                }

                // The UI opens from the top-right corner each time it is shown.
                Offers.activateOffersUI(Offers.OffersCornerToDisplayFrom.OFFERS_CORNER_TOP_RIGHT);
                mAreOffersDisplayed = true;
            }
        }

        public void HideOffers()
        {
            if (mIsSessionInitialized && mAreOffersDisplayed)
            {
                Offers.deactivateOffersUI();
                mAreOffersDisplayed = false;
            }
        }

        public void CloseSession()
        {
            if (mIsSessionInitialized)
            {
                if (mAreOffersDisplayed)
                {
                    // HideOffers clears mAreOffersDisplayed first, so a later ShowOffers reopens
                    // both the session and the UI.
                    HideOffers();
                }

                Offers.closeOffersSession();
                // Resetting the flag lets a later InitializeSession or ShowOffers open a fresh
                // session.
                mIsSessionInitialized = false;
            }
        }

        public bool IsSessionInitialized
        {
            get
            {
                return mIsSessionInitialized;
            }
        }

        public bool AreOffersDisplayed
        {
            get
            {
                return mAreOffersDisplayed;
            }
        }
    }
}
