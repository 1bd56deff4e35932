/*
 * Drives a building's boost button in the selection menu. Each frame it switches between two
 * looks. The boosted look has a fueled backing, looping shine and glow tweens, and a countdown.
 * The unboosted look shows the premium currency cost (red when the balance falls short) and a
 * fixed one-day time. Initialize binds the building and writes the cost text once. A press opens a
 * premium-currency confirmation whose accept callback boosts the building, and the next Update
 * picks up the new Boosted state.
 */
using System;
using UnityEngine;

namespace TorviVia
{
  public class ScmBoostButton : SelectionContextMenuButtonBase
  {
    public UILabel MainLabel;
    public UILabel CostLabel;
    public UILabel TimeLabel;
    public UI2DSprite Backing;
    public UI2DSprite BoostAnim;
    public UI2DSprite PcIconSprite;
    public UI2DSprite BackingFueled;
    public UI2DSprite FueledShine;
    public UI2DSprite FueledGlow;
    
    public TweenScale PulseIcon;
    public TweenScale PulseTime;
    public TweenScale PulseLabel;
    public TweenScale PulseShine;

    public TweenAlpha AlphaShine;
    public TweenAlpha AlphaGlow;
    
    /// <summary>
    /// Null when the bound entity is not a BuildingBase, or after ClearEntityReferences; Update
    /// does nothing while it is null.
    /// </summary>
    private BuildingBase mBuildingRef = null;
    private UiNavigator mNavigator = null;
    
    public void Start()
    {
      mNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }

    void Update()
    {
      if(mBuildingRef != null)
      {
        if(mBuildingRef.Boosted)
        {
          CostLabel.gameObject.SetActive(false);
          PcIconSprite.gameObject.SetActive(false);
          
          Backing.gameObject.SetActive(false);
          BoostAnim.gameObject.SetActive(true);
          BackingFueled.gameObject.SetActive(true);
          FueledShine.gameObject.SetActive(true);
          FueledGlow.gameObject.SetActive(true);
          
          // mIsAnimating is inherited from the base class and makes the tweens restart only on the
          // first boosted frame, not every frame. It is assigned directly, so the base IsAnimating
          // setter and its change to mButtonEnabled are bypassed.
          if(!mIsAnimating)
          {
            PulseShine.ResetToBeginning();
            AlphaShine.ResetToBeginning();
            AlphaGlow.ResetToBeginning();
            PulseShine.enabled = true;
            AlphaShine.enabled = true;
            AlphaGlow.enabled = true;
            mIsAnimating = true;
          } 
          
          MainLabel.color = Color.white;
          MainLabel.text = Localization.Get("TXT_BTN_BOOSTED");
          TimeLabel.text = LocalizationUtil.TimeSpanToString(ReturnBoostTimeRemaining());
        }
        else
        {
          CostLabel.gameObject.SetActive(true);
          PcIconSprite.gameObject.SetActive(true);
          
          Backing.gameObject.SetActive(true);
          BoostAnim.gameObject.SetActive(false);
          BackingFueled.gameObject.SetActive(false);
          FueledShine.gameObject.SetActive(false);
          FueledGlow.gameObject.SetActive(false);
          
          // Mirror of the start branch: on the first unboosted frame after a boost, the tweens are
          // rewound and disabled once.
          if(mIsAnimating)
          {
            PulseShine.ResetToBeginning();
            AlphaShine.ResetToBeginning();
            AlphaGlow.ResetToBeginning();
            PulseShine.enabled = false;
            AlphaShine.enabled = false;
            AlphaGlow.enabled = false;
            mIsAnimating = false;
          }

          // Only the colour is refreshed per frame, since Initialize wrote the cost text. Example:
          // a balance of 40 against a cost of 50 turns the label red.
          if(World.GetInstance().ResourceManager.PremiumCurrencyBalance < mBuildingRef.EntityDefinition.BoostPcCost)
          {
            CostLabel.color = Color.red;
          }
          else
          {
            CostLabel.color = Color.white;
          }
          MainLabel.text = Localization.Get("TXT_BTN_BOOST");
          TimeLabel.text = LocalizationUtil.TimeSpanToString(TimeSpan.FromDays(1.0));
        }
      }
    }
    
    public void Initialize(EntityBase entity)
    {
      mBuildingRef = entity as BuildingBase;
      if (mBuildingRef != null)
      {
        CostLabel.text = LocalizationUtil.LocalizeNumber(mBuildingRef.EntityDefinition.BoostPcCost);
      }
    }
    
    public override void ClearEntityReferences()
    {
      mBuildingRef = null;
    }
    
    public override void OnButtonPressed()
    {
      // Presses on an already boosted building are ignored, so a second boost cannot be confirmed
      // from this button.
      if (mButtonEnabled && mBuildingRef != null && !mBuildingRef.Boosted)
      {
        base.OnButtonPressed();
        
        // EventDelegate resolves the callback by method name, so this string must keep matching
        // BoostBuildingCallback.
        mNavigator.ShowConfirmationPopupSpendPremiumCurrency(LocalizationUtil.LocPrint("TXT_POPUP_BOOST_FACTORY_TITLE", new string[0]),
                                     LocalizationUtil.LocPrint("TXT_POPUP_BOOST_FACTORY_MSG", new string[0]), 
                                     mBuildingRef.EntityDefinition.BoostPcCost, 
                                     new EventDelegate(this, "BoostBuildingCallback"),
                                     null);
      }
    }

    public void BoostBuildingCallback()
    {
      mBuildingRef.BoostBuilding();
    }
    
    /// <summary>
    /// Remaining time is the boost duration minus the seconds elapsed since BoostStartTime,
    /// truncated to whole seconds and clamped at zero. Example: a 3600 s boost started 1000.4 s ago
    /// gives (int)2599.6 = 2599 s; one started 4000 s ago gives -400, shown as 0.
    /// </summary>
    System.TimeSpan ReturnBoostTimeRemaining()
    {
      var now = ServerClock.Now;
      var result = now - mBuildingRef.EntityState.BoostStartTime;
      double secondsSinceBoost = result.TotalSeconds;
      int secondsRemaining = Mathf.Max((int)(mBuildingRef.EntityState.BoostDuration.TotalSeconds - secondsSinceBoost), 0);
      return System.TimeSpan.FromSeconds(secondsRemaining);
    }
  }
}
