/*
 * Renders one row of the raid log inbox from a RaidLogEntry, seen from the local owner's side as
 * either raider or defender. Initialize sets the opponent name, raided ammo and steel, shield
 * state, win or loss styling, the percentage raided, the time since the raid and the replay
 * button. It then builds one portrait per expended unit group in the grid. Created portraits are
 * tracked so that re-initialising the row or calling Dispose destroys them. The replay button
 * requests replay data and closes the inbox.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
  public class UiRaidLogEntry : MonoBehaviour
  {
    //------------------------------------------------------------------
    //------------------------------------------------------------------
    private const float UNIT_PORTRAIT_SCALE = 0.6f;

    public UIGrid PortraitGrid;
    public UILabel NameLabel;
    public UILabel AmmoLabel;
    public UILabel SteelLabel;
    public UILabel WinLossLabel;
    public UILabel TimeAgoLabel;
    public UILabel ResourcesRaidedPercentage;
    public GameObject UnbrokenShield;
    public GameObject BrokenShield;
    public UI2DSprite RedBackground;
    public UI2DSprite GreenBackground;
    public UI2DSprite ReplayButton;
    public GameObject UiRaidLogEntryPortraitPrefab;
    public UIDragScrollView ButtonScrollViewDragger;

    private RaidLogEntry mRaidLogEntry;
    private List<UiRaidLogEntryPortrait> mPortraitList;
    private UiInboxScreen mInboxScreen;

    #region Properties

    public RaidLogEntry RaidLogEntry
    {
      get { return mRaidLogEntry; }
      private set { mRaidLogEntry = value; }
    }

    #endregion

    //------------------------------------------------------------------
    public void Initialize(UiInboxScreen inboxScreen, RaidLogEntry data, bool isReplayAvailable, string opponentName)
    {
      mInboxScreen = inboxScreen;
      mRaidLogEntry = data;

      // Decides the viewpoint by comparing the raider with the world's owner id.
      bool isRaider = data.RaiderId == World.Instance.GetOwnerId();
      NameLabel.text = opponentName;

      var raidedAmmo = data.RaidedResources[ResourceType.Ammo];
      var raidedSteel = data.RaidedResources[ResourceType.Steel];
      var totalAmmo = data.TotalResources[ResourceType.Ammo];
      var totalSteel = data.TotalResources[ResourceType.Steel];

      AmmoLabel.text = raidedAmmo.ToString();
      SteelLabel.text = raidedSteel.ToString();

      var bonusAmmo = data.BonusResources[ResourceType.Ammo];
      var bonusSteel = data.BonusResources[ResourceType.Steel];
      if (data.ShieldBroken)
      {
        BrokenShield.SetActive(true);
        UnbrokenShield.SetActive(false);
      }
      else
      {
        UnbrokenShield.SetActive(true);
        BrokenShield.SetActive(false);
      }

      // The player wins as raider by breaking the shield, or as defender by keeping it. A raider
      // with an unbroken shield, or a defender whose shield broke, loses.
      bool isPlayerVictory = isRaider == data.ShieldBroken;
      if (isPlayerVictory)
      {
        WinLossLabel.text = Localization.Get(LocalizationKeys.RAID_LOG_WIN_MSG);
        WinLossLabel.effectColor = UiUtil.Instance().ColorTextOutlineYouWonAlert;
        RedBackground.gameObject.SetActive(false);
        GreenBackground.gameObject.SetActive(true);
      }
      else
      {
        WinLossLabel.text = Localization.Get(LocalizationKeys.RAID_LOG_LOSS_MSG);
        WinLossLabel.effectColor = UiUtil.Instance().ColorTextOutlineYouLostAlert;
        RedBackground.gameObject.SetActive(true);
        GreenBackground.gameObject.SetActive(false);
      }

      // Combined raided amount over combined total, floored. Max(1, ...) keeps the divisor at
      // least 1, so zero totals give 0. For example, 150 ammo and 50 steel raided out of 400 and
      // 400 gives 200 * 100 / 800 = 25.
      var percentage = Mathf.FloorToInt((raidedAmmo + raidedSteel) * 100.0f / Mathf.Max(1, totalAmmo + totalSteel));
      ResourcesRaidedPercentage.text = LocalizationUtil.LocPrint(LocalizationKeys.PERCENTAGE_VALUE, percentage.ToString());

      // Determine if replay button should be enabled or not.
      if (isReplayAvailable==true)
        ReplayButton.gameObject.SetActive(true);
      else
        ReplayButton.gameObject.SetActive(false);

      // Elapsed time is measured against the server clock, and the localized "ago" text is
      // appended after a space.
      var timeSpan = ServerClock.Now - data.StartDateTime;
      TimeAgoLabel.text = LocalizationUtil.TimeSpanToString(timeSpan) + " " + LocalizationUtil.LocPrint(LocalizationKeys.AGO);
      PopulateArmyPortraits();
      this.PortraitGrid.Reposition();
    }

    //------------------------------------------------------------------
    private void PopulateArmyPortraits()
    {
      // The first call creates the list. Later calls destroy the previous portraits so they do not
      // pile up in the grid.
      if (mPortraitList == null)
        mPortraitList = new List<UiRaidLogEntryPortrait>();
      else
        this.CleanUpPortraits();

      var childList = this.PortraitGrid.GetChildList();
      var portraitScale = new Vector3(UNIT_PORTRAIT_SCALE, UNIT_PORTRAIT_SCALE, 1.0f);
      // The sorted order of unit groups becomes the left-to-right order in the grid.
      foreach (var army in mRaidLogEntry.ExpendedUnits.GetUnitCountListSortedByType())
      {
        var uiRaidLogEntryPortrait = (GameObject)GameObject.Instantiate(
          this.UiRaidLogEntryPortraitPrefab, Vector3.zero, Quaternion.identity);
        // Parenting under the grid comes before the scale is set, so the 0.6 scale is local to the
        // grid.
        uiRaidLogEntryPortrait.transform.parent = PortraitGrid.transform;

        uiRaidLogEntryPortrait.transform.localScale = portraitScale;

        var uiPortrait = uiRaidLogEntryPortrait.GetComponent<UiRaidLogEntryPortrait>();

        var template = UnitTemplateModel.Instance().GetTemplateByName(army.UnitType);
        if (template != null)
        {
          var definition = template.FindDefinitionByLevel(army.Level);
          // A portrait is recorded in mPortraitList and the grid's child list only when a level
          // definition is found.
          if (definition != null)
          {
            uiPortrait.Initialize(definition.UiAssetId, army.Level, army.Count);
            mPortraitList.Add(uiPortrait);
            // The grid's child list is filled by hand, so Reposition lays out exactly these
            // transforms.
            childList.Add(uiRaidLogEntryPortrait.transform);
          }
        }
      }

      this.PortraitGrid.Reposition();
    }

    //------------------------------------------------------------------
    public void Dispose()
    {
      // Relies on mPortraitList existing, which requires Initialize to have run.
      CleanUpPortraits();
    }

    //------------------------------------------------------------------
    public void OnReplayButtonPressed()
    {
      // Replay data is requested before the inbox is hidden.
      mRaidLogEntry.RequestReplayData();

      mInboxScreen.Hide();
      SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
    }

    //------------------------------------------------------------------
    //------------------------------------------------------------------
    private void CleanUpPortraits()
    {
      // The grid's child list is emptied first so a later Reposition no longer refers to portraits
      // being destroyed.
      this.PortraitGrid.GetChildList().Clear();
      foreach (var uiPortrait in mPortraitList)
      {
        // Destroy takes effect only at the end of the frame, so each portrait is deactivated to
        // vanish immediately.
        uiPortrait.gameObject.SetActive(false);
        Destroy(uiPortrait.gameObject);
      }
      mPortraitList.Clear();
    }
  }
}
