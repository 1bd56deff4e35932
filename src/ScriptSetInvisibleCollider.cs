/*
 * Shows or hides the invisible scrim type on the scrim manager, according to the first argument,
 * and completes on its first Evaluate.
 */
using UnityEngine;
using TorviVia;

public class ScriptSetInvisibleCollider : ScriptComponent
{
    private ScrimManagerController mScrimManager;
    private bool mActive;

    public ScriptSetInvisibleCollider(ScriptArguments args) : base(args)
    {
        mActive = System.Convert.ToBoolean(args.Args[0]);
        // The scrim manager is resolved in the constructor, so the scrim content must already
        // exist when the script is built.
        mScrimManager = ScriptManager.UiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
    }

    public override void Evaluate()
    {
        if(mActive) mScrimManager.ShowScrim(ScrimType.Invisible);
        else mScrimManager.HideScrim(ScrimType.Invisible);
        
        Complete = true;
    }
}
