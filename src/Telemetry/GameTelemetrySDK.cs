/*
 * Reports the game telemetry pool as its pool and accepts events without sending or storing them.
 */
using UnityEngine;


namespace Telemetry
{
public class GameTelemetrySDK<T> : TelemetrySDKInterface<T>
	where T : TelemetryManager<T>
{
	public GameTelemetrySDK(TelemetryManager<T> tm) : base(tm)
	{			
	}

	public override TelemetryPoolId PoolId
	{
		get { return TelemetryPoolId.TelemetryPoolGame; }
	}

	public override void SendEvent(TelemetryEvent e)
	{			
	}
	
}

}
