/*
 * Plain data for one debug menu entry: its category, label, callback, button color, CloseOnPress
 * flag and whether it is a category button. The constructor does not set Value.
 */
using UnityEngine;

public class DebugMenuButtonInfo {
	public readonly static Color DEFAULT_BUTTON_COLOR = new Color(1, 1, 1);

	public bool CloseOnPress;
	public DebugMenu.DebugCallback Callback;

	public string Category;
	public string Text;
	public string Value;
	public bool IsCategoryButton;
	public Color ButtonColor;

	public DebugMenuButtonInfo(string category, string text, DebugMenu.DebugCallback callback, bool closeOnPress, Color buttonColor, bool isCategoryButton = false) {
		Category = category;
		Text = text;
		CloseOnPress = closeOnPress;
		Callback = callback;
		ButtonColor = buttonColor;
		IsCategoryButton = isCategoryButton;
	}
}
