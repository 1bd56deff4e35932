/*
 * Holds a category's purchase options and ids, and reports whether any option flags a new-item
 * notification and how many do.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreCategory 
{
	public List<PurchaseOption> Contents;
	public StoreCategory() 
	{
		Contents = new List<PurchaseOption>();
	}

	public bool ShowNewItemNotification
	{
		get
		{
			// Stops at the first flagged option, so an empty Contents gives false.
			foreach(PurchaseOption po in Contents) 
			{
				if(po.ShowNewItemNotification) {
					return true;
				}
			}
			return false;
		}
	}

	public int NumItemNotifications
	{
		get
		{
			int numNotifications = 0;
			foreach(PurchaseOption po in Contents) 
			{
				if(po.ShowNewItemNotification) {
					numNotifications++;
				}
			}
			return numNotifications;
		}
	}

	public string LocName { get; set; }
	public string ID { get; set; }
	public string AssetId { get; set; }
}
