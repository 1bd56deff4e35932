/*
 * Pairs a unit type name with a level and a count, and looks up the matching unit definition once,
 * at construction, through the unit template model. Instances sort by count alone.
 */
using System;
using System.Linq;

namespace TorviVia
{
    public class UnitCount : IComparable
    {
        private string mUnitType;
        private int mUnitLevel;
        private int mCount;
        /// <summary>
        /// Set only in the constructors, so assigning UnitType or Level later leaves it unchanged.
        /// It is null when no template has the type's name.
        /// </summary>
        private UnitDefinition mDefinition;

        /// <summary>
        /// Starts at level 1 with a count of zero.
        /// </summary>
        public UnitCount(string type)
        {
            mUnitType = type;
            mUnitLevel = 1;
            mCount = 0;

            mDefinition = GetDefinition(mUnitType, mUnitLevel);
        }

        public UnitCount(string type, int level, int count)
        {
            mUnitType = type;
            mUnitLevel = level;
            mCount = count;

            mDefinition = GetDefinition(mUnitType, mUnitLevel);
        }

        /// <summary>
        /// Returns null when the type has no template; otherwise it returns whatever the template
        /// finds for that level.
        /// </summary>
        private UnitDefinition GetDefinition(string unitType, int unitLevel)
        {
            UnitDefinition result = null;

            UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(unitType);
            if (template != null)
            {
                result = template.FindDefinitionByLevel(unitLevel);
            }

            return result;
        }

        /// <summary>
        /// Compares by Count only, so entries of different types with equal counts compare as 0.
        /// For example, counts 3 and 5 give a negative result. The cast throws InvalidCastException
        /// if obj is not a UnitCount.
        /// </summary>
        public int CompareTo(Object obj)
        {
            UnitCount o = (UnitCount)obj;

            return Count.CompareTo(o.Count);
        }

        public string UnitType
        {
            get
            {
                return mUnitType;
            }
            set
            {
                mUnitType = value;
            }
        }

        public int Level
        {
            get
            {
                return mUnitLevel;
            }
            set
            {
                mUnitLevel = value;
            }
        }

        public int Count
        {
            get
            {
                return mCount;
            }
            set
            {
                mCount = value;
            }
        }

        public UnitDefinition Definition
        {
            get
            {
                return mDefinition;
            }
        }
    }
}
