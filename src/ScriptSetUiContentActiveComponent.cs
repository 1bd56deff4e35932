/*
 * Sets a named UI object active or inactive, searching the UI content windows for it. Start makes
 * a first search, and Evaluate retries on each call until the object is found, then applies the
 * state and completes. The step therefore waits until the object exists.
 */
using UnityEngine;
using System;
using TorviVia;

public class ScriptSetUiContentActiveComponent : ScriptComponent
{
    /// <summary>
    /// Optional third argument; when empty, the children of every content window are searched.
    /// </summary>
    private string mParentName;
    private string mElementName;
    private bool mActive;
    private GameObject mTarget;

    public ScriptSetUiContentActiveComponent(ScriptArguments args) : base(args)
    {
        mElementName = Convert.ToString(args.Args[0]);
        mActive = Convert.ToBoolean(args.Args[1]);
        if (args.Args.Count > 2)
        {
            mParentName = Convert.ToString(args.Args[2]);
        }
    }

    public override void Start()
    {
        FindTarget();
    }

    public override void Evaluate()
    {
        // if for some reason the target doesn't exist yet, try finding him
        if (null == mTarget)
        {
            FindTarget();
        }
        else
        {
            mTarget.SetActive(mActive);
            Complete = true;
        }
    }

    private void FindTarget()
    {
        foreach (UiContentManager.UiContentId contentId in Enum.GetValues(typeof(UiContentManager.UiContentId)))
        {
            GameObject contentWindow = ScriptManager.UiNavigator.ContentManager.GetUiContent(contentId);
            // A content window whose own name matches is taken directly.
            if (contentWindow.name == mElementName)
            {
                mTarget = contentWindow;
                break;
            }
            else if (string.IsNullOrEmpty(mParentName) || contentWindow.name == mParentName)
            {
                // Passing true includes inactive children, so a hidden element can still be found
                // and activated.
                UIWidget[] widgets = contentWindow.GetComponentsInChildren<UIWidget>(true);
                foreach (UIWidget w in widgets)
                {
                    if (w.gameObject.name == mElementName)
                    {
                        mTarget = w.gameObject;
                        break;
                    }
                }
            }
        }
    }
}
