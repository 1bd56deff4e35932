/*
 * Moves the movement indicator in UI space from one named widget to another, each found by name
 * under a named content screen. Evaluate retries the lookup on each call until both widgets exist,
 * then shows the two-point path once. The step completes when the indicator reports its movement
 * finished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

/// <summary>
/// Component that moves the coach mark from UI gameobject to another.
/// </summary>
public class ScriptStartTapPointsOnElements : ScriptComponent
{
    private string mSourceScreen;
    private string mSourceTarget;
    private string mDestScreen;
    private string mDestTarget;
    /// <summary>
    /// Taken from the script manager in the constructor; when it is null, Evaluate skips all work.
    /// </summary>
    private UiMovementIndicator mMovementIndicator;

    public ScriptStartTapPointsOnElements(ScriptArguments args) : base(args)
    {
        mSourceScreen = Convert.ToString(args.Args[0]);
        mSourceTarget = Convert.ToString(args.Args[1]);
        mDestScreen = Convert.ToString(args.Args[2]);
        mDestTarget = Convert.ToString(args.Args[3]);
        mMovementIndicator = ScriptManager.MovementIndicator;
    }

    public override void Evaluate()
    {
        // EvalutionCondition marks that the path has been shown, so later calls do nothing.
        if ((null != mMovementIndicator) && !EvalutionCondition)
        {
            // find the source
            GameObject sourceGo = FindTarget(mSourceScreen, mSourceTarget);
            // find the destination
            GameObject destGo = FindTarget(mDestScreen, mDestTarget);

            // if we have a source and destination then we can proceed
            if ((null != sourceGo) && (null != destGo))
            {
                List<Vector3> points = new List<Vector3>();
                // Widget world positions are converted into the UI root's local space, to match
                // the UI target type passed to Show.
                points.Add(mMovementIndicator.UIRoot.transform.InverseTransformPoint(sourceGo.transform.position));
                points.Add(mMovementIndicator.UIRoot.transform.InverseTransformPoint(destGo.transform.position));
                // Speed is set explicitly because other components change it; the tap-point path
                // uses 2.
                mMovementIndicator.Speed = 1f;
                mMovementIndicator.Show(points, UiMovementIndicator.MovementIndicatorTargetType.UI);
                mMovementIndicator.MovementCompleted += new UiMovementIndicator.MovementCompletedEventHandler(MovementIndicator_MovementCompleted);

                EvalutionCondition = true;
            }
        }
    }

    private GameObject FindTarget(string screenId, string targetName)
    {
        GameObject targetObject = null;

        // see if there is a parent screen specified
        GameObject screenGo = ScriptManager.UiNavigator.ContentManager.GetUiContent(
            EnumUtils<UiContentManager.UiContentId>.FromString(Convert.ToString(screenId)));
        // The screen name is converted to a UiContentId by EnumUtils; with no content object the
        // result stays null and Evaluate tries again.
        if (null != screenGo)
        {
            // check the screen for the child with the matching name
            UIWidget[] widgets = screenGo.GetComponentsInChildren<UIWidget>(true);
            // Inactive children are included in the search, and the first widget with a matching
            // name wins.
            foreach (UIWidget w in widgets)
            {
                if (w.gameObject.name == targetName)
                {
                    targetObject = w.gameObject;
                    break;
                }
            }
        }

        return targetObject;
    }

    private void MovementIndicator_MovementCompleted(UiMovementIndicator sender)
    {
        // Unsubscribing here stops the handler from firing for later movements of the shared
        // indicator.
        mMovementIndicator.MovementCompleted -= MovementIndicator_MovementCompleted;

        Complete = true;
    }
}
