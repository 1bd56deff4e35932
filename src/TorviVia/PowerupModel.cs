using System.Collections.Generic;

namespace TorviVia
{
    /*
     * PowerupModel
     * 
     * This is a data class, which represents the powerup abilities that are available in the app.
     * When the app is configured, it is supposed to call ParsePowerupDefinitionsJson(), which passes
     * the all the powerup definitions from a JSON file.
     * 
     * */
    internal class PowerupModel
    {
        /// <summary>
        /// Created lazily on first Instance() call and never reset, so definitions persist until
        /// the next parse.
        /// </summary>
        private static PowerupModel mInstance = null;

        private List<PowerupDefinition> mDefinitions = new List<PowerupDefinition>();

        private PowerupModel() {
        }

        /// <summary>
        /// Not thread-safe; two threads calling this at once could create two instances.
        /// </summary>
        public static PowerupModel Instance()
        {
            if (mInstance == null) {
                mInstance = new PowerupModel();
            }
            return mInstance;
        }

        /*
         * ParsePowerupDefinitionsJson
         * 
         * Parses the powerup JSON list and creates a set of PowerupDefinition instances.
         * 
         * */
        public void ParsePowerupDefinitionsJson( List<object> definitions )
        {
            // Clear any current definitions:
            mDefinitions.Clear();

            // Now parse all the powerup definitions we are passed:
            if (definitions != null) {
                // Entries that are not string-keyed dictionaries are skipped silently, so
                // malformed items do not abort the whole list.
                foreach (object def in definitions) {
                    Dictionary<string, object> dict = null;
                    if ((dict = def as Dictionary<string, object>) != null) {

                        // Next, we need to read the array of powerups (usually a single set of powerups)
                        // and place them into their declaring instances:
                        PowerupDefinition def1 = new PowerupDefinition( dict );

                        // Add this definition to the model collection:
                        mDefinitions.Add( def1 );
                    }
                }
            }  // end IF the powerup definitions list is not null
        }

        /*
         * DEBUG_GetPowerupByName
         * 
         * Just a debug fn to retrieve a powerup by its name; we're using it to create a 
         * set of running powerup decoy spells.
         * 
         * */
        public PowerupDefinition DEBUG_GetPowerupByName( string name )
        {
            // Returns the first match in file order; later definitions with the same name are
            // never reached.
            foreach (PowerupDefinition def in mDefinitions) {
                if (def.Name == name) {
                    return def;
                }
            }

            return null;
        }

        public PowerupDefinition DefaultPowerup {
            get {
                // The default is whatever came first in the parsed list; with no definitions it is
                // null.
                if (mDefinitions.Count > 0) {
                    return mDefinitions[0];
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the live list, so callers that modify it change the model's contents.
        /// </summary>
        public List<PowerupDefinition> Definitions {
            get {
                return mDefinitions;
            }
        }
    }

}
