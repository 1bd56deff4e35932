/*
 * Fills a fixed pool of missed-attack rows from a list of raid log entries. The first rows receive
 * the raider names and start times and are placed in the grid, the unused rows are hidden, and the
 * grid is laid out and shown.
 */
using System.Collections.Generic;
using TorviVia;
using UnityEngine;


public class UiMissedAttacks : MonoBehaviour
{
  public UiMissedAttack[] MissedAttacks;

  public UIGrid MissedAttacksGrid;

  public void Show(List<RaidLogEntry> missedAttacks)
  {
    var childList = MissedAttacksGrid.GetChildList();
    // The grid's child list is rebuilt on each Show, so it holds only the rows used this time.
    childList.Clear();
    var world = World.Instance;
    for(int i = 0; i < missedAttacks.Count; i++)
    {
      string name = world.UserNameCache.GetName(missedAttacks[i].RaiderId);
      // A raider whose name is not in the cache is shown with an empty name.
      if(name == null) name = string.Empty;
      childList.Add(MissedAttacks[i].transform);
      MissedAttacks[i].transform.parent = MissedAttacksGrid.transform;
      MissedAttacks[i].transform.localScale = Vector3.one;
      MissedAttacks[i].Show(name, missedAttacks[i].StartDateTime);
    }

    // Rows past the number of entries are hidden so earlier contents do not remain visible.
    for(var i = missedAttacks.Count; i < MissedAttacks.Length; ++i)
    {
      MissedAttacks[i].Hide();
    }

    MissedAttacksGrid.Reposition();
    this.gameObject.SetActive(true);
    MissedAttacksGrid.Reposition();
  }


  public void Hide()
  {
    this.gameObject.SetActive(false);
  }
}
