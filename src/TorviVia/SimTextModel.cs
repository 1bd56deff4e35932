using System.Collections.Generic;

namespace TorviVia
{
    /// <summary>
    /// Holds the sim text lines parsed from the definitions' "simtext" list. SimTextDriver shares
    /// MessageDatabase itself, so a reparse refills the same list.
    /// </summary>
    public class SimTextModel
    {
        private static SimTextModel mInstance = null;

        private List<SimTextMessageTemplate> mMessageDatabase = new List<SimTextMessageTemplate>();

        private SimTextModel()
        {
        }

        public static SimTextModel Instance()
        {
            if (mInstance == null)
            {
                mInstance = new SimTextModel();
            }
            return mInstance;
        }

        /// <summary>
        /// Entries that are not objects are skipped; a null list leaves the database empty.
        /// </summary>
        public void ParseSimText(List<object> definitions)
        {
            mMessageDatabase.Clear();

            if (definitions != null)
            {
                foreach (object def in definitions)
                {
                    Dictionary<string, object> dict = def as Dictionary<string, object>;
                    if (dict != null)
                    {
                        mMessageDatabase.Add(new SimTextMessageTemplate(dict));
                    }
                }
            }
        }

        public List<SimTextMessageTemplate> MessageDatabase
        {
            get { return mMessageDatabase; }
        }
    }
}
