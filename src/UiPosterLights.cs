/*
 * Flashes the four lightbulb strips on the results poster by swapping sprites. Initialize sets
 * every strip to its off sprite, activates the object and seeds the timer. Update then adds
 * game-frame seconds and, while IsFlashing is true, switches between two lit patterns each time
 * the elapsed time crosses a 0.2 s boundary.
 */
using UnityEngine;

//----------------------------------------------
// UiPosterLights
//
// Animates the lightbulbs on the defense results poster.
//----------------------------------------------

public class UiPosterLights : MonoBehaviour
{
    public UI2DSprite TopLightBulbs = null;
    public UI2DSprite RightLightBulbs = null;
    public UI2DSprite BottomLightBulbs = null;
    public UI2DSprite LeftLightBulbs = null;           
    public bool IsFlashing = true;

    /// <summary>
    /// Selects which pattern the next toggle shows; UpdateLights flips it on every call.
    /// </summary>
    private bool mAreOddLightBulbsLit = false;
    private float mLightingTimer = 0f;
    /// <summary>
    /// Last whole 0.2 s cycle index seen; Initialize does not reset it, so any change of index, not
    /// only an increase, triggers a toggle.
    /// </summary>
    private int mLastLightingCycle = 0;
    private const float LIGHTING_DELAY = 0.2f;

    public void Initialize()
    {
        PopulateLightBulbs();
        this.gameObject.SetActive(true);
        // Seeding at 0.2 instead of 0 puts the timer in cycle 1, so with mLastLightingCycle at 0
        // the first frame already lights a pattern.
        mLightingTimer = LIGHTING_DELAY;
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    // Update is called once per frame
    public void Update()
    {
        if (IsFlashing)
        {
            mLightingTimer += World.SecondsPerGameFrame;
            // Truncating to whole cycles means 0.41 s gives cycle 2, so the lights toggle once per
            // 0.2 s however many frames fall in between.
            int lightingCycle = (int)(mLightingTimer / LIGHTING_DELAY);
            if (lightingCycle != mLastLightingCycle)
            {
                UpdateLights();
                mLastLightingCycle = lightingCycle;
            }
        }
    }

    void PopulateLightBulbs()
    {
        TopLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_top_off");
        RightLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_side_off");
        BottomLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_top_off");
        LeftLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_side_off");
    }

    void UpdateLights()
    {
        // Top and bottom always get opposite variants while the sides share one, so the two
        // patterns alternate around the frame.
        if (mAreOddLightBulbsLit)
        {
            TopLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_top_on_one");
            RightLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_side_on_one");
            BottomLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_top_on_two");
            LeftLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_side_on_one");
            mAreOddLightBulbsLit = false;
        }
        else
        {
            TopLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_top_on_two");
            RightLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_side_on_two");
            BottomLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_top_on_one");
            LeftLightBulbs.sprite2D = TorviVia.UISpriteManager.Instance.FindSprite("ui_icon_bulbs_side_on_two");
            mAreOddLightBulbsLit = true;
        }
    }
}
