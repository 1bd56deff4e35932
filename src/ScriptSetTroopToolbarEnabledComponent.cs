/*
 * Enables or disables the raid troop toolbar buttons, passing along names the toolbar should leave
 * out, and completes in Start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TorviVia;

public class ScriptSetTroopToolbarEnabledComponent : ScriptComponent
{
    private bool mEnabled;
    private List<string> mIgnoreList;

    public ScriptSetTroopToolbarEnabledComponent(ScriptArguments args) : base(args)
    {
        mEnabled = Convert.ToBoolean(args.Args[0]);

        mIgnoreList = new List<string>();
        // Every argument after the first is an ignore name; for arguments (false, "A", "B") the
        // list is ["A", "B"].
        for (int i = 1; i < args.Args.Count; i++)
        {
            mIgnoreList.Add(Convert.ToString(args.Args[i]));
        }
    }

    public override void Start()
    {
        TroopToolbar toolbar = ScriptManager.UiNavigator.ContentManager.GetUiContent(
            UiContentManager.UiContentId.CONTENT_RAID_TROOP_TOOLBAR).GetComponent<TroopToolbar>();
        // Without a toolbar component no button changes, but the step still completes.
        if (null != toolbar)
        {
            toolbar.SetButtonsEnabled(mEnabled, mIgnoreList);
        }

        Complete = true;
    }
}
