/*
 * Builds a unit definition from a parsed key-value map. The constructor hands the dictionary to
 * Deserialize, which fills each inherited field from a short key through the base class's Parse
 * helpers, passing a fallback value as the third argument. Cost, capacity and research amounts are
 * written into existing objects with SetFromArray rather than assigned.
 */
using TorviVia;
using System.Collections.Generic;
using UnityEngine;

public class UnitDefinition : EntityDefinition
{
    /// <summary>
    /// Every field is set by the time the constructor returns; there is no separate load step.
    /// </summary>
    public UnitDefinition(Dictionary<string, object> definition)
    {
        Deserialize(definition);
    }

    private void Deserialize(Dictionary<string, object> definition)
    {
        Name = ParseString("name", definition, string.Empty);
        BrainId = ParseString("brain", definition, string.Empty);
        // GenderUtils parses the short gender string, and an absent key passes it an empty string.
        Gender = GenderUtils.ParseFromShortString(ParseString("gender", definition, string.Empty));

        // Level and hp both fall back to 1; level 1 is also what UnitCount uses by default.
        Level = ParseInt("level", definition, 1);

        MaxHealth = ParseInt("hp", definition, 1);
        // Entity type falls back to "Unit", while the target-type fields below fall back to
        // "None".
        EntityType = ParseEntityType("type", definition, "Unit");
        EntityEffectResistances = ParseEntityEffectType("resist", definition, EntityEffectType.None);
        IgnoredTargetEffects = ParseEntityEffectType("ignoreweffect", definition, EntityEffectType.None);
        IgnoredTargetEffectResistances = ParseEntityEffectType("ignoreweffectr", definition, EntityEffectType.None);
        BonusDamageTargets = ParseEntityType("bonusdt", definition, "None");
        BonusDamageMultiplier = ParseFloat("bonusdm", definition, 1.0f);
        // Preferred targets are parsed as lists, while BonusDamageTargets and IgnoredTargets are
        // single entity-type values.
        PreferredBuildingTargets = ParseEntityTypeList("preferb", definition, "None");
        PreferredUnitTargets = ParseEntityTypeList("preferu", definition, "None");
        IgnoredTargets = ParseEntityType("ignores", definition, "None");

        // SetFromArray fills the existing BuildCosts and ResourceCapacity objects in place.
        BuildCosts.SetFromArray(ParseResourceCounts("cost", definition));
        ResourceCapacity.SetFromArray(ParseResourceCounts("capacity", definition));
        PremiumCurrencyCapacity = ParseInt("capacitypc", definition, 0);
        PremiumCurrencyBuildCosts = ParsePCBuildCosts("costpc", definition);
        PopulationSupport = ParseInt("support", definition, 0);

        // Build time is stored in whole seconds
        BuildTime = (int)ParseFloat("buildtime", definition, 0.0f);
        UserBuildable = ParseBool("userbuildable", definition, false);
        TrainingSlots = ParseInt("trainingslots", definition, 0);
        TrainingLocation = ParseEntityType("traininglocation", definition, "None");
        HousingSpace = ParseInt("space", definition, 0);
        // Falls back to 0. UnitBase.UpdateAnimation compares current speed against this value to
        // choose run over walk.
        MovementSpeed = ParseFloat("speed", definition, 0.0f);

        AttackType = ParseString("attacktype", definition, "Close");
        DamageType = ParseString("damagetype", definition, "Single");
        ProjectileName = ParseString("prjctl", definition, string.Empty);
        AttackEffects = ParseAttackFX("atfx", definition, string.Empty);
        FriendlyFire = ParseBool("ff", definition, false);
        Targets = ParseEntityTargetType("targets", definition, EntityTargetType.Ground);
        MinRange = ParseFloat("minrange", definition, 0.0f);
        MaxRange = ParseFloat("maxrange", definition, 0.0f);
        // By default a burst is one shot over one second with one second of cooldown.
        // UnitBase.Setup passes BurstDuration and ShotsPerBurst to the sprite state.
        BurstCooldown = ParseFloat("burstcooldown", definition, 1.0f);
        BurstDuration = ParseFloat("burstduration", definition, 1.0f);
        ShotsPerBurst = ParseInt("shotsperburst", definition, 1);
        DamagePerShot = ParseFloat("damagepershot", definition, 0.0f);
        SplashSize = ParseFloat("splashsize", definition, 0.0f);
        AggroImmunity = ParseAggroImmunity("aggroimm", definition, AggroImmunityType.None);
        AggroRadiusIncreasePerShot = ParseFloat("aggrorpershot", definition, 0.0f);
        MinAggroRadius = ParseFloat("minaggror", definition, 0.0f);
        MaxAggroRadius = ParseFloat("maxaggror", definition, 0.0f);
        AggroRadiusFalloff = ParseFloat("aggrorfalloff", definition, 0.0f);
        AggroStrength = ParseInt("aggrostr", definition, 0);
        
        // UnitBase.GetUpgradeResourceCount reads this cost from the next level's definition.
        ResearchCost.SetFromArray(ParseResourceCounts("research", definition));
        ResearchTime = ParseFloat("researchtime", definition, 0.0f);
        LaboratoryLevel = ParseInt("lablevel", definition, 0);
        TownHallLevelForMissions = ParseInt("thlvlmiss", definition, 1);

        SpriteOffset = ParseInt("spriteindex", definition, 0);
        SpritePrefix = ParseString("spriteprefix", definition, string.Empty);
        // Falls back to 1 and is applied to the sprite container's x and y when the unit is set
        // up.
        SpriteScale = ParseFloat("spritescale", definition, 1.0f);

        ShadowType = ParseEntityShadowType("shadtyp", definition, EntityShadowType.Generic);

        // UnitBase.Setup uses this id to look up the animation set.
        AnimationSetId = ParseString("animsetid", definition, string.Empty);
        UnitCapacity = ParseInt("unitcapacity", definition, 0);
        FireOffset = ParseVector2("fireoffset", definition);
        // UiAssetId and CharCode fall back to the string "0" rather than an empty string.
        UiAssetId = ParseString("uiassetid", definition, "0");
        CharCode = ParseString("charcode", definition, "0");
        LocName = ParseString("locname", definition, string.Empty);
        Interest = ParseFloat("interest", definition, 0.0f);
        DaySpawnChance = ParseInt("spawn_day", definition, 0);
        NightSpawnChance = ParseInt("spawn_night", definition, 0);
        FloatTextHeight = ParseInt("floattextheight", definition, 310);
    }
}
