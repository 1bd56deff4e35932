/*
 * Describes a charged explosion at one level as a list of tapered damage steps, each with inner
 * and outer radius and damage plus a charge time. The steps are read from serialized dictionaries
 * and sorted by charge time. ChargedExplosionTemplate groups the definitions for one name and
 * finds one by level. The radius setters keep squared radii current so range checks can compare
 * squared lengths.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TorviVia
{
    public class ChargedExplosionDefinition
    {
        public class TaperedExplosionParams : IComparable
        {
            public float InnerRadius
            {
                get { return mInnerRadius; }
                // Setting the radius also stores its square, e.g. 2.5 stores 6.25, so the value
                // must be assigned through this property for InnerRadiusSquared to match.
                set { mInnerRadius = value; InnerRadiusSquared = mInnerRadius * mInnerRadius; }
            }
            public float InnerRadiusSquared { get; private set; }
            public float InnerDamage;
            public float OuterRadius
            {
                get { return mOuterRadius; }
                set { mOuterRadius = value; OuterRadiusSquared = mOuterRadius * mOuterRadius; }
            }
            public float OuterRadiusSquared { get; private set; }
            public float OuterDamage;
            public float ChargeTime;

            public TaperedExplosionParams()
            {
            }

            //
            // IComparable implementation
            //
            public int CompareTo(object obj)
            {
                TaperedExplosionParams cepObject = (TaperedExplosionParams)obj;
                // Never returns 0: an equal ChargeTime counts as greater, so List.Sort orders
                // steps ascending but gives equal charge times no fixed order among themselves.
                return ChargeTime >= cepObject.ChargeTime ? 1 : -1;
            }

            private float mInnerRadius;
            private float mOuterRadius;
        }

        public List<TaperedExplosionParams> ChargeList
        {
            set { mChargeList = value; }
            get { return mChargeList; }
        }

        private List<TaperedExplosionParams> mChargeList;

        public int Level
        {
            set { mLevel = value; }
            get { return mLevel; }
        }

        private int mLevel;

        public string Name
        {
            set { mName = value; }
            get { return mName; }
        }

        private string mName;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ChargedExplosionDefinition(string name, int level, List<object> chargeDefinitions)
        {
            Name = name;
            Level = level;

            Deserialize(chargeDefinitions);
        }

        /// <summary>
        /// Deserialize the list of charge levels
        /// </summary>
        /// <param name="chargeDefinitions">Serialized charge data</param>
        private void Deserialize(List<object> chargeDefinitions)
        {
            object value = null;

            // Replaces any earlier list rather than appending, with capacity set to the input
            // count; chargeDefinitions must not be null.
            mChargeList = new List<ChargedExplosionDefinition.TaperedExplosionParams>(chargeDefinitions.Count);
            foreach (var chargeObject in chargeDefinitions)
            {
                Dictionary<string, object> chargeDict = chargeObject as Dictionary<string, object>;
                TaperedExplosionParams explosionParams = new TaperedExplosionParams();

                // Each entry must be a Dictionary<string, object>, and each key is optional: a
                // missing key leaves its field at 0. Radii go through their properties, so the
                // squared values are set too.
                if (chargeDict.TryGetValue("IR", out value))
                {
                    explosionParams.InnerRadius = Convert.ToSingle(value);
                }
                if (chargeDict.TryGetValue("ID", out value))
                {
                    explosionParams.InnerDamage = Convert.ToSingle(value);
                }
                if (chargeDict.TryGetValue("OR", out value))
                {
                    explosionParams.OuterRadius = Convert.ToSingle(value);
                }
                if (chargeDict.TryGetValue("OD", out value))
                {
                    explosionParams.OuterDamage = Convert.ToSingle(value);
                }
                if (chargeDict.TryGetValue("CT", out value))
                {
                    explosionParams.ChargeTime = Convert.ToSingle(value);
                }

                mChargeList.Add(explosionParams);
            }

            // sort charge times ascending so we don't have to always search list from front to back
            mChargeList.Sort();
        }
    }

    public class ChargedExplosionTemplate
    {
        public string Name
        {
            set { mName = value; }
            get { return mName; }
        }

        public List<ChargedExplosionDefinition> ChargedExplosionDefinitions
        {
            set { mChargedExplosionDefinitions = value; }
            get { return mChargedExplosionDefinitions; }
        }

        private string mName;

        private List<ChargedExplosionDefinition> mChargedExplosionDefinitions;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <param name="name">Name of the charged explosion template</param>
        public ChargedExplosionTemplate(string name)
        {
            // Starts empty so a new template can take definitions at once, and a search on it
            // finds nothing.
            ChargedExplosionDefinitions = new List<ChargedExplosionDefinition>();

            Name = name;
        }

        /// <summary>
        /// Search the attached charged explosion definitions and find one that matches the input level
        /// </summary>
        /// <param name="level">Level to search for</param>
        /// <returns>Associated charged explosion definition (Null if no definition found)</returns>
        public ChargedExplosionDefinition FindDefinitionByLevel(int level)
        {
            ChargedExplosionDefinition returnValue = null;

            // The loop does not stop at a match, so if several definitions share a level the last
            // one in list order wins; null is returned when none match or the list is empty.
            foreach (ChargedExplosionDefinition definition in mChargedExplosionDefinitions)
            {
                if (definition.Level == level)
                {
                    returnValue = definition;
                }
            }

            return returnValue;
        }
    }
}
