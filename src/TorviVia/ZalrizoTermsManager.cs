/*
 * A lazily created singleton that opens and closes one Terms session. A flag makes repeated
 * InitializeSession or CloseSession calls reach the Terms class only once per open-close cycle.
 */
using UnityEngine;

namespace TorviVia
{
    class ZalrizoTermsManager
    {
        private static ZalrizoTermsManager mInstance = null;

        public static ZalrizoTermsManager Instance()
        {
            if (mInstance == null)
            {
                mInstance = new ZalrizoTermsManager();
            }
            return mInstance;
        }

        private bool mIsSessionInitialized = false;

        public void InitializeSession()
        {
            if (!mIsSessionInitialized)
            {
                Terms.initialiseTermsSession(false, false, Terms.ComplianceLevel.COPPA_COMPLIANCE);
                mIsSessionInitialized = true;
            }
        }

        public void CloseSession()
        {
            if (mIsSessionInitialized)
            {
                Terms.closeTermsSession();
                // Clearing the flag lets InitializeSession open a new session afterwards.
                mIsSessionInitialized = false;
            }
        }
    }
}
