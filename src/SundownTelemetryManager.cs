/*
 * Adds a game-level switch over the shared telemetry manager. ToggleTelemetry flips the flag,
 * saves it to PlayerPrefs and pushes it to every listener. TelemetryEnabled also requires the
 * "Client Telemetry Enabled" tuning variable to be nonzero.
 */
using Telemetry;
using UnityEngine;

public class SundownTelemetryManager : TelemetryManager<SundownTelemetryManager>
{
    public SundownTelemetryManager()
    {
    }

    public void ToggleTelemetry()
    {
        mTelemetryEnabled = !mTelemetryEnabled;
        PlayerPrefs.SetInt("TelemetryEnabled", mTelemetryEnabled ? 1 : 0);

        foreach (TelemetrySDKInterface<SundownTelemetryManager> listener in listeners.Values)
        {
            listener.TelemetryEnabled = mTelemetryEnabled;
        }

        if (!mTelemetryEnabled)
        {
            // Sent only when telemetry is turned off, after the listeners already hold the new
            // value.
            SundownTelemetryManager.Instance.SendEvent(SundownTelemetryFactory.CreateTelemetryOptOutEvent());
        }
    }

    public override bool TelemetryEnabled
    {
        get
        {
            if (base.TelemetryEnabled == false)
            {
                return false;
            }

            if ( 0 == TuningVariables.Instance().GetVariableAsInt("Client Telemetry Enabled", 0) )
            {
                return false;
            }

            return true;
        }
    }
}
