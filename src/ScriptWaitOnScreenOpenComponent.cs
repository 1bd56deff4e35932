/*
 * Completes once a named UI screen's GameObject is active. Start converts the name argument into a
 * content id and fetches that screen once. Evaluate only checks whether that object exists and is
 * active.
 */
using UnityEngine;

using TorviVia;

public class ScriptWaitOnScreenOpenComponent : ScriptComponent
{
    private string mScreenName;
    private UiContentManager.UiContentId mScreenEnum;

    private GameObject mScreenGameObject;

    public ScriptWaitOnScreenOpenComponent(ScriptArguments args)
        : base(args)
    {
        mScreenName = System.Convert.ToString(args.Args[0]);
    }

    public override void Start()
    {
        // Enum.Parse throws when the text matches no content id name, so the argument must be an
        // exact member name.
        mScreenEnum = (UiContentManager.UiContentId)System.Enum.Parse(typeof(UiContentManager.UiContentId), mScreenName);
        mScreenGameObject = ScriptManager.UiNavigator.ContentManager.GetUiContent(mScreenEnum);
    }

    public override void Evaluate()
    {
        if (ConditionComplete())
        {
            Complete = true;
        }
    }

    private bool ConditionComplete()
    {
        // If the lookup in Start returned null, this stays false and the component never
        // completes.
        if (mScreenGameObject != null && mScreenGameObject.activeSelf)
        { 
            return true;
        }
        return false;
    }

    public override void End()
    {

    }
}
