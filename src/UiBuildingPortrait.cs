/*
 * Builds a layered building preview from up to three sprites looked up by name in SpriteManager: a
 * base, the main body, and one feature layer that is a turret frame if one exists or else an
 * animation frame. Initialize derives each sprite name from the definition's prefix and level,
 * scales all layers together from PortraitWidth, and shifts them sideways by the footprint's
 * width-to-height ratio. It stacks them with fixed sorting orders so the feature draws over the
 * main layer, which draws over the base, and then sets up each renderer's material through
 * SpriteManager.
 */
using UnityEngine;

public class UiBuildingPortrait : MonoBehaviour
{
	private const float SPRITE_TO_UI_BUILDING_SCALE = 0.05f;	// 256 unity units * 0.05 = 12.8 which is the original size of Barracks sprites so scaling is consistent across all buildings.
	/// <summary>
	/// Fraction of PortraitWidth by which the Machine Gun feature layer is raised above the main
	/// layer.
	/// </summary>
	private const float SPRITE_TO_UI_TURRET_OFFSET = 0.43f;
	private const float IMAGE_COW_TRAP_SCALE_FACTOR = 1.5f; // Additional image scale factor for cowtrap
	private const float IMAGE_SMALL_BUILDING_SCALE_FACTOR = 2.0f;  // Additional image scale factor for small width buildings
	private const float IMAGE_FIREWORKS_SCALE_FACTOR = 2.5f; // Additional image scale factor for fireworks trap
	/// <summary>
	/// Compared with Height + Width: a 2x2 footprint sums to 4 and is doubled, while a 3x3
	/// footprint sums to 6 and is not.
	/// </summary>
	private const float IMAGE_SMALL_BUILDING_DIMENSION_SUM = 5.0f; // For the small width buildings threshold

	/// <summary>
	/// Sprite names are prefix + postfix + two-digit level. Turret and anim names also add the
	/// night suffix and a frame suffix, so a level 3 turret at night ends in
	/// "_turret_lvl03_night_0".
	/// </summary>
	private const string ASSET_MAIN_POSTFIX = "_main_lvl";
	private const string ASSET_BASE_POSTFIX = "_base_lvl";
	private const string ASSET_TURRET_POSTFIX = "_turret_lvl";
	private const string ASSET_TURRET_FRAME = "_0";
	private const string ASSET_MG_FRAME = "_5";
	private const string ASSET_ANIM_POSTFIX = "_anim_lvl";
	private const string ASSET_ANIM_FRAME = "_1";

	public SpriteRenderer MainPortrait;
	public SpriteRenderer BasePortrait;
	public SpriteRenderer FeaturePortrait;
	public int PortraitWidth;
	public int SortingLayerId;
	/// <summary>
	/// Sorting orders on the shared layer: base 2500 draws below main 2501, which draws below
	/// feature 2502.
	/// </summary>
	public int SortingLayerDepthBase = 2500;
	public int SortingLayerDepthMain = 2501;
	public int SortingLayerDepthFeature = 2502;

	/// <summary>
	/// Each call overwrites the sprite, scale, x position, sorting and material of all three
	/// renderers, so one portrait can be reinitialised for another definition. When
	/// shouldDefaultToLvl1Base is true, a missing base sprite falls back to the level 01 base.
	/// </summary>
	public void Initialize(BuildingDefinition definition, bool shouldDefaultToLvl1Base = true)
	{
		string prefix = definition.SpritePrefix;
		int level = definition.SpriteLevel;
		string skinPostfix = SpriteManager.Instance.IsNightManager ? "_night" : string.Empty;

		// Scale grows linearly with width: a PortraitWidth of 200 gives 200 * 0.05 = 10.
		float uiBuildingScale = PortraitWidth * SPRITE_TO_UI_BUILDING_SCALE;

		// MG has different turret frame
		string turretFrame = ASSET_TURRET_FRAME;
		if (definition.Name == "Machine Gun")
		{
			turretFrame = ASSET_MG_FRAME;
		}

		Sprite mainSprite = SpriteManager.Instance.GetSprite(prefix + ASSET_MAIN_POSTFIX + level.ToString("D2"));
		Sprite baseSprite = SpriteManager.Instance.GetSprite(prefix + ASSET_BASE_POSTFIX + level.ToString("D2"));
		// The night suffix applies only to turret and anim names; main and base names never carry
		// it.
		Sprite turretSprite = SpriteManager.Instance.GetSprite(prefix + ASSET_TURRET_POSTFIX + level.ToString("D2") + skinPostfix + turretFrame);
		Sprite animSprite = SpriteManager.Instance.GetSprite(prefix + ASSET_ANIM_POSTFIX + level.ToString("D2") + skinPostfix + ASSET_ANIM_FRAME);
		Sprite featureSprite = null;

		// A null sprite or one named "missing" counts as absent. A turret frame takes priority
		// over an anim frame, and with neither the feature layer gets no sprite.
		if (turretSprite != null && turretSprite.name != "missing")
		{
			featureSprite = turretSprite;

			// Account for sprite asset registration error
			if (definition.Name == "Machine Gun")
			{
				Vector3 mainPortraitPosition = MainPortrait.transform.localPosition;
				// Only the y survives from this position, because x and z are overwritten below
				// when every layer gets the pivot offset; that keeps the raise of 0.43 *
				// PortraitWidth.
				FeaturePortrait.transform.localPosition = new Vector3(mainPortraitPosition.x, mainPortraitPosition.y + (SPRITE_TO_UI_TURRET_OFFSET * PortraitWidth), mainPortraitPosition.z);
			}
			else
			{
				FeaturePortrait.transform.localPosition = MainPortrait.transform.localPosition;
			}
		}
		else if (animSprite != null && animSprite.name != "missing")
		{
			featureSprite = animSprite;
		}

		// A null base stays null; only the "missing" name triggers the level 01 fallback or
		// clearing.
		if (baseSprite != null && baseSprite.name == "missing")
		{
			if (shouldDefaultToLvl1Base)
			{
				baseSprite = SpriteManager.Instance.GetSprite(prefix + ASSET_BASE_POSTFIX + "01");
				if (baseSprite != null && baseSprite.name == "missing")
				{
					baseSprite = null;
				}
			}
			else
			{
				baseSprite = null;
			}
		}

		// The horizontal shift comes from the footprint ratio. Width 3, Height 3 gives 1 - 3/6 =
		// 0.5 and no shift, while Width 2, Height 4 gives 1 - 2/6 ≈ 0.667, moving layers right by
		// about 0.167 * PortraitWidth.
		float pivotOffset = 1.0f - ((float)definition.Width / (float)(definition.Height + definition.Width));
		Vector3 uiBuildingScaleVec = new Vector3(uiBuildingScale, uiBuildingScale, 1.0f);

		// Account for inconsistent sprite dimensions
		float heightPlusWidth = definition.Height + definition.Width;
		// Only one multiplier applies. The named traps are checked first, so they skip the
		// small-footprint rule even when their footprint sum is 5 or less.
		if (definition.Name == "CowTrap")
		{
			uiBuildingScaleVec *= IMAGE_COW_TRAP_SCALE_FACTOR;
		}
		else if (definition.Name == "BombTrap" || definition.Name == "SpinTrap")
		{
			uiBuildingScaleVec *= IMAGE_FIREWORKS_SCALE_FACTOR;
		}
		else if (heightPlusWidth <= IMAGE_SMALL_BUILDING_DIMENSION_SUM)
		{
			uiBuildingScaleVec *= IMAGE_SMALL_BUILDING_SCALE_FACTOR;
		}

		MainPortrait.sprite = mainSprite;
		MainPortrait.transform.localScale = uiBuildingScaleVec;
		// All layers share the same scale and x so they stay aligned; y is kept from each
		// renderer's current position and z is reset to 0.
		MainPortrait.transform.localPosition = new Vector3((pivotOffset - 0.5f) * PortraitWidth, MainPortrait.transform.localPosition.y, 0.0f);
		MainPortrait.sortingLayerID = SortingLayerId;
		MainPortrait.sortingOrder = SortingLayerDepthMain;

		BasePortrait.sprite = baseSprite;
		BasePortrait.transform.localScale = uiBuildingScaleVec;
		BasePortrait.transform.localPosition = new Vector3((pivotOffset - 0.5f) * PortraitWidth, BasePortrait.transform.localPosition.y, 0.0f);
		BasePortrait.sortingLayerID = SortingLayerId;
		BasePortrait.sortingOrder = SortingLayerDepthBase;

		FeaturePortrait.sprite = featureSprite;
		FeaturePortrait.transform.localScale = uiBuildingScaleVec;
		FeaturePortrait.transform.localPosition = new Vector3((pivotOffset - 0.5f) * PortraitWidth, FeaturePortrait.transform.localPosition.y, 0.0f);
		FeaturePortrait.sortingLayerID = SortingLayerId;
		FeaturePortrait.sortingOrder = SortingLayerDepthFeature;

		SpriteManager.Instance.SetupCombineMaterials(MainPortrait);
		SpriteManager.Instance.SetupCombineMaterials(BasePortrait);
		SpriteManager.Instance.SetupCombineMaterials(FeaturePortrait);
	}
}
