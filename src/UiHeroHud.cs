/*
 * Floats tappable buttons over the local hero and the local raid hero, and sends hero and mission
 * presses to the navigator. Start caches the World, the navigator and the UI event proxy, which
 * are found by object name, and subscribes to the proxy's input enable and disable events. Those
 * events toggle mInputEnabled, which gates the hero button handlers. On each frame, Update
 * projects a point above each hero through the main camera's viewport into the UI camera and
 * scales the buttons down as the main camera zooms out. SuppressWorldHeroButton lets other code
 * swallow the next world-button press.
 */
using UnityEngine;

using TorviVia;

public class UiHeroHud : MonoBehaviour {

	private const float CAMERA_SCALE_FACTOR = .012f; 
	private UiNavigator mNavigator;
	
	public GameObject HeroButton;
	
	// buttons for the hero, floating above hero in the world
	public UIButton WorldHeroButton;
	public UIButton WorldRaidHeroButton;
	
	private bool mSuppressWorldHeroButton;
	
	private World mWorld;

    private UiEventProxy mUiEventProxy;
    /// <summary>
    /// This flag starts true and changes only through the proxy events; the mission button ignores
    /// it.
    /// </summary>
    private bool mInputEnabled = true;

    // Use this for initialization
    void Start()
    {
	
        HeroButton.gameObject.SetActive(false);
		
        mWorld = World.Instance;
        mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();

        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();

        if (mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled += OnUiInputDisabled; 
            mUiEventProxy.InputEnabled += OnUiInputEnabled;
        }
    }

    void OnUiInputDisabled()
    {
        mInputEnabled = false;
    }

    void OnUiInputEnabled()
    {
        mInputEnabled = true;
    }

    public void OnHeroButtonPressed()
    {
        if (mInputEnabled)
        {
			mNavigator.ShowHeroInfoScreen(World.GetInstance().LocalHero);
		}
    }

	public void OnWorldHeroButtonPressed()
    {
        if (mInputEnabled)
        {
			// The context menu opens only while the script variable UI_DisableContextMenu equals
			// 0.
			if ( mWorld.ScriptManager.GetScriptVariable("UI_DisableContextMenu") == 0 )
			{
				if ( false == SuppressWorldHeroButton )
				{
					mNavigator.ShowSelectionContextMenu(World.GetInstance().LocalHero);
					SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );
				}
				
				// The suppression flag is cleared by one press whether or not the menu opened, so
				// setting it swallows only the next press.
				SuppressWorldHeroButton = false;
			}
		}
    }
	
	public void OnWorldRaidHeroButtonPressed()
    {
        if (mInputEnabled)
        {
			if ( false == SuppressWorldHeroButton )
			{
				mNavigator.ShowSelectionContextMenu(World.GetInstance().LocalRaidHero);
				SundownAudioManager.Instance.PlaySfx( SundownAudioManager.SoundEffect.UIButtonClick );
			}
			
			SuppressWorldHeroButton = false;
		}
    }

    public void OnMissionButtonPressed()
    {       
		// Nothing is shown while any screen or popup is already open.
		if (!mNavigator.AreScreensOrPopupsOpen())
        {
            mNavigator.ShowPlayNowScreen();
        }
            
    }

    public void SetActive(bool active)
    {
        this.gameObject.SetActive(active);
    }
	
	public bool SuppressWorldHeroButton
	{
		get
		{
			return mSuppressWorldHeroButton;
		}
		set
		{
			mSuppressWorldHeroButton = value;
		}
	}
	
	public void Update()
	{
		World world = World.GetInstance();
		
		if ( world.LocalHero )
		{
			Vector3 worldPos = world.LocalHero.gameObject.transform.position;
			// Lifting the point 4 units places the button above the hero rather than on its
			// origin.
			worldPos.y += 4;
			Vector3 viewportCoords = Camera.main.WorldToViewportPoint( worldPos );
			// ViewportToWorldPoint reads z as the distance from the UI camera, so zeroing it
			// discards the hero's depth from the main camera.
			viewportCoords.z = 0.0f;
			
			if ( UICamera.currentCamera != null )
			{
				WorldHeroButton.transform.position = UICamera.currentCamera.ViewportToWorldPoint( viewportCoords );
				// With an orthographic size of 10, the scale is 1 - 10 * 0.012 = 0.88; it reaches
				// zero at a size of about 83.3.
				WorldHeroButton.transform.localScale = new Vector3 ( 1.0f -(Camera.main.orthographicSize * CAMERA_SCALE_FACTOR), 1.0f -(Camera.main.orthographicSize * CAMERA_SCALE_FACTOR),1.0f);
			}
			
			// Only the UIButton component is toggled here, whereas the raid button below toggles
			// its whole GameObject.
			WorldHeroButton.enabled = true;
		}
		else
		{
			WorldHeroButton.enabled = false;
		}
		
		if (world.LocalRaidHero)
		{
			Vector3 worldPos = world.LocalRaidHero.gameObject.transform.position;
			worldPos.y += 4;
			Vector3 viewportCoords = Camera.main.WorldToViewportPoint( worldPos );
			viewportCoords.z = 0.0f;
			
			if (UICamera.currentCamera != null)
			{
				WorldRaidHeroButton.transform.position = UICamera.currentCamera.ViewportToWorldPoint(viewportCoords);
				WorldRaidHeroButton.transform.localScale = new Vector3 ( 1.0f -(Camera.main.orthographicSize * CAMERA_SCALE_FACTOR), 1.0f -(Camera.main.orthographicSize * CAMERA_SCALE_FACTOR),1.0f);
			}
			
			// The activeSelf checks limit SetActive calls to actual state changes.
			if (!WorldRaidHeroButton.gameObject.activeSelf)
			{
				WorldRaidHeroButton.gameObject.SetActive(true);
			}
		}
		else if (WorldRaidHeroButton.gameObject.activeSelf)
		{
			WorldRaidHeroButton.gameObject.SetActive(false);
		}	
	}
}
