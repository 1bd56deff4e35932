using System.Collections.Generic;

namespace TorviVia
{
    /// <summary>
    /// Holds the inbox messages parsed from the definitions' "inboxmessages" list, in id order.
    /// A message shows only once its publish time has passed on the server clock.
    /// </summary>
    public class InboxMessageModel
    {
        private static InboxMessageModel mInstance = null;

        private List<InboxMessageDefinition> mDefinitions = new List<InboxMessageDefinition>();

        private InboxMessageModel()
        {
        }

        public static InboxMessageModel Instance()
        {
            if (mInstance == null)
            {
                mInstance = new InboxMessageModel();
            }
            return mInstance;
        }

        public void ParseInboxMessageDefinitionsJson(List<object> definitions)
        {
            mDefinitions.Clear();

            if (definitions != null)
            {
                foreach (object def in definitions)
                {
                    Dictionary<string, object> dict = def as Dictionary<string, object>;
                    if (dict != null)
                    {
                        mDefinitions.Add(new InboxMessageDefinition(dict));
                    }
                }
            }

            mDefinitions.Sort(delegate(InboxMessageDefinition a, InboxMessageDefinition b) { return a.ID.CompareTo(b.ID); });
        }

        /// <summary>
        /// Published messages, newest first, for the inbox screen.
        /// </summary>
        public List<InboxMessageDefinition> GetPublishedMessages()
        {
            List<InboxMessageDefinition> messages = new List<InboxMessageDefinition>();
            foreach (InboxMessageDefinition def in mDefinitions)
            {
                if (IsPublished(def))
                {
                    messages.Insert(0, def);
                }
            }
            return messages;
        }

        /// <summary>
        /// Published alerts with an id above the last one viewed, oldest first, so the last one
        /// acknowledged holds the highest id.
        /// </summary>
        public List<InboxMessageDefinition> GetUnviewedAlertMessages(int lastViewedId)
        {
            List<InboxMessageDefinition> alerts = new List<InboxMessageDefinition>();
            foreach (InboxMessageDefinition def in mDefinitions)
            {
                if (def.IsAlert && def.ID > lastViewedId && IsPublished(def))
                {
                    alerts.Add(def);
                }
            }
            return alerts;
        }

        private bool IsPublished(InboxMessageDefinition def)
        {
            return ServerClock.ToDateTime(def.PublishDateTimestamp) <= ServerClock.Now;
        }
    }
}
