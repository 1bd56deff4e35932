/*
 * Watches the tombstone and cow skeleton sprites held by Vfx. Every fifteenth frame, Update starts
 * a SpriteFader fade on each idle tombstone whose base lies in a building's bounds; while the
 * component is activated, a click within three units of any tombstone or skeleton fades them all.
 * UiEventProxy's input events, hooked in Start and dropped in OnDestroy, gate click handling,
 * while the click subscription follows activation.
 */
using UnityEngine;
using System.Collections.Generic;
using TorviVia;

/// <summary>
/// Checks for Tombstone geometry tap events.
/// </summary>
public class TombstoneClearer : ActivatedBehavior
{
    static readonly Vector3 CENTER_OFFSET = new Vector3( 3, 1, 0 );
    static readonly Vector3 BASE_OFFSET = new Vector3( 3, 0.5f );
	public VFX Vfx;
	private UiInputProxy mUiInputProxy;
	private UiEventProxy mUiEventProxy;
	
	/// <summary>
	/// Compared with squared distances, so 9 is a radius of 3 world units with no square root.
	/// </summary>
	private static readonly float TAP_DISTANCE_SQR = 9;
	private static readonly int FRAME_UPDATE_INTERVAL = 15;
	private int mFrameCounter;
	
	private bool mInputEnabled = true;
	
	
	// Use this for initialization
	protected override void Start()
	{
		base.Start();
		this.mUiEventProxy = GameObject.Find( "UIEventProxy" ).GetComponent<UiEventProxy>();
		if ( this.mUiEventProxy != null )
		{
			this.mUiEventProxy.InputDisabled += OnUiInputDisabled;
			this.mUiEventProxy.InputEnabled += OnUiInputEnabled;
		}
	}
	
	
	private void OnDestroy()
	{
		if ( this.mUiEventProxy != null )
		{
			this.mUiEventProxy.InputDisabled -= OnUiInputDisabled;
			this.mUiEventProxy.InputEnabled -= OnUiInputEnabled;
		}
	}
	
	
	protected override void OnActivated()
	{
		this.mUiInputProxy = GameObject.Find( "UIInputProxy" ).GetComponent<UiInputProxy>();
		if ( this.mUiInputProxy != null )
		{
			this.mUiInputProxy.OnClickEvent += OnClick;
		}
	}
	
	
	protected override void OnDeactivated()
	{
		if ( this.mUiInputProxy != null )
		{
			this.mUiInputProxy.OnClickEvent -= OnClick;
		}
	}
	
	
	/// <summary>
	/// mFrameCounter is post-incremented, so the overlap check runs on the first update and then
	/// every FRAME_UPDATE_INTERVAL frames.
	/// </summary>
	public void Update()
	{
		// only fade out the tombstones if they overlap a building
		// check only once every FRAME_UPDATE_INTERVAL frames
        // #Optimization
		if ( this.mFrameCounter++ % FRAME_UPDATE_INTERVAL == 0 )
		{
			List<GameObject> tombStones = this.Vfx.GetTombstones();
			if ( tombStones.Count > 0 )
			{
				List<BuildingBase> buildings = World.Instance.BuildingList.FilterBuildings( EntityType.Building,
					EntityType.Wall | EntityType.MainRoad | EntityType.SecondaryRoad );
                foreach ( GameObject g in tombStones )
				{
					SpriteFader fader = g.GetComponent<SpriteFader>();
					// Each tombstone must carry a SpriteFader; tombstones that are already fading
					// are skipped.
					if ( !fader.IsAnimating )
					{
                        // BASE_OFFSET moves from the sprite's position to the point tested, which
                        // is then converted to grid coordinates.
                        Vector2 position = World.Instance.WorldToGridPosition( g.transform.localPosition + BASE_OFFSET );
						foreach ( BuildingBase b in buildings )
						{
							if ( b.EntityState.IsWithinBounds( position,
								b.EntityDefinition.Width, b.EntityDefinition.Height, 0.0f ) )
							{// blocking a building
								// The loop goes on after a match; a repeated FadeOut only sets the
								// same flag again.
								fader.FadeOut();
							}
						}//	END for all buildings
					}//	END not animating
				}//	END for all tombstones
			}
		}
	}
	
	public void OnClick()
	{//	This is fired over and over again if you keep your finger down!
		if ( !this.mInputEnabled )
		{
			return;
		}

        // The tap's world point is shifted by CENTER_OFFSET and its z is zeroed before the
        // distance tests.
        Vector3 mBufferedWorldPosition = Camera.main.ScreenToWorldPoint( Input.mousePosition ) - CENTER_OFFSET;
		mBufferedWorldPosition.z = 0;

		bool clearTombstones = false;
		List<GameObject> tombStones = this.Vfx.GetTombstones();
		foreach ( GameObject tombstone in tombStones )
		{
			Vector3 diff = ( mBufferedWorldPosition -  tombstone.transform.localPosition );
			if ( diff.sqrMagnitude <= TAP_DISTANCE_SQR )
			{
				clearTombstones = true;
				break;
			}
		}
		// Skeletons are checked only when no tombstone was hit; any single hit clears both lists.
		if ( !clearTombstones ) {
			List<GameObject> cowSkeletons = this.Vfx.GetCowSkeletons();
			foreach ( GameObject skeleton in cowSkeletons )
			{
				Vector3 diff = ( mBufferedWorldPosition -  skeleton.transform.localPosition );
				if ( diff.sqrMagnitude <= TAP_DISTANCE_SQR )
				{
					clearTombstones = true;
					break;
				}
			}
		}

		if ( clearTombstones )
		{
			this.ClearClearableVFX();
		}
	}
	
	
	public void ClearClearableVFX()
	{
		List<GameObject> tombStones = this.Vfx.GetTombstones();
		
		// Update() will take care of these, just initiate the fade
		foreach ( GameObject g in tombStones )
		{
			// Each fader deactivates its object once alpha reaches zero.
			g.GetComponent<SpriteFader>().FadeOut();
		}
		
		List< GameObject > cowSkeletons = this.Vfx.GetCowSkeletons();
		
		// Update() will take care of these, just initiate the fade
		foreach ( GameObject g in cowSkeletons )
		{
			g.GetComponent<SpriteFader>().FadeOut();
		}
	}
	
	
	private void OnUiInputDisabled()
	{
		this.mInputEnabled = false;
	}
	
	
	private void OnUiInputEnabled()
	{
		this.mInputEnabled = true;
	}
}
