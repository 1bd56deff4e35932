/*
 * Forwards telemetry events to a native tracking bridge, always under one custom event name. The
 * string-to-string parameters carry an eventType entry plus numbered keyTypeNN and keyValueNN
 * pairs. Event ids that parse as one of seven known tracking types get a fixed two-argument layout
 * with typed slots. For all but the opt-out event, the account level is added as a third slot. Any
 * other event has up to ten of its parameters sent, each tagged with type code 15. Setting the
 * enabled flag also toggles the bridge. One parameter dictionary per instance is cleared and
 * refilled on each send.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

namespace Telemetry
{
public class NimbleTelemetrySDK<T> : TelemetrySDKInterface<T>
	where T : TelemetryManager<T>
{
	public NimbleTelemetrySDK(TelemetryManager<T> tm) : base(tm)
	{			
	}

	public override TelemetryPoolId PoolId
	{
		get { return TelemetryPoolId.TelemetryPoolNimble; }
	}

	public override bool TelemetryEnabled
	{
		set 
		{ 
			base.TelemetryEnabled = value; 
			
			// The base setter runs first and the bridge is told second, so both follow the same
			// value.
			NimbleBridge_Tracking.GetComponent().SetEnabled(value);
		}		
	}

	public override void SendEvent(TelemetryEvent e)
	{
		// The event id's text is both the eventType sent and the name parsed against the tracking
		// enum.
		string eventType = e.Id.ToString();

		//log event
		parameters.Clear();
		// The shared dictionary was just cleared, so eventType is always the first entry and later
		// Add calls cannot collide with stale keys.
		parameters.Add("eventType", eventType);
		
		if (IsStandardNimbleEvent(eventType))
		{
			HandleStandardNimbleEvent(eventType, e.Parameters, parameters);
		}
		else 
		{
			// i counts every parameter, but only the first ten get slots; for example, 12
			// parameters send keyType01 to keyType10 and drop the last two.
			int i = 0;
			foreach (KeyValuePair<string, object> parameter in e.Parameters)
			{
				if (i < kMaxArgs)
				{
					int stringType = 15; //telemetry string type
					
					// Index i maps to suffix kArgSuffixes[i], so i = 0 gives keyType01 and
					// keyValue01. A null parameter value throws at the ToString call.
					parameters.Add(kTypePrefix + kArgSuffixes[i], stringType.ToString());					
					parameters.Add(kValuePrefix + kArgSuffixes[i], parameter.Value.ToString());
				}
				
				++i;
			}
		}

		// Every event, whether standard or not, is logged under the same custom name with the
		// parameters built above.
		NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters);
	}

	private bool IsStandardNimbleEvent(string eventType)
	{
		try
		{
			// Enum.Parse is case-sensitive and throws on unknown names; the empty catch turns that
			// into false.
			SynergyTrackingEventType type = (SynergyTrackingEventType)Enum.Parse(typeof(SynergyTrackingEventType), eventType);

			switch (type)
			{
				case SynergyTrackingEventType.EVT_IGE_STORE_VISIT:
				case SynergyTrackingEventType.EVT_IGE_PAID_CREDITS_PURCHASE_REVENUE:
				case SynergyTrackingEventType.EVT_GAME_ERROR_CONNECTIVITY:
				case SynergyTrackingEventType.EVT_GAME_ERROR_GAMEPLAY:				
				case SynergyTrackingEventType.EVT_USER_TRACKING_OPTOUT:
				case SynergyTrackingEventType.EVT_IGE_PAID_CREDITS_EARNED:
				case SynergyTrackingEventType.EVT_USER_GAME_LOAD_FUNNEL:
					return true;
															
				default:					
					break;
			}
		}
		catch {} //enum parse
		
		return false;
	}

	private void HandleStandardNimbleEvent(string eventType,
		Dictionary<string, object> input, Dictionary<string, string> parameters)
	{
		// Only the opt-out event clears this flag, so it alone omits the third slot that carries
		// the level.
		bool addLevel = true;
		
		try
		{
			// The name is parsed again here. A parse failure, or a missing keyValue01 or
			// keyValue02 in the input, is caught and leaves whatever entries were already added,
			// which SendEvent still logs.
			SynergyTrackingEventType type = (SynergyTrackingEventType)Enum.Parse(typeof(SynergyTrackingEventType), eventType);

			switch (type)
			{
				case SynergyTrackingEventType.EVT_USER_TRACKING_OPTOUT:
				    addLevel = false;
					break;
					
				case SynergyTrackingEventType.EVT_GAME_ERROR_CONNECTIVITY:

					// Both error events expect keyValue01 and keyValue02 in the event parameters
					// and tag both slots as strings.
					parameters.Add("keyType01", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
					parameters.Add("keyValue01", input["keyValue01"].ToString());
					
					parameters.Add("keyType02", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
					parameters.Add("keyValue02", input["keyValue02"].ToString());

					break;
				
				case SynergyTrackingEventType.EVT_GAME_ERROR_GAMEPLAY:

					parameters.Add("keyType01", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
					parameters.Add("keyValue01", input["keyValue01"].ToString());
					
					parameters.Add("keyType02", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
					parameters.Add("keyValue02", input["keyValue02"].ToString());

					break;
				
				case SynergyTrackingEventType.EVT_USER_GAME_LOAD_FUNNEL:

					// The load-funnel event tags its first slot as INT32 rather than string.
					parameters.Add("keyType01", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_INT32).ToString());
					parameters.Add("keyValue01", input["keyValue01"].ToString());
					
					parameters.Add("keyType02", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
					parameters.Add("keyValue02", input["keyValue02"].ToString());

					break;
				
								
				case SynergyTrackingEventType.EVT_IGE_STORE_VISIT:

					parameters.Add("keyType01", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
					parameters.Add("keyValue01", input["keyValue01"].ToString());
					
					parameters.Add("keyType02", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
					parameters.Add("keyValue02", input["keyValue02"].ToString());

					break;
								
				case SynergyTrackingEventType.EVT_IGE_PAID_CREDITS_EARNED:
					
					// Both credit events tag their first slot as a soft float and their second as
					// a string.
					parameters.Add("keyType01", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_SOFTFLOAT).ToString());
					parameters.Add("keyValue01", input["keyValue01"].ToString());
					
					parameters.Add("keyType02", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
					parameters.Add("keyValue02", input["keyValue02"].ToString());
					
					break;
				
				case SynergyTrackingEventType.EVT_IGE_PAID_CREDITS_PURCHASE_REVENUE:

					parameters.Add("keyType01", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_SOFTFLOAT).ToString());
					parameters.Add("keyValue01", input["keyValue01"].ToString());
					
					parameters.Add("keyType02", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
					parameters.Add("keyValue02", input["keyValue02"].ToString());

					break;
									
				default:
					break;
			}

			if (addLevel)
			{
				parameters.Add("keyType03", ((int)TELEMETRY_PRIMITIVE_TYPES.TELEMETRY_TYPE_STRING).ToString());
				// Falls back to NA when the world or its progress manager is unavailable, so the
				// third slot is always present for these events.
				if (World.Instance != null && World.Instance.AccountProgressManager != null)
				{
					parameters.Add("keyValue03", World.Instance.AccountProgressManager.Level.ToString());
				}
				else
				{
					parameters.Add("keyValue03", "NA");
				}
			}
		}
		catch {} //enum parse
	}
	
	/// <summary>
	/// Must not exceed kArgSuffixes.Length, which has ten entries, or the suffix lookup would go
	/// out of range.
	/// </summary>
	private static readonly int kMaxArgs = 10;
	private static readonly string kTypePrefix = "keyType";
	private static readonly string kValuePrefix = "keyValue";
	
	private static readonly string[] kArgSuffixes = 
	{
		"01", "02", "03", "04", "05", "06", "07", "08", "09", "10"
	};

	/// <summary>
	/// Reused by every SendEvent on this instance and cleared at its start; LogEvent receives this
	/// same dictionary object.
	/// </summary>
	private Dictionary<string, string> parameters = new Dictionary<string, string>();
}

}
