/*
 * Switches the build-screen HUD between five modes (defend, building, replay, intro, dispatch) by
 * turning buttons, meters and panels on or off. Several elements appear only when a named script
 * variable from World.Instance.ScriptManager equals 1. Each Setup method sets only the elements it
 * names, so anything it leaves out keeps the state the previous mode gave it. Escape opens a quit
 * confirmation through the UiNavigator found at Start.
 */
using UnityEngine;
using TorviVia;

public class UiBuildHud : UiScreenBase
{    
    public UiMissionSimText MissionSimText = null;
    public UiMissionCountdown MissionCountdown = null;
    public UiIndicator OffscreenIndicator = null;
    public PrefabGameObjectPool OffscreenIndicators = null;
    public UiTutorialIndicator TutorialIndicator = null;
    public UiMovementIndicator MovementIndicator = null;
    public UiUnitIndicator UnitIndicator = null;

    public UIObjectiveHud ObjectiveHud = null;
    public PrefabGameObjectPool ObjectiveIndicatorPool = null;
    public PrefabGameObjectPool InfoIndicatorPool = null;

    public UiTutorialFeedbackLabel TutorialFeedbackLabel = null;

    public UiHeroHud HeroHud = null;
    public GameObject ButtonStore;
    public GameObject ButtonMission;
    public GameObject ButtonHeroHurry;

    public GameObject Meter_Ammo;
    public GameObject Meter_Population;
    public GameObject Meter_PremiumCurrency;
    public GameObject Meter_Steel;    
    public GameObject Meter_XP;
    public GameObject Meter_Builder;

    public GameObject BunkerAmmoIndicator = null;
    public GameObject TutorialFeedbackContainer = null;

    public GameObject Inbox;
    public GameObject SundownCounter;
    public GameObject SocialTab;

    public UIShieldHud ShieldHud;

    /// <summary>
    /// Looked up in Start by the GameObject name UINavigator; while it is null, Escape does nothing
    /// here.
    /// </summary>
    private UiNavigator mNavigator = null;

    public void Start()
    {
        mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }

    /// <summary>
    /// Shows the resource meters with the premium purchase button hidden. MissionSimText is shown
    /// only when its script variable is 1 and isMission is true; otherwise it keeps its previous
    /// state, as do BunkerAmmoIndicator and ShieldHud.
    /// </summary>
    public void SetupDefendState(bool isMission)
    {
        ButtonStore.SetActive(false);
        ButtonMission.SetActive(false);

        Meter_Ammo.SetActive(true);

        Meter_Population.SetActive(true);

        Meter_PremiumCurrency.SetActive(true);
        Meter_PremiumCurrency.GetComponent<UiPremiumCurrencyMeter>().HidePurchaseButton();

        Meter_Steel.SetActive(true);

        if (World.Instance.ScriptManager.GetScriptVariable("UI_EnableMissionSimText") == 1 && isMission)
        {
            MissionSimText.Show();
        }

        HeroHud.SetActive(false);

        ObjectiveHud.gameObject.SetActive(false);
        Inbox.SetActive(false);
        SundownCounter.SetActive(false);
        SocialTab.SetActive(false);
        
        Meter_XP.SetActive(false);

        ButtonHeroHurry.SetActive(false);
        Meter_Builder.SetActive(false);
    }

    /// <summary>
    /// The only mode that sets every element. Store, play, inbox, counter, social tab, objective
    /// and XP follow their script variables, and both purchase buttons are shown.
    /// </summary>
    public void SetupBuildingState()
    {
        ButtonStore.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableStoreButton") == 1);
        ButtonMission.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnablePlayButton") == 1);

        Meter_Ammo.SetActive(true);

        Meter_Population.SetActive(true);

        Meter_PremiumCurrency.SetActive(true);
        Meter_PremiumCurrency.GetComponent<UiPremiumCurrencyMeter>().ShowPurchaseButton();

        Meter_Steel.SetActive(true);

        MissionSimText.gameObject.SetActive(false);

        BunkerAmmoIndicator.SetActive(false);

        HeroHud.SetActive(true);

        Inbox.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableInbox") == 1);
        SundownCounter.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableSundownCounter") == 1);
        SocialTab.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableSocialTab") == 1);

        ObjectiveHud.gameObject.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableObjectiveButton") == 1);
        Meter_XP.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableUserXPMeter") == 1);

        ButtonHeroHurry.SetActive(false);

        ShieldHud.gameObject.SetActive(false);

        Meter_Builder.SetActive(true);
        Meter_Builder.GetComponent<UiBuilderMeter>().ShowPurchaseButton();
    }

    /// <summary>
    /// Hides all meters and panels. Mission text is shown when its script variable is 1, with no
    /// mission check, and ShieldHud keeps its previous state.
    /// </summary>
    public void SetupReplayState()
    {
        ButtonStore.SetActive(false);
        ButtonMission.SetActive(false);

        Meter_Ammo.SetActive(false);

        Meter_Population.SetActive(false);

        Meter_PremiumCurrency.SetActive(false);
        Meter_Steel.SetActive(false);

        if (World.Instance.ScriptManager.GetScriptVariable("UI_EnableMissionSimText") == 1)
        {
            MissionSimText.Show();
        }

        BunkerAmmoIndicator.SetActive(false);

        HeroHud.SetActive(false);
        Inbox.SetActive(false);
        SundownCounter.SetActive(false);
        SocialTab.SetActive(false);
        ObjectiveHud.gameObject.SetActive(false);
        Meter_XP.SetActive(false);

        ButtonHeroHurry.SetActive(false);
        Meter_Builder.SetActive(false);
    }

    /// <summary>
    /// Hides the listed elements but never touches SundownCounter, SocialTab or ObjectiveHud, so
    /// those keep the previous mode's state.
    /// </summary>
    public void SetupIntroState()
    {
        ButtonStore.SetActive(false);
        ButtonMission.SetActive(false);

        Meter_Ammo.SetActive(false);

        Meter_Population.SetActive(false);

        Meter_PremiumCurrency.SetActive(false);

        Meter_Steel.SetActive(false);

        MissionSimText.gameObject.SetActive(false);

        BunkerAmmoIndicator.SetActive(false);

        HeroHud.SetActive(false);
        Inbox.SetActive(false);

        Meter_XP.SetActive(false);
        ButtonHeroHurry.SetActive(false);

        ShieldHud.gameObject.SetActive(false);

        Meter_Builder.SetActive(false);
    }

    /// <summary>
    /// Same meter layout as defend, but mission text and bunker ammo are hidden and SundownCounter
    /// follows its script variable; ShieldHud keeps its previous state.
    /// </summary>
    public void SetupDispatchState()
    {
        ButtonStore.SetActive(false);
        ButtonMission.SetActive(false);

        Meter_Ammo.SetActive(true);

        Meter_Population.SetActive(true);

        Meter_PremiumCurrency.SetActive(true);
        Meter_PremiumCurrency.GetComponent<UiPremiumCurrencyMeter>().HidePurchaseButton();

        Meter_Steel.SetActive(true);

        MissionSimText.gameObject.SetActive(false);

        BunkerAmmoIndicator.SetActive(false);

        HeroHud.SetActive(false);
        Inbox.SetActive(false);
        SundownCounter.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableSundownCounter") == 1);
        SocialTab.SetActive(false);
        ObjectiveHud.gameObject.SetActive(false);
        Meter_XP.SetActive(false);

        ButtonHeroHurry.SetActive(false);
        Meter_Builder.SetActive(false);
    }

    /// <summary>
    /// The popup offers a single OK option, which quits the application through OnExit;
    /// DispatchEscapePressed is still called right after the popup opens.
    /// </summary>
    public override void HandleEscapePressed()
    {
        if (mNavigator != null)
        {
            mNavigator.ShowPopupGeneric(Localization.Get("TXT_POPUP_QUIT"), Localization.Get("TXT_POPUP_EXIT_GAME"), false, true,
                new GenericPopup.GenericPopupOption[] { new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), OnExit) });
            DispatchEscapePressed();
        }        
    }

    /// <summary>
    /// Ignores which popup button was pressed.
    /// </summary>
    void OnExit(int popupButtonIndex)
    {
        Application.Quit();
    }
}
