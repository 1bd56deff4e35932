using UnityEngine;
using TorviVia;

/// <summary>
/// Controls the floating full capacity storage on a building, if present.
/// </summary>
public class BuildingFloatingIconController : MonoBehaviour
{
	public BuildingBase Building;
    private ResourceManager mResourceManager;
    private UiFloatingIconManager mFloatingIconManager;
    private UiFloatingSpeechBubble mFloatingIcon;
    private bool mHasRegisteredIcon;
    private bool mIsFull;
	
    /// <summary>
    /// Initializes the controller
    /// </summary>
	public void Start()
	{
        //Find the manager
        mFloatingIconManager = GameObject.Find("FloatingIconManager").GetComponent<UiFloatingIconManager>();

        //Following what we do in HudFloatingIconController, an alternative appropach that 
        //keeps the references more centralized might be for UiFloatingIconManager to do the ResourceManager
        //subscription and expose the IsFull results directly.  Seems like more work to set that up than this
        //tho.
        mResourceManager = World.Instance.ResourceManager;
        // Subscribing here means OnDestroy must unsubscribe, or the manager keeps calling into a
        // destroyed component.
        mResourceManager.ResourceUpdated += this.ResourceUpdated;

        // The full flag is computed once now because the event only fires on later changes.
        UpdateIsFull();
	}
	
    /// <summary>
    /// Points the FloatingIconManager framework to release the floating icon state
    /// </summary>
	public void OnDestroy()
	{
        //Resource manager could be null under Realm.CYA circumstances
        if (mResourceManager != null)
        {
            mResourceManager.ResourceUpdated -= this.ResourceUpdated;
        }
        // Registering only happens in Update, so a non-null icon means this building holds a slot
        // that has to be released.
        if(mFloatingIcon != null)
        {
            mFloatingIconManager.UnregisterForIcon(Building);
            mFloatingIcon = null;
        }
        mFloatingIconManager = null;
	}
	
    /// <summary>
    /// Triggers registration or deregistration for the FloatingIconManager framework
    /// </summary>
	public void Update()
	{
        if (Building.IsOfType(EntityType.Storage))
        {
            if (mIsFull && (Building.EntityState.ConstructionState == ConstructionState.State_Complete))
            {
                // While the player has this building selected, the icon is hidden but the slot is
                // kept, so deselecting shows it again without registering anew.
                if (Building.SelectBuilding != null && Building.SelectBuilding.CurrentSelection == Building)
                {
                    if (mFloatingIcon != null)
                    {
                        mFloatingIcon.Hide();
                    }
                }
                else if (mFloatingIcon == null)
                {
                    //Register for the set
                    mFloatingIcon = mFloatingIconManager.RegisterForIcon(Building, UiFloatingIconId.FULL_CAPACITY).GetComponent<UiFloatingSpeechBubble>();
                    if (mFloatingIcon == null)
                    {
                        Debug.LogError("Invalid Floating icon setup on " + Building.EntityDefinition.Name);
                    }
                }
                else
                {
                    // The icon was registered earlier and may have been hidden by a selection, so
                    // it is shown again here.
                    mFloatingIcon.Show();
                }
            }
            else if (mFloatingIcon != null)
            {
                //Relinqush the slot
                mFloatingIconManager.UnregisterForIcon(Building);
                mFloatingIcon = null;
            }
        }
	}

    private void ResourceUpdated(ResourceType type, int newValue, int capacity)
    {
        // The type and values are ignored, and fullness is read again for this building's primary
        // resource on every update.
        UpdateIsFull();
    }

    private void UpdateIsFull()
    {
        ResourceType primaryResource = Building.EntityDefinition.ResourceCapacity.PrimaryResource;
        // The stored total is treated as full at or above capacity, so a capacity of 0 always
        // counts as full.
        mIsFull =  (mResourceManager.GetStoredResources(false).GetResource(primaryResource).Amount >=
                    mResourceManager.GetStoredResources(false).GetResource(primaryResource).Capacity);
    }
}
