/*
 * Zooms the camera linearly from its current zoom to a target zoom over a set time, with
 * click-and-drag disabled from Start until End. The arguments are the end zoom and the transition
 * time in seconds. The start zoom is captured in Start, so it reflects the camera at that moment
 * rather than at construction.
 */
using UnityEngine;

using TorviVia;

public class ScriptZoomCameraComponent : ScriptComponent
{
    private float mTransitionTime;
    private float mElapsedTime;

    private CameraClickAndDrag mCameraClickAndDrag;
    private CameraZoom mCameraZoom;

    private float mCameraStartZoom;
    private float mCameraEndZoom;
    
    public ScriptZoomCameraComponent(ScriptArguments args) : base(args)
    {
        mCameraEndZoom = System.Convert.ToSingle(args.Args[0]);
        mTransitionTime = System.Convert.ToSingle(args.Args[1]);

        mCameraClickAndDrag = ScriptManager.World.CameraContainer.GetComponent<CameraClickAndDrag>();
        mCameraZoom = ScriptManager.World.CameraContainer.GetComponentInChildren<CameraZoom>();
    }

    public override void Start()
    {
        mCameraClickAndDrag.Disable();

        mCameraStartZoom = mCameraZoom.Zoom;

        mElapsedTime = 0.0f;
    }

    public override void Evaluate()
    {
        mElapsedTime += Time.deltaTime;

        // Example: zooming from 10 to 20 over 2 seconds, 0.5 seconds elapsed gives t 0.25 and zoom
        // 12.5; the clamp holds the zoom at 20 once elapsed time passes 2.
        float t = mElapsedTime / mTransitionTime;
        t = Mathf.Clamp(t, 0.0f, 1.0f);

        float zoomDiff = (mCameraEndZoom - mCameraStartZoom);
        mCameraZoom.Zoom = mCameraStartZoom + (zoomDiff * t);
        
        //  "update" the camera position
        mCameraClickAndDrag.Position = mCameraClickAndDrag.Position;

        if (!EvalutionCondition)
        {
            if (ConditionComplete() == true)
            {
                Complete = true;
                EvalutionCondition = true;

                ScriptManager.HideIndicator();
            }
        }
    }

    /// <summary>
    /// Uses a strict comparison, so completion comes on the first call after elapsed time exceeds
    /// the transition time, when the zoom is already at its end value.
    /// </summary>
    private bool ConditionComplete()
    {
        //  wait for the timer to finish
        return mElapsedTime > mTransitionTime;
    }

    public override void End()
    {
        ScriptManager.World.Unpause();

        mCameraClickAndDrag.Enable();
    }
}
