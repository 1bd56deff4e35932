using System.Collections.Generic;

namespace TorviVia
{
    /// <summary>
    /// An entry in a gameplay log (raid or mission) as GameplayLogManagerBase keeps it: an id for
    /// its replay file, a timestamp for ordering and truncation, and its saved form.
    /// </summary>
    public interface IGameplayLogEntry
    {
        string GetUniqueIdentifier();
        long GetTimestamp();
        Dictionary<string, object> Serialize();
    }
}
