/*
 * Runs a row of context buttons for the selected building or hero. ShowMenu and HideMenu only
 * record requests; Update applies them on later frames. Update shows the menu when idle, rebuilds
 * it by fading out and back in when the button list changes, polls building and construction state
 * to rebuild, and otherwise updates each button every frame. The populators build button lists
 * from a shared pool, compared by count and type, and the fades are tracked with mIsShowing and
 * mIsAnimating.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
	public class SelectionContextMenu : MonoBehaviour
	{
		private SelectBuilding mSelectBuildingRef;

		private World mWorldRef;

		private EntityBase mEntityRef;

		private bool mIsShowing;

		private List<SelectionContextMenuButtonBase> mActiveButtonList;

		private ConstructionState mLastBuildingConstructionState;

		private BuildingState mLastBuildingState;

		private bool mRequiresConstruction;

		private List<SelectionContextMenuButtonBase> mNewButtons;

		private bool mAreButtonsDirty;

		private bool mIsAnimating;

		private bool mRequestShow;

		private bool mRequestHide;

		public float ButtonWidth;

		public float ButtonSpacing;

		public SelectionContextMenuButtonPool ButtonPool;

		public UILabel EntityLabel;

		public TweenPosition IntroPositionAnim;

		public TweenPosition OutroPositionAnim;

		public TweenAlpha AlphaAnim;

		public EntityBase SelectedEntity
		{
			get
			{
				return mEntityRef;
			}
		}

		public void ShowMenu(World world, EntityBase entity)
		{
			if (mSelectBuildingRef == null)
			{
				// The SelectBuilding component is looked up by GameObject name once and cached.
				mSelectBuildingRef = GameObject.Find("SelectBuilding").GetComponent<SelectBuilding>();
			}
			if (entity == null)
			{
				return;
			}
			// The list is only computed here, not shown, so it can be compared with the active
			// buttons; Update builds and shows it later.
			GetNewButtons(world, entity);
			mRequestShow = true;
			mRequestHide = false;
		}

		public void HideMenu()
		{
			mRequestShow = false;
			mRequestHide = true;
		}

		/// <summary>
		/// When shown, this fades out with a show request pending, so Update rebuilds the menu once
		/// the fade-out ends. When hidden it does nothing.
		/// </summary>
		public void Refresh()
		{
			if (mIsShowing)
			{
				mRequestShow = true;
				AnimateOut();
			}
		}

		public void Update()
		{
			// Without a selected entity nothing runs, including a pending hide or show request.
			if (!(mEntityRef != null))
			{
				return;
			}
			if (mRequestHide)
			{
				Hide();
				return;
			}
			if (mIsShowing)
			{
				// A changed list waits for any running fade to end before the rebuild starts.
				if (mAreButtonsDirty)
				{
					if (!mIsAnimating)
					{
						Refresh();
					}
					return;
				}
				if (HasConstructionStatusChanged())
				{
					GetNewButtons(mWorldRef, mEntityRef);
					if (mAreButtonsDirty)
					{
						Refresh();
					}
					else
					{
						// The same buttons stay: the new states are kept so the buttons update again.
						mLastBuildingState = (mEntityRef as BuildingBase).BuildingState;
						mLastBuildingConstructionState = mEntityRef.EntityState.ConstructionState;
					}
				}
				else if (mActiveButtonList != null && mActiveButtonList.Count > 0)
				{
					{
						// The button list is unchanged, so each button refreshes itself against
						// this menu.
						foreach (SelectionContextMenuButtonBase activeButton in mActiveButtonList)
						{
							activeButton.UpdateButton(this);
						}
						return;
					}
				}
			}
			else if (!mIsAnimating && (HasConstructionStatusChanged() || mRequestShow))
			{
				Show();
			}
		}

		private bool HasConstructionStatusChanged()
		{
			BuildingBase buildingBase = mEntityRef as BuildingBase;
			// Only entities that SetNewButtons marked as buildings are polled. Any BuildingState
			// change counts. A construction state change counts only when the new state is not
			// complete, so finishing construction alone triggers nothing here.
			return mRequiresConstruction && buildingBase != null && (buildingBase.BuildingState != mLastBuildingState || (buildingBase.EntityState.ConstructionState != mLastBuildingConstructionState && buildingBase.EntityState.ConstructionState != ConstructionState.State_Complete));
		}

		private void RefreshEntityLabel()
		{
			string text = null;
			if (null != mEntityRef)
			{
				// A hero shows its stats name and any other entity its localized definition name;
				// an empty result hides the label.
				text = (mEntityRef.IsOfType(EntityType.Hero) ? (mEntityRef as Hero).Stats.Name : LocalizationUtil.LocPrint(mEntityRef.EntityDefinition.LocName));
			}
			if (!string.IsNullOrEmpty(text))
			{
				EntityLabel.text = text;
				EntityLabel.gameObject.SetActive(true);
			}
			else
			{
				EntityLabel.gameObject.SetActive(false);
			}
		}

		private void Show()
		{
			mRequestShow = false;
			mRequestHide = false;
			// The old buttons are cleared first, so GetNewButtons sees an empty active list. Any
			// non-empty new list then counts as changed and is stored for SetNewButtons.
			CleanupActiveButtons();
			GetNewButtons(mWorldRef, mEntityRef, true, true);
			SetNewButtons();
			RefreshEntityLabel();
		}

		private void Hide()
		{
			mRequestShow = false;
			mRequestHide = false;
			if (mIsShowing)
			{
				AnimateOut();
			}
			EntityLabel.gameObject.SetActive(false);
			// Dropping the entity stops Update from acting until ShowMenu selects one again.
			mEntityRef = null;
		}

		private void AnimateIn()
		{
			if (!mIsShowing)
			{
				mIsShowing = true;
				mIsAnimating = true;
				// Buttons may have been left at alpha 0 by the last fade-out, so they are made
				// visible before the menu widget fades in.
				SetActiveButtonAlphas(1f);
				UpdateButtonAnimationStatus(true);
				base.gameObject.GetComponent<UIWidget>().alpha = 0f;
				AlphaAnim.from = 0f;
				AlphaAnim.to = 1f;
				AlphaAnim.ResetToBeginning();
				AlphaAnim.PlayForward();
				// The menu jumps to the tween's start point before playing, so each fade-in slides
				// from the same place.
				base.gameObject.transform.position = IntroPositionAnim.from;
				IntroPositionAnim.ResetToBeginning();
				IntroPositionAnim.PlayForward();
				RepositionActiveButtons();
			}
		}

		/// <summary>
		/// End of the fade-in: buttons may react again, and Update may start another rebuild.
		/// </summary>
		public void OnAnimateInComplete()
		{
			UpdateButtonAnimationStatus(false);
			mIsAnimating = false;
		}

		private void AnimateOut()
		{
			if (mIsShowing)
			{
				mIsShowing = false;
				mIsAnimating = true;
				UpdateButtonAnimationStatus(true);
				base.gameObject.GetComponent<UIWidget>().alpha = 1f;
				AlphaAnim.from = 1f;
				AlphaAnim.to = 0f;
				AlphaAnim.ResetToBeginning();
				AlphaAnim.PlayForward();
				base.gameObject.transform.position = OutroPositionAnim.from;
				OutroPositionAnim.ResetToBeginning();
				OutroPositionAnim.PlayForward();
			}
		}

		/// <summary>
		/// When a show is pending, the buttons stay marked as animating; CleanupActiveButtons
		/// resets them in Show. The buttons are hidden through alpha, not deactivated.
		/// </summary>
		public void OnAnimateOutComplete()
		{
			if (!mRequestShow)
			{
				UpdateButtonAnimationStatus(false);
			}
			SetActiveButtonAlphas(0f);
			mIsAnimating = false;
			mIsShowing = false;
		}

		private void RepositionActiveButtons()
		{
			if (mActiveButtonList == null)
			{
				return;
			}
			int index = 0;
			// Buttons are centred on zero at a pitch of width plus spacing. For example, 3 buttons
			// of width 100 with spacing 20 have a pitch of 120: the first is at 2 × 120 / -2 =
			// -120, giving -120, 0 and 120.
			float firstPosition = (float)(mActiveButtonList.Count - 1) * (ButtonWidth + ButtonSpacing) / -2f;
			foreach (SelectionContextMenuButtonBase activeButton in mActiveButtonList)
			{
				float inPosition = firstPosition + (float)index * (ButtonWidth + ButtonSpacing);
				activeButton.SetAnimXPosition(inPosition);
				index++;
			}
		}

		private void UpdateButtonAnimationStatus(bool isAnimating)
		{
			if (mActiveButtonList == null)
			{
				return;
			}
			foreach (SelectionContextMenuButtonBase activeButton in mActiveButtonList)
			{
				activeButton.IsAnimating = isAnimating;
			}
		}

		private void CleanupActiveButtons()
		{
			if (mActiveButtonList != null)
			{
				foreach (SelectionContextMenuButtonBase activeButton in mActiveButtonList)
				{
					activeButton.IsAnimating = false;
					activeButton.ClearEntityReferences();
					activeButton.gameObject.SetActive(false);
				}
				// The list is cleared in place, and the construction flag is reset only when a
				// list existed.
				mActiveButtonList.Clear();
				mRequiresConstruction = false;
			}
		}

		private void GetNewButtons(World world, EntityBase entity, bool shouldSetActive = false, bool shouldInitialize = false)
		{
			// mNewButtons is filled only when the result is marked dirty below.
			mNewButtons = null;
			List<SelectionContextMenuButtonBase> newButtons = null;
			bool buttonsChanged = false;
			SelectionContextMenuPopulator selectionContextMenuPopulator = null;
			// Entities matching the building, wall, gate or barricade mask use the gate or base
			// populator, heroes use the hero populator, and any other entity gets a null list.
			if (entity.IsOfType(EntityType.Building | EntityType.Wall | EntityType.Gate | EntityType.Barricade))
			{
				BuildingBase buildingBase = entity as BuildingBase;
				if (entity.IsOfType(EntityType.Gate))
				{
					selectionContextMenuPopulator = new ScmPopulatorGate();
					newButtons = selectionContextMenuPopulator.Initialize(world, entity, mSelectBuildingRef, ButtonPool, shouldSetActive, shouldInitialize);
				}
				else
				{
					selectionContextMenuPopulator = new SelectionContextMenuPopulator();
					newButtons = selectionContextMenuPopulator.Initialize(world, entity, mSelectBuildingRef, ButtonPool, shouldSetActive, shouldInitialize);
				}
			}
			else if (entity.IsOfType(EntityType.Hero))
			{
				selectionContextMenuPopulator = new ScmPopulatorHero();
				newButtons = selectionContextMenuPopulator.Initialize(world, entity, mSelectBuildingRef, ButtonPool, shouldSetActive, shouldInitialize);
			}
			// Lists are compared by count and by each button's runtime type, not by object
			// identity. Two null lists count as unchanged, and exactly one null counts as changed.
			if (newButtons != null && mActiveButtonList != null)
			{
				if (newButtons.Count != mActiveButtonList.Count)
				{
					buttonsChanged = true;
				}
				else
				{
					for (int i = 0; i < newButtons.Count; i++)
					{
						if (!object.ReferenceEquals(newButtons[i].GetType(), mActiveButtonList[i].GetType()))
						{
							buttonsChanged = true;
							break;
						}
					}
				}
			}
			else if (newButtons != mActiveButtonList)
			{
				buttonsChanged = true;
			}
			// A different entity, by reference or ID, or a changed list replaces the stored world,
			// entity and new list and marks them dirty.
			if (null == mEntityRef || mEntityRef.ID != entity.ID || mEntityRef != entity || buttonsChanged)
			{
				mWorldRef = world;
				mEntityRef = entity;
				mNewButtons = newButtons;
				mAreButtonsDirty = true;
			}
			else
			{
				mAreButtonsDirty = false;
			}
			if (selectionContextMenuPopulator != null)
			{
				selectionContextMenuPopulator.Dispose();
			}
		}

		private void SetNewButtons()
		{
			if (mEntityRef.IsOfType(EntityType.Building | EntityType.Wall | EntityType.Gate | EntityType.Barricade))
			{
				// The building's current states become the baseline that
				// HasConstructionStatusChanged polls against.
				mRequiresConstruction = true;
				BuildingBase buildingBase = mEntityRef as BuildingBase;
				mLastBuildingState = buildingBase.BuildingState;
				mLastBuildingConstructionState = buildingBase.EntityState.ConstructionState;
			}
			else
			{
				mRequiresConstruction = false;
			}
			mActiveButtonList = mNewButtons;
			mAreButtonsDirty = false;
			// An empty or null list leaves the menu hidden.
			if (mActiveButtonList != null && mActiveButtonList.Count > 0)
			{
				AnimateIn();
			}
		}

		private void SetActiveButtonAlphas(float alpha)
		{
			if (mActiveButtonList != null)
			{
				foreach (SelectionContextMenuButtonBase activeButton in mActiveButtonList)
				{
					UIWidget component = activeButton.gameObject.GetComponent<UIWidget>();
					// Buttons without a UIWidget keep their alpha.
					if (component != null)
					{
						component.alpha = alpha;
					}
				}
			}
		}
	}
}
