/*
 * Focuses the player on one named UI widget. Once the widget is found, it shows an advisor popup
 * with the start message, pauses the world and disables camera drag, and it completes when that
 * message is dismissed. The widget is searched by GameObject name across every UI content screen,
 * in Start and again on each Evaluate until found. End unpauses, re-enables camera drag and
 * unfocuses the widget if one was focused.
 */
using UnityEngine;

using TorviVia;

//  TutorialFocusUiComponent
//      Highlights a UI element to focus the attention on a UI element (pauses gameplay)
public class TutorialFocusUiComponent : ScriptComponent
{
    private string mElementName;
    private int mPoseId = 1;

    private bool mIsScrimEnabled;
    private bool mIsVignetteEnabled;

    private GameObject mTarget;
    private CameraClickAndDrag mCameraClickAndDrag;
    /// <summary>
    /// Passed to the advisor popup call as given.
    /// </summary>
    private bool mLeavePopupWindowOpenForNextComponent;
    
    private UiFocusable mFocusable;

    public TutorialFocusUiComponent(ScriptArguments args) : base(args)
    {
        mElementName = System.Convert.ToString(args.Args[0]);
        StartMsg = System.Convert.ToString(args.Args[1]);

        if (args.Args.Count > 2)
        {
            mLeavePopupWindowOpenForNextComponent = System.Convert.ToBoolean(args.Args[2]);
        }

        if (args.Args.Count > 3)
        {
            mPoseId = System.Convert.ToInt32(args.Args[3]);
        }

        // Argument 4 turns on at most one of scrim or vignette; any other text leaves both off.
        if (args.Args.Count > 4)
        {
            mIsScrimEnabled = System.Convert.ToString(args.Args[4]) == "scrim";
            mIsVignetteEnabled = System.Convert.ToString(args.Args[4]) == "vignette";
        }

        mCameraClickAndDrag = ScriptManager.World.CameraContainer.GetComponent<CameraClickAndDrag>();
    }

    public override void Start()
    {
        FindTarget();

        if (null != mTarget)
        {
            // Focus is applied only if the target is found during Start; a target found later in
            // Evaluate is not focused.
            UiFocusable focusable = mTarget.GetComponent<UiFocusable>();
            if (null != focusable)
            {
                mFocusable = focusable;
                mFocusable.Focus();
            }
        }
    }

    public override void Evaluate()
    {
        if (mTarget == null)
        {
            FindTarget();
            // Returns right after a search, so completion is tested no earlier than the next call.
            return;
        }

        if (EvalutionCondition)
        {            
            return;
        }

        // An empty start message skips the indicator but still waits for dismissal.
        if (StartMsg.Length > 0)
        {
            ScriptManager.ShowIndicator(mTarget, mIsVignetteEnabled);
        }

        if (ConditionComplete())
        {
            EvalutionCondition = true;
            Complete = true;

            ScriptManager.HideIndicator();
        }
    }

    private void FindTarget()
    {
        foreach (UiContentManager.UiContentId id in System.Enum.GetValues(typeof(UiContentManager.UiContentId)))
        {
            GameObject contentGameObject = ScriptManager.UiNavigator.ContentManager.GetUiContent(id);
            if (contentGameObject)
            {
                foreach (UIWidget widget in contentGameObject.GetComponentsInChildren<UIWidget>())
                {
                    // The break leaves only the widget loop, so a match in a later content screen
                    // replaces an earlier one.
                    if (widget.gameObject.name == mElementName)
                    {
                        mTarget = widget.gameObject;
                        break;
                    }
                }
            }
        }
        
        if (mTarget)
        {
            // Runs once in practice, because after a match Evaluate no longer calls FindTarget.
            ScriptManager.ShowAdvisorPopup(Header, StartMsg, mLeavePopupWindowOpenForNextComponent, mPoseId, StartMessageClosedCallback, 0, mIsScrimEnabled);
            ScriptManager.World.Pause();
            mCameraClickAndDrag.Disable();
        }
    }

    private bool ConditionComplete()
    {
        bool testCompleteState = true;
        return StartMessageDismissed == testCompleteState; // compare the start message's completed state - when the player dismisses the message this should be true   
    }

    public override void End()
    {
        ScriptManager.World.Unpause();
        mCameraClickAndDrag.Enable();

        if (null != mFocusable)
        {
            mFocusable.Unfocus();
        }
    }
}
