/*
 * Sets the main camera's orthographic size from the mouse wheel and two-finger pinches, clamped
 * between an aspect-adjusted minimum and a maximum. It then has CameraClickAndDrag recompute its
 * bounds and re-clamp the pan position. Refresh does the work: it runs on each UI scroll event and
 * on every frame while a UI press is held, and it stops at its start while UI input is disabled.
 */
using UnityEngine;
using TorviVia;

public class CameraZoom : MonoBehaviour
{   

    public float CamMinSize;
    public float CamMaxSize = 75f;
	
	/// <summary>
	/// True when the last Refresh saw exactly two touches; other code reads it through IsZooming.
	/// </summary>
	private bool mZooming = false;
    
    public bool IsZooming()
    {
        return mZooming;
    }
	
	private bool mIsRefreshing = false;
	
	/// <summary>
	/// Finger-to-finger vectors from the current and previous pinch frames; only their lengths are
	/// compared.
	/// </summary>
	private Vector2 mCurrentDistance = Vector2.zero; 
    private Vector2 mPreviousDistance = Vector2.zero; 
    
	private UiEventProxy mUiEventProxy;
	private UiInputProxy mUiInputProxy;
	
	private CameraClickAndDrag mCameraClickAndDrag;
	
    /// <summary>
    /// A plain flag, so one enable event cancels any number of disable events.
    /// </summary>
    private bool mInputEnabled = true;
    private float kTouchZoomFactorPerFrame = 0.1f;
    private float kTouchZoomMaxZoomPerFrame = 7f;
    private float kMouseWheelScrollPower = 20.0f;
    
	// Use this for initialization
	void Start () 
	{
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
			mUiInputProxy.OnScrollEvent += new UiOnScroll(OnScroll);
        }
		
		mCameraClickAndDrag = World.Instance.CameraContainer.GetComponentInChildren<CameraClickAndDrag>();
	}
	
	void OnDestroy()
	{		
		if(mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled -= new UiEventHandler(OnUiInputDisabled);
            mUiEventProxy.InputEnabled -= new UiEventHandler(OnUiInputEnabled);
        }

		if(mUiInputProxy != null)
        {
            mUiInputProxy.OnPressEvent -= new UiOnPress(OnPress);
			mUiInputProxy.OnScrollEvent -= new UiOnScroll(OnScroll);
        }
	}
	
	public void OnPress(bool isDown)
	{
		mIsRefreshing = isDown;	
	}
	
	public void OnScroll(float delta)
	{
		Refresh();
	}
	
	public void Update ()
	{
		if(mIsRefreshing)
		{
			Refresh();
		}
	}
	
	private void Refresh()
	{
        if(!mInputEnabled)
        {
            mZooming = false;
            return;
        }
        
        float zoomFactor = Zoom;
        float scrollWheelValue = Input.GetAxis ("Mouse ScrollWheel");

        // A larger orthographic size shows more of the world, so negative wheel values zoom out.
        // The wheel value is capped at 0.5, so one call changes the size by at most 10; for
        // example, −0.1 adds 2.
        if (scrollWheelValue < 0){
            zoomFactor += -Mathf.Clamp(scrollWheelValue, -0.5f, 0.0f) * kMouseWheelScrollPower;
        }

        if (scrollWheelValue > 0){
            zoomFactor -= Mathf.Clamp(scrollWheelValue, 0.0f,  0.5f) * kMouseWheelScrollPower;
        }
        
        if(Input.touchCount == 2)
        {
            mZooming = true;
        }
        else
        {
            mZooming = false;   
        }
        
        // On the frame a finger lands, both vectors are set to the same value, so the first Moved
        // frame compares against the starting spread.
        if(Input.touchCount ==2 && (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began))
        {
            Touch firstFinger = Input.GetTouch(0);
            Touch secondFinger = Input.GetTouch(1);

            mCurrentDistance = firstFinger.position - secondFinger.position;
            mPreviousDistance = mCurrentDistance;           
        }
        else if(Input.touchCount ==2 && (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved))
        {
            Touch firstFinger = Input.GetTouch(0);
            Touch secondFinger = Input.GetTouch(1);
            
            mPreviousDistance = mCurrentDistance;
                        
            mCurrentDistance = firstFinger.position - secondFinger.position;
            
            float changeInPosition = mCurrentDistance.magnitude - mPreviousDistance.magnitude;
            
            float dt = World.SecondsPerGameFrame;
            // Spreading the fingers shrinks the size. The change scales with the current size, is
            // capped at 7 per call, and cannot take the size below zero before the setter's clamp.
            // Example: the spread grows by 100 px at dt 1/30 and size 30, giving 100·0.1·(1/30)·30
            // = 10, capped to 7, so the size becomes 23.
            zoomFactor = Mathf.Max(0f, zoomFactor - Mathf.Clamp(changeInPosition
                                                                * kTouchZoomFactorPerFrame 
                                                                * dt
                                                                * zoomFactor,
                                                                -kTouchZoomMaxZoomPerFrame, 
                                                                kTouchZoomMaxZoomPerFrame));
        }
        
        Zoom = zoomFactor;
		Clamp();
	}
	
	/// <summary>
	/// Recomputes the pan bounds for the new size and re-applies the current position with a zero
	/// move, so the camera is pulled back inside the new box.
	/// </summary>
	public void Clamp()
	{
		if(mCameraClickAndDrag)
		{
			mCameraClickAndDrag.UpdateBounds();
			mCameraClickAndDrag.UpdatePosition(Vector3.zero);
		}
	}
    
    private void OnUiInputDisabled()
    {
        mInputEnabled = false;
    }
    
    private void OnUiInputEnabled()
    {
        mInputEnabled = true;
    }
    
    public float Zoom
    {
        get
        {
            return Camera.main.orthographicSize;
        }
        set
        {
            // The minimum is CamMinSize scaled by 1.777 over the aspect. At a 16:9 aspect it
            // equals CamMinSize, and narrower screens raise it: CamMinSize 10 at aspect 1.333
            // gives about 13.3.
            Camera.main.orthographicSize = Mathf.Clamp(value, CamMinSize * 1.777f / Camera.main.aspect, CamMaxSize);
        }
    }
}
