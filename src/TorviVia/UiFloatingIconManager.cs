/*
 * Keeps one UI object per building ID above that building, shown either as a sprite icon or as a
 * speech bubble with localized text. Start must run first: it fills two pools from the
 * scene-assigned instances. RegisterForIcon takes an instance from the matching pool, or
 * instantiates the prefab when that pool is empty. It then records the instance under the
 * building's ID and subscribes it to the building's BuildingMoved event. UnregisterForIcon
 * reverses each of those steps, and ChangeRegisteredIcon either swaps a sprite in place or
 * re-registers. The shared enable flag decides whether new and existing instances are visible.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorviVia
{
    /// <summary>
    /// Responsible for managing floating icons which appear above buildings.
    /// </summary>
    /// 
    public class UiFloatingIconManager : MonoBehaviour
    {
        /// <summary>
        /// Sprite asset names returned by GetAssetNameForIcon and handed to UiFloatingIcon.SetIcon;
        /// they are static but not readonly, so they can be reassigned.
        /// </summary>
        private static string ASSET_COLLECT_AMMO = "ui_collect_ammo";
        private static string ASSET_COLLECT_AMMO_FULL = "ui_collect_ammo_full";
        private static string ASSET_COLLECT_STEEL = "ui_collect_steel";
        private static string ASSET_COLLECT_STEEL_FULL = "ui_collect_steel_full";
        private static string ASSET_COLLECT_PC = "ui_collect_fuel";
        private static string ASSET_COLLECT_HAPPINESS = "ui_collect_happyface";

        /// <summary>
        /// Both pools are created in Start and stay null until then, so registering a speech bubble
        /// or an icon before Start throws a NullReferenceException. They hold inactive instances
        /// that are waiting to be reused.
        /// </summary>
        private Queue<GameObject> mAvailableIconInstancePool = null;
        private Queue<GameObject> mAvailableSpeechBubbleInstancePool = null;
        /// <summary>
        /// Maps a building ID to its single assigned instance. The pool an instance returns to is
        /// not stored here; UnregisterForIcon works it out from the instance's components.
        /// </summary>
        private Dictionary<long, GameObject> mAssignedInstanceMap = new Dictionary<long, GameObject>();
        /// <summary>
        /// Global visibility flag: instances registered while it is false are fully set up but left
        /// hidden until EnableAllIcons runs.
        /// </summary>
        private bool mIconsEnabled = true;

        public GameObject FloatingIconPrefab = null;
        /// <summary>
        /// Scene-placed instances used to seed the pools; Start reads both arrays' Length, so
        /// neither may be null.
        /// </summary>
        public GameObject[] InitialInstancePool = null;
        public GameObject SpeechBubblePrefab = null;
        public GameObject[] InitialSpeechBubbleInstancePool = null;

        /// <summary>
        /// One pixel in the sprite atlas in Unity units.
        /// </summary>
        public static float PIXELS_TO_UNITS = 0.01040625f;

        public void Start()
        {
            mAvailableIconInstancePool = new Queue<GameObject>();

            int len = InitialInstancePool.Length;
            for (int i = 0; i < len; i++)
            {
                GameObject floatingIcon = InitialInstancePool[i];
                // Pooled instances are deactivated so they stay hidden until they are assigned to
                // a building.
                floatingIcon.SetActive(false);
                mAvailableIconInstancePool.Enqueue(floatingIcon);
            }

            mAvailableSpeechBubbleInstancePool = new Queue<GameObject>();

            len = InitialSpeechBubbleInstancePool.Length;
            for (int i = 0; i < len; i++)
            {
                GameObject floatingIcon = InitialSpeechBubbleInstancePool[i];
                floatingIcon.SetActive(false);
                mAvailableSpeechBubbleInstancePool.Enqueue(floatingIcon);
            }
        }

        /// <summary>
        /// Registers a building for floating icon functionality.
        /// </summary>
        /// <param name="building">Building.</param>
        public GameObject RegisterForIcon(BuildingBase building, UiFloatingIconId iconId)
        {
            // While the manager's own GameObject is inactive, nothing is registered and null is
            // returned, so callers must handle a null result.
            if (gameObject.activeSelf)
            {
                // A second registration for the same building is turned into a change, so one ID
                // never holds two instances and no instance is orphaned outside both the map and
                // the pools.
                if (mAssignedInstanceMap.ContainsKey(building.ID))
                {
                    return ChangeRegisteredIcon(building, iconId);
                }

                bool isSpeechBubble = IsSpeechBubble(iconId);

                GameObject uiInstance;

                if (isSpeechBubble)
                {
                    if (mAvailableSpeechBubbleInstancePool.Count > 0)
                    {
                        uiInstance = mAvailableSpeechBubbleInstancePool.Dequeue();
                    }
                    else
                    {
                        // The pool is empty, so a new instance is made and parented under the
                        // manager. It never goes into the pool here, but UnregisterForIcon
                        // enqueues it later, so the pool grows to the peak number of concurrent
                        // icons.
                        uiInstance = (GameObject)Instantiate(SpeechBubblePrefab, Vector3.zero, Quaternion.identity);
                        uiInstance.transform.parent = gameObject.transform;
                        // Assigning transform.parent keeps the world transform by altering the
                        // local values, so localScale is reset to match the pooled children.
                        uiInstance.transform.localScale = Vector3.one;
                    }
                }
                else
                {
                    if (mAvailableIconInstancePool.Count > 0)
                    {
                        uiInstance = mAvailableIconInstancePool.Dequeue();
                    }
                    else
                    {
                        uiInstance = (GameObject)Instantiate(FloatingIconPrefab, Vector3.zero, Quaternion.identity);
                        uiInstance.transform.parent = gameObject.transform;
                        uiInstance.transform.localScale = Vector3.one;
                    }
                }

                mAssignedInstanceMap[building.ID] = uiInstance;

                // Only x and y are copied from the building; z is forced to 0.
                uiInstance.transform.position = new Vector3(building.transform.position.x, building.transform.position.y, 0);

                if (isSpeechBubble)
                {
                    UiFloatingSpeechBubble bubble = uiInstance.GetComponent<UiFloatingSpeechBubble>();

                    // set bubble text
                    string floatingIconText = string.Empty;

                    // Maps each speech-bubble ID to a localization key. These cases match the IDs
                    // in IsSpeechBubble, so a bubble always gets text; any other ID leaves the key
                    // empty.
                    switch (iconId)
                    {
                        case UiFloatingIconId.FULL_CAPACITY:
                            floatingIconText = "TXT_FULL";
                            break;
                        case UiFloatingIconId.STOPPED_CONSTRUCTION:
                            floatingIconText = "TXT_STOPPED";
                            break;
                        case UiFloatingIconId.RAISE:
                            floatingIconText = "TXT_BTN_TRAIN";
                            break;
                        case UiFloatingIconId.EVOLVE:
                            floatingIconText = "TXT_BTN_RESEARCH";
                            break;
                        case UiFloatingIconId.VACANT:
                            floatingIconText = "TXT_VACANT";
                            break;
                        default:
                            break;
                    }

                    // The enable flag is passed into Initialize, and Show is only called while
                    // icons are enabled; otherwise EnableAllIcons later sets the bubble's Enabled
                    // property.
                    bubble.Initialize(building, Localization.Get(floatingIconText), 0, 0, mIconsEnabled);
                    // This subscription must be undone by UnregisterForIcon. Otherwise repeated
                    // registrations would stack handlers on the building and keep pooled bubbles
                    // tracking it.
                    building.BuildingMoved += bubble.UpdatePosition;

                    if (mIconsEnabled)
                    {
                        bubble.Show();
                    }
                }
                else
                {
                    UiFloatingIcon floatingIcon = uiInstance.GetComponent<UiFloatingIcon>();

                    building.BuildingMoved += floatingIcon.OnPositionUpdate;
                    // The vertical offset comes from the building's definition, so different
                    // building types place the icon at their own height.
                    floatingIcon.SetHeightOffset(building.EntityDefinition.FloatTextHeight);
                    floatingIcon.SetIcon(GetAssetNameForIcon(iconId));
                    // When icons are disabled, the icon stays inactive; EnableAllIcons activates
                    // it later through the map.
                    if (mIconsEnabled)
                    {
                        uiInstance.SetActive(true);
                    }
                }

                return uiInstance;
            }

            return null;    // not active
        }

        /// <summary>
        /// Unregisters a building for floating icon functionality.
        /// </summary>
        /// <param name="building">Building.</param>
        public void UnregisterForIcon(BuildingBase building)
        {
            // This is gated on the manager being active just like registration, so while it is
            // inactive the map entry and the event subscription both remain.
            if (gameObject.activeSelf)
            {
                if (mAssignedInstanceMap.ContainsKey(building.ID))
                {
                    GameObject uiInstance = mAssignedInstanceMap[building.ID];

                    uiInstance.SetActive(false);

                    // The pool is picked by component. An instance with UiFloatingIcon goes to the
                    // icon pool, one with UiFloatingSpeechBubble goes to the bubble pool, and one
                    // with neither is only dropped from the map.
                    UiFloatingIcon floatingIcon = uiInstance.GetComponent<UiFloatingIcon>();
                    if (floatingIcon != null)
                    {
                        building.BuildingMoved -= floatingIcon.OnPositionUpdate;
                        mAvailableIconInstancePool.Enqueue(uiInstance);
                    }
                    else
                    {
                        UiFloatingSpeechBubble bubble = uiInstance.GetComponent<UiFloatingSpeechBubble>();
                        if (bubble != null)
                        {
                            building.BuildingMoved -= bubble.UpdatePosition;
                            mAvailableSpeechBubbleInstancePool.Enqueue(uiInstance);
                        }
                    }

                    mAssignedInstanceMap.Remove(building.ID);
                }
            }
        }

        /// <summary>
        /// Changes the icon associated to a building.
        /// </summary>
        /// <returns>The registered icon.</returns>
        /// <param name="building">Building.</param>
        public GameObject ChangeRegisteredIcon(BuildingBase building, UiFloatingIconId iconId)
        {
            if (mAssignedInstanceMap.ContainsKey(building.ID))
            {
                // If either the current or the new display is a bubble, the instance type may
                // differ or the bubble text must be rebuilt, so it is fully re-registered and may
                // return a different object. Example: a COLLECT_AMMO icon changed to VACANT pushes
                // the icon back to its pool and dequeues a bubble.
                if (mAssignedInstanceMap[building.ID].GetComponent<UiFloatingSpeechBubble>() != null || IsSpeechBubble(iconId))
                {
                    UnregisterForIcon(building);
                    return RegisterForIcon(building, iconId);
                }
                else
                {
                    // Icon-to-icon change: the same instance and its BuildingMoved subscription
                    // are kept, and only the sprite is swapped.
                    mAssignedInstanceMap[building.ID].GetComponent<UiFloatingIcon>().SetIcon(GetAssetNameForIcon(iconId));
                    return mAssignedInstanceMap[building.ID];
                }
            }

            // An unregistered building yields null instead of being registered.
            return null;
        }

        /// <summary>
        /// Determines if the specified building has a registered icon.
        /// </summary>
        /// <returns><c>true</c> if this instance has registered icon the specified building; otherwise, <c>false</c>.</returns>
        /// <param name="building">Building.</param>
        public bool HasRegisteredIcon(BuildingBase building)
        {
            return mAssignedInstanceMap.ContainsKey(building.ID);
        }

        /// <summary>
        /// Enables all floating icon functionlity.
        /// </summary>
        public void EnableAllIcons()
        {
            // Instances are only touched when the flag actually changes. Bubbles are toggled
            // through their Enabled property while plain icons are toggled with SetActive,
            // matching how each kind was first shown.
            if (!mIconsEnabled)
            {
                foreach (GameObject uiGameObject in mAssignedInstanceMap.Values)
                {
                    if (uiGameObject.GetComponent<UiFloatingSpeechBubble>() != null)
                    {
                        uiGameObject.GetComponent<UiFloatingSpeechBubble>().Enabled = true;
                    }
                    else
                    {
                        uiGameObject.SetActive(true);
                    }
                }
            }

            mIconsEnabled = true;
        }

        /// <summary>
        /// Disables all floating icon functionlity.
        /// </summary>
        public void DisableAllIcons()
        {
            // Mirrors EnableAllIcons: only a real state change toggles the assigned instances,
            // with the flag set afterwards either way.
            if (mIconsEnabled)
            {
                foreach (GameObject uiGameObject in mAssignedInstanceMap.Values)
                {
                    if (uiGameObject != null)
                    {
                        if (uiGameObject.GetComponent<UiFloatingSpeechBubble>() != null)
                        {
                            uiGameObject.GetComponent<UiFloatingSpeechBubble>().Enabled = false;
                        }
                        else
                        {
                            uiGameObject.SetActive(false);
                        }
                    }
                }
            }

            mIconsEnabled = false;
        }

        /// <summary>
        /// Gets the name of the icon asset for icon.
        /// </summary>
        /// <returns>The asset name for icon.</returns>
        private string GetAssetNameForIcon(UiFloatingIconId iconId)
        {
            string assetName;

            // Any ID without its own case, including every speech-bubble ID, falls back to the
            // ammo sprite.
            switch (iconId)
            {
                case UiFloatingIconId.COLLECT_AMMO:
                    assetName = ASSET_COLLECT_AMMO;
                    break;
                case UiFloatingIconId.COLLECT_AMMO_FULL:
                    assetName = ASSET_COLLECT_AMMO_FULL;
                    break;
                case UiFloatingIconId.COLLECT_STEEL:
                    assetName = ASSET_COLLECT_STEEL;
                    break;
                case UiFloatingIconId.COLLECT_STEEL_FULL:
                    assetName = ASSET_COLLECT_STEEL_FULL;
                    break;
                case UiFloatingIconId.COLLECT_PC:
                    assetName = ASSET_COLLECT_PC;
                    break;
                case UiFloatingIconId.COLLECT_HAPPINESS:
                    assetName = ASSET_COLLECT_HAPPINESS;
                    break;
                default:
                    assetName = ASSET_COLLECT_AMMO;
                    break;
            }

            return assetName;
        }

        /// <summary>
        /// This set must stay in step with the text switch in RegisterForIcon; the check decides
        /// both which pool is used and whether a change needs a full re-register.
        /// </summary>
        private bool IsSpeechBubble(UiFloatingIconId iconId)
        {
            return iconId == UiFloatingIconId.FULL_CAPACITY || iconId == UiFloatingIconId.STOPPED_CONSTRUCTION ||
                   iconId == UiFloatingIconId.RAISE || iconId == UiFloatingIconId.EVOLVE ||
                   iconId == UiFloatingIconId.VACANT;
        }
    }
}
