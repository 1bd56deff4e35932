/*
 * Shows a HUD of spell buttons drawn from a fixed pool, and sells a restock of used-up spells for
 * premium currency. Show binds a spell list, fills the first buttons with spells and blanks the
 * rest, then fades and slides the panel in. OnAnimationComplete advances the HIDDEN, ANIMATING_IN,
 * SHOWN, ANIMATING_OUT cycle and deactivates the object once it is hidden. While the panel is
 * shown or animating in, Update refreshes each enabled button and decides whether the restock
 * button is visible. A restock purchase deducts currency locally, queues a server transaction,
 * sends telemetry, resets depleted spells and raises SpellsRestocked.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorviVia {
public class SpellHud : MonoBehaviour {
    public delegate void SpellsRestockedEventHandler();

    public event SpellsRestockedEventHandler SpellsRestocked;

    /// <summary>
    /// Raises SpellsRestocked only when a handler is attached, since invoking a null delegate would
    /// throw.
    /// </summary>
    protected void OnSpellsRestocked() {
        if (SpellsRestocked != null) {
            SpellsRestocked();
        }
    }

    // Backing references
    private List<Spell> mSpellList;

    // State Vars
    private UiAnimationStateBasic mAnimationState;
    private int mRestockCost;
    private int mRestockCounter;
    private int mMaxRestocks;
    private bool mEnabled = true;
    
    // NGUI References
    public UiNavigator Navigator;
    public UiEventProxy UiEventProxy;
    public UISpriteManager UiSpriteManager;
    public UIButton RestockButton;
    public UILabel RestockCostLabel;
    public SpellHudButton[] ButtonPool;
    public TweenAlpha AlphaAnim;
    public TweenPosition IntroPositionAnim;
    public TweenPosition OutroPositionAnim;
    public GameObject Collider;
    
    // NGUI Methods
    public void Awake() {
        // The cost is read once here for the label and for the visibility check in
        // UpdateRestockButtonStatus; a purchase reads it again.
        mRestockCost = TuningVariables.Instance().GetVariableAsInt("Spell Restock PC Cost Amount", 0);
        RestockCostLabel.text = mRestockCost.ToString();
    }

    // Public Methods
    public void Show(List<Spell> spellList) {
        // The restock limit and counter reset on every Show, before the null check, so even a null
        // list clears the purchase count.
        mMaxRestocks = TuningVariables.Instance().GetVariableAsInt("Max Decoy Refuels", 9);
        mRestockCounter = 0;

        // A null list keeps the previously bound list and leaves the animation state unchanged.
        if (null == spellList) {
            return;
        }

        mSpellList = spellList;
        InitializeButtons(spellList.Count);
        // An empty list still blanks every button but does not animate the panel in.
        if (spellList.Count > 0) {
            AnimateIn();
        }
    }

    public void Hide() {
        AnimateOut();
    }

    public void Update() {
        // Updates run only while the panel is visible or appearing, and only when a list is bound
        // and the HUD is enabled.
        if ((mAnimationState == UiAnimationStateBasic.SHOWN || mAnimationState == UiAnimationStateBasic.ANIMATING_IN)) {
            if ((null != mSpellList) && (Enabled)) {
                UpdateRestockButtonStatus();
            }
        }
    }

    public SpellHudButton GetButtonForSpell(string spellName) {
        SpellHudButton retVal = null;
        // Scans the pool in order and stops at the first match, so duplicate spell names resolve
        // to the lowest index.
        for (int i = 0; i < ButtonPool.Length; ++i) {
            SpellHudButton btn = ButtonPool[i];
            // Only active buttons filled by the current spell list are matched. Returns null if no spell has that name.
            if (btn.gameObject.activeSelf && null != mSpellList && i < mSpellList.Count && btn.Spell.SpellTemplate.Name == spellName) {
                retVal = btn;
                break;
            }
        }
        return retVal;
    }
    
    // Private Methods
    private void InitializeButtons(int count) {
		// Needs mSpellList set first, as Show does. With 3 spells and a pool of 5, buttons 0 to 2
		// get spells and buttons 3 and 4 are initialized empty; spells beyond the pool size get no
		// button.
		for (int i = 0; i < ButtonPool.Length; ++i) {
			bool buttonEnabled = i < count;
			SpellHudButton btn = ButtonPool[i];
			btn.IsEnabled = buttonEnabled;
            if (buttonEnabled) {
                btn.Initialize(this, i, mSpellList[i], UiSpriteManager);
            } else {
                btn.InitializeEmpty();
            }
		}
		// Recomputes IsEnabled from spell availability and mEnabled, overriding the value set
		// above.
		UpdateButtonStatus();
	}
    
    public void AnimateIn() {
        // Starts only from hidden or mid-outro, so repeated calls while appearing or shown do
        // nothing; the one alpha tween serves both directions by swapping from and to.
        if (mAnimationState == UiAnimationStateBasic.HIDDEN || mAnimationState == UiAnimationStateBasic.ANIMATING_OUT) {
            gameObject.SetActive(true);
            AlphaAnim.from = 0f;
            AlphaAnim.to = 1f;
            AlphaAnim.ResetToBeginning();
            AlphaAnim.PlayForward();
            IntroPositionAnim.ResetToBeginning();
            IntroPositionAnim.PlayForward();
            mAnimationState = UiAnimationStateBasic.ANIMATING_IN;
        }
    }
    
    public void AnimateOut() {
        // Mirrors AnimateIn: only a visible or appearing panel fades out, and the object stays
        // active until OnAnimationComplete.
        if (mAnimationState == UiAnimationStateBasic.SHOWN || mAnimationState == UiAnimationStateBasic.ANIMATING_IN) {
            AlphaAnim.from = 1f;
            AlphaAnim.to = 0f;
            AlphaAnim.ResetToBeginning();
            AlphaAnim.PlayForward();
            OutroPositionAnim.ResetToBeginning();
            OutroPositionAnim.PlayForward();
            mAnimationState = UiAnimationStateBasic.ANIMATING_OUT;
        }
    }
    
    public void OnButtonPressed(int buttonId) {
		// Button presses are forwarded by index only while the HUD is enabled.
		if (mEnabled) {
			UiEventProxy.Dispatch_SpellButtonPressedEvent(buttonId);
		}
	}
    
    public void OnRestockSpellButtonPressed() {
        if (mEnabled) {
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick);
            int cost = TuningVariables.Instance().GetVariableAsInt("Spell Restock PC Cost Amount", 0);
            // The counter rises only when the balance covers the current tuned cost, so a failed
            // check neither charges nor counts toward the limit.
            if (World.Instance.ResourceManager.PremiumCurrencyBalance >= cost) {
                mRestockCounter++;
                PurchaseRestockSpells();
            }
        }
    }
    
    public void OnAnimationComplete() {
        // Any completion other than the intro, including the outro, ends hidden with the object
        // deactivated.
        if (mAnimationState == UiAnimationStateBasic.ANIMATING_IN) {
            mAnimationState = UiAnimationStateBasic.SHOWN;
        } else {
            mAnimationState = UiAnimationStateBasic.HIDDEN;
            gameObject.SetActive(false);
        }
    }
    
    // Private Methods
    private void PurchaseRestockSpells() {
        World world = World.Instance;
        
        int restockCost = TuningVariables.Instance().GetVariableAsInt("Spell Restock PC Cost Amount", 0);
        // The balance drops locally at once and the matching transaction is queued for the server;
        // a balance of 20 with a cost of 5 leaves 15 before any reply.
        world.ResourceManager.PremiumCurrencyBalance -= (int)restockCost;
		Transaction transaction = TransactionFactory.CreateSpellRestockTransaction((int)restockCost);
		world.ServerSync.EnqueueTransaction(transaction);
		
        ActiveMission activeMission = Navigator.BuildMode.ActiveMission;
		// Telemetry receives -1 when no valid mission is active.
		int missionId = activeMission.IsValidMission() ? activeMission.CurrentMissionId : -1;
		Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreateDecoyRestockedEvent(missionId));
        Telemetry.TelemetryManager<SundownTelemetryManager>.Instance.SendEvent(SundownTelemetryFactory.CreatePremiumCurrencySpendEvent((int)restockCost, "PurchaseRestockSpells"));

		world.MissionReplay.RecordDecoysRestocked();
        ResetSpells();
    }
    
    private void UpdateRestockButtonStatus() {
        bool hasDepletedSpells = false;
        for (int i = 0; i < ButtonPool.Length; ++i) {
            SpellHudButton button = ButtonPool[i];
            if (button.IsEnabled) {
                button.UpdateUi();
                // Only a spell that is both depleted and restockable makes the restock button
                // eligible.
                if (button.Spell.IsDepleted && button.Spell.CanRestock()) {
                    hasDepletedSpells = true;
                }
            }
        }
        // Test if the debug flag has been set, that we should allow the button to be shown
        // Debug flag is set via scripting - currently it's not listed anywhere in a "flags list"
        bool showSpellRestockButton = (0 == World.Instance.ScriptManager.GetScriptVariable("UI_DisableSpellRestockButton"));
        // All four conditions must hold. With a limit of 9, the button stays hidden after the
        // ninth purchase until the next Show resets the counter; with a cost of 5, a balance of 4
        // hides it.
        bool showRestockButton = showSpellRestockButton
                                && hasDepletedSpells 
                                && World.Instance.ResourceManager.PremiumCurrencyBalance >= mRestockCost 
                                && mRestockCounter < mMaxRestocks;
        // SetActive is called only when the state changes, since this runs every frame.
        if (RestockButton.gameObject.activeSelf != showRestockButton) {
            RestockButton.gameObject.SetActive(showRestockButton);
        }
    }
    
    private void UpdateButtonStatus() {
        for (int i = 0; i < ButtonPool.Length; ++i) {
            SpellHudButton button = ButtonPool[i];
            // A button is enabled only if it is active, the HUD is enabled, its index lies within
            // the bound list, and its spell exists and reports available.
            button.IsEnabled = (button.gameObject.activeSelf && mEnabled && i < mSpellList.Count && button.Spell != null && button.Spell.IsAvailable());
        }
        UpdateRestockButtonStatus();
    }
   
    public void ResetSpells() {
        List<Spell> restockSpellList = new List<Spell>();
        foreach (SpellHudButton button in ButtonPool) {
            // Only enabled buttons with depleted spells are reset; the event below is still raised
            // when none qualify.
            if (button.IsEnabled && button.Spell.IsDepleted) {
                restockSpellList.Add(button.Spell);
            }
        }
        RestockSpells(restockSpellList);
    }
    
    private void RestockSpells(List<Spell> spellList) {
        foreach (Spell spell in spellList) {
            spell.Reset();
        }
        // Listeners are notified once, after every spell in the list has been reset.
        OnSpellsRestocked();
    }
    
    // external panel can enable / disable the spell input blocking collider
    public void EnableInput(bool enable) {
        // The collider blocks spell input while it is active, so enabling input deactivates it.
        Collider.SetActive(!enable);
    }

    // Public Properties
    public bool Enabled {
        get {
            return mEnabled;
        } set {
            // Button states are recomputed only when the value actually changes.
            if (mEnabled != value) {
                mEnabled = value;
                UpdateButtonStatus();
            }
        }
    }
}
}
