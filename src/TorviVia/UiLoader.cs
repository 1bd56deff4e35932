/*
 * Starts the game either by finishing a self-reboot or by setting up the persistent UI. When the
 * DelayedReboot pref is set, it destroys the old UI Root, tells login to skip tap-to-start and
 * loads login. Otherwise it keeps the six UI objects alive across scene loads, localizes store
 * strings and loads NextScene.
 */
using UnityEngine;

namespace TorviVia
{
    public class UiLoader : MonoBehaviour
    {
        public string NextScene = null;

        public GameObject UiRoot = null;
        public GameObject UiContentManager = null;
        public GameObject UiEventProxy = null;
        public GameObject UiInputProxy = null;
        public GameObject UiNavigator = null;
        public GameObject UiSpriteManager = null;

        void Start()
        {
            // Check if player got here by doing a self reboot
            int delayed_reboot = PlayerPrefs.GetInt("DelayedReboot");
            // The flag is cleared before acting on it, so the reboot path runs only once per
            // reboot request.
            PlayerPrefs.SetInt("DelayedReboot", 0);
            if (delayed_reboot != 0)
            {
                // Destroy old UI
                GameObject old_root = GameObject.Find("UI Root");
                if (old_root != null)
                {
                    old_root.SetActive(false);
                    GameObject.Destroy(old_root);
                }

                // Flag the login scene to skip "tap to start" then do a normal loadup
                PlayerPrefs.SetInt("DisableTapToStart", 1);
                Application.LoadLevel("login");
            }
            else
            {
                DontDestroyOnLoad(UiEventProxy);
                DontDestroyOnLoad(UiInputProxy);
                DontDestroyOnLoad(UiRoot);
                DontDestroyOnLoad(UiContentManager);
                DontDestroyOnLoad(UiNavigator);
                DontDestroyOnLoad(UiSpriteManager);

                //localize store text
                StoreDefinitionsModel.Instance().LocalizeStrings();

                Application.LoadLevel(NextScene);
            }
        }
    }
}
