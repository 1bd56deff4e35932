/*
 * Pulses a trap building's tint with the base class's ping-pong animation while the trap is
 * unstocked. Update starts the animation when stock runs out, and stops it and restores white when
 * the trap is restocked. Until Initialize supplies a trap, Update and Apply do nothing.
 */
using System;
using UnityEngine;

public class SpentTrapAnimator : AnimateBase
{
    private BuildingBase mTrapBuilding;
    private SelectBuilding mSelectBuilding;

    public void Initialize(BuildingBase trapBuilding)
    {
        mTrapBuilding = trapBuilding;

        PlayStyle = AnimateBase.AnimPlayStyle.PingPong;
    }

    public void SetSelectBuilding(SelectBuilding selectBuilding)
    {
        mSelectBuilding = selectBuilding;
    }
    

    protected override void Update()
    {
        base.Update();

        if(mTrapBuilding != null)
        {
            if(IsAnimating)
            {
                if(mTrapBuilding.EntityState.IsStocked)
                {
                    StopAndReset();
                }
            }
            else
            {
                if(!mTrapBuilding.EntityState.IsStocked)
                {
                    StartAnimation();
                }
            }
        }
    }

    public override void Apply()
    {
        if(mTrapBuilding != null)
        {
            // The tint is skipped while this trap is the current selection. At Progress 0, green
            // and blue are 0.4, a red tint; at 1 both are 1.0, plain white.
            if (mSelectBuilding == null ||
                mSelectBuilding.CurrentSelection == null ||
                !(mSelectBuilding.CurrentSelection).Equals(mTrapBuilding))
            {
                Color color = Color.white;
                color.g = 0.4f + (Progress * 0.6f);
                color.b = 0.4f + (Progress * 0.6f);
                mTrapBuilding.Tint(color);
            }
        }
    }

    public void StopAndReset()
    {
        StopAnimation();
        ResetAnimation();
        
        if(mTrapBuilding != null)
        {
            mTrapBuilding.Tint(Color.white);
        }
    }
}
