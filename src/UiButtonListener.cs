/*
 * Raises a ButtonPressed event with empty arguments when ButtonPressedCallback is invoked; with no
 * subscribers nothing happens.
 */
using UnityEngine;
using System;

public class UiButtonListener : MonoBehaviour
{
    public delegate void ButtonPressedEventHandler(UiButtonListener sender, EventArgs e);
    public event ButtonPressedEventHandler ButtonPressed;

    public virtual void OnButtonPressed(EventArgs e)
    {
	    if (ButtonPressed != null) {
		   ButtonPressed(this, e);
	    }
    }

    public void ButtonPressedCallback()
    {
        this.OnButtonPressed(EventArgs.Empty);
    }

}
