/*
 * Displays one missed-attack row with the raider's name and how long ago the attack started,
 * measured on the server clock, and activates the row.
 */
using UnityEngine;
using System;

public class UiMissedAttack : MonoBehaviour
{
  public UILabel NameLabel;
  public UILabel TimeLabel;

  public void Show(string name, DateTime attackStartTime)
  {
    NameLabel.text = name;
    TimeSpan raidTime = ServerClock.Now - attackStartTime;
    // A start time later than the server clock would give a negative span, so the display is
    // clamped to a zero duration.
    if(ServerClock.Now < attackStartTime)
    {
      raidTime = new TimeSpan();
    }
    TimeLabel.text = LocalizationUtil.LocPrint(LocalizationKeys.POPUP_MISSED_ATTACKS_TIME_AGO, LocalizationUtil.TimeSpanToString(raidTime));
    gameObject.SetActive(true);
  }

  public void Hide()
  {
    gameObject.SetActive(false);
  }
}
