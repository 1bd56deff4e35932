/*
 * Draws an 80 by 80 "Options" button 100 pixels in from the bottom-right corner on every GUI pass,
 * and activates the assigned dialog when it is clicked.
 */
using UnityEngine;

public class OpenDialogButton : MonoBehaviour {

	public GameObject Dialog;
	public string ButtonCaption;

	// Use this for initialization
	void Start () {
		
	}
	
	void OnGUI () {

		float btnX = Screen.width - 100;	
		float btnY = Screen.height - 100;
		float btnWidth = 80;
		float btnHeight = 80;
		if (GUI.Button(new Rect(btnX, btnY, btnWidth, btnHeight), "Options"))
		{
			if (Dialog != null)
			{
				Dialog.SetActive(true);
			}
		}
	}
}
