/*
 * Runs the "play now" popup that offers mission, defend and raid choices. Show disables input
 * through the event proxy and greys the mission button while the raid tutorial script variable is
 * set. It also greys the raid controls while raid mode is locked, shows the raid search cost for
 * the bunker level, raises the standard scrim, marks the screen SHOWN and plays the entry tweens.
 * Hide reverses this and re-enables input. The raid button checks stored ammo against the cost
 * read in Show, then either navigates to raid mode or shows an insufficient-resources popup. The
 * event proxy and scrim manager are found lazily by object name and cached.
 */
using System;
using TorviVia;
using UnityEngine;

public class UiPlayNow : UiScreenBase
{
  public UIButton MissionButton;
  public UiSpriteGrayscaleSwitcher MissionImageGrayscaleSwitcher;
  public UILabel[] MissionLabels;

  public UIButton RaidButton;
  public UiSpriteGrayscaleSwitcher RaidImageGrayscaleSwitcher;
  public UILabel[] RaidLabels;
  public UILabel RequiredLabel;

  public TweenAlpha AlphaTween;
  public TweenPosition PositionTween;
  public TweenScale ScaleTween;

  public UILabel RaidCostLabel;
  public UiSpriteGrayscaleSwitcher RaidCostIconGrayscaleSwitcher;
  public UiSpriteGrayscaleSwitcher RaidCostBackingGrayscaleSwitcher;

  private UiEventProxy mEventProxy;
  private UiNavigator mNavigator;
  private ScrimManagerController mScrimManager;
  
  private int mRaidSearchCost;
  private bool mRaidTutorialActive;

  #region Public Methods

  public void Show(UiNavigator navigator)
  {
    mNavigator = navigator;

    if (mEventProxy == null)
    {
      mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
    }
    mEventProxy.Dispatch_InputDisabledEvent();

    UiUtil uiUtil = UiUtil.Instance();
    bool isRaidEnabled = World.GetInstance().IsRaidModeUnlocked();

    // Any nonzero value of the tutorial variable counts as active. Only the mission button is then
    // disabled and greyed, steering the player toward raiding.
    mRaidTutorialActive = (World.Instance.ScriptManager.GetScriptVariable("L4RaidTutorialMainRedirect") != 0);
    MissionButton.enabled = (!mRaidTutorialActive);
    MissionImageGrayscaleSwitcher.SetGrayscale(mRaidTutorialActive);
    foreach (var label in MissionLabels)
    {
      label.color = mRaidTutorialActive ? uiUtil.ColorTextDisabled : uiUtil.ColorTextStandard;
      label.effectColor = mRaidTutorialActive ? uiUtil.ColorTextOutlineDisabled : uiUtil.ColorTextOutlineStandard;
    }

    // The cost list is a comma-separated tuning string indexed by bunker level minus one. For
    // example, "100,200,400" at level 2 gives 200.
    mRaidSearchCost = Convert.ToInt32( TuningVariables.Instance().GetVariableAsString("Opponent Search Cost", String.Empty).Split(',')[World.Instance.Bunker.EntityDefinition.Level - 1] );
    RaidButton.enabled = isRaidEnabled;
    RaidImageGrayscaleSwitcher.SetGrayscale(!isRaidEnabled);
    RaidCostIconGrayscaleSwitcher.SetGrayscale(!isRaidEnabled);
    RaidCostBackingGrayscaleSwitcher.SetGrayscale(!isRaidEnabled);
    // The displayed cost comes from a separate indexed lookup using Bunker.Level, while the ammo
    // check uses mRaidSearchCost from the line above.
    RaidCostLabel.text = TuningVariables.Instance().GetIndexedVariableAsInt("Opponent Search Cost", World.Instance.Bunker.Level).ToString();
    if(isRaidEnabled)
    {
      RaidCostLabel.color = Color.white;
    }
    else
    {
      RaidCostLabel.color = UiUtil.Instance().ColorTextDisabled;
    }

    foreach (var label in RaidLabels)
    {
      label.color = isRaidEnabled ? uiUtil.ColorTextStandard : uiUtil.ColorTextDisabled;
      label.effectColor = isRaidEnabled ? uiUtil.ColorTextOutlineStandard : uiUtil.ColorTextOutlineDisabled;
    }
    RequiredLabel.gameObject.SetActive(!isRaidEnabled);

    gameObject.SetActive(true);
    // The scrim manager is looked up once through the content manager and then cached.
    if (!mScrimManager)
    {
      mScrimManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>().GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
    }
    mScrimManager.ShowScrim(ScrimType.Standard);
    
    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);

    // The state is marked SHOWN and dispatched right away, before the entry tweens finish.
    AnimationState = UiAnimationStateBasic.SHOWN;
    DispatchAnimationState();

    PlayAnimationIn();
  }

  public void PlayAnimationIn()
  {
    // Each tween is reset to its start before playing, so every reopening replays the entry
    // animation from the beginning.
    AlphaTween.ResetToBeginning();
    PositionTween.ResetToBeginning();
    ScaleTween.ResetToBeginning();
    AlphaTween.PlayForward();
    PositionTween.PlayForward();
    ScaleTween.PlayForward();
  }

  public override void Hide()
  {
    base.Hide();

    gameObject.SetActive(false);
    // The null check covers a Hide that runs before Show has ever looked up the scrim manager.
    if(mScrimManager != null)
    {
      mScrimManager.HideScrim(ScrimType.Standard);
    }

    // Looked up here as well, so input is re-enabled even when Show never ran.
    if (mEventProxy == null)
    {
      mEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
    }
    mEventProxy.Dispatch_InputEnabledEvent();

    AnimationState = UiAnimationStateBasic.HIDDEN;
    DispatchAnimationState();

    // Every hide path, including the choice buttons, ends by dispatching escape-pressed.
    DispatchEscapePressed();
  }

  public override void HandleEscapePressed()
  {
    OnCloseButtonPressed();
  }

  #endregion

  #region Events

  public void OnCloseButtonPressed()
  {
    Hide();
    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIMissionPlay);
  }

  public void OnDefendButtonPressed()
  {
    Hide();
    mNavigator.ShowRescueMissionScreen();
    SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIMissionPlay);
  }

  public void OnRaidButtonPressed()
  {
    // Hide runs first and leaves mEventProxy looked up, so it is non-null for the raid navigation
    // below.
    Hide();

    var currentAmmo = World.Instance.ResourceManager.GetStoredResources().GetResource(ResourceType.Ammo).Amount;
    // Compares stored ammo with the cost computed in the last Show. Ammo exactly equal to the cost
    // is enough.
    if (currentAmmo >= mRaidSearchCost)
    {
      mEventProxy.Dispatch_NavigateToRaidModeEvent();
    }
    else
    {
      mNavigator.ShowPopupInsufficientResources(ResourceType.Ammo);      
    }
  }

  #endregion
}
