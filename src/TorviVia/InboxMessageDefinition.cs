using System;
using System.Collections.Generic;

namespace TorviVia
{
    /// <summary>
    /// One inbox message from the definitions: an id, title and body string ids, the publish time
    /// (unix seconds) and whether it pops up once as an alert. Every key is optional.
    /// </summary>
    public class InboxMessageDefinition
    {
        public InboxMessageDefinition(Dictionary<string, object> definition)
        {
            MessageTitleId = string.Empty;
            MessageBodyId = string.Empty;

            object value = null;
            if (definition.TryGetValue("ID", out value))
            {
                ID = Convert.ToInt32(value);
            }
            if (definition.TryGetValue("MessageTitleId", out value))
            {
                MessageTitleId = Convert.ToString(value);
            }
            if (definition.TryGetValue("MessageBodyId", out value))
            {
                MessageBodyId = Convert.ToString(value);
            }
            if (definition.TryGetValue("PublishDateTimestamp", out value))
            {
                PublishDateTimestamp = Convert.ToInt64(value);
            }
            if (definition.TryGetValue("IsAlert", out value))
            {
                IsAlert = Convert.ToBoolean(value);
            }
        }

        public int ID { get; private set; }
        public string MessageTitleId { get; private set; }
        public string MessageBodyId { get; private set; }
        public long PublishDateTimestamp { get; private set; }
        public bool IsAlert { get; private set; }
    }
}
