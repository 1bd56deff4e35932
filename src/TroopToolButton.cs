/*
 * One slot of the raid troop toolbar: it shows a unit portrait, a count and a backing sprite for
 * the selected, unselected or empty state, and turns grey when disabled. Initialize must run
 * first, because it looks up the scene object that enable changes and presses are reported to.
 * Selection swaps the backing sprite only while the button is enabled, and a count of zero
 * disables the button.
 */
using UnityEngine;
using TorviVia;

public class TroopToolButton : UnityEngine.MonoBehaviour
{
    private const string SELECTED_BACKING_ASSET = "ui_panel_purple_green_stroke";
    private const string UNSELECTED_BACKING_ASSET = "ui_panel_purple_pink_stroke";
    private const string EMPTY_BACKING_ASSET = "ui_dotted_white";

    private const string ASSET_PREFIX_PORTRAIT = "ui_unit_portrait_small_";

    private const string SELECTED_COUNT_BACKGROUND = "ui_green_solid_btn";
    private const string UNSELECTED_COUNT_BACKGROUND = "ui_pink_solid_btn";

    public UI2DSprite ButtonBacking;
    public UI2DSprite EmptyButtonBacking;
    public UI2DSprite Portrait;
    public UILabel CountLabel;
    public UIButton Button;
    public TorviVia.UiSpriteGrayscaleSwitcher[] GrayScaleSwitchers;
    public UIDragScrollView DragScrollView;

    private TorviVia.UiEventProxy mEventProxy;

    private string mTroopName;
    private bool mSelected;
    private bool mEnabled;

    public string TroopName
    {
        get
        {
            return mTroopName;
        }
    }

    public bool IsSelected
    {
        get
        {
            return mSelected;
        }
    }

    public void Initialize(string name, int count, string uiAssetId, bool isEmpty, bool isEnabled, bool isSelected = false)
    {
        // Requires an active scene object named "UIEventProxy", since GameObject.Find returns null
        // when none exists.
        mEventProxy = GameObject.Find("UIEventProxy").GetComponent<TorviVia.UiEventProxy>();

        mTroopName = name;
        CountLabel.text = count.ToString();
        mEnabled = isEnabled;
        mSelected = isSelected;

        // Selected takes priority over empty, so a button given both flags gets the selected look
        // and keeps the empty backing hidden.
        if (isSelected)
        {
            ButtonBacking.sprite2D = UISpriteManager.Instance.FindSprite(SELECTED_BACKING_ASSET);
            Portrait.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_PREFIX_PORTRAIT + uiAssetId);
            EmptyButtonBacking.gameObject.SetActive(false);
        }
        else if (!isSelected && !isEmpty)
        {
            ButtonBacking.sprite2D = UISpriteManager.Instance.FindSprite(UNSELECTED_BACKING_ASSET);
            Portrait.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_PREFIX_PORTRAIT + uiAssetId);
            EmptyButtonBacking.gameObject.SetActive(false);
        }
        else if (isEmpty)
        {
            // The empty state hides the portrait and count and disables the main backing
            // component, without deactivating its object.
            EmptyButtonBacking.sprite2D = UISpriteManager.Instance.FindSprite(EMPTY_BACKING_ASSET);

            // toggle off unnecessary elements
            EmptyButtonBacking.gameObject.SetActive(true);
            ButtonBacking.enabled = false;
            Portrait.gameObject.SetActive(false);
            CountLabel.gameObject.SetActive(false);
        }

        // Runs last, so the greyscale, the button state and the proxy notification match
        // isEnabled. An enable-status event is therefore dispatched on every Initialize.
        SetEnabled(isEnabled);
    }

    public void SetEnabled(bool flag)
    {
        mEnabled = flag;
        foreach (TorviVia.UiSpriteGrayscaleSwitcher switcher in GrayScaleSwitchers)
        {
            switcher.SetGrayscale(!flag);
        }

        Button.enabled = flag;
		// mEventProxy is null only when this runs before Initialize, in which case nothing is
		// dispatched.
		if (mEventProxy != null) {
            mEventProxy.Dispatch_RaidModeTroopToolButtonEnableStatusChanged(mTroopName, flag);
        }
    }

    public void SetSelected(bool flag)
    {
        mSelected = flag;

        // While disabled, the flag is stored but the sprite is left alone. SetEnabled(true) does
        // not redraw it, so the backing catches up only on the next SetSelected call.
        if (mEnabled)
        {
            if (flag)
            {
                ButtonBacking.sprite2D = UISpriteManager.Instance.FindSprite(SELECTED_BACKING_ASSET);
            }
            else
            {
                ButtonBacking.sprite2D = UISpriteManager.Instance.FindSprite(UNSELECTED_BACKING_ASSET);
            }
        }
    }

    public void SetCount(int count)
    {
        CountLabel.text = count.ToString();

        // Only zero disables the button; a later non-zero count does not re-enable it, which takes
        // SetEnabled(true).
        if (count == 0)
        {
            SetEnabled(false);
        }
    }

    public void OnButtonPressed()
    {
        if (mEventProxy != null)
        {
            // Pressing only dispatches the troop name; the button does not change its own
            // selection here.
            mEventProxy.Dispatch_RaidTroopToolButtonSelected(mTroopName);
        }
    }
}
