/*
 * Base script step that pauses the world, shows an advisor popup and pans the camera from its
 * current position to a fixed grid point while zooming to 35. The constructor caches the camera
 * components and then calls the virtual ParseParams. Start begins the pan, and each Evaluate
 * advances it by the frame time, marking the step complete once the transition time has passed and
 * the start message was dismissed. End unpauses the world and re-enables camera dragging.
 * Subclasses override ParseParams and GetCameraPoint to aim at something else.
 */
using UnityEngine;
using System;
using TorviVia;

public class ScriptFocusCameraPointComponent : ScriptComponent
{
    protected World             mWorld;
    protected Vector3           mCameraStartPosition;
    protected Vector3           mCameraTargetPosition;
    protected CameraClickAndDrag    mCameraClickAndDrag;
    protected CameraZoom        mCameraZoom;
    protected float             mCameraStartZoom;
    protected float             mTransitionTime;
    protected float             mElapsedTime;
    protected bool              mIsScrimEnabled;
    protected bool              mLeavePopupWindowOpenForNextComponent;

    /// <summary>
    /// Used when argument 5 is absent.
    /// </summary>
    protected int               mPoseId = 1;

    public ScriptFocusCameraPointComponent(ScriptArguments args) : base(args)
    {
        mWorld = ScriptManager.World;
        mCameraClickAndDrag = mWorld.CameraContainer.GetComponent<CameraClickAndDrag>();
        mCameraZoom = mWorld.CameraContainer.GetComponentInChildren<CameraZoom>();

        // This virtual call runs a subclass override before the subclass constructor body, but
        // after mWorld and the camera fields are set.
        ParseParams(args);
    }

    public override void Start()
    {
        StartCameraPan();
    }

    public override void End()
    {
        ScriptManager.World.Unpause();
        mCameraClickAndDrag.Enable();
    }

    public override void Evaluate()
    {
        float cameraProgress = UpdateCameraPan();

        // Don't allow us to complete again
        if (EvalutionCondition==false)
        {
            if(ConditionComplete())
            {
                Complete=true;
                EvalutionCondition=true;
            }
        }
    }

    protected virtual void ParseParams(ScriptArguments args)
    {
        // Arguments 0 and 1 are grid coordinates and 2 is seconds; argument 6 is read as a boolean
        // here.
        float x = System.Convert.ToSingle(args.Args[0]);
        float y = System.Convert.ToSingle(args.Args[1]);
        mCameraTargetPosition = mWorld.GridToWorldPosition(x, y);

        mTransitionTime = System.Convert.ToSingle(args.Args[2]);
        if (args.Args.Count > 3) StartMsg = System.Convert.ToString(args.Args[3]);
        if (args.Args.Count > 4) mLeavePopupWindowOpenForNextComponent = System.Convert.ToBoolean(args.Args[4]);
        if (args.Args.Count > 5) mPoseId = System.Convert.ToInt32(args.Args[5]);
        if (args.Args.Count > 6) mIsScrimEnabled = System.Convert.ToBoolean(args.Args[6]);
    }

    protected virtual Vector3 GetCameraPoint()
    {
        return mCameraTargetPosition;
    }

    protected void StartCameraPan()
    {
        ScriptManager.ShowAdvisorPopup(Header,
                                                StartMsg,
                                                mLeavePopupWindowOpenForNextComponent,
                                                mPoseId,
                                                StartMessageClosedCallback,
                                                0,
                                                mIsScrimEnabled);

        // The world stays paused until End.
        ScriptManager.World.Pause();
        mCameraClickAndDrag.Disable();

        // These values are the interpolation origin, so calling StartCameraPan again restarts the
        // pan from wherever the camera is now.
        mCameraStartPosition = mCameraClickAndDrag.Position;
        mCameraStartZoom = mCameraZoom.Zoom;
        mElapsedTime = 0;
    }

    protected float UpdateCameraPan()
    {
        // Update camera location
        mElapsedTime += Time.deltaTime;
        // The fraction is linear and clamped to 0..1; 0.5 s into a 2 s transition gives 0.25,
        // moving the camera and zoom a quarter of the way.
        float amount = mElapsedTime / mTransitionTime;
        amount = Mathf.Clamp(amount, 0f, 1f);

        Vector3 targetPos = GetCameraPoint();
        // Fixing z at -100 keeps the camera depth constant while it pans.
        mCameraStartPosition.z = targetPos.z = -100f;
        Vector3 delta = targetPos - mCameraStartPosition;
        Vector3 cameraPoint = mCameraStartPosition + delta * amount;
        mCameraClickAndDrag.Position = cameraPoint;

        // Zoom in
        float zoomTarget = 35f;
        float zoomDelta = zoomTarget - mCameraStartZoom;
        mCameraZoom.Zoom = mCameraStartZoom + zoomDelta * amount;

        // Below about 0.03 units of distance, the pan counts as done and elapsed time jumps to the
        // transition time, so ConditionComplete can pass at once.
        if (delta.sqrMagnitude < 0.001)
        {
            mElapsedTime = mTransitionTime;
            amount = 1.0f;
        }

        return amount;
    }

    protected bool ConditionComplete()
    {
        bool b1 = true;
        // Needs both the full transition time and a dismissed start message.
        return mElapsedTime >= mTransitionTime && StartMessageDismissed == b1;
    }

} 
