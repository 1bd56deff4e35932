// Stand-in for the NGUI UI toolkit: UIButtonColor, UIButton and UIInput.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Colours the widget of tweenTarget (default: its own GameObject) by state.</summary>
public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;
    private Color mDefaultColor;
    private bool mInitDone;
    private State mState;

    /// <summary>The widget's colour when first asked for, unless set.</summary>
    public Color defaultColor { get { Init(); return mDefaultColor; } set { Init(); mDefaultColor = value; } }

    internal virtual bool Usable { get { return enabled; } }

    private UIWidget Widget { get { return (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>(); } }

    private void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        UIWidget w = Widget;
        mDefaultColor = w != null ? w.color : Color.white;
    }

    /// <summary>Colours are applied at once (no colour tween), instant or not.</summary>
    public void SetState(State state, bool instant)
    {
        Init();
        mState = state;
        UIWidget w = Widget;
        if (w != null) w.color = state == State.Hover ? hover : state == State.Pressed ? pressed : state == State.Disabled ? disabledColor : mDefaultColor;
    }

    public void UpdateColor(bool instant) { SetState(mState, instant); }

    protected void OnPress(bool isPressed) { if (Usable) SetState(isPressed ? State.Pressed : State.Normal, true); }
}

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    private bool mIsEnabled = true;

    /// <summary>A disabled button is skipped by UICamera's hit test, as NGUI turns its collider off.</summary>
    public bool isEnabled
    {
        get { return enabled && mIsEnabled; }
        set { mIsEnabled = value; SetState(value ? State.Normal : State.Disabled, true); }
    }

    internal override bool Usable { get { return isEnabled; } }

    private void OnClick() { if (isEnabled) EventDelegate.Run(onClick); }
}

/// <summary>Holds the typed value (shown on label), fires onChange when it changes and onSubmit on Submit().</summary>
public class UIInput : MonoBehaviour
{
    public UILabel label;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    private string mValue = "";

    public bool isSelected { get; set; }

    public string value
    {
        get { return mValue; }
        set
        {
            if ((value ?? "") == mValue) return;
            mValue = value ?? "";
            if (label != null) label.text = mValue;
            EventDelegate.Run(onChange);
        }
    }

    public void RemoveFocus() { isSelected = false; }

    /// <summary>For the start: the player ends the typing (the return key).</summary>
    public void Submit() { EventDelegate.Run(onSubmit); }
}
