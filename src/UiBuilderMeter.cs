/*
 * Shows how many builders are available out of the total as a localized fraction, and pulses the
 * label whenever either count changes. Start caches the navigator, the world's building list and
 * both counts. Update polls the list every frame and rewrites the label only on a change. The
 * purchase button is shown only while a script variable equals 1, and pressing it opens the
 * resource store when no screen or popup is open.
 */
using TorviVia;
using UnityEngine;

public class UiBuilderMeter : MonoBehaviour {

    public GameObject PurchaseButton;
    public UILabel CountLabel;
    public TweenScale ScaleTween;
    
    private UiNavigator mUiNavigator;
    private BuildingList mBuildingList;

    /// <summary>
    /// Last counts written to the label; Update compares against them so the text rewrite and the
    /// pulse happen once per change.
    /// </summary>
    private int mLastAvailableBuilders;
    private int mLastTotalBuilders;

    public void Start()
    {
		mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
        mBuildingList = World.Instance.BuildingList;
        mLastAvailableBuilders = mBuildingList.GetAvailableBuilders();
        mLastTotalBuilders = mBuildingList.GetTotalNumBuilders();
        CountLabel.text = LocalizationUtil.LocPrint("TXT_FRACTION", new string[] { mLastAvailableBuilders.ToString(), mLastTotalBuilders.ToString() });
    }

    public void Update()
    {
        int currAvailableBuilders = mBuildingList.GetAvailableBuilders();
        int currTotalBuilders = mBuildingList.GetTotalNumBuilders();
        if (mLastAvailableBuilders != currAvailableBuilders || mLastTotalBuilders != currTotalBuilders)
        {
            CountLabel.text = LocalizationUtil.LocPrint("TXT_FRACTION", new string[] { currAvailableBuilders.ToString(), currTotalBuilders.ToString() });
            mLastAvailableBuilders = currAvailableBuilders;
            mLastTotalBuilders = currTotalBuilders;
            // Rewinds before playing so a change during a running pulse starts the pulse over.
            ScaleTween.ResetToBeginning();
            ScaleTween.PlayForward();
        }
    }

    public void ShowPurchaseButton()
    {
        // Visible only when UI_EnableAddBuilderButton equals exactly 1; any other value hides the
        // button.
        PurchaseButton.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableAddBuilderButton") == 1);
    }

    public void HidePurchaseButton()
    {
        PurchaseButton.SetActive(false);

    }

    public void OnPurchaseButtonPressed()
    {
        // A press while any screen or popup is open does nothing.
        if (mUiNavigator.AreScreensOrPopupsOpen() == false)
        {
            mUiNavigator.ShowStoreRes();
        }
    }
}
