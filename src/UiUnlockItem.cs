/*
 * Fades a building portrait in an unlock list according to its horizontal position inside a scroll
 * view's clip area. Start makes every child SpriteRenderer of the portrait transparent. Update
 * then sets each renderer's alpha every frame from VisiblityFactor, which is 0 whenever Initialize
 * was given no scroll view.
 */
using UnityEngine;
using TorviVia;

public class UiUnlockItem : MonoBehaviour
{
	public const float BUILDING_FADE_OFFSET = 150.0f;

	public UiBuildingPortrait BuildingPortrait;
	public UILabel InfoLabel;

	private UIScrollView mScrollView;
	/// <summary>
	/// Collected once in Start, so renderers added to the portrait later are not faded.
	/// </summary>
	private SpriteRenderer[] mSprites;

	public void Initialize(BuildingDefinition definition, string info, UIScrollView scrollView)
	{
		BuildingPortrait.Initialize(definition);
		InfoLabel.text = info;
		mScrollView = scrollView;
	}

	public void Start()
	{
		mSprites = BuildingPortrait.gameObject.GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer sprite in mSprites)
		{
			sprite.color = new Color(1, 1, 1, 0);
		}
	}

	public void Update()
	{
		foreach(SpriteRenderer sprite in mSprites)
		{
			sprite.color = new Color(1, 1, 1, VisiblityFactor());
		}
	}

	private float VisiblityFactor()
	{
		if(mScrollView != null)
		{
			Vector4 clip = mScrollView.panel.finalClipRegion;
			Vector3 pos = (transform.localPosition + transform.parent.localPosition) * UiScaleController.Instance.GetCurrentScaleFactor();
			float spriteWidth = (float)BuildingPortrait.PortraitWidth * UiScaleController.Instance.GetCurrentScaleFactor();

			// The visible band is the clip region narrowed by BUILDING_FADE_OFFSET on both sides;
			// with clip centre 0 and width 1000 it runs from -350 to 350.
			float left = clip.x - clip.z * 0.5f + BUILDING_FADE_OFFSET;
			float right = clip.x + clip.z * 0.5f - BUILDING_FADE_OFFSET;
			float spriteLeft = pos.x - spriteWidth * 0.5f;
			float spriteRight = pos.x + spriteWidth * 0.5f;

			if(spriteRight >= left && spriteLeft <= right)
			{
				// Alpha is the smaller distance between a sprite edge and the opposite band edge,
				// in sprite widths. A 200-wide sprite at x 300 gives min(3.75, 0.75) = 0.75.
				float a = Mathf.Abs((spriteRight - left) / spriteWidth);
				float b = Mathf.Abs((spriteLeft - right) / spriteWidth);
				return Mathf.Min(a, b);
			}
			else if(spriteLeft >= left && spriteRight <= right)
			{
				return 1.0f;
			}
			else
			{
				return 0.0f;
			}
		}
		return 0.0f;
	}
}
