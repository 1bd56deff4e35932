/*
 * Holds one telemetry record: fields set by the factory plus a string-keyed Parameters dictionary,
 * which ToString renders as a readable multi-line summary.
 */
using System.Collections.Generic;

namespace Telemetry
{
    [System.Serializable]
    public class TelemetryEvent
    {
        public int Id = -1;
        public TelemetryPoolId PoolId;
        public string Category;
        public string Title;
        public string Description;
        public long Time;
        
        /// <summary>
        /// Keys must be unique per event, since Dictionary.Add throws on a repeated key.
        /// </summary>
        public Dictionary<string, object> Parameters = new Dictionary<string, object>();

        public TelemetryEvent()
        { }

        public override string ToString()
        {
            string paramList = string.Empty;
            bool firstParam = true;

            foreach (KeyValuePair<string, object> kvp in Parameters)
            {
                // Each pair prints as "key":"value", with ", " between pairs, in the dictionary's
                // enumeration order.
                paramList += (!firstParam ? ", " : string.Empty) + "\"" + kvp.Key + "\":\"" + kvp.Value + "\"";
                firstParam = false;
            }

            return "[TelemetryEvent]\n" +
                    "\tCategory: " + Category + "\n" +
                    "\tId: " + Id.ToString() + "\n" +
                    "\tTitle: " + Title + "\n" +
                    "\tDesc: " + Description + "\n" +
                    "\tParams: {" + paramList + "}";
        }
    }
}
