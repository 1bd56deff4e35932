/*
 * Becomes NGUI's fall-through target, so input that hits no UI widget is delivered here, and
 * re-raises each message as a C# event. UICamera calls OnPress, OnClick, OnDoubleClick, OnDrag and
 * OnScroll, which forward to any subscribers and do nothing when there are none.
 */
using UnityEngine;

#region UiInputProxyEvents
public delegate void UiOnPress(bool isDown);
public delegate void UiOnClick();
public delegate void UiOnDoubleClick();
public delegate void UiOnDrag(Vector2 delta);
public delegate void UiOnScroll(float delta);
#endregion 

namespace TorviVia
{
    public class UiInputProxy : MonoBehaviour
    {
        public void Start()
        {
            // Registered in Start, so no fall-through input reaches this object before its first
            // frame.
            UICamera.fallThrough = this.gameObject;
        }

        #region UiInputProxyEvents

        public event UiOnPress OnPressEvent;
        public event UiOnClick OnClickEvent;
        public event UiOnDoubleClick OnDoubleClickEvent;
        public event UiOnDrag OnDragEvent;
        public event UiOnScroll OnScrollEvent;

        public void OnPress(bool isDown)
        {
            if (OnPressEvent != null) OnPressEvent(isDown);
        }

        public void OnClick()
        {
            if (OnClickEvent != null) OnClickEvent();
        }

        public void OnDoubleClick()
        {
            if (OnDoubleClickEvent != null) OnDoubleClickEvent();
        }

        public void OnDrag(Vector2 delta)
        {
            if (OnDragEvent != null) OnDragEvent(delta);
        }

        public void OnScroll(float delta)
        {
            if (OnScrollEvent != null) OnScrollEvent(delta);
        }

        #endregion
    }
}
