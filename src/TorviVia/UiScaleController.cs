/*
 * Chooses between a phone-sized and a normal UI layout at startup and exposes the resulting scale
 * factor. On a device it measures screen height in inches from Screen.height and Screen.dpi,
 * falling back to raw pixel height when dpi is unavailable. For a small screen it lowers the
 * UIRoot manual height and shrinks the world-based container by the same ratio. In the editor it
 * instead polls the UIRoot manual height every two seconds. Start publishes the instance through
 * the static Instance property and waits for the World to exist before adding a debug menu toggle
 * that switches between the two layouts.
 */
using System.Collections;
using UnityEngine;

namespace TorviVia
{
	public class UiScaleController : MonoBehaviour
	{
		/// <summary>
		/// Screens at most this tall in inches get the phone layout; for example 1080 pixels at 400
		/// dpi is 2.7 inches and qualifies.
		/// </summary>
		private static float HEIGHT_THRESHOLD_INCHES = 3.0f;
		/// <summary>
		/// Pixel-height fallback, used only when dpi is not reported; heights below this value get
		/// the phone layout.
		/// </summary>
		private static float HEIGHT_THRESHOLD_RES = 1200;

		public UIRoot UiRoot;
		public GameObject WorldBasedContainer;

		private bool mDebugForcePhoneScale = false;
		private bool mIsSetForPhone = false;

		private static int UI_HEIGHT_PHONE = 1300;
		private static int UI_HEIGHT_NORMAL = 1536;

		/// <summary>
		/// Ratio of phone UI height to the UIRoot height, about 0.846 with these numbers; Start
		/// overwrites it from the scene's actual manual height.
		/// </summary>
		private float mPhoneScaleFactor = 1300.0f/1536.0f;
		private static UiScaleController sUiScaleController;

		/// <summary>
		/// Container x and y scale in the normal layout; the phone layout multiplies it by
		/// mPhoneScaleFactor, giving about 10.16 with the default ratio.
		/// </summary>
		private static float WORLD_BASED_CONTAINER_SCALE_NORMAL = 12f;

		//----------------------------------------
		public void Start()
		{
			// Computed before manualHeight may be lowered below, so the ratio compares the phone
			// height with the height the scene was configured with.
			mPhoneScaleFactor = (float)UI_HEIGHT_PHONE / (float)UiRoot.manualHeight;

			if(Application.isEditor)
			{
				StartCoroutine(EditorPollManualHeight());
			}
			else
			{
				// Screen.dpi is 0 when the platform cannot report it, so a non-positive value
				// selects the pixel-height check.
				if(Screen.dpi <= 0)
				{
					// Only if we have dpi info unavailable should we use Screen.Width/Screen.Height
					if(Screen.height < HEIGHT_THRESHOLD_RES)
					{
						UiRoot.manualHeight = UI_HEIGHT_PHONE;
						SetWorldBasedContainerForPhone();
						mIsSetForPhone = true;
					}
				}
				else
				{
					float sizeInInches = Screen.height / Screen.dpi;
					if(sizeInInches <= HEIGHT_THRESHOLD_INCHES)
					{
						UiRoot.manualHeight = UI_HEIGHT_PHONE;
						SetWorldBasedContainerForPhone();
						mIsSetForPhone = true;
					}
				}
			}

			// Instance stays null until this controller's Start has run.
			UiScaleController.Instance = this;
			StartCoroutine(RegisterDebugMenuButton());
		}

		/// <summary>
		/// Returns mPhoneScaleFactor while the phone layout is active and 1 otherwise.
		/// </summary>
		public float GetCurrentScaleFactor()
		{
			if(mIsSetForPhone)
			{
				return mPhoneScaleFactor;
			}
			return 1f;
		}

		//----------------------------------------
		protected IEnumerator EditorPollManualHeight()
		{
			while(true)
			{
				// Any manual height at or below the phone height counts as the phone layout. The
				// ratio uses the fixed normal height rather than the current one, which may
				// already have been lowered.
				mIsSetForPhone = UiRoot.manualHeight <= UI_HEIGHT_PHONE;
				mPhoneScaleFactor = (float)UI_HEIGHT_PHONE / (float)UI_HEIGHT_NORMAL;
				yield return new WaitForSeconds(2f);
			}
		}

		//----------------------------------------
		protected IEnumerator RegisterDebugMenuButton()
		{
			// World may not exist yet when Start runs, so this checks every two seconds before
			// registering.
			while(World.GetInstance() == null)
			{
				yield return new WaitForSeconds(2f);
			}

			World.GetInstance().DebugMenu.RegisterDebugMenuItem("UI", "Toggle Scale", new DebugMenu.DebugCallback(DEBUG_ToggleScale), true);
		}

		//--------------------------------------
		private void SetWorldBasedContainerForPhone ()
		{
			if(WorldBasedContainer != null)
			{
				Vector3 newScale = WorldBasedContainer.transform.localScale;
				// Only x and y are changed; z keeps its existing value.
				newScale.x = newScale.y = WORLD_BASED_CONTAINER_SCALE_NORMAL * mPhoneScaleFactor;
				WorldBasedContainer.transform.localScale = newScale;
			}
		}
		
		//--------------------------------------
		private void SetWorldBasedContainerForTablet ()
		{
			if(WorldBasedContainer != null)
			{
				Vector3 newScale = WorldBasedContainer.transform.localScale;
				newScale.x = newScale.y = WORLD_BASED_CONTAINER_SCALE_NORMAL;
				WorldBasedContainer.transform.localScale = newScale;
			}
		}

		//----------------------------------------
		private void DEBUG_ToggleScale(DebugMenuButtonInfo buttonInfo)
		{
			DebugForcePhoneScale = !DebugForcePhoneScale;
		}

		//----------------------------------------
		public static UiScaleController Instance
		{
			get {return sUiScaleController;}
			private set{sUiScaleController = value;}
		}

		//----------------------------------------
		public bool DebugForcePhoneScale
		{
			get { return mDebugForcePhoneScale;}
			// Setting this also applies the layout immediately. Turning it off restores the normal
			// height of 1536 even if the device chose the phone layout at startup.
			set
			{
				mDebugForcePhoneScale = value;
				mIsSetForPhone = value;
				if(mDebugForcePhoneScale)
				{
					UiRoot.manualHeight = UI_HEIGHT_PHONE;
					SetWorldBasedContainerForPhone();
				}
				else
				{
					UiRoot.manualHeight = UI_HEIGHT_NORMAL;
					SetWorldBasedContainerForTablet();
				}
			}
		}
	}
}
