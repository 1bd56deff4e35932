/*
 * Shows the loader's progress as a localized percentage while the spinner object is active, and
 * hides the label otherwise. Update rewrites the text only when progress changes, caching the
 * value it last showed in previousProgress. Once loading completes, it shows exactly 100.
 */
using UnityEngine;

namespace TorviVia
{
    public class UiLoadingProgressLabel : MonoBehaviour
    {
        public AsyncLoader Loader = null;
        public GameObject LavaLampLoader;
        public UILabel Label = null;

        private bool mIsEnabled = true;
        /// <summary>
        /// Starts at float.MinValue so the first positive progress always differs and gets
        /// displayed.
        /// </summary>
        private float previousProgress = float.MinValue;
        
        public void Update()
        {
            //execute only if the progress bar and LavaLampLoader are active;
            if (mIsEnabled && LavaLampLoader.activeSelf && Loader.TotalProgress > 0.0f)
            {
                //check if loading is complete and has not been displayed as 100%
                if (Loader.IsComplete())
                {
                    // 1.0 marks the 100% label as already shown, so it is not rewritten every
                    // frame.
                    if (previousProgress != 1.0F)
                    {
                        Label.text = LocalizationUtil.LocPrint("TXT_PERCENTAGE_VALUE", "100");
                        previousProgress = 1.0F;
                    }
                }
                else if (Loader.TotalProgress != previousProgress)
                {
                    // Progress is a fraction, scaled to a percent; for example, 0.42 is displayed
                    // as 42.
                    Label.text = LocalizationUtil.LocPrint("TXT_PERCENTAGE_VALUE",
                        LocalizationUtil.LocalizeNumber(Loader.TotalProgress*100));
                    previousProgress = Loader.TotalProgress;
                }
                
                //make sure label is enabled
                if (Label.gameObject.activeSelf != true)
                {
                    Label.gameObject.SetActive(true);
                }
            }
            else //disable label if progress bar is not enabled
            {
                // Only toggles the label when its active state actually differs.
                if (Label.gameObject.activeSelf != false)
                {
                    Label.gameObject.SetActive(false);
                }
            }
        }

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set { mIsEnabled = value; }
        }

        public float DisplayedProgressValue
        {
            get
            {
                // Returns 1 after completion has been shown, and float.MinValue before any
                // progress.
                return previousProgress;
            }
        }

    }
}
