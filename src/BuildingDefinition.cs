/*
 * Builds one level's worth of building parameters from a string-keyed dictionary by passing each
 * key, with a fallback value, to a Parse helper, so every value is fixed once inside the
 * constructor. Several raw values are converted on the way in: hours become seconds or a TimeSpan,
 * and the stack centre is derived from the stack size. The premium build cost is not a fixed
 * number. It is chosen on each read from a tiered array according to how many buildings with this
 * name already exist in World.Instance, so that world must be available whenever the property is
 * read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorviVia;

/// <summary>
/// Defines the game parameters of a building.
/// </summary>
public class BuildingDefinition : EntityDefinition
{
    /// <summary>
    /// All parsing happens here in one pass; there is no later step that fills the remaining
    /// values.
    /// </summary>
    public BuildingDefinition(Dictionary<string, System.Object> definition)
    {
        Deserialize(definition);
    }

    /// <summary>
    /// Gets the premium currency build cost.
    /// Overrides EntityDefinition.PremiumCurrencyBuildCost;
    /// </summary>
    /// <value>The premium currency build cost.</value>
    public override int PremiumCurrencyBuildCost
    {
        get
        {
            // Number of buildings sharing this definition's Name that already exist in the world,
            // across all levels of that name.
            int instanceCount = World.Instance.BuildingList.GetBuildingInstanceCount(Name);
            // Clamps the count to the last tier, so costs [0, 50, 100] with 5 existing buildings
            // give index Math.Min(5, 2) = 2 and a cost of 100; the array needs at least one entry.
            return PremiumCurrencyBuildCosts[Math.Min(instanceCount, PremiumCurrencyBuildCosts.Length - 1)];
        }
    }

    /// <summary>
    /// Gets or sets a flag for whether this building is a premium reward building.
    /// </summary>
    public bool IsPremiumRewardBuilding
    {
        // Deserialize never assigns this, so it stays false unless a caller sets it after
        // construction.
        get;
        set;
    }

    /// <summary>
    /// Deserialize the specified definition.
    /// </summary>
    /// <param name="definition">Definition.</param>
    private void Deserialize(Dictionary<string, System.Object> definition)
    {
        // Each call reads one key and takes the third argument when the key does not supply a
        // value; the order of most lines does not matter, except where a later value is derived
        // from an earlier one.
        Name                = ParseString("name", definition, string.Empty);
        BrainId             = ParseString("brain", definition, "Default Building");
        Level               = ParseInt("level", definition, 1);
        MaxHealth           = ParseInt("hp", definition, 1);
        XP                  = ParseInt("exp", definition, 0);
        EntityType          = ParseEntityType("type", definition, "Building");
        BuildCosts.SetFromArray(        ParseResourceCounts("cost", definition));
        PremiumCurrencyBuildCosts       = ParsePCBuildCosts("costpremium", definition);
        PopulationSupport   = ParseInt("support", definition, 0);
        // The data stores build time in hours and the value is kept in whole seconds: 1.5 becomes
        // 1.5 × 3600 = 5400, and the int cast truncates any fraction of a second.
        BuildTime           = (int)(ParseFloat("buildtime", definition, 0.0f) * 60f * 60f);

        //Research info
        UserBuildable       = ParseBool("userbuildable", definition, true);
        Moveable            = ParseBool("moveable", definition, false);
        MinPopulation       = ParseInt("minpop", definition, 0);
        MinBunkerLevel      = ParseInt("minbunker", definition, 0);
        BoostMultiplier     = ParseFloat("boostmult", definition, 0.0f);
        // 3.6e10 ticks of 100 ns make one hour, so 0.5 gives 1.8e10 ticks, which is a 30-minute
        // TimeSpan.
        BoostDuration       = new TimeSpan((long)(ParseFloat("boostduration", definition, 0.0f) * 3.6e+10f));
        BoostPcCost         = ParseInt("boostpc", definition, 0);

        //Combat info
        AttackType          = ParseString("attacktype", definition, "None");
        DamageType          = ParseString("damagetype", definition, "Single");
        Targets             = ParseEntityTargetType("targets", definition, EntityTargetType.Ground);
        ProjectileName      = ParseString("prjctl", definition, string.Empty);
        AttackEffects       = ParseAttackFX("atfx", definition, string.Empty);
        FriendlyFire        = ParseBool("ff", definition, true);
        MinRange            = ParseFloat("minrange", definition, 0.0f);
        MaxRange            = ParseFloat("maxrange", definition, 0.0f);
        BurstWarmup         = ParseFloat("burstwarmup", definition, 0.0f);
        // Burst cooldown and duration default to 1 rather than 0, so a building with no combat
        // keys still gets non-zero timing values.
        BurstCooldown       = ParseFloat("burstcooldown", definition, 1.0f);
        BurstDuration       = ParseFloat("burstduration", definition, 1.0f);
        ManualBurstWarmup   = ParseFloat("mburstwarmup", definition, 0.0f);
        ManualBurstCooldown = ParseFloat("mburstcooldown", definition, 1.0f);
        ManualBurstDuration = ParseFloat("mburstduration", definition, 1.0f);
        ShotsPerBurst       = ParseInt("shotsperburst", definition, 1);
        DamagePerShot       = ParseFloat("damagepershot", definition, 0.0f);
        LimitedBurstType    = ParseEntityLimitedBurstType("limbursts", definition, EntityLimitedBurstType.No);
        BurstCapacity       = ParseInt("shotcap", definition, 0);
        ShotRechargePeriod  = ParseFloat("shotrecharge", definition, 0.0f);
        SplashSize          = ParseFloat("splashsize", definition, 0.0f);

        //Aggro info
        AggroRadiusIncreasePerShot  = ParseFloat("aggrorpershot", definition, 0.0f);
        MinAggroRadius              = ParseFloat("minaggror", definition, 0.0f);
        MaxAggroRadius              = ParseFloat("maxaggror", definition, 0.0f);
        AggroRadiusFalloff          = ParseFloat("aggrorfalloff", definition, 1.0f);
        AggroStrength               = ParseInt("aggrostr", definition, 0);

        //Building Grid info
        LoadCost.SetFromArray(ParseResourceCounts("research", definition));
        // The grid footprint defaults to one cell by one cell with a single floor.
        Width               = ParseInt("width", definition, 1);
        Height              = ParseInt("height", definition, 1);
        Floors              = ParseInt("floors", definition, 1);
        BaseDepth           = ParseInt("basedepth", definition, 0);

        //Traps and power ups
        StackType           = ParseString("stacktype", definition, "None");
        StackWidth          = ParseInt("stackwidth", definition, 0);
        StackHeight         = ParseInt("stackheight", definition, 0);
        StackAnchor1        = ParseVector2("stackanchor1", definition);
        StackAnchor2        = ParseVector2("stackanchor2", definition);
        // Must follow the two stack size lines above, because it reads the values they just set; a
        // 3 × 2 stack gives (1.5, 1), and dividing by 2.0f keeps the half cell that integer
        // division would drop.
        StackCenterOffset   = new Vector2(StackWidth / 2.0f, StackHeight / 2.0f);

        //Entity effect fields
        EntityEffectResistances         = ParseEntityEffectType("resist", definition, EntityEffectType.None);
        IgnoredTargetEffects            = ParseEntityEffectType("ignoreweffect", definition, EntityEffectType.None);
        IgnoredTargetEffectResistances  = ParseEntityEffectType("ignoreweffectr", definition, EntityEffectType.None);
        BonusDamageTargets              = ParseEntityType("bonusdt", definition, "None");
        BonusDamageMultiplier           = ParseFloat("bonusdm", definition, 1.0f);

        //Offsets
        EntranceOffset      = ParseVector2("destoffset", definition);
        FireOffset          = ParseVector2("fireoffset", definition);
        SpawnOffset         = ParseVector3("spawnoffset", definition);

        //Sprites info
        SpriteOffset        = ParseInt("spriteindex", definition, 0);
        SpritePrefix        = ParseString("spriteprefix", definition, string.Empty);
        // Defaults to Level, so it relies on Level having been parsed earlier in this method; a
        // definition without its own sprite level draws the sprite for its own level.
        SpriteLevel         = ParseInt("spritelevel", definition, Level);

        //Misc
        TraversalMovementCost   = ParseFloat("traversalmovementcost", definition, 5.0f);
        ResourceCapacity.SetFromArray(ParseResourceCounts("capacity", definition));
        LootRate.SetFromArray(ParseResourceCounts("lootrate", definition));
        PremiumCurrencyLootRate = ParseFloat("lootratepc", definition, 0f);
        PremiumCurrencyCapacity = ParseInt("capacitypc", definition, 0);
        UnitCapacity            = ParseInt("unitcapacity", definition, 0);

        //Language/Icons
        UiAssetId               = ParseString("uiassetid", definition, string.Empty);
        LocName                 = ParseString("locname", definition, string.Empty);
        LocDesc                 = ParseString("locdesc", definition, string.Empty);

        //Misc
        FloatTextHeight = ParseInt("floattextheight", definition, 750);
    }
}
