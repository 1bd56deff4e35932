/*
 * Shows the premium currency balance and animates the label toward each new balance with
 * frame-counted stepping, driven by the resource manager's PremiumCurrencyUpdated event. Start
 * caches the World and the navigator found by the "UINavigator" object name; activation snaps the
 * label to the current balance and subscribes, deactivation and PauseMeterUpdates unsubscribe, and
 * ResumeMeterUpdates animates to any change missed while paused. A purchase button opens the
 * store.
 */
using UnityEngine;
using TorviVia;

public class UiPremiumCurrencyMeter : UiFocusableMeter
{
    public int AnimationFrameDuration;

    public UILabel DisplayLabel;
    public GameObject PurchaseButton;

    private World mWorld;
    private TorviVia.UiNavigator mUiNavigator;

    private int mDisplayedAmount;

    private bool mIsAnimating;
    private int mAnimFrameCounter;
    private int mAnimValueTarget;
    private float mAnimValueStep;
    private float mAnimValueAccumulation;

    // public members
    // ----------------------------------------------------------------

    override protected void Start()
    {
        mWorld = World.Instance;
        mUiNavigator = GameObject.Find("UINavigator").GetComponent<TorviVia.UiNavigator>();
        // OnActivated and OnDeactivated read mWorld as cached here.
        base.Start();
    }

    /// <summary>
    /// Pauses meter update events and value animation.
    /// </summary>
    public void PauseMeterUpdates()
    {
        if (mWorld != null)
        {
            mWorld.ResourceManager.PremiumCurrencyUpdated -= ResourceManager_PremiumCurrencyUpdated;
        }
    }

    /// <summary>
    /// Resumes meter update events. If the value of the meter is different than the current display value,
    /// it will animate to the new value. Otherwise, nothing will happen.
    /// </summary>
    public void ResumeMeterUpdates()
    {
        // update values
        if (mWorld != null)
        {
            // the resource manager only informs us when there is a change. so we need to manually set the meter's display value immediately
            if (mWorld.ResourceManager.PremiumCurrencyBalance != mDisplayedAmount)
            {
                // Only a differing balance starts the animation and scale tween; an unchanged one
                // leaves the label alone.
                ResourceManager_PremiumCurrencyUpdated(mWorld.ResourceManager.PremiumCurrencyBalance);
            }

            mWorld.ResourceManager.PremiumCurrencyUpdated -= ResourceManager_PremiumCurrencyUpdated;
            mWorld.ResourceManager.PremiumCurrencyUpdated += ResourceManager_PremiumCurrencyUpdated;
        }
    }

    protected override void OnActivated()
    {
        int v = mWorld.ResourceManager.PremiumCurrencyBalance;
        // Activation shows the balance at once, with no animation.
        mDisplayedAmount = v;

        mWorld.ResourceManager.PremiumCurrencyUpdated += ResourceManager_PremiumCurrencyUpdated;
        
        UpdateDisplay();
    }

    private void ResourceManager_PremiumCurrencyUpdated(int newValue)
    {
        // tell meter to animate

        mAnimValueAccumulation = 0f;
        // Example: shown 500, new 450, 20 frames gives a step of -2.5; flooring turns the steps
        // into -3 and -2 in turn, and the twentieth frame sets 450 exactly.
        mAnimValueStep = (float)(newValue - mDisplayedAmount) / (float)AnimationFrameDuration;
        mAnimValueTarget = newValue;

        mAnimFrameCounter = AnimationFrameDuration;
        mIsAnimating = true;

        UpdateDisplay();

        if (ScaleTween != null)
        {
            ScaleTween.ResetToBeginning();
            ScaleTween.PlayForward();
        }
    }

    protected override void OnDeactivated()
    {
        mWorld.ResourceManager.PremiumCurrencyUpdated -= ResourceManager_PremiumCurrencyUpdated;
    }

    // private members
    // ----------------------------------------------------------------

    private void Update()
    {
        // tween value animations

        if (mIsAnimating)
        {
            --mAnimFrameCounter;

            if (mAnimFrameCounter <= 0)
            {
                mIsAnimating = false;
                mDisplayedAmount = mAnimValueTarget;
                UpdateDisplay();
            }
            else
            {
                mAnimValueAccumulation += mAnimValueStep;

                int i = Mathf.FloorToInt(mAnimValueAccumulation);

                if (i != 0)
                {
                    mAnimValueAccumulation -= i;
                    mDisplayedAmount += i;
                    UpdateDisplay();
                }
            }
        }
    }

    private void UpdateDisplay()
    {
        // update labels

        DisplayLabel.text = mDisplayedAmount.ToString();
    }

    public void ShowPurchaseButton()
    {
        // The button shows only when script variable UI_EnableAddFuelButton equals 1; any other
        // value hides it.
        PurchaseButton.SetActive(World.Instance.ScriptManager.GetScriptVariable("UI_EnableAddFuelButton") == 1);
    }

    public void HidePurchaseButton()
    {
        PurchaseButton.SetActive(false);
    }

    public void OnPurchaseButtonPressed()
    {
        // The store opens only when no screen or popup is open; otherwise the press does nothing.
        if (!mUiNavigator.AreScreensOrPopupsOpen())
        {
            mUiNavigator.ShowStorePC();
        }
    }
}
