/*
 * Tracks how many seconds of fuel a vehicle has and applies movement effects as the fuel runs out.
 * While IsUsingGasoline is set, Update burns World.DeltaTime on each call, adds a ramping slow
 * once 3 seconds or less remain, and blocks movement when the tank is empty. Clearing the flag or
 * calling Refill removes both effects. mIsBlockingMovement and mIsSlowingMovement keep each effect
 * from being applied or removed twice.
 */
using UnityEngine;

namespace TorviVia {
  public class VehicleGasTank {
    private GasPoweredVehicle mVehicle;
    private bool mIsUsingGasoline;
    private float mGasolineTimer;
    private float mMaxGasolineTime = 20f;  // base effective time for all vehicles
    private bool mIsBlockingMovement;
    private bool mIsSlowingMovement;
    
    private static string EFFECT_SOURCE_ID_LOW = "gaslow";
    private static string EFFECT_SOURCE_ID_EMPTY = "gasMT";
    private static float GASOLINE_SLOWDOWN_THRESHOLD = 3f;    // when slowing starts

    public VehicleGasTank (GasPoweredVehicle vehicle, float initialCapacity = 20f)
    {
      mVehicle = vehicle;
      mMaxGasolineTime = initialCapacity;
      mGasolineTimer = initialCapacity;
    }
    
    public void Update ()
    {
      if (mIsUsingGasoline) {
        if (IsEmpty) {
          BlockMovement ();
        } else {
          // The timer can go below zero, e.g. 0.01 minus 0.02 gives -0.01; IsEmpty then holds and
          // the next Update blocks.
          mGasolineTimer -= World.DeltaTime;
          
          // mark: slow-down for low gasoline
          if (!mIsSlowingMovement && mGasolineTimer <= GASOLINE_SLOWDOWN_THRESHOLD) {
            SlowMovement ();
          }
        }
      } else {
        // Stopping fuel use removes both effects, but the engine sound is not restarted because
        // the flag is already cleared.
        UnblockMovement ();
        UnslowMovement ();
      }
    }
    
    public void Refill()
    {
      mGasolineTimer = mMaxGasolineTime;
      UnblockMovement ();
      UnslowMovement ();
    }
    
    #region Activate+Deactivate Effects
    
    private void BlockMovement ()
    {
      if (!mIsBlockingMovement) {
        mIsBlockingMovement = true;
        
        mVehicle.EntityState.EntityEffectManager.ApplyOrRefreshMovementBlockingEffect (EFFECT_SOURCE_ID_EMPTY, -1f);
        
        if (mIsUsingGasoline) {
          mVehicle.StopVehicleSfx ();
        }
      }
    }
    
    private void UnblockMovement ()
    {
      if (mIsBlockingMovement) {
        mIsBlockingMovement = false;
        mVehicle.EntityState.EntityEffectManager.RemoveEffect (EFFECT_SOURCE_ID_EMPTY);
        
        // The engine sound restarts only while the vehicle is still using fuel, as after a Refill
        // while driving.
        if (mIsUsingGasoline) {
          mVehicle.StartVehicleSfx ();
        }
      }
    }
    
    private void SlowMovement ()
    {
      if (!mIsSlowingMovement) {
        mIsSlowingMovement = true;
        
        // 3 second timer until full-stop:
        mVehicle.EntityState.EntityEffectManager.ApplyOrRefreshRampingMoveSpeedEffect (EFFECT_SOURCE_ID_LOW, GASOLINE_SLOWDOWN_THRESHOLD, 1f, 0f);
      }
    }
    
    private void UnslowMovement ()
    {
      if (mIsSlowingMovement) {
        mIsSlowingMovement = false;
        mVehicle.EntityState.EntityEffectManager.RemoveEffect (EFFECT_SOURCE_ID_LOW);
      }
    }
    
    #endregion
    
    #region Properties
    
    public bool IsUsingGasoline {
      get { return mIsUsingGasoline; }
      set { mIsUsingGasoline = value; }
    }
    
    public float Capacity {
      get { return mMaxGasolineTime;}
      set {
        mMaxGasolineTime = value;
        
        // Lowering capacity clamps the remaining time, e.g. 12 seconds left and a capacity of 10
        // leaves 10.
        if (value < mGasolineTimer) {
          mGasolineTimer = value;
        }
      }
    }
    
    public float GasTimeRemaining {
      get { return mGasolineTimer; }
      set {
        mGasolineTimer = value;
        
        // Setting more time than the capacity raises the capacity to match, so a later Refill
        // restores that larger amount.
        if (value > mMaxGasolineTime) {
          mMaxGasolineTime = value;
        }
      }
    }
    
    public bool IsEmpty {
      get { return mGasolineTimer <= 0; }
    }
    
    #endregion
  }
}
