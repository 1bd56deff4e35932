/*
 * Pans this object's transform in x and y from mouse or one-finger touch drags, then lets it coast
 * with decaying momentum after release, clamped to a box derived from the world's grid size and
 * the main camera's orthographic view. A UI press event sets the dragging flag. Update runs the
 * drag step only while that flag is set, and runs the momentum step every enabled frame; both move
 * the camera through the clamped UpdatePosition. UI input-disabled and input-enabled events drive
 * a counted Disable/Enable pair, so nested disables need matching enables. CameraZoom calls
 * UpdateBounds and UpdatePosition after it changes the orthographic size.
 */
using UnityEngine;
using System;
using TorviVia;

public class CameraClickAndDrag : MonoBehaviour
{
    public bool mDebugMouse = false;
    
    // Private
    private GameObject  mDebugHud;      // The ingame HUD, for debugging purposes
    private Vector3     mDragOrigin;
    /// <summary>
    /// Half-extent of the allowed box: each position component is clamped to the range from
    /// -mBounds to mBounds, so the box is symmetric about the origin. UpdateBounds refreshes it.
    /// </summary>
    private Vector3     mBounds;
    /// <summary>
    /// Camera velocity in world units per second, set on each drag frame and worn down by
    /// UpdateMomentum after release.
    /// </summary>
    private Vector2		mDragSpeed = Vector2.zero;
	/// <summary>
	/// Speed and deceleration as they stood on the last drag frame; UpdateMomentum uses them as the
	/// fixed endpoints that ease the deceleration as the camera slows.
	/// </summary>
	private Vector2		mDragStartSpeed = Vector2.zero;
	private float		mDragDeceleration = 0f;
	private float		mDragStartDeceleration = 0f;
	
	/// <summary>
	/// Momentum stops below this squared speed, so anything slower than one world unit per second
	/// is zeroed.
	/// </summary>
	private const float	kMinMouseSpeedSquared = 1.0f;
	/// <summary>
	/// A released drag would stop in this time at constant deceleration, because deceleration is
	/// speed divided by it: 60 units/s gives 240 units/s².
	/// </summary>
	private const float	kMouseSpeedSettleTime = 0.25f;	
	private const float	kDragMinDeceleration = 1f;
	
	private World					mWorld;
	private CameraClickAndDragState mState;

    private int                     mPreviousTouchCount = 0;
	
	/// <summary>
	/// Count of outstanding Disable calls; Enable turns control back on only once this has fallen
	/// to one or zero.
	/// </summary>
	private int						mDisableRequestCounter = 0;
	
	private UiEventProxy mUiEventProxy;
	private UiInputProxy mUiInputProxy;
	
	/// <summary>
	/// Comes from the UI press event rather than from polling input, so a drag starts only when the
	/// UI layer reports a press.
	/// </summary>
	private bool mIsDragging;
    
    private enum CameraClickAndDragState
    {
        State_Disabled,
        State_Enabled
    }
    
    
    public void Enable()
    {
		// Example: two Disable calls leave the counter at 2. The first Enable drops it to 1 and
		// control stays disabled; the second finds 1, enables and resets the counter to 0. An
		// Enable with the counter at 0 also enables.
		if(mDisableRequestCounter <= 1)
		{
			mState = CameraClickAndDragState.State_Enabled;
			mDisableRequestCounter = 0;

	        // Re-anchors the drag origin at the current pointer, so the first drag frame after
	        // enabling measures from here and not from an old point. On touch devices with no
	        // active touch, the old origin is kept.
	        if(SystemInfo.deviceType == DeviceType.Desktop)
	        {
	            mDragOrigin = Camera.main.ScreenToWorldPoint(Input.mousePosition);
	        }
	        else
	        {
	            if(Input.touchCount > 0)
	            {
	                mDragOrigin = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
	            }    
	        }
		}
		else
		{
			mDisableRequestCounter--;
		}
    }
    
    public void Disable()
    {
		mDisableRequestCounter++;
        mState = CameraClickAndDragState.State_Disabled;   
    }
    
    public Vector3 Position
    {
        get
        {
            return transform.localPosition;
        }
        set
        {
            // Bounds are recomputed first, so the clamp matches the current zoom and aspect.
            UpdateBounds();
            Vector3 posMin = Vector3.Min(value, mBounds);
            posMin = Vector3.Max(posMin, -mBounds);
            transform.localPosition = posMin;
        }
    }

    public Vector3 Bounds
    {
        get
        {
            return mBounds;
        }
    }
	
	// Use this for initialization
	void Start () 
    {
        // Enable runs while the counter is still 0, so the component starts enabled.
        mDebugHud = GameObject.Find("DebugHudBL");
        mWorld = World.GetInstance ();
        Enable ();
		
		mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
		
		if(mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled += new UiEventHandler(OnUiInputDisabled);
            mUiEventProxy.InputEnabled += new UiEventHandler(OnUiInputEnabled);
        }
		
		mUiInputProxy = GameObject.Find("UIInputProxy").GetComponent<UiInputProxy>();
		
		if(mUiInputProxy != null)
		{
			mUiInputProxy.OnPressEvent += new UiOnPress(OnPress);
		}
	}
	
	void OnDestroy()
	{
		if(mUiEventProxy != null)
        {
            // Removing a new delegate that wraps the same method on the same instance matches the
            // one added in Start.
            mUiEventProxy.InputDisabled -= new UiEventHandler(OnUiInputDisabled);
            mUiEventProxy.InputEnabled -= new UiEventHandler(OnUiInputEnabled);
        }
		
		if(mUiInputProxy != null)
		{
			mUiInputProxy.OnPressEvent -= new UiOnPress(OnPress);
		}
	}
	
	public void OnPress(bool isDown)
	{
		mIsDragging = isDown;
	}
	
	// Update is called once per frame
	void Update () 
	{	
        switch(mState)
        {
            case CameraClickAndDragState.State_Enabled:
                {
                    UpdateBounds ();
					// The drag step runs only while the UI press is held. Momentum runs on every
					// enabled frame and skips its own work while the left mouse button is down.
					if(mIsDragging)
					{
                    	UpdateClickAndDrag();
					}
					
					UpdateMomentum();
                    break;
                }
                
            case CameraClickAndDragState.State_Disabled:
                {
                    // Do nothing
                    break;
                }
        	}
        	
        // Runs in both states and writes the pointer's world and grid position to the debug HUD.
        if(mDebugMouse)
    	{	   
    	       	
        	// Do some debug output for the world position
        	Vector3 mousePos = Input.mousePosition;           		
        	Vector3 mouseInWorld = Camera.main.ScreenToWorldPoint(mousePos);
        	
        	if(mWorld != null)
        	{
            	Vector2 mouseInGrid = mWorld.WorldToGridPosition(mouseInWorld);
            	
            	string hudText = mouseInWorld.ToString() + Environment.NewLine + mouseInGrid.ToString();        		    	        	
            	mDebugHud.guiText.text = hudText; 		
        	}                           
    	}
	}
    
    private void UpdateClickAndDrag()
    {
        if(SystemInfo.deviceType == DeviceType.Desktop)
        {
            UpdateClickAndDragDesktop();
        }
        else
        {
            UpdateClickAndDragTouch();
        }
    }
    
    private void UpdateClickAndDragDesktop()
    {
		float dt = World.SecondsPerGameFrame;
	    Vector3 mousePos = Input.mousePosition;	    	    	    
	    mousePos.z = 0;	    	    		        
	    
	    // On the press frame only the origin is recorded, so the press itself never moves the
	    // camera.
	    if(Input.GetMouseButtonDown(0))
	    {
	        // Record the origin
	        mDragOrigin = Camera.main.ScreenToWorldPoint(mousePos);        
	    }		    
	    else if(Input.GetMouseButton(0))
	    {
	        float kPanSpeed = 1.0f;	 
	        Vector3 mouseInWorld = Camera.main.ScreenToWorldPoint(mousePos);
	        // Origin minus current pointer is the camera move that keeps the grabbed world point
	        // under the pointer. Example: origin x is 10 and the pointer is now at x 8, so the
	        // move is 2 in x.
	        Vector3 pos = mDragOrigin - mouseInWorld;
	        Vector3 move = new Vector3(pos.x * kPanSpeed, pos.y * kPanSpeed , 0);
	        // Speed is based on the game frame time: with dt of 1/30, a move of 2 gives 60
	        // units/s.
	        mDragSpeed = move / dt;
			mDragStartSpeed = mDragSpeed;
			mDragDeceleration = mDragSpeed.magnitude / kMouseSpeedSettleTime;
			mDragStartDeceleration = mDragDeceleration;
						
			UpdatePosition(move);
			// Shifts the origin by the same move as the camera, so the next frame's difference
			// counts only new pointer motion rather than the whole drag again.
			mDragOrigin = mouseInWorld + move;
	    }
    }
    
    private void UpdateClickAndDragTouch()
    {               	
		float dt = World.SecondsPerGameFrame;
         
        // Only a single finger pans. With any other count nothing moves, and only the touch count
        // is recorded.
        if(Input.touchCount == 1)
        {			
            Vector3 touchPos = Input.GetTouch(0).position;
            
            // One finger touch
            if(mPreviousTouchCount < 2)
            {
                // One finger didn't just get lifted
                switch(Input.GetTouch(0).phase)
                {
                    case TouchPhase.Began:
                    // Stationary also re-anchors, so a finger that pauses starts its next delta
                    // from where it rests.
                    case TouchPhase.Stationary:
                        {
                            // Record the origin
                            mDragOrigin = Camera.main.ScreenToWorldPoint(touchPos);        
                            break;
                        }                    
                    case TouchPhase.Moved:
                        {
                            float kPanSpeed = 1.0f;	 
                            Vector3 touchInWorld = Camera.main.ScreenToWorldPoint(touchPos);
                            Vector3 pos = mDragOrigin - touchInWorld;
                            Vector3 move = new Vector3(pos.x * kPanSpeed, pos.y * kPanSpeed , 0);	            
                            mDragSpeed = move / dt;
							mDragStartSpeed = mDragSpeed;
							mDragDeceleration = mDragSpeed.magnitude / kMouseSpeedSettleTime;
							mDragStartDeceleration = mDragDeceleration;
							
							UpdatePosition(move);
							mDragOrigin = touchInWorld + move;
                            break;	
                        }
                    default:
                        break;
                }
                
                if(mDebugMouse)
	            {	        	
	                // Do some debug output for the world position           
	                Vector3 touchInWorld = Camera.main.ScreenToWorldPoint(touchPos);           		
                   
                    if(mWorld != null)
                    {
                        Vector2 mouseInGrid = mWorld.WorldToGridPosition(touchInWorld);	            
	                    string hudText = touchInWorld.ToString() + Environment.NewLine + mouseInGrid.ToString();        		    	        	
	                    mDebugHud.guiText.text = hudText; 
                    }		                                           
	            }            
            }
            else
            {
                // Just lifted a finger - don't move anything!
                mDragOrigin = Camera.main.ScreenToWorldPoint(touchPos);    
            }
        } 
        
        // Recorded every frame, including frames with zero or two touches, so the lift check above
        // sees the previous frame's count.
        mPreviousTouchCount = Input.touchCount;  
    }
    
    
    private void UpdateMomentum()
    {
		float dt = World.SecondsPerGameFrame;
		
		if(!Input.GetMouseButton(0))
		{
        	if(mDragSpeed.sqrMagnitude > kMinMouseSpeedSquared)
        	{
				// The lerp factor is squared lost speed over squared start speed: 0 at release and
				// 1 once all speed is gone. Mathf.Lerp clamps it, so deceleration eases from its
				// start value toward 1. Example: release at 60 with deceleration 240; at speed 30
				// the factor is 0.25, giving 240 + (1 − 240)·0.25 ≈ 180. mDragStartSpeed is
				// assigned with every drag speed, so the divisor is non-zero here.
				mDragDeceleration = Mathf.Lerp(mDragStartDeceleration, kDragMinDeceleration, (mDragStartSpeed - mDragSpeed).sqrMagnitude / mDragStartSpeed.sqrMagnitude);
				
           		// The mouse has been released - still moving
           		Vector2 lastSpeed = mDragSpeed;

				// Linear lerp
           		mDragSpeed -= mDragSpeed.normalized * mDragDeceleration * dt;

				// When we flip sign we stop moving
				if(Mathf.Sign(mDragSpeed.x) == Mathf.Sign(lastSpeed.x))
                {
                    // Moves by this frame's share of the reduced speed: at 60 units/s and dt of
                    // 1/30 that is 2 units. If the x sign has flipped, the coast ends instead;
                    // Mathf.Sign counts zero as positive.
                    Vector3 move = new Vector3(mDragSpeed.x * dt, mDragSpeed.y * dt, 0);
                    UpdatePosition(move);
                }
                else
                {
                    // Clamping to zero will mean that the logic below doesn't diverge
                    mDragSpeed = Vector2.zero;
                }
        	}
        	else
        	{
            	// Below one unit per second the speed drops straight to zero, which ends the
            	// coast.
            	mDragSpeed = Vector2.zero;
        	}
		}
    }
    

    /// <summary>
    /// Uses grid column width − 2 for the right edge and row height − 1 for the top, converts them
    /// to world space, then pulls them in by half the view. This stops the visible edge, not the
    /// camera centre, at that point. Example: orthographic size 10 and aspect 1.5 give a half-width
    /// of 15, so a right edge at x 40 yields an x bound of 25.
    /// </summary>
    public void UpdateBounds()
    {                
        int height = mWorld.GetHeightInTiles();
        int width = mWorld.GetWidthInTiles();
        
        float gridTop = height - 1.0f;
		float gridRight = width - 2.0f;
        
        Vector3 topRight = mWorld.GridToWorldPosition(gridRight, gridTop);
        Vector3 middleRight = mWorld.GridToWorldPosition(gridRight, 0.0f);

        mBounds.x = middleRight.x - Camera.main.orthographicSize * Camera.main.aspect;
        mBounds.y = topRight.y - Camera.main.orthographicSize;
        // Depth is kept within ±100.
        mBounds.z = 100f;
    }
    
    
    /// <summary>
    /// Adds the move, then clamps each component to the box. With a zero move this just pulls an
    /// out-of-box position back inside, which is how CameraZoom uses it after zooming.
    /// </summary>
    public void UpdatePosition(Vector3 move)
    {    
        Vector3 newPos = transform.localPosition + move;

        Vector3 posMin = Vector3.Min(newPos, mBounds);
        posMin = Vector3.Max(posMin, -mBounds);

        transform.localPosition = posMin;
    }

	/// <summary>
	/// A UI input lock maps onto the counted Disable/Enable pair.
	/// </summary>
	private void OnUiInputDisabled()
	{
		Disable();
	}

	private void OnUiInputEnabled()
	{
		Enable();
	}
}
