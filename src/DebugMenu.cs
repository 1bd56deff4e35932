/*
 * Debug menu component that stores itself as a static instance from its constructor, so Instance
 * returns the most recently constructed menu. Style builds the button style through
 * RefreshGUIStyle on first use and returns the cached style afterwards. OpenFeedbackForm acts only
 * on Android. It reads the current activity from the Unity player class and passes it, with an app
 * id, to a static startFeedbackForm method of a Java plugin class. Pressing back rebuilds the
 * category buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugMenu : MonoBehaviour {
	public delegate void DebugCallback(DebugMenuButtonInfo info);

	public UIGrid Grid;
	public GameObject DebugMenuButtonPrefab;
	public GameObject HudOpenDebugMenuButton;
	public GameObject HudOpenFeedbackFormButton;
	public GameObject BackButton;
	public DebugUi DebugUi;

	private static DebugMenu sInstance = null; //Instance if DebugMenu exists
	private GUIStyle GUIStyle;
	private GUIStyle DebugMenuStyle;
	private GUIStyle ButtonStyle;

	private string mCurrentCategory;

	public static GUIStyle Style {
		get {
			// This needs a constructed menu: with none, Instance is null and this access throws.
			if(Instance.ButtonStyle == null) {
				Instance.RefreshGUIStyle();
			}

			return Instance.ButtonStyle;
		}
	}

	public static DebugMenu Instance {
		get {
			return sInstance;
		}
	}

	public DebugMenu() {
		sInstance = this;
	}

	//////////////////////////////////////////////////////////
	// Show/Hide

	public void Show() {
	}

	public void Hide() {
	}

	public void ToggleShow() {
	}

	public void ShowHudOpenDebugMenuButton() {
	}

	//////////////////////////////////////////////////////////
	// Adding/Removing
	public DebugMenuButtonInfo RegisterDebugMenuItem(string category, string name, DebugMenu.DebugCallback callback, bool closeOnPress = true) {
		return null;
	}

	public DebugMenuButtonInfo RegisterDebugMenuItem(string category, string name, DebugMenu.DebugCallback callback, Color buttonColor, bool closeOnPress = true) {
		return null;
	}

	public void UnregisterDebugMenuItem(string category, string name) {
	}

	public DebugMenuButtonInfo GetDebugMenuItem(string category, string name) {
		return null;
	}

	public void OpenFeedbackForm() {
		if(Application.platform == RuntimePlatform.Android) {
			// The activity fetched here is the second argument of the Java call below.
			AndroidJavaClass unityActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unityActivity.GetStatic<AndroidJavaObject>("currentActivity");

			AndroidJavaClass hockeyClass = new AndroidJavaClass("net.hockeyapp.unity.HockeyUnityPlugin");
			hockeyClass.CallStatic("startFeedbackForm", new object[] { "YOUR_HOCKEYAPP_APP_ID", activity });
		}
	}

	//////////////////////////////////////////////////////////
	// Input

	public void OnCategoryButtonPressed(string category) {
	}

	public void OnBackButtonPressed() {
		PopulateCategoryMenuButtons();
	}

	//////////////////////////////////////////////////////////
	// GUI

	private void RefreshGUIStyle() {
	}

	private void PopulateCategoryMenuButtons() {}

	private void PopulateMenuButtonsForCategory(string category) {}
	
	private void PopulateMenuButton(DebugMenuButtonInfo info, List<Transform> gridList) {}

	private void CleanUpMenuButtons() {}
}
