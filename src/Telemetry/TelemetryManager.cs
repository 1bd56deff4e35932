using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;


namespace Telemetry {
	/// <summary>
	/// Telemetry profile manager takes each implemented TelemetrySDKInterface and funnels data through it.
	/// </summary>
	public class TelemetryManager<T> : MonoBehaviour where T : TelemetryManager<T>
	{
		protected FileStream mCacheFile;
		private static T sInstance;
		protected Dictionary<string, TelemetrySDKInterface<T>> listeners = new Dictionary<string, TelemetrySDKInterface<T>>();
		protected List<TelemetryEvent> events = new List<TelemetryEvent>();
		protected bool mTelemetryEnabled = false;

		/// <summary>
		/// Created on first access and kept across scene loads. Later accesses return the same
		/// object, so this setup runs only once.
		/// </summary>
		public static T Instance {
			get {
				if (sInstance == null) {
					// Create new object
					GameObject go = new GameObject("TelemetryManager");
		
					// Add TelemetryManager component
					sInstance = go.AddComponent<T>();
					
					DontDestroyOnLoad(go);
		
					// Grab profile and init
					sInstance.mTelemetryEnabled = (PlayerPrefs.GetInt("TelemetryEnabled", 0) > 0);
		
					// Register default SDKs
					GameTelemetrySDK<T> gameTelemetrySdk = new GameTelemetrySDK<T>(sInstance);
					// The names "game" and "standard" are dictionary keys. RegisterListener
					// ignores a name that is already present, so an SDK registered earlier under
					// either name is kept.
					TelemetryManager<T>.sInstance.RegisterListener("game", gameTelemetrySdk);
					
					NimbleTelemetrySDK<T> nimbleTelemetrySdk = new NimbleTelemetrySDK<T>(sInstance);
					TelemetryManager<T>.sInstance.RegisterListener("standard", nimbleTelemetrySdk);
		
					// Update all listeners' enabled state
					foreach (TelemetrySDKInterface<T> listener in sInstance.listeners.Values) {
						listener.TelemetryEnabled = sInstance.mTelemetryEnabled;
					}
					sInstance.DeserializeCachedEvents();
				}
		
				return sInstance;
			}
		}

		/// <summary>
		/// Terminate all registered SDKs
		/// </summary>
		public void Terminate() {
			foreach (TelemetrySDKInterface<T> sdk in listeners.Values) {
				sdk.Terminate();
			}
		}

		/// <summary>
		/// Drains the whole queue each frame, oldest first. While telemetry is disabled, events are
		/// not dropped; they stay queued until it is enabled.
		/// </summary>
		private void Update() {
			if (TelemetryEnabled) {
				while (events.Count > 0) {
					foreach (KeyValuePair<string, TelemetrySDKInterface<T>> listener in listeners) {
						// An SDK receives the event only when every bit of its own pool id is also
						// set in the event's pool id.
						if ((listener.Value.PoolId & events[0].PoolId) == listener.Value.PoolId) {
							// Found a matching sdk
							listener.Value.SendEvent(events[0]);
						}
					}
	
					events.RemoveAt(0);
				}
			}
			else {
			}
		}

		/// <summary>
		/// Replaces the in-memory queue with the cache file's contents. The file holds consecutive
		/// serialized lists, which are read back to back until the end of the stream. The file
		/// stays open in mCacheFile.
		/// </summary>
		private void DeserializeCachedEvents() {
			string appdatapath = Application.persistentDataPath+"/telemetry/";
			BinaryFormatter bf = new BinaryFormatter();
			// The binder throws SerializationException for any type outside its allowed set, so a
			// cache holding other types fails to load rather than materialising them.
			bf.Binder = new CachedEventBinder();

			if(!Directory.Exists(appdatapath)) {
				Directory.CreateDirectory(appdatapath);
			}
	
			mCacheFile = File.Open(appdatapath+"telemetry.dat", FileMode.OpenOrCreate);

			events.Clear();
			while (mCacheFile.Position != mCacheFile.Length) {
				List<TelemetryEvent> cacheEvent = (List<TelemetryEvent>)(bf.Deserialize(mCacheFile));
				events.AddRange(cacheEvent);
			}
		}

		/// <summary>
		/// Regsiter insterface to receive events.
		/// </summary>
		public void RegisterListener(string name, TelemetrySDKInterface<T> sdk) {
			// The first registration under a name wins, and later duplicates are silently ignored.
			if (!listeners.ContainsKey(name)) {
				listeners.Add(name, sdk);
			}
			else {
			}
		}

		/// <summary>
		/// Unregsiter interface to no longer receive events.
		/// </summary>
		public void UnregisterListener(string name) {
			if (listeners.ContainsKey(name)) {
				listeners.Remove(name);
			}
			else {
			}
		}

		/// <summary>
		/// Send an event with all the data filled in.
		/// </summary>
		public void SendEvent(TelemetryEvent e) {
			events.Add(e);
		}

		/// <summary>
		/// Send an event with the parameters of the TelemetryEvent. Time will be filled in with the current time if pass in value is 0.
		/// </summary>
		public void SendEvent(TelemetryPoolId poolId, string Category, int Id, string Title=null, string Description=null, Dictionary<string,object> parameters=null, long Time=0) {
			// When Time is 0 it is replaced with local DateTime.Now in ticks, so a caller cannot
			// pass 0 as a real timestamp.
			TelemetryEvent te = new TelemetryEvent();
			te.PoolId = poolId;
			te.Category = Category;
			te.Id = Id;
			te.Title = Title;
			te.Description = Description;
			if (parameters != null) {
				te.Parameters = parameters;
			}
			if (Time != 0) {
				te.Time = Time;
			}
			else {
				te.Time = DateTime.Now.Ticks;
			}

            SendEvent(te);
		}

		/// <summary>
		/// Checks if telemetry is enabled.
		/// </summary>
		public virtual bool TelemetryEnabled {
			get {
				return mTelemetryEnabled;
			}
			set {
				mTelemetryEnabled = value;
			}
		}
	}

	/// <summary>
	/// Telemetry sdk interface.
	/// </summary>
	public abstract class TelemetrySDKInterface<T> where T : TelemetryManager<T>
	{
		private TelemetryManager<T> mTelemetryManager;

		/// <summary>
		/// Sends the event.
		/// </summary>
		public abstract void SendEvent(TelemetryEvent e);

		public TelemetrySDKInterface(TelemetryManager<T> tm) {
			mTelemetryManager = tm;
		}

		public virtual TelemetryPoolId PoolId { get { return TelemetryPoolId.TelemetryPoolNone; } }

		public TelemetryManager<T> TelemetryManager {
			get{ return mTelemetryManager;}
		}

		public virtual bool TelemetryEnabled { get; set; }

		public virtual void Terminate() {
		}
	}

	/// <summary>
	/// Limits cached telemetry data to the types a list of events is made of.
	/// </summary>
	internal sealed class CachedEventBinder : SerializationBinder
	{
		/// <summary>
		/// Resolves the recorded assembly-qualified name. It throws when the type cannot be found
		/// or is not allowed.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName) {
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !IsAllowed(type)) {
				throw new SerializationException("Unexpected type in telemetry cache: " + typeName);
			}
			return type;
		}

		/// <summary>
		/// Allowed types are primitives, enums, object, string, decimal, DateTime, TimeSpan, and
		/// any type from the assembly that defines TelemetryEvent. Arrays, List, Dictionary and
		/// KeyValuePair are allowed only when their element types or generic arguments are allowed
		/// too.
		/// </summary>
		private static bool IsAllowed(Type type) {
			if (type.IsArray) {
				return IsAllowed(type.GetElementType());
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(object) || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan)) {
				return true;
			}
			if (type.Assembly == typeof(TelemetryEvent).Assembly) {
				return true;
			}
			// A serialized Dictionary with string keys also records the type of its comparer, so
			// the default string comparer must be accepted. On .NET the default one records itself
			// as GenericEqualityComparer<string>, not as its own type.
			if (type == EqualityComparer<string>.Default.GetType() || type == Type.GetType("System.Collections.Generic.GenericEqualityComparer`1[[System.String]]")) {
				return true;
			}
			if (type.IsGenericType) {
				Type definition = type.GetGenericTypeDefinition();
				if (definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(KeyValuePair<,>)) {
					foreach (Type argument in type.GetGenericArguments()) {
						if (!IsAllowed(argument)) {
							return false;
						}
					}
					return true;
				}
			}
			return false;
		}
	}

}
