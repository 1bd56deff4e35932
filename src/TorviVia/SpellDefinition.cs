/*
 * Describes one level of a spell as a set of numeric tuning values read from a dictionary. It also
 * holds the enums that spell code uses for targeting, reloading and game mode. The constructor
 * passes the dictionary to Deserialize, which copies each recognised short key into its property.
 * Unknown keys are ignored, and missing ones keep the field's initial value. Deserialize does not
 * fill Template, which stays null until something assigns it through its setter.
 */
using System.Collections.Generic;
using System;

namespace TorviVia
{
    public class SpellDefinition
    {
        /// <summary>
        /// SpellManager casts an available Untargeted spell as soon as its button is pressed. It
        /// primes any other kind, which then waits for a ground tap.
        /// </summary>
        public enum Targeting
        {
            Untargeted,
            GroundTargeted
        }

        /// <summary>
        /// Controls how Spell refills ammunition. None never refills. Constant adds one charge per
        /// reload interval while below full. EmptySingle gives back one charge after the magazine
        /// empties, and EmptyFill refills the whole magazine after it empties.
        /// </summary>
        public enum ReloadType
        {
            None,
            Constant,
            EmptySingle,
            EmptyFill
        }

        /// <summary>
        /// SpellManager's defense list takes only templates marked Defense or All.
        /// </summary>
        public enum ModeAvailability
        {
            Defense,
            Raid,
            All,
            Special
        }

		public float Damage1 {
			get { return mDamage1; }
			set { mDamage1 = value; }
		}

		public float Damage2 {
			get { return mDamage2; }
			set { mDamage2 = value; }
		}

        public float Duration1 {
            get { return mDuration1; }
            set { mDuration1 = value; }
        }

        public float Duration2 {
            get { return mDuration2; }
            set { mDuration2 = value; }
        }

        public float Duration3 {
            get { return mDuration3; }
            set { mDuration3 = value; }
        }

        public float Duration4 {
            get { return mDuration4; }
            set { mDuration4 = value; }
        }

        public float Duration5 {
            get { return mDuration5; }
            set { mDuration5 = value; }
        }

        public int Level {
            get { return mLevel; }
            set { mLevel = value; }
        }

        public float MoveSpeedMultiplier {
            get { return mMoveSpeedMultiplier; }
            set { mMoveSpeedMultiplier = value; }
        }

        public float MoveSpeedMultiplier2 {
            get { return mMoveSpeedMultiplier2; }
            set { mMoveSpeedMultiplier2 = value; }
        }

        public float Radius {
            get { return mRadius; }
            set { mRadius = value; }
        }

        public float Radius2 {
            get { return mRadius2; }
            set { mRadius2 = value; }
        }

        public float Radius3 {
            get { return mRadius3; }
            set { mRadius3 = value; }
        }

        public int SpawnedBuildingLevel {
            get { return mSpawnedBuildingLevel; }
            set { mSpawnedBuildingLevel = value; }
        }

        public int SpawnedUnitLevel {
            get { return mSpawnedUnitLevel; }
            set { mSpawnedUnitLevel = value; }
        }

        /// <summary>
        /// Stays 0 when "amosz" is absent. A Spell built from such a definition starts with no
        /// ammunition. Unless its template has unlimited ammunition, it never becomes available,
        /// because reloading only runs while the count is below this size.
        /// </summary>
        public int AmmunitionMagazineSize {
            get { return mAmmunitionMagazineSize; }
            set { mAmmunitionMagazineSize = value; }
        }

        /// <summary>
        /// Spell counts this down by World.DeltaTime, so it is in the same time unit as that value.
        /// ReloadTime below is handled the same way.
        /// </summary>
        public float Cooldown {
            get { return mCooldown; }
            set { mCooldown = value; }
        }

        public float ReloadTime {
            get { return mReloadTime; }
            set { mReloadTime = value; }
        }

        public int CastCostPremiumCurrency {
            get { return mCastCostPremiumCurency; }
            set { mCastCostPremiumCurency = value; }
        }

        public SpellTemplate Template {
            get { return mTemplateRef; }
            set { mTemplateRef = value; }
        }

		private SpellTemplate mTemplateRef;

        private float mDamage1;
		private float mDamage2;

        private float mDuration1;
        private float mDuration2;
        private float mDuration3;
        private float mDuration4;
        private float mDuration5;

        /// <summary>
        /// Level, both spawned levels and both speed multipliers default to 1 when their keys are
        /// missing. Every other numeric field defaults to 0.
        /// </summary>
        private int mLevel = 1;

        private float mMoveSpeedMultiplier = 1.0f;
        private float mMoveSpeedMultiplier2 = 1.0f;

        private float mRadius;
        private float mRadius2;
        private float mRadius3;
        
        private int mSpawnedBuildingLevel = 1;
        private int mSpawnedUnitLevel = 1;

        private int mAmmunitionMagazineSize;
        private float mCooldown;
        private float mReloadTime;
        private int mCastCostPremiumCurency;

        public SpellDefinition(Dictionary<string, object> definition)
        {
            Deserialize(definition);
        }

        /// <summary>
        /// A null dictionary throws on the first lookup. Values pass through Convert, so a number
        /// stored as text such as "4" converts, while a non-numeric string throws FormatException.
        /// Convert.ToInt32 rounds a tie to the even integer, turning a "lvl" of 1.5 into 2.
        /// </summary>
        private void Deserialize(Dictionary<string, object> definition)
        {
            // This is reused as the out target for every lookup, so its value only matters inside
            // the branch that just succeeded.
            object value = null;

			if (definition.TryGetValue("dam1", out value)) {
				Damage1 = Convert.ToSingle(value);
			}

			if (definition.TryGetValue("dam2", out value)) {
				Damage2 = Convert.ToSingle(value);
			}

            if (definition.TryGetValue("dur1", out value)) {
                Duration1 = Convert.ToSingle(value);
            }

            if (definition.TryGetValue("dur2", out value)) {
                Duration2 = Convert.ToSingle(value);
            }

            if (definition.TryGetValue("dur3", out value)) {
                Duration3 = Convert.ToSingle(value);
            }
            
            if (definition.TryGetValue("dur4", out value)) {
                Duration4 = Convert.ToSingle(value);
            }

            if (definition.TryGetValue("dur5", out value)) {
                Duration5 = Convert.ToSingle(value);
            }

            if (definition.TryGetValue("lvl", out value)) {
                Level = Convert.ToInt32(value);
            }

            if (definition.TryGetValue("msmult", out value)) {
                MoveSpeedMultiplier = Convert.ToSingle(value);
            }

            if (definition.TryGetValue("msmult2", out value)) {
                MoveSpeedMultiplier2 = Convert.ToSingle(value);
            }
            
            if (definition.TryGetValue("rad", out value)) {
                Radius = Convert.ToSingle(value);
            }

            if (definition.TryGetValue("rad2", out value)) {
                Radius2 = Convert.ToSingle(value);
            }

            if (definition.TryGetValue("rad3", out value)) {
                Radius3 = Convert.ToSingle(value);
            }

            if (definition.TryGetValue("bldl", out value)) {
                SpawnedBuildingLevel = Convert.ToInt32(value);
            }

            if (definition.TryGetValue("unitl", out value)) {
                SpawnedUnitLevel = Convert.ToInt32(value);
            }

            if (definition.TryGetValue("amosz", out value)) {
                AmmunitionMagazineSize = Convert.ToInt32(value);
            }
            
            if (definition.TryGetValue("cldn", out value)) {
                Cooldown = Convert.ToSingle(value);
            }
            
            if (definition.TryGetValue("rldtm", out value)) {
                ReloadTime = Convert.ToSingle(value);
            }
            
            if (definition.TryGetValue("ccpc", out value)) {
                CastCostPremiumCurrency = Convert.ToInt32(value);
            }
        }
    }

}
