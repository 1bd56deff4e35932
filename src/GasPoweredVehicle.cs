using TorviVia;

/// <summary>
/// A unit that drives on gasoline (ice cream truck, steamroller). Its gas tank drains while it is
/// in use, slows the vehicle when low and stops it when empty; a refill restarts it.
/// </summary>
public class GasPoweredVehicle : UnitBase
{
    private const string VEHICLE_SFX_START_EVENT = "Play_Vehicle_Loop";
    private const string VEHICLE_SFX_STOP_EVENT = "Stop_Vehicle_Loop";

    protected VehicleGasTank mGasTank;

    private bool mIsVehicleSfxPlaying;

    public override void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);
        mGasTank = new VehicleGasTank(this);
    }

    /// <summary>
    /// Gas drains only while this is set.
    /// </summary>
    public bool IsUsingGasoline
    {
        get { return mGasTank.IsUsingGasoline; }
        set { mGasTank.IsUsingGasoline = value; }
    }

    public void SetMaxGasolineTime(float seconds)
    {
        mGasTank.Capacity = seconds;
    }

    public void SetGasolineTimeRemaining(float seconds)
    {
        mGasTank.GasTimeRemaining = seconds;
    }

    public virtual void RefillGasoline()
    {
        mGasTank.Refill();
    }

    public override void UpdateEntity()
    {
        base.UpdateEntity();
        mGasTank.Update();
    }

    /// <summary>
    /// Starts the engine loop on this vehicle; a running loop is not started twice.
    /// </summary>
    public void StartVehicleSfx()
    {
        if (!mIsVehicleSfxPlaying)
        {
            mIsVehicleSfxPlaying = true;
            AkSoundEngine.PostEvent(VEHICLE_SFX_START_EVENT, gameObject);
        }
    }

    public void StopVehicleSfx()
    {
        if (mIsVehicleSfxPlaying)
        {
            mIsVehicleSfxPlaying = false;
            AkSoundEngine.PostEvent(VEHICLE_SFX_STOP_EVENT, gameObject);
        }
    }
}
