/*
 * Holds one entity's static definition: size, health, attack and burst timings, aggro, costs,
 * sprite and stack layout, loot and spawn data, each exposed through a get/set property over a
 * private field. Protected Parse helpers take a label and a Dictionary<string, object>, look up
 * that key, and convert the value into a field's type, falling back to a default when the key is
 * absent. Flag-valued fields such as entity type, attack effects, ignored targets and effect
 * resistances are built by splitting comma lists and OR-ing the parts, and small query methods
 * then test them with a bitwise AND. A few getters are derived rather than stored: squared ranges,
 * the stack centre, and whether the entity is researchable or stockable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TorviVia;
using UnityEngine;

public class EntityDefinition
{
    private string mName;
    private Gender mGender;
    private string mAnimationSetId;
    private string mBrainId;
    private int mWidth;
    private int mHeight;
    private int mFloors;
    private int mBaseDepth;
    /// <summary>
    /// Which kinds of target this entity may attack; ParseEntityTargetType maps the text "Both" to
    /// EntityTargetType.All.
    /// </summary>
    private EntityTargetType mTargets;
    /// <summary>
    /// IsStockable reads only this count's primary resource, so a load cost of zero in that
    /// resource makes the entity unstockable.
    /// </summary>
    private ResourceCount mLoadCost;
    private int mTrainingSlots;
    private EntityType mTrainingLocation;
    private float mSplashSize;
    /// <summary>
    /// Chooses the branch taken in IsImmuneToAggroFrom; None or any unlisted value means no
    /// immunity.
    /// </summary>
    private AggroImmunityType mAggroImmunity;
    private float mAggroRadiusPerShot;
    private float mMinAggroRadius;
    private float mMaxAggroRadius;
    private float mAggroRadiusFalloff;
    private int mAggroStrength;
    private float mBurstWarmup;
    private float mBurstCooldown;
    private float mBurstDuration;
    private float mManualBurstWarmup;
    private float mManualBurstCooldown;
    private float mManualBurstDuration;
    private int mShotsPerBurst;
    private float mDamagePerShot;
    private EntityLimitedBurstType mLimitedBurstType;
    private int mBurstCapacity;

    private float mShotRechargePeriod;

    private string mDamageType;
    private string mProjectileName;
    /// <summary>
    /// Bit set of attack effects, built by OR-ing codes in ParseAttackFX and tested by
    /// HasAttackFxType.
    /// </summary>
    private AttackFX mAttackFx;
    private bool mFriendlyFire;
    /// <summary>
    /// The squared range fields are written only through the MaxRange and MinRange setters, which
    /// keep each pair in step.
    /// </summary>
    private float mMaxRange;
    private float mMaxRangeSquared;
    private float mMinRange;
    private float mMinRangeSquared;
    private string mAttackType;
    private int mXP;
    private int mHealth;
    private bool mUserBuildable;
    private int mMinPopulation;
    private int mMinBunkerLevel;
    private bool mMoveable;
    private int mBuildTime;
    private ResourceCount mBuildCosts;
    /// <summary>
    /// One premium-currency cost per entry; PremiumCurrencyBuildCost reads element 0, and
    /// ParsePCBuildCosts always returns at least one element.
    /// </summary>
    private int[] mPCBuildCosts;
    /// <summary>
    /// IsResearchable needs this cost's primary resource count to be above zero.
    /// </summary>
    private ResourceCount mResearchCost;
    private int mPopulationSupport;
    private int mLevel;
    private int mSpriteOffset;
    private float mBoostMultiplier;
    private TimeSpan mBoostDuration;
    private int mBoostPcCost;
    private float mMovementSpeed;
    private int mHousingSpace;
    private int mLaboratoryLevel;
    private float mResearchTime;
    private string mSpritePrefix;
    private int mSpriteLevel;
    private EntityShadowType mShadowType;
    private float mTraversalMovementCost;
    private ResourceCount mResourceCapacity;
    private ResourceCount mLootRate;
    private int mPremiumCurrencyCapacity;
    private float mPCLootRate;
    private int mUnitCapacity;
    private string mStackType;
    private int mStackWidth;
    private int mStackHeight;
    private string mUiAssetId;
    private string mCharCode;
    private string mLocName;
    private string mLocDesc;
    private int mFloatTextheight;
    /// <summary>
    /// StackCenter is computed as mStackAnchor1 plus mStackCenterOffset; mStackAnchor2 does not
    /// take part in it.
    /// </summary>
    private Vector2 mStackAnchor1;
    private Vector2 mStackAnchor2;
    private Vector2 mStackCenterOffset;
    private Vector2 mEntranceOffset;
    private Vector2 mFireOffset;
    private Vector3 mSpawnOffset;
    private EntityType mEntityType;
    /// <summary>
    /// Flag set checked by ResistsEffect; any shared bit counts as resisting.
    /// </summary>
    private EntityEffectType mEntityEffectResistances;
    /// <summary>
    /// Each list element is one EntityType flag group, so a single entry can stand for several
    /// types at once; both lists stay null until assigned.
    /// </summary>
    private List<EntityType> mPreferredBuildingTargets;
    private List<EntityType> mPreferredUnitTargets;
    private EntityType mBonusDamageTargets;
    private float mBonusDamageMultiplier;
    /// <summary>
    /// Flag set checked by IgnoresTargetsOfType.
    /// </summary>
    private EntityType mIgnoredTargets;
    private EntityEffectType mIgnoredTargetEffects;
    private EntityEffectType mIgnoredTargetEffectResistances;
    /// <summary>
    /// Starts at 1 rather than 0, so a definition that never sets it still reports level 1.
    /// </summary>
    private int mTownHallLevelForMissions = 1;
    private float mInterest;
    private int mDaySpawnChance;
    private int mNightSpawnChance;


    /// <summary>
    /// Starts at 1.0 so an unset scale leaves sprites at their natural size rather than collapsing
    /// them to zero.
    /// </summary>
    private float mSpriteScale = 1.0f;

    /// <summary>
    /// Gives five ResourceCount properties a fresh instance before anything else is set, so the
    /// getters that read LoadCost and ResearchCost have an object to work with.
    /// </summary>
    public EntityDefinition()
    {
        BuildCosts = new ResourceCount();
        LoadCost = new ResourceCount();
        LootRate = new ResourceCount();
        ResearchCost = new ResourceCount();
        ResourceCapacity = new ResourceCount();
    }

    /// <summary>
    /// Reads a value such as "1.5,2" as (1.5, 2). The text must split into exactly two comma parts;
    /// anything else, for example "1,2,3", gives (0, 0) even though the key exists. Missing keys
    /// also give Vector2.zero.
    /// </summary>
    protected Vector2 ParseVector2(string label, Dictionary<string, object> dictionary)
    {
        object valueAsObject;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            Vector2 returnValue;
            returnValue = new Vector2();

            string[] NumbersSplitByComma = Convert.ToString(valueAsObject).Split(new char[] { ',' });
            if (NumbersSplitByComma.Length == 2)
            {
                // Invariant culture fixes '.' as the decimal point on every device; a part that
                // fails to parse leaves that component at 0, since TryParse writes 0 on failure.
                float.TryParse(NumbersSplitByComma[0], NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue.x);
                float.TryParse(NumbersSplitByComma[1], NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue.y);

            }

            return returnValue;
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Same scheme as ParseVector2 but with exactly three comma parts: "0,1.5,2" gives (0, 1.5, 2),
    /// while a two-part value gives a zero vector.
    /// </summary>
    protected Vector3 ParseVector3(string label, Dictionary<string, object> dictionary)
    {
        object valueAsObject;

        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            Vector3 returnValue;
            returnValue = new Vector3();

            string[] NumbersSplitByComma = Convert.ToString(valueAsObject).Split(new char[] { ',' });
            if (NumbersSplitByComma.Length == 3)
            {
                float.TryParse(NumbersSplitByComma[0], NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue.x);
                float.TryParse(NumbersSplitByComma[1], NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue.y);
                float.TryParse(NumbersSplitByComma[2], NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue.z);
            }

            return returnValue;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// A present key is converted with Convert.ToInt32, which throws on non-numeric text and yields
    /// 0 for a null value instead of the default; only a missing key returns defaultValue.
    /// </summary>
    protected int ParseInt(string label, Dictionary<string, object> dictionary, int defaultValue = 0)
    {
        object valueAsObject = null;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            return Convert.ToInt32(valueAsObject);
        }
        return defaultValue;
    }

    /// <summary>
    /// Convert.ToSingle converts string values with the current culture, whereas the vector helpers
    /// use the invariant culture; non-numeric text throws.
    /// </summary>
    protected float ParseFloat(string label, Dictionary<string, object> dictionary, float defaultValue = 0.0f)
    {
        object valueAsObject = null;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            return Convert.ToSingle(valueAsObject);
        }
        return defaultValue;
    }

    /// <summary>
    /// Defaults to true when the key is missing, unlike the other helpers. A present value is read
    /// as an integer, so 0 gives false and any other number, e.g. 2, gives true; text such as
    /// "false" throws in Convert.ToInt32.
    /// </summary>
    protected bool ParseBool(string label, Dictionary<string, object> dictionary, bool defaultValue = true)
    {
        object valueAsObject = null;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            return Convert.ToInt32(valueAsObject) == 0 ? false : true;
        }
        return defaultValue;
    }

    /// <summary>
    /// Returns the value's string form; a missing key gives defaultValue, which is the empty string
    /// unless the caller passes another.
    /// </summary>
    protected string ParseString(string label, Dictionary<string, object> dictionary, string defaultValue = "")
    {
        object valueAsObject = null;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            return Convert.ToString(valueAsObject);
        }
        return defaultValue;
    }

    /// <summary>
    /// The Optional and DefaultParameterValue attributes make Ground the default. Matching is exact
    /// and case-sensitive: "Both" becomes All, while "both" or any unknown text falls back to the
    /// default, as does a missing key.
    /// </summary>
    protected EntityTargetType ParseEntityTargetType(string label, Dictionary<string, object> dictionary, [System.Runtime.InteropServices.Optional][System.Runtime.InteropServices.DefaultParameterValue(EntityTargetType.Ground)] EntityTargetType defaultValue)
    {
        object valueAsObject = null;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            switch (Convert.ToString(valueAsObject))
            {
                case "Ground":
                    return EntityTargetType.Ground;
                case "Air":
                    return EntityTargetType.Air;
                case "Both":
                    return EntityTargetType.All;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// Exact, case-sensitive match of "No", "ManualOnly" or "Yes"; any other text or a missing key
    /// returns defaultValue.
    /// </summary>
    protected EntityLimitedBurstType ParseEntityLimitedBurstType(string label, Dictionary<string, object> dictionary, EntityLimitedBurstType defaultValue = EntityLimitedBurstType.No)
    {
        object valueAsObject = null;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            switch (Convert.ToString(valueAsObject))
            {
                case "No":
                    return EntityLimitedBurstType.No;
                case "ManualOnly":
                    return EntityLimitedBurstType.ManualOnly;
                case "Yes":
                    return EntityLimitedBurstType.Yes;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// Exact, case-sensitive match of "None", "Generic" or "Blob"; any other text or a missing key
    /// returns defaultValue.
    /// </summary>
    protected EntityShadowType ParseEntityShadowType(string label, Dictionary<string, object> dictionary, EntityShadowType defaultValue = EntityShadowType.None)
    {
        object valueAsObject = null;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            switch (Convert.ToString(valueAsObject))
            {
                case "None":
                    return EntityShadowType.None;
                case "Generic":
                    return EntityShadowType.Generic;
                case "Blob":
                    return EntityShadowType.Blob;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// Exact, case-sensitive match of the four immunity names; unknown text or a missing key
    /// returns defaultValue.
    /// </summary>
    protected AggroImmunityType ParseAggroImmunity(string label, Dictionary<string, object> dictionary, AggroImmunityType defaultValue = AggroImmunityType.None)
    {
        object valueAsObject = null;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            switch (Convert.ToString(valueAsObject))
            {
                case "None":
                    return AggroImmunityType.None;
                case "Units":
                    return AggroImmunityType.Units;
                case "Buildings":
                    return AggroImmunityType.Buildings;
                case "Both":
                    return AggroImmunityType.Both;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// Splits the value on commas and ORs in one flag per recognised code, so "explt,knbk" gives
    /// ExplosionVFX | Knockback. Codes are case-sensitive and not trimmed, so " knbk" with a
    /// leading space is ignored, as is any unknown code. A missing key with the empty default
    /// splits to a single empty token and gives AttackFX.None.
    /// </summary>
    public AttackFX ParseAttackFX(string label, Dictionary<string, object> dictionary, string defaultValue = "")
    {
        AttackFX attackFx = AttackFX.None;
        string str = ParseString(label, dictionary, defaultValue);
        try
        {
            string[] effectArray = str.Split(new char[] { ',' });
            foreach (string effect in effectArray)
            {
                switch (effect)
                {
                    case "explt":
                        attackFx |= AttackFX.ExplosionVFX;
                        break;
                    case "expls":
                        attackFx |= AttackFX.ExplosionSelfVFX;
                        break;
                    case "knbk":
                        attackFx |= AttackFX.Knockback;
                        break;
                    case "frwk":
                        attackFx |= AttackFX.FireworkExplosionVFX;
                        break;
                    case "spnfr":
                        attackFx |= AttackFX.SpinFireworkVFX;
                        break;
                    case "ignt":
                        attackFx |= AttackFX.Ignite;
                        break;
                    case "fall":
                        attackFx |= AttackFX.Fall;
                        break;
                    case "wet":
                        attackFx |= AttackFX.Wet;
                        break;
                    case "WeRally":
                        attackFx |= AttackFX.WeRally;
                        break;
                    case "WeDance":
                        attackFx |= AttackFX.WeDance;
                        break;
                    case "HealArea":
                        attackFx |= AttackFX.HealArea;
                        break;
                    case "Cure":
                        attackFx |= AttackFX.Cure;
                        break;
                    case "BubbleSpray":
                        attackFx |= AttackFX.BubbleSpray;
                        break;
                    case "crate":
                        attackFx |= AttackFX.Crate;
                        break;
                    case "WeOil":
                        attackFx |= AttackFX.WeOilSlick;
                        break;
                    case "FireArea":
                        attackFx |= AttackFX.FireArea;
                        break;
                    case "squash":
                        attackFx |= AttackFX.Squash;
                        break;
                    case "camshk":
                        attackFx |= AttackFX.CamShake;
                        break;
                    case "shock":
                        attackFx |= AttackFX.Shock;
                        break;
                    case "cow":
                        attackFx |= AttackFX.Cow;
                        break;
                    case "ImpCrate":
                        attackFx |= AttackFX.ImpactCrate;
                        break;
                    case "ImpBball":
                        attackFx |= AttackFX.ImpactBball;
                        break;
                    case "ImpCure":
                        attackFx |= AttackFX.ImpactCure;
                        break;
                    case "ImpShock":
                        attackFx |= AttackFX.ImpactShock;
                        break;
                    case "ImpHeal":
                        attackFx |= AttackFX.ImpactHeal;
                        break;
                    case "ImpCow":
                        attackFx |= AttackFX.ImpactCow;
                        break;
                    case "ImpWB":
                        attackFx |= AttackFX.ImpactWaterBalloon;
                        break;
                    case "FlowerSpray":
                        attackFx |= AttackFX.FlowerSpray;
                        break;
                    case "scorch":
                        attackFx |= AttackFX.ScorchMark;
                        break;
                    case "InstaZombie":
                        attackFx |= AttackFX.InstaZombie;
                        break;
                }
            }
        }
        catch
        {
        }
        return attackFx;
    }

    /// <summary>
    /// Reads two keys built from the prefix: prefix "x" reads "xa" into slot 0 and "xb" into slot
    /// 1, each defaulting to 0. The array is sized by ResourceTypeUtil.Count, so any slots past
    /// index 1 stay 0 and the count must be at least two.
    /// </summary>
    protected int[] ParseResourceCounts(string prefix, Dictionary<string, object> dictionary)
    {
        int[] ret = new int[ResourceTypeUtil.Count];

        object valueAsObject = null;
        if (dictionary.TryGetValue(prefix + "a", out valueAsObject))
        {
            ret[0] = Convert.ToInt32(valueAsObject);
        }
        else
        {
            ret[0] = 0;
        }

        if (dictionary.TryGetValue(prefix + "b", out valueAsObject))
        {
            ret[1] = Convert.ToInt32(valueAsObject);
        }
        else
        {
            ret[1] = 0;
        }

        return ret;
    }

    /// <summary>
    /// Turns a comma list such as "5,10,20" into [5, 10, 20]; a missing key gives [0]. There is no
    /// catch here, so an empty or non-numeric token throws from Convert.ToInt32.
    /// </summary>
    protected int[] ParsePCBuildCosts(string label, Dictionary<string, object> dictionary)
    {
        object valueAsObject = null;
        string[] commaTokens = null;
        int numCommaTokens = 0;
        if (dictionary.TryGetValue(label, out valueAsObject))
        {
            string commaSeparatedString = Convert.ToString(valueAsObject);
            commaTokens = commaSeparatedString.Split(new char[] { ',' });
            numCommaTokens = commaTokens.Length;
        }

        // Keeping at least one element is what lets PremiumCurrencyBuildCost read index 0 without
        // a range check.
        int arrayLength = (numCommaTokens > 0) ? numCommaTokens : 1;
        int[] ret = new int[arrayLength];

        if (commaTokens != null && numCommaTokens > 0)
        {
            for (int i = 0; i < numCommaTokens; i++)
            {
                ret[i] = Convert.ToInt32(commaTokens[i]);
            }
        }
        else
        {
            ret[0] = 0;
        }

        return ret;
    }

    /// <summary>
    /// Semicolons separate entries and commas separate flags within an entry, and each entry's
    /// flags are OR-ed into one EntityType. Enum.Parse is case-sensitive and throws on an unknown
    /// or empty name; the catch then appends None after any entries already added. So two good
    /// groups followed by a bad one give three elements, the last None, and a missing key gives
    /// [None].
    /// </summary>
    public List<EntityType> ParseEntityTypeList(string label, Dictionary<string, object> dictionary, string defaultValue = "")
    {
        List<EntityType> ret = new List<EntityType>();
        string str = ParseString(label, dictionary, defaultValue);

        try
        {
            string[] tokenArray = str.Split(new char[] { ';' });
            foreach (string token in tokenArray)
            {
                EntityType entityType = global::EntityType.None;

                string[] childTokenArray = token.Split(new char[] { ',' });
                foreach (string childToken in childTokenArray)
                {
                    // Each name is parsed separately and OR-ed in, so a group of two names yields
                    // one value with both bits set.
                    entityType |= (global::EntityType)System.Enum.Parse(typeof(global::EntityType), childToken);
                }

                ret.Add(entityType);
            }
        }
        catch
        {
            ret.Add(global::EntityType.None);
        }

        return ret;
    }

    /// <summary>
    /// ORs each comma-separated name into one EntityType. Any parse failure discards the flags
    /// gathered so far and returns None, and a missing key also gives None because the empty
    /// default fails to parse. The defaultValue is text that is parsed like a stored value, not an
    /// enum value returned as is.
    /// </summary>
    public EntityType ParseEntityType(string label, Dictionary<string, object> dictionary, string defaultValue = "")
    {
        string str = ParseString(label, dictionary, defaultValue);

        EntityType entityType = global::EntityType.None;

        try
        {
            string[] effectArray = str.Split(new char[] { ',' });
            foreach (string effect in effectArray)
            {
                entityType |= (global::EntityType)System.Enum.Parse(typeof(global::EntityType), effect);
            }
        }
        catch
        {
            return global::EntityType.None;
        }

        return entityType;
    }

    /// <summary>
    /// Starts from defaultValue and ORs the parsed flags onto it, so the default bits are always
    /// kept rather than replaced. A missing key gives the empty string, whose parse throws at once,
    /// so the result is just the default. A bad name part way through keeps the default plus the
    /// flags parsed before it.
    /// </summary>
    public EntityEffectType ParseEntityEffectType(string label, Dictionary<string, object> dictionary, EntityEffectType defaultValue = EntityEffectType.None)
    {
        string str = ParseString(label, dictionary, string.Empty);

        EntityEffectType entityEffect = defaultValue;

        try
        {
            string[] effectArray = str.Split(new char[] { ',' });
            foreach (string effect in effectArray)
            {
                entityEffect |= (EntityEffectType)System.Enum.Parse(typeof(EntityEffectType), effect);
            }
        }
        catch
        {
        }

        return entityEffect;
    }

    /// <summary>
    /// True when this entity's type shares any bit with the argument, so a query combining several
    /// types matches if any one applies; a query with no bits set always gives false.
    /// </summary>
    public bool IsOfType(EntityType type)
    {
        return (EntityType & type) != 0;
    }

    /// <summary>
    /// Both makes the entity immune to every source; Units and Buildings make it immune only when
    /// the source entity has that type. The entity argument is dereferenced in those two cases.
    /// </summary>
    public bool IsImmuneToAggroFrom(EntityBase entity)
    {
        switch (mAggroImmunity)
        {
            case AggroImmunityType.Both:
                return true;
            case AggroImmunityType.Units:
                return entity.IsOfType(global::EntityType.Unit);
            case AggroImmunityType.Buildings:
                return entity.IsOfType(global::EntityType.Building);
            default:
                return false;
        }
    }

    /// <summary>
    /// True if any bit of the queried effect is among the resistances.
    /// </summary>
    public bool ResistsEffect(EntityEffectType type)
    {
        return (mEntityEffectResistances & type) != 0;
    }

    /// <summary>
    /// Checks the unit list first and then the building list, returning true on the first entry
    /// sharing a bit with the type. Both lists must have been assigned beforehand, as the
    /// constructor leaves them null.
    /// </summary>
    public bool PrefersTargetsOfType(EntityType type)
    {
        foreach (EntityType preferredTarget in mPreferredUnitTargets)
            if ((preferredTarget & type) != 0) return true;

        foreach (EntityType preferredTarget in mPreferredBuildingTargets)
            if ((preferredTarget & type) != 0) return true;

        return false;
    }

    /// <summary>
    /// Any shared bit with the ignored set counts as ignored.
    /// </summary>
    public bool IgnoresTargetsOfType(EntityType type)
    {
        return (mIgnoredTargets & type) != 0;
    }

    /// <summary>
    /// True if the attack effects include any bit of the given effect.
    /// </summary>
    public bool HasAttackFxType(AttackFX type)
    {
        return (mAttackFx & type) != 0;
    }

    public string Name
    {
        get { return mName; }
        set { mName = value; }
    }

    public Gender Gender
    {
        get { return mGender; }
        set { mGender = value; }
    }

    public string AnimationSetId
    {
        get { return mAnimationSetId; }
        set { mAnimationSetId = value; }
    }

    public string BrainId
    {
        get { return mBrainId; }
        set { mBrainId = value; }
    }

    public int Level
    {
        get { return mLevel; }
        set { mLevel = value; }
    }

    public bool UserBuildable
    {
        get { return mUserBuildable; }
        set { mUserBuildable = value; }
    }

    /// <summary>
    /// Derived, not stored: needs the entity to be user-buildable and its research cost to have a
    /// primary resource count above zero.
    /// </summary>
    public bool IsResearchable
    {
	    get {return UserBuildable && (ResearchCost.PrimaryResourceCount>0);}
    }

    public int MinPopulation
    {
        get { return mMinPopulation; }
        set { mMinPopulation = value; }
    }

    public int MinBunkerLevel
    {
        get { return mMinBunkerLevel; }
        set { mMinBunkerLevel = value; }
    }

    public bool Moveable
    {
        get { return mMoveable; }
        set { mMoveable = value; }
    }

    public ResourceCount BuildCosts
    {
        get { return mBuildCosts; }
        set { mBuildCosts = value; }
    }

    /// <summary>
    /// Reads the first entry of PremiumCurrencyBuildCosts; the array must be assigned, and
    /// ParsePCBuildCosts always supplies at least one element.
    /// </summary>
    public virtual int PremiumCurrencyBuildCost
    {
        get { return PremiumCurrencyBuildCosts[0]; }
    }

    public int[] PremiumCurrencyBuildCosts
    {
        get { return mPCBuildCosts; }
        set { mPCBuildCosts = value; }
    }

    public int BuildTime
    {
        get { return mBuildTime; }
        set { mBuildTime = value; }
    }

    public int PopulationSupport
    {
        get { return mPopulationSupport; }
        set { mPopulationSupport = value; }
    }

    /// <summary>
    /// Exposes the mHealth field as the maximum health.
    /// </summary>
    public int MaxHealth
    {
        get { return mHealth; }
        set { mHealth = value; }
    }

    public int XP
    {
        get { return mXP; }
        set { mXP = value; }
    }

    public string AttackType
    {
        get { return mAttackType; }
        set { mAttackType = value; }
    }

    /// <summary>
    /// Setting the range also stores its square, e.g. 3 gives 9, so callers can compare against
    /// squared distances; MinRangeSquared has no setter of its own.
    /// </summary>
    public float MinRange
    {
        get { return mMinRange; }
        set
        {
            mMinRange = value;
            mMinRangeSquared = value * value;
        }
    }

    public float MinRangeSquared
    {
        get { return mMinRangeSquared; }
    }

    /// <summary>
    /// Like MinRange, the setter keeps MaxRangeSquared in step, e.g. 6 gives 36.
    /// </summary>
    public float MaxRange
    {
        get { return mMaxRange; }
        set
        {
            mMaxRange = value;
            mMaxRangeSquared = value * value;
        }
    }

    public float MaxRangeSquared
    {
        get { return mMaxRangeSquared; }
    }

    public string DamageType
    {
        get { return mDamageType; }
        set { mDamageType = value; }
    }

    public string ProjectileName
    {
        get { return mProjectileName; }
        set { mProjectileName = value; }
    }

    /// <summary>
    /// Exposes mAttackFx; assigning it replaces the whole flag set that HasAttackFxType tests.
    /// </summary>
    public AttackFX AttackEffects
    {
        get { return mAttackFx; }
        set { mAttackFx = value; }
    }

    public bool FriendlyFire
    {
        get { return mFriendlyFire; }
        set { mFriendlyFire = value; }
    }

    public float BurstWarmup
    {
        get { return mBurstWarmup; }
        set { mBurstWarmup = value; }
    }

    public float BurstCooldown
    {
        get { return mBurstCooldown; }
        set { mBurstCooldown = value; }
    }

    public float BurstDuration
    {
        get { return mBurstDuration; }
        set { mBurstDuration = value; }
    }

    public float ManualBurstWarmup
    {
        get { return mManualBurstWarmup; }
        set { mManualBurstWarmup = value; }
    }

    public float ManualBurstCooldown
    {
        get { return mManualBurstCooldown; }
        set { mManualBurstCooldown = value; }
    }

    public float ManualBurstDuration
    {
        get { return mManualBurstDuration; }
        set { mManualBurstDuration = value; }
    }

    public int ShotsPerBurst
    {
        get { return mShotsPerBurst; }
        set { mShotsPerBurst = value; }
    }

    public float DamagePerShot
    {
        get { return mDamagePerShot; }
        set { mDamagePerShot = value; }
    }

    public EntityLimitedBurstType LimitedBurstType
    {
        get { return mLimitedBurstType; }
        set { mLimitedBurstType = value; }
    }

    public int BurstCapacity
    {
        get { return mBurstCapacity; }
        set { mBurstCapacity = value; }
    }

    public float ShotRechargePeriod
    {
        get { return mShotRechargePeriod; }
        set { mShotRechargePeriod = value; }
    }

    public float SplashSize
    {
        get { return mSplashSize; }
        set { mSplashSize = value; }
    }

    public AggroImmunityType AggroImmunity
    {
        get { return mAggroImmunity; }
        set { mAggroImmunity = value; }
    }

    /// <summary>
    /// Backed by mAggroRadiusPerShot despite the longer property name.
    /// </summary>
    public float AggroRadiusIncreasePerShot
    {
        get { return mAggroRadiusPerShot; }
        set { mAggroRadiusPerShot = value; }
    }

    public float MinAggroRadius
    {
        get { return mMinAggroRadius; }
        set { mMinAggroRadius = value; }
    }

    public float MaxAggroRadius
    {
        get { return mMaxAggroRadius; }
        set { mMaxAggroRadius = value; }
    }

    public float AggroRadiusFalloff
    {
        get { return mAggroRadiusFalloff; }
        set { mAggroRadiusFalloff = value; }
    }

    public int AggroStrength
    {
        get { return mAggroStrength; }
        set { mAggroStrength = value; }
    }

    public ResourceCount LoadCost
    {
        get { return mLoadCost; }
        set { mLoadCost = value; }
    }
    /// <summary>
    /// Who or what this attacker can target
    /// </summary>
    public EntityTargetType Targets
    {
        get { return mTargets; }
        set { mTargets = value; }
    }

    public int Width
    {
        get { return mWidth; }
        set { mWidth = value; }
    }

    public int Height
    {
        get { return mHeight; }
        set { mHeight = value; }
    }

    public int Floors
    {
        get { return mFloors; }
        set { mFloors = value; }
    }

    public int BaseDepth
    {
        get { return mBaseDepth; }
        set { mBaseDepth = value; }
    }

    public int SpriteOffset
    {
        get { return mSpriteOffset; }
        set { mSpriteOffset = value; }
    }

    public float BoostMultiplier
    {
        get { return mBoostMultiplier; }
        set { mBoostMultiplier = value; }
    }

    public TimeSpan BoostDuration
    {
        get { return mBoostDuration; }
        set { mBoostDuration = value; }
    }

    public int BoostPcCost
    {
        get { return mBoostPcCost; }
        set { mBoostPcCost = value; }
    }

    public int TrainingSlots
    {
        get { return mTrainingSlots; }
        set { mTrainingSlots = value; }
    }

    public EntityType TrainingLocation
    {
        get { return mTrainingLocation; }
        set { mTrainingLocation = value; }
    }

    public ResourceCount ResearchCost
    {
        get { return mResearchCost; }
        set { mResearchCost = value; }
    }

    public int HousingSpace
    {
        get { return mHousingSpace; }
        set { mHousingSpace = value; }
    }

    public float MovementSpeed
    {
        get { return mMovementSpeed; }
        set { mMovementSpeed = value; }
    }

    public int LaboratoryLevel
    {
        get { return mLaboratoryLevel; }
        set { mLaboratoryLevel = value; }
    }

    public int TownHallLevelForMissions
    {
        get { return mTownHallLevelForMissions; }
        set { mTownHallLevelForMissions = value; }
    }

    public float ResearchTime
    {
        get { return mResearchTime; }
        set { mResearchTime = value; }
    }

    public string SpritePrefix
    {
        get { return mSpritePrefix; }
        set { mSpritePrefix = value; }
    }

    public int SpriteLevel
    {
        get { return mSpriteLevel; }
        set { mSpriteLevel = value; }
    }

    public float SpriteScale
    {
        get { return mSpriteScale; }
        set { mSpriteScale = value; }
    }

    public EntityShadowType ShadowType
    {
        get { return mShadowType; }
        set { mShadowType = value; }
    }

    public float TraversalMovementCost
    {
        get { return mTraversalMovementCost; }
        set { mTraversalMovementCost = value; }
    }

    public ResourceCount ResourceCapacity
    {
        get { return mResourceCapacity; }
        set { mResourceCapacity = value; }
    }

    public int PremiumCurrencyCapacity
    {
        get { return mPremiumCurrencyCapacity; }
        set { mPremiumCurrencyCapacity = value; }
    }

    public Vector2 EntranceOffset
    {
        get { return mEntranceOffset; }
        set { mEntranceOffset = value; }
    }

    public Vector2 FireOffset
    {
        get { return mFireOffset; }
        set { mFireOffset = value; }
    }

    public Vector3 SpawnOffset
    {
        get { return mSpawnOffset; }
        set { mSpawnOffset = value; }
    }

    public EntityType EntityType
    {
        get { return mEntityType; }
        set { mEntityType = value; }
    }

    public EntityEffectType EntityEffectResistances
    {
        get { return mEntityEffectResistances; }
        set { mEntityEffectResistances = value; }
    }

    /// <summary>
    /// Returns the list itself, so changes made through it affect what PrefersTargetsOfType sees.
    /// </summary>
    public List<EntityType> PreferredBuildingTargets
    {
        get { return mPreferredBuildingTargets; }
        set { mPreferredBuildingTargets = value; }
    }

    public List<EntityType> PreferredUnitTargets
    {
        get { return mPreferredUnitTargets; }
        set { mPreferredUnitTargets = value; }
    }

    public EntityType IgnoredTargets
    {
        get { return mIgnoredTargets; }
        set { mIgnoredTargets = value; }
    }

    public EntityEffectType IgnoredTargetEffects
    {
        get { return mIgnoredTargetEffects; }
        set { mIgnoredTargetEffects = value; }
    }

    public EntityEffectType IgnoredTargetEffectResistances
    {
        get { return mIgnoredTargetEffectResistances; }
        set { mIgnoredTargetEffectResistances = value; }
    }

    public EntityType BonusDamageTargets
    {
        get { return mBonusDamageTargets; }
        set { mBonusDamageTargets = value; }
    }

    public float BonusDamageMultiplier
    {
        get { return mBonusDamageMultiplier; }
        set { mBonusDamageMultiplier = value; }
    }

    public string UiAssetId
    {
        get { return mUiAssetId; }
        set { mUiAssetId = value; }
    }

    public string CharCode
    {
        get { return mCharCode; }
        set { mCharCode = value; }
    }

    public string LocName
    {
        get { return mLocName; }
        set { mLocName = value; }
    }

    public string LocDesc
    {
        get { return mLocDesc; }
        set { mLocDesc = value; }
    }

    /// <summary>
    /// Backed by mFloatTextheight, whose spelling differs from the property's.
    /// </summary>
    public int FloatTextHeight
    {
        get { return mFloatTextheight; }
        set { mFloatTextheight = value; }
    }

    public ResourceCount LootRate
    {
        get { return mLootRate; }
        set { mLootRate = value; }
    }

    /// <summary>
    /// Backed by mPCLootRate.
    /// </summary>
    public float PremiumCurrencyLootRate
    {
        get { return mPCLootRate; }
        set { mPCLootRate = value; }
    }

    public int UnitCapacity
    {
        get { return mUnitCapacity; }
        set { mUnitCapacity = value; }
    }

    public string StackType
    {
        get { return mStackType; }
        set { mStackType = value; }
    }

    public int StackWidth
    {
        get { return mStackWidth; }
        set { mStackWidth = value; }
    }

    public int StackHeight
    {
        get { return mStackHeight; }
        set { mStackHeight = value; }
    }

    public Vector2 StackAnchor1
    {
        get { return mStackAnchor1; }
        set { mStackAnchor1 = value; }
    }

    public Vector2 StackAnchor2
    {
        get { return mStackAnchor2; }
        set { mStackAnchor2 = value; }
    }

    public Vector2 StackCenterOffset
    {
        get { return mStackCenterOffset; }
        set { mStackCenterOffset = value; }
    }

    /// <summary>
    /// Derived on each read: anchor (2, 3) with offset (0.5, 1) gives (2.5, 4).
    /// </summary>
    public Vector2 StackCenter
    {
        get { return mStackAnchor1 + mStackCenterOffset; }
    }

    public float Interest
    {
        get { return mInterest; }
        set { mInterest = value; }
    }

    public int DaySpawnChance
    {
        get { return mDaySpawnChance; }
        set { mDaySpawnChance = value; }
    }

    public int NightSpawnChance
    {
        get { return mNightSpawnChance; }
        set { mNightSpawnChance = value; }
    }

    /// <summary>
    /// True only when the load cost's primary resource count is above zero; other resources in the
    /// load cost are not considered.
    /// </summary>
    public bool IsStockable
    {
        get { return mLoadCost.PrimaryResourceCount > 0; }
    }
}
