/*
 * Base component for UI screens. It finds the navigator in Awake, holds the screen's animation
 * state and offers empty virtual hooks for hiding, escape handling, and entering or leaving the
 * top of the screen stack. Subclasses set AnimationState and then call DispatchAnimationState to
 * notify listeners, and call DispatchEscapePressed to raise the escape event. Neither dispatch
 * does anything when no handler is attached.
 */
using UnityEngine;

namespace TorviVia
{
	public class UiScreenBase : MonoBehaviour
	{
		public delegate void ScreenAnimationDelegate(UiScreenBase sender, UiAnimationStateBasic newState);
		public delegate void EscapePressedDelegate();

		protected UiNavigator mUiNavigator;

		private UiAnimationStateBasic mAnimationState;

		public bool EscapeEnabled = true;

		public event ScreenAnimationDelegate AnimationStateChanged;
		public event EscapePressedDelegate EscapePressed;

		public UiAnimationStateBasic AnimationState
		{
			get
			{
				return this.mAnimationState;
			}
			protected set
			{
				this.mAnimationState = value;
			}
		}

		//--------------------------------------
		protected virtual void Awake()
		{
			// Looks up a scene object named UINavigator; subclasses that override Awake must call
			// this base version for mUiNavigator to be set.
			mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
		}

		//--------------------------------------
		public virtual void Hide()
		{

		}

		//--------------------------------------
		public virtual void HandleEscapePressed()
		{

		}

		//--------------------------------------
		public virtual void HandleLeftTopUiScreenStack()
		{

		}

		//--------------------------------------
		public virtual void HandleEnteredTopUiScreenStack()
		{

		}

		//--------------------------------------
		protected void DispatchEscapePressed()
		{
			if(this.EscapePressed != null)
			{
				this.EscapePressed();
			}
		}

		//--------------------------------------
		protected void DispatchAnimationState()
		{
			if(this.AnimationStateChanged != null)
			{
				// Passes the stored state, so the AnimationState setter has to run before this
				// dispatch for listeners to see the new value.
				this.AnimationStateChanged(this, this.mAnimationState);
			}
		}
	}

}
