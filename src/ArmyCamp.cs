/*
 * Army camp building that, on each active update, compares the housing space used by attacker
 * reserves with the total housing space, and reacts when that space is full. The no-vacancy sign's
 * Animator is turned on when the camp becomes full. When it stops being full, the Animator is
 * turned off and the sign's first sprite is put back. A floating full-capacity icon is registered
 * with the icon manager and hidden while the camp is selected. It is unregistered once the camp is
 * no longer full, complete or allowed icons. Setup must run first, because it stores the sprite,
 * places the sign and finds the manager.
 */
using System.Runtime.ConstrainedExecution;
using UnityEngine;

//Army camp shows a no vacancy sign and a floating icon when
//the attacker reserves fill all of the available housing space.
public class ArmyCamp : BuildingBase {
	public Animator NoVacancySign;
	public SpriteRenderer NoVacancySpriteRenderer;

	Sprite mInitialSprite;
	/// <summary>
	/// True while the sign is enabled, so the sign changes only when fullness changes.
	/// </summary>
	bool mAnimating;

	TorviVia.UiFloatingIconManager mFloatingIconManager;
	UiFloatingSpeechBubble mFloatingIcon;

	public bool FloatingIconsEnabled { get; set; }

	public ArmyCamp() : base() {
		FloatingIconsEnabled = true;
	}
	
	public override void Setup(EntityDefinition definition, long id = 0) {
		base.Setup(definition, id);

		mAnimating = false;
		NoVacancySign.enabled = false;
		mInitialSprite = NoVacancySpriteRenderer.sprite;

		Vector3 position = mWorld.GridToWorldPosition(EntityState.CurrentCell.x + EntityDefinition.StackAnchor1.x, EntityState.CurrentCell.y + EntityDefinition.StackAnchor1.y);
		NoVacancySign.transform.position = position;

		mFloatingIconManager = GameObject.Find("FloatingIconManager").GetComponent<TorviVia.UiFloatingIconManager>();
	}

	public override void OnDestroy() {
		base.OnDestroy();

		if(mFloatingIcon != null) {
			mFloatingIconManager.UnregisterForIcon(this);
			mFloatingIcon = null;
		}

		mFloatingIconManager = null;
	}

	public int GetMaxCapacity() {
		return EntityDefinition.UnitCapacity;
	}

	protected override void UpdateActive() {
		base.UpdateActive();

		// Reserves using 20 of 20 housing space count as full, as does any use above the total.
		bool isFull = World.Instance.CalculateAttackerReservesHousingSpace() >= BuildingList.GetTotalHousingSpace();
		if(isFull && !mAnimating) {
			mAnimating = true;
			NoVacancySign.enabled = true;
		} else if(!isFull && mAnimating) {
			mAnimating = false;
			NoVacancySign.enabled = false;
			NoVacancySpriteRenderer.sprite = mInitialSprite;
		}

		if (FloatingIconsEnabled && isFull && EntityState.ConstructionState == ConstructionState.State_Complete) {
			// While the camp is selected, the icon is hidden but kept, so deselecting shows it
			// again instead of registering a new one.
			if (SelectBuilding != null && SelectBuilding.CurrentSelection == this) {
				if (mFloatingIcon != null) {
					mFloatingIcon.Hide();
				}
			} else {
				if (mFloatingIcon == null) {
					mFloatingIcon = mFloatingIconManager.RegisterForIcon(this, TorviVia.UiFloatingIconId.FULL_CAPACITY).GetComponent<UiFloatingSpeechBubble>();
				} else {
					mFloatingIcon.Show();
				}
			}
		} else if (mFloatingIcon != null) {
			mFloatingIconManager.UnregisterForIcon(this);
			mFloatingIcon = null;
		}
	}

	public override void UpdatePosition() {
		base.UpdatePosition();

		Vector3 position = mWorld.GridToWorldPosition(EntityState.CurrentCell.x + EntityDefinition.StackAnchor1.x, EntityState.CurrentCell.y + EntityDefinition.StackAnchor1.y);
		NoVacancySign.transform.position = position;
	}
}
