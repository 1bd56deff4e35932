/*
 * Turns taps on the play field into bunker turret shots during a defense. While activated, it
 * listens to press, drag, input-toggle and reload events. InitTurretInfo finds the turret on top
 * of the bunker and loads its charged-shot table and ammunition limits. A press within range
 * starts a charge that Update advances through the table; release goes through TryToFire to
 * FireBunkerTurret, which either applies the charge level reached or aims a normal shot at the
 * tapped cell, then raises BunkerGunFired. Update also feeds the ammunition HUD, and each fired
 * cell is recorded in the mission replay.
 */
using UnityEngine;

using System;

using TorviVia;

//
// Provide mouse-over targeting of bunker weapon.
//
public class FireDefense : ActivatedBehavior
{
    /// <summary>
    /// Full charge tints the charge indicator green, partial charge white, both at the same alpha.
    /// </summary>
    private static Color COLOR_FULL_CHARGE = new Color(0f, 1f, 0f, 0.78f);
    private static Color COLOR_NONFULL_CHARGE = new Color(1f, 1f, 1f, 0.78f);

    public World World;
    public OpenGate OpenGate;
    public bool AllowInput = true;
    public SpellManager SpellManager;

    public event BunkerGunEventHandler BunkerGunFired;    // fires when bunker turret is fired

    public AnimateBase BunkerMinRangeIndicator;
    public GameObject ChargeIndicator;

    private UiEventProxy mUiEventProxy;
    private UiInputProxy mUiInputProxy;
    /// <summary>
    /// Charged-shot table for the current turret. It is null when the turret has none or while UI
    /// input is disabled, which makes every press a normal shot.
    /// </summary>
    private ChargedExplosionDefinition mChargedDamageDef;
    /// <summary>
    /// The first table entry's ChargeTime. A press held at least this long fires as a charged shot,
    /// and a drag before it cancels the charge.
    /// </summary>
    private float mMinChargeTime;
    
    private BuildingBase mBunkerTurret;
    private BuildingBase mBunker;
    private bool mInputEnabled = true;
    private bool mDidDrag;
    private bool mIsCharging;
    private float mChargeTimer;
    /// <summary>
    /// The next charge entry whose threshold Update waits for; null once the last entry is reached
    /// or charging stops.
    /// </summary>
    private ChargedExplosionDefinition.TaperedExplosionParams mNextChargeParams;
    private int mNextChargeParamsIndex;
    private Vector2 mChargeCell;
    private UiNonInteractiveMessaging mNonInteractiveMessaging;
    private bool mDisabledByScript;
    public ActiveMission MissionRef;
    private bool mBunkerAmmoLimited;
    private float mRechargePeriod;
    private UiBunkerAmmoHud mBunkerAmmoHud;

    private static readonly string LOC_ALERT_BUNKER_MIN_RANGE = "TXT_ALERT_BUNKER_MIN_RANGE";
    private static readonly string LOC_ALERT_CANNON_DISABLED = "TXT_ALERT_CANNON_DISABLED";
    private static readonly string LOC_ALERT_BUNKER_NO_WEAPON = "TXT_ALERT_BUNKER_NO_WEAPON";

    /// <summary>
    /// Called when activated by navigator component.
    /// </summary>
    protected override void OnActivated()
    {
        // Input and reload events are subscribed here and removed on deactivation.
        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        if (mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled += OnUiInputDisabled;
            mUiEventProxy.InputEnabled += OnUiInputEnabled;
        }

        mUiInputProxy = GameObject.Find("UIInputProxy").GetComponent<TorviVia.UiInputProxy>();
        if (mUiInputProxy != null)
        {
            mUiInputProxy.OnPressEvent += OnPress;
            mUiInputProxy.OnDragEvent += OnDrag;
        }

        mUiEventProxy = GameObject.Find("UIEventProxy").GetComponent<UiEventProxy>();
        if (mUiEventProxy != null)
        {
            mUiEventProxy.BunkerReloadRequested += OnBunkerReloadRequested;
        }
        

        // Setup Bunker Turret Min Range UI
        mBunker = World.Instance.Bunker;
        // The min range ring is scaled to twice MinRange because the scale is a diameter: a
        // MinRange of 3 cells gives a scale of 6 around the bunker's center cell.
        if ((mBunker != null) && (mBunker.EntityState.MinRange > 0))
        {
            BunkerMinRangeIndicator.gameObject.transform.localPosition = this.World.GridToWorldPosition(mBunker.EntityState.CenterCell);
            BunkerMinRangeIndicator.gameObject.transform.localScale = new Vector3(mBunker.EntityState.MinRange * 2f, mBunker.EntityState.MinRange * 2f, 1.0f);

        }

        UiContentManager uiContentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        mBunkerAmmoHud = uiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_BUNKER_AMMO).GetComponent<UiBunkerAmmoHud>();
        mNonInteractiveMessaging = uiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_NONINTERACTIVE_MESSAGING).GetComponent<UiNonInteractiveMessaging>();
        
        InitTurretInfo();
    }

    /// <summary>
    /// Called when disabled by navigator component.
    /// </summary>
    protected override void OnDeactivated()
    {
        if (mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled -= OnUiInputDisabled;
            mUiEventProxy.InputEnabled -= OnUiInputEnabled;
            mUiEventProxy.BunkerReloadRequested -= OnBunkerReloadRequested;
        }

        if (mUiInputProxy != null)
        {
            mUiInputProxy.OnPressEvent -= OnPress;
            mUiInputProxy.OnDragEvent -= OnDrag;
        }

        // Cleared so that a later activation starts unlimited until InitTurretInfo finds a limited
        // turret again.
        mBunkerAmmoLimited = false;
        ChargeIndicator.SetActive(false);
    }

    public void Update()
    {
        if (mIsCharging)
        {
            mChargeTimer = mChargeTimer + World.DeltaTime;

            // Each time the timer passes the awaited entry's ChargeTime, the indicator grows to
            // that entry's diameter and the next entry is awaited. At the last entry, the
            // indicator turns the full-charge color and waiting stops. With thresholds of 0.5, 1.0
            // and 1.5 seconds, the ring first appears at 0.5, grows at 1.0 and turns green at 1.5.
            if ((mNextChargeParams != null) && (mChargeTimer >= mNextChargeParams.ChargeTime))
            {
                if (mChargedDamageDef.ChargeList.Count > mNextChargeParamsIndex + 1)
                {
                    float size = mNextChargeParams.OuterRadius * 2f;
                    ChargeIndicator.transform.localScale = new Vector3(size, size, 1.0f);
                    ChargeIndicator.SetActive(true);

                    mNextChargeParamsIndex++;
                    mNextChargeParams = mChargedDamageDef.ChargeList[mNextChargeParamsIndex];
                }
                else
                {
                    ChargeIndicator.GetComponent<SpriteRenderer>().color = COLOR_FULL_CHARGE;
                    float size = mNextChargeParams.OuterRadius * 2f;
                    ChargeIndicator.transform.localScale = new Vector3(size, size, 1.0f);
                    ChargeIndicator.SetActive(true);

                    mNextChargeParams = null;
                }
            }
        }

        if (mBunkerTurret != null)
        {
            // The HUD is refreshed every frame from turret state, so reloads and shots from any
            // path show up.
            mBunkerAmmoHud.UpdateCurrentAmmo(mBunkerTurret.EntityState.BurstsAvailable, mBunkerTurret.EntityDefinition.BurstCapacity);

            // Reload progress is a fraction of the recharge period, shown only while limited and
            // empty: 2 seconds since the last burst with a 4-second period shows 0.5.
            if ((mBunkerAmmoLimited) && (mBunkerTurret.EntityState.BurstsAvailable == 0))
            {
                // Recharge Progress
                mBunkerAmmoHud.UpdateReloadProgress(mBunkerTurret.EntityState.TimeSinceLastBurst / mRechargePeriod);
            }
        }
    }

    private enum RangeState
    {
        InRange,
        InsideMinRange
    }

    private RangeState TargetInRange(EntityBase entity, Vector2 cell)
    {
        // Compares squared distances to avoid a square root. Only the minimum range is tested, so
        // any cell outside it counts as in range. With center (10,10) and cell (13,14), the offset
        // is (3,4) and its square 25; with MinRangeSquared 36, that gives InsideMinRange.
        Vector2 vectorFromCenterToTarget = cell - entity.EntityState.CenterCell;

        float magSqrd = vectorFromCenterToTarget.sqrMagnitude;

        if (magSqrd < entity.EntityState.MinRangeSquared)
        {
            return RangeState.InsideMinRange;
        }

        return RangeState.InRange;
    }

    private void OnPress(bool isDown)
    {
        if (!mInputEnabled || !AllowInput)
        {
            return;
        }

        // Without a usable turret, a release that was not a drag shows why nothing fires. A press
        // still resets the drag flag, so the next release is judged fresh.
        if (DisabledByScript || mBunkerTurret == null)
        {
            if (!isDown && !mDidDrag)
            {
                if (DisabledByScript)
                {
                    mNonInteractiveMessaging.ShowMessage(LocalizationUtil.LocPrint(LOC_ALERT_CANNON_DISABLED), UiNonInteractiveMessaging.MessageType.Alert);
                }
                else
                {
                    mNonInteractiveMessaging.ShowMessage(LocalizationUtil.LocPrint(LOC_ALERT_BUNKER_NO_WEAPON), UiNonInteractiveMessaging.MessageType.Alert);
                }
            }

            if (isDown)
            {
                mDidDrag = false;
            }

            return;
        }

        if (MissionRef.IsValidMission())
        {
            // don't fire on mission if a MissionRef is provided, and it doesn't allow shots
            // during recall, and the mission isn't in the gates opened state.
            // Also allow shots if the OpenGate Toggle for Mission Summary is active and the tap is not on an open gate
            if ((!MissionRef.AllowShotsDuringRecall && (MissionRef.CurrentPhase != MissionState.Phase.GatesOpened)) ||
                ((this.OpenGate != null) && this.OpenGate.IsMouseOverAnyOpenableGate()))
            {
                return;
            }
        }

        if (mBunkerTurret == null)
        {
            InitTurretInfo();
        }

        // Charging starts only on press, and only when a charge table exists and no spell is
        // primed. Turrets without a table skip this and fire a normal shot on release.
        if (isDown && (mChargedDamageDef != null) && !SpellManager.IsPrimed)
        {
            if (BunkerHasAmmunition())
            {
                Vector3 worldTapPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                worldTapPoint.z = 0;
                Vector2 cell = this.World.WorldToGridPosition(worldTapPoint);

                RangeState rangeState = TargetInRange(mBunker, cell);
                if (rangeState == RangeState.InRange)
                {
                    mIsCharging = true;
                    mChargeTimer = 0.0f;

					mChargeCell = cell;

					mNextChargeParamsIndex = 0;
					mNextChargeParams = mChargedDamageDef.ChargeList[mNextChargeParamsIndex];

                    ChargeIndicator.GetComponent<SpriteRenderer>().color = COLOR_NONFULL_CHARGE;
                    ChargeIndicator.transform.localPosition = worldTapPoint;
                    // The indicator stays hidden until Update sees the first threshold reached.
                    ChargeIndicator.SetActive(false);
                }
                else if (rangeState == RangeState.InsideMinRange)
                {
                    // A press inside minimum range only shows the ring here; on an undragged
                    // release, the normal-shot path in FireBunkerTurret shows the alert.
                    BunkerMinRangeIndicator.gameObject.SetActive(true);
                }
            }
            else
            {
                mBunkerAmmoHud.OnDryFire();
            }
        }

        // A release fires if the pointer did not drag, or if a charge survived the drag because it
        // had already passed the minimum charge time.
        if (isDown)
        {
            mDidDrag = false;
        }
        else if (!mDidDrag || mIsCharging)
        {
            TryToFire();
        }
    }

    private void OnDrag(Vector2 delta)
    {
        mDidDrag = true;

        // A drag before the minimum charge time counts as panning and cancels the charge; after
        // that time, the charge is kept and the release fires it.
        if (mIsCharging && mChargeTimer < mMinChargeTime)
        {
            mIsCharging = false;
            mNextChargeParams = null;
            ChargeIndicator.SetActive(false);
        }
    }

    private void TryToFire() 
    {
        Vector3 worldTapPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // The turret fires only when SpellManager.OnGroundTapped returns false.
        if (!SpellManager.OnGroundTapped(worldTapPoint))
        {
            Vector2 cell = this.World.WorldToGridPosition(worldTapPoint);

            // The cell is rounded to two decimals before firing and recording. The replay records
            // the cell that was fired at: a charged shot's press cell, else this one.
            cell = new Vector2((float)Math.Round(cell.x, 2), (float)Math.Round(cell.y, 2));
            // This must be read before FireBunkerTurret, which clears mIsCharging after a shot
            // with ammunition.
            Vector2 targetCell = (mIsCharging && mChargeTimer >= mMinChargeTime) ? mChargeCell : cell;

            // FireBunkerTurret receives the rounded tap cell even for a charged shot, which
            // ignores it and aims at mChargeCell.
            FireBunkerTurret(cell);
            this.World.MissionReplay.RecordShotFired(targetCell);
        }
    }

    public void FireBunkerTurret(Vector2 cell)
    {
        if ((mBunker != null) && (mBunkerTurret != null))
        {
            if (BunkerHasAmmunition())
            {
                if (mIsCharging && mChargeTimer >= mMinChargeTime)
                {
                    // Picks the last entry whose ChargeTime the timer reached, stopping at the
                    // first one not reached. With thresholds 0.5, 1.0 and 1.5 and a timer of 1.2,
                    // index 1 qualifies and index 2 breaks, so ChargeLevel is 1 of MaxChargeLevel
                    // 2.
                    int maxChargeLevel = 0;
                    ChargedExplosionDefinition.TaperedExplosionParams taperedParams = mChargedDamageDef.ChargeList[0];
                    for (int i = 1; i < mChargedDamageDef.ChargeList.Count; ++i)
                    {
                        if (mChargeTimer >= mChargedDamageDef.ChargeList[i].ChargeTime)
                        {
                            taperedParams = mChargedDamageDef.ChargeList[i];
                            maxChargeLevel = i;
                        }
                        else
                        {
                            break;
                        }
                    }

                    mBunkerTurret.EntityState.CurrentExplosionParams.TaperedExplosionParams = taperedParams;
                    mBunkerTurret.EntityState.CurrentExplosionParams.ChargeLevel = maxChargeLevel;
                    mBunkerTurret.EntityState.CurrentExplosionParams.MaxChargeLevel = mChargedDamageDef.ChargeList.Count - 1;
                    mBunkerTurret.EntityState.CurrentExplosionParams.Source = mBunkerTurret;

                    // A charged shot aims at the cell pressed when charging began, not where the
                    // pointer is released.
                    mBunkerTurret.EntityState.CurrentTargetCell = mChargeCell;
                    mBunkerTurret.EntityState.ManualAttackRequested = true;

                    OnBunkerGunFired(mBunkerTurret);

                    ChargeIndicator.SetActive(false);
                }
                else
                {
                    RangeState rangeState = TargetInRange(mBunker, cell);
                    if (rangeState == RangeState.InRange)
                    {
                        // The zombie becomes the target only when one is found; the cell is always
                        // set, so the manual attack has an aim point.
                        UnitBase zombie = this.World.Horde.FindClosestZombie(cell, 1);

                        mBunkerTurret.EntityState.ManualAttackRequested = true;
                        if (zombie != null)
                        {
                            mBunkerTurret.EntityState.TargetEntity = zombie;
                        }
                        mBunkerTurret.EntityState.CurrentTargetCell = cell;
                        
                        OnBunkerGunFired(mBunkerTurret);
                    }
                    else if (rangeState == RangeState.InsideMinRange)
                    {
                        BunkerMinRangeIndicator.gameObject.SetActive(true);

                        mNonInteractiveMessaging.ShowMessage(LocalizationUtil.LocPrint(LOC_ALERT_BUNKER_MIN_RANGE), UiNonInteractiveMessaging.MessageType.Alert);
                    }

                    // Clearing the charge fields after a normal shot or a min-range refusal keeps
                    // a previous charged shot's parameters from applying to later shots.
                    mBunkerTurret.EntityState.CurrentExplosionParams.TaperedExplosionParams = null;
                    mBunkerTurret.EntityState.CurrentExplosionParams.MaxChargeLevel = 0;
                    mBunkerTurret.EntityState.CurrentExplosionParams.ChargeLevel = 0;
                    mBunkerTurret.EntityState.CurrentExplosionParams.Source = mBunkerTurret;
                }

                // Charging ends after any shot attempt made with ammunition, including a min-range
                // refusal.
                mIsCharging = false;
            }
            else
            {
                mBunkerAmmoHud.OnDryFire();
            }
        }
    }

    /// <summary>
    /// Bubbles the shot fired event.
    /// </summary>
    /// <param name='bunkerGun'>
    /// Gun.
    /// </param>
    private void OnBunkerGunFired(EntityBase bunkerGun) 
    {
        if (BunkerGunFired != null)
        {
            // Raise Event for Bunker Turret Trashing
            BunkerGunFired(bunkerGun, EventArgs.Empty);
        }
    }

    private bool BunkerHasAmmunition()
    {
        // Unlimited turrets always have ammunition; limited ones need at least one burst
        // available.
        return (!mBunkerAmmoLimited || (mBunkerTurret.EntityState.BurstsAvailable > 0));
    }

    private void OnUiInputDisabled()
    {
        // Disabling input discards the charge table, and OnUiInputEnabled reloads it through
        // InitTurretInfo, so a charge cannot carry across a disabled stretch.
        mInputEnabled = false;

        // If charge up isn't finished, null this out.
        mChargedDamageDef = null;
        mIsCharging = false;
        mNextChargeParams = null;
        ChargeIndicator.SetActive(false);
    }

    private void OnUiInputEnabled()
    {
        mInputEnabled = true;

        InitTurretInfo();
    }

    private void OnBunkerReloadRequested()
    {
        Reload();

        // Reloads requested from the UI are recorded in the replay; calling Reload directly
        // records nothing.
        this.World.MissionReplay.RecordManualReload();
    }

    // Perform reload if a limited burst weapon is deployed and needs it.
    public void Reload()
    {
        if (mBunkerTurret != null)
        {
            AttackBase.ManualReload(mBunkerTurret);
        }
    }

    /// <summary>
    /// Finds the turret on the bunker if one is deployed, and gets its charged shot and ammunition settings.
    /// </summary>
    public void InitTurretInfo()
    {
        mChargedDamageDef = null;

        // The Bunker may be missing during noncombat scenes where threats are disabled,
        // and thus the Bunker isn't deployed.
        mBunker = World.Instance.Bunker;
        if (mBunker != null)
        {
            // The turret is the top of the bunker's stack. A bunker with an empty stack leaves the
            // turret null, and OnPress then shows the no-weapon alert.
            mBunkerTurret = mBunker.StackTop;

            if (mBunkerTurret != null)
            {
                // setup charged shot explosive for Sentry
                ChargedExplosionTemplate chargedExplosionTemplate =
                        ChargedExplosionTemplateModel.Instance().GetTemplateByName(mBunkerTurret.EntityDefinition.Name);
                if (chargedExplosionTemplate != null)
                {
                    mChargedDamageDef = chargedExplosionTemplate.FindDefinitionByLevel(mBunkerTurret.EntityDefinition.Level);

                    if (mChargedDamageDef != null)
                    {
                        mMinChargeTime = mChargedDamageDef.ChargeList[0].ChargeTime;
                    }
                }

                // Bunker HUD
                if ((mBunkerTurret.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.Yes) ||
                    (mBunkerTurret.EntityDefinition.LimitedBurstType == EntityLimitedBurstType.ManualOnly))
                {
                    // Both the Yes and ManualOnly limited burst types count bursts and show reload
                    // progress.
                    mBunkerAmmoLimited = true;
                    mRechargePeriod = mBunkerTurret.EntityDefinition.ShotRechargePeriod;
                }
                else
                {
                    mBunkerAmmoLimited = false;
                }
            }
        }
    }

    public bool DisabledByScript
    {
        get { return mDisabledByScript; }
        set { mDisabledByScript = value; }
    }

    public bool BunkerAmmoLimited { get { return mBunkerAmmoLimited; } }

    public delegate void BunkerGunEventHandler(EntityBase gun, EventArgs e);
}
