/*
 * Keeps a unit's range circle in step with play. Setup sizes the circle from either the aggro
 * radius or the attack range, starts it inactive and centres it on the footprint. Each
 * UpdateEntity outside Manual mode finds the squared distance to the nearest unit of an aggressive
 * team and hands it to the indicator for the chosen mode. A dead unit hides the circle, and Hide
 * and Show also switch the extra visuals container.
 */
using UnityEngine;
using System.Collections.Generic;

public class RangeIndicatedUnit : UnitBase
{
    //
    // inspector properties
    //
    public RangeIndicator RadiusIndicator;
    public GameObject AdditionalVisualsContainer;

    //
    // member properties
    //
    private Mode mMode = Mode.Manual;
    private bool mRangeIndicatesAttraction = false;

    //
    // public properties
    //
    public Mode CurrentMode
    {
        get { return mMode; }
        set { mMode = value; }
    }

    public bool RangeIndicatesAttraction
    {
        get { return mRangeIndicatesAttraction; }
        // Setting this resizes the indicator at once: true uses the definition's MaxAggroRadius
        // and false uses the state's MaxRange. It reads EntityDefinition and EntityState, so Setup
        // assigns it only after base.Setup.
        set
        {
            mRangeIndicatesAttraction = value;
            float newRadius = mRangeIndicatesAttraction ? EntityDefinition.MaxAggroRadius : EntityState.MaxRange;
            RadiusIndicator.SetRadius(newRadius);
        }
    }


    //
    // public methods
    //
    public override void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);
        // Goes through the property rather than the field so that the radius is applied, and only
        // then is the circle deactivated.
        RangeIndicatesAttraction = IsOfType(EntityType.Attractor);
        RadiusIndicator.gameObject.SetActive(false);
        UpdateIndicatorPosition();
    }

    public override void UpdateEntity()
    {
        base.UpdateEntity();

        // Hidden units and Manual mode skip all distance work, so the indicator keeps whatever
        // state it already had.
        if (mHidden || mMode == Mode.Manual)
        {
            return;
        }

        if (EntityState.IsAlive)
        {
            List<UnitBase> enemyUnits = mWorld.FindActiveUnitsOfTeams(TeamsAggressiveAgainst);

            // Stays float.MaxValue when no enemy qualifies, and that value is passed on. Squared
            // distances avoid a square root: cells 3 and 4 apart give 25.
            float closestEnemyDistanceSqr = float.MaxValue;
            foreach (UnitBase unit in enemyUnits)
            {
                if (RangeIndicatesAttraction && unit.EntityDefinition.IsImmuneToAggroFrom(this))
                {
                    continue;
                }

                float distanceSqr = (unit.EntityState.CurrentCell - EntityState.CenterCell).sqrMagnitude;
                closestEnemyDistanceSqr = Mathf.Min(distanceSqr, closestEnemyDistanceSqr);
                // Stops scanning once the nearest distance found is within the indicator's
                // SmallestRelevantDistanceSqr, so the value passed on is the true minimum only
                // above that threshold.
                if (closestEnemyDistanceSqr <= RadiusIndicator.SmallestRelevantDistanceSqr)
                {
                    break;
                }
            }

            switch (mMode)
            {
                case Mode.NearestEnemyAttraction:
                    RadiusIndicator.DynamicUpdateForGameplayAttraction(closestEnemyDistanceSqr);
                    break;
                case Mode.NearestEnemyTarget:
                    RadiusIndicator.DynamicUpdateForGameplayTargeting(closestEnemyDistanceSqr);
                    break;
                default:
                    break;
            }
        }
        else
        {
            RadiusIndicator.Hide();
        }
    }

    public void UpdateIndicatorPosition()
    {
        // Centres the circle on the footprint: a 3 by 2 definition offsets it by 1.5 and 1.0 grid
        // cells.
        RadiusIndicator.gameObject.transform.localPosition = World.GetInstance().GridToWorldOffset(
            EntityDefinition.Width / 2.0f, EntityDefinition.Height / 2.0f);
    }

    public override void Hide()
    {
        base.Hide();
        AdditionalVisualsContainer.SetActive(false);
    }

    public override void Show()
    {
        base.Show();
        AdditionalVisualsContainer.SetActive(true);
    }

    public void SetForArmedUnit()
    {
        RadiusIndicator.SetTint(RangeIndicator.ARMED_COLOR);
        RadiusIndicator.SetRadius(EntityState.MaxRange, 1.0f);
        UpdateIndicatorPosition();
    }


    //
    // nested types
    //
    public enum Mode
    {
        Manual,
        NearestEnemyAttraction,
        NearestEnemyTarget,
    }
}
