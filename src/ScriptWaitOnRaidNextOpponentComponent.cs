/*
 * Waits in raid mode until the next opponent has loaded, and meanwhile points the objective
 * indicator at the raid selection HUD's search-again button. The constructor captures the raid
 * mode. Start subscribes to its NextOpponentLoaded event and looks up the HUD and an indicator.
 * The handler only sets a flag, and Evaluate reads that flag. End must run to unsubscribe and to
 * release the indicator taken in Start.
 */
using UnityEngine;

using TorviVia;

public class ScriptWaitOnRaidNextOpponentComponent : ScriptComponent
{
    private UiContentManager mUiContentManager;
    private RaidSelectionHud mRaidSelectionHud;

    private UiIndicator mObjectiveIndicator;    
    private RaidMode mRaidMode;
    /// <summary>
    /// Set by the event handler; Evaluate turns it into completion on its next call.
    /// </summary>
    private bool mNextOpponentLoaded;

    public ScriptWaitOnRaidNextOpponentComponent(ScriptArguments args)
        : base(args)
    {
        mRaidMode = CurrentGameMode.Instance.RaidMode;
    }

    public override void Start()
    {
        mRaidMode.NextOpponentLoaded += new RaidMode.NextOpponentEventHandler(RaidMode_NextOpponentLoaded);
        mUiContentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        mRaidSelectionHud = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_RAID_SELECTION).GetComponent<RaidSelectionHud>();        
        mObjectiveIndicator = ScriptManager.GetObjectiveIndicator(this);
    }

    public override void Evaluate()
    {
        if (!EvalutionCondition)
        {            
            if (!mNextOpponentLoaded)
            {
                mObjectiveIndicator.TargetObject = mRaidSelectionHud.SearchAgainButton.gameObject;
            }
            else
            {
                Complete = true;
                mObjectiveIndicator.TargetObject = null;                
            }

            // Runs after either branch, so once the component is complete it is passed the null
            // target.
            ScriptManager.ShowIndicator(mObjectiveIndicator.TargetObject, false);
        }
    }

    public override void End()
    {
        mRaidMode.NextOpponentLoaded -= new RaidMode.NextOpponentEventHandler(RaidMode_NextOpponentLoaded);
        mObjectiveIndicator.TargetObject = null;
        ScriptManager.ReleaseObjectiveIndicator(this);
    }

    //  event handler for RaidMode.NextOpponentLoaded
    private void RaidMode_NextOpponentLoaded(RaidModeBase sender)
    {
        mNextOpponentLoaded = true;
    }
}
