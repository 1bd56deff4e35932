/*
 * Builds one powerup's settings from a dictionary of loosely typed values. The constructor hands
 * the dictionary to Deserialize, which copies each recognised key into its property. A missing key
 * leaves that field's initial value in place, so a partial dictionary gives a mix of read and
 * default settings.
 */
using System.Collections.Generic;
using System;

namespace TorviVia
{
    /*
     * PowerupDefinition
     * 
     * This holds the information for a single powerup, as loaded from a JSON file.
     * 
     * */
    public class PowerupDefinition
    {

        public PowerupDefinition( Dictionary<string, object> definition )
        {
            Deserialize(definition);
        }

        /// <summary>
        /// Each key is looked up on its own and unknown keys are ignored. Convert.ToInt32 rounds a
        /// tie to the even integer, so an "availlvl" of 2.5 becomes 2. A non-numeric string throws
        /// FormatException.
        /// </summary>
        private void Deserialize( Dictionary<string, object> definition )
        {
            object value = null;
            if (definition.TryGetValue( "name", out value )) {
                Name = Convert.ToString( value );
            }
            if (definition.TryGetValue( "assetId", out value)) {
                UiAssetId = Convert.ToString( value );
            }
            if (definition.TryGetValue( "availlvl", out value)) {
                ReqGunLevel = Convert.ToInt32( value );
            }
            if (definition.TryGetValue( "projn", out value)) {
                ProjectileName = Convert.ToString( value );
            }
            if (definition.TryGetValue( "attk", out value)) {
                AttackAgentName = Convert.ToString( value );
            }
            if (definition.TryGetValue("rep", out value)) {
                Representation = Convert.ToSingle(value);
            }
        }

        public string Name {
            get { return mName; }
            set { mName = value; }
        }

        public string UiAssetId {
            get { return mUiAssetId; }
            set { mUiAssetId = value; }
        }

        public int ReqGunLevel {
            get { return mReqGunLevel; }
            set { mReqGunLevel = value; }
        }

        public string ProjectileName {
            get { return mProjectileName; }
            set { mProjectileName = value; }
        }

        public string AttackAgentName {
            get { return mAttackAgent; }
            set { mAttackAgent = value; }
        }

        public float Representation {
            get { return mRepresentation; }
            set { mRepresentation = value; }
        }

        // Internal:
        private string mName;
        /// <summary>
        /// These defaults apply when a key is missing: empty strings, a required gun level of -1
        /// and a Representation of 10. mName has no initializer, so it stays null.
        /// </summary>
        private string mUiAssetId = string.Empty;
        private int mReqGunLevel = -1;
        private string mProjectileName = string.Empty;
        private string mAttackAgent = string.Empty;
        private float mRepresentation = 10.0f;
    }

}
