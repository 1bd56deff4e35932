/*
 * Fills one inbox entry from a message definition: the title and body are localized from their
 * ids, and the date label shows the time elapsed since publication. The definition is kept and
 * exposed through Definition.
 */
using UnityEngine;

namespace TorviVia
{
    public class UiInboxEntry : MonoBehaviour
    {
        public UILabel TitleLabel = null;
        public UILabel MessageLabel = null;
        public UILabel PublishDateLabel = null;

        private InboxMessageDefinition mDefinition = null;

        public void Initialize(InboxMessageDefinition def)
        {
            mDefinition = def;

            TitleLabel.text = LocalizationUtil.LocPrint(def.MessageTitleId);
            MessageLabel.text = LocalizationUtil.LocPrint(def.MessageBodyId);
            // Elapsed time is server now minus the publish timestamp, followed by the localized
            // TXT_AGO text.
            PublishDateLabel.text = LocalizationUtil.TimeSpanToString(ServerClock.Now - ServerClock.ToDateTime(def.PublishDateTimestamp)) + " " + LocalizationUtil.LocPrint("TXT_AGO");
        }

        public InboxMessageDefinition Definition
        {
            get { return mDefinition; }
            private set { mDefinition = value; }
        }
    }
}
