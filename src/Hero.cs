using TorviVia;
using UnityEngine;

/// <summary>
/// The player's hero unit. Its level, experience, stamina and name live in HeroStats, which
/// outlives the unit: a level up replaces the unit with one built from the new level.
/// </summary>
public class Hero : UnitBase
{
    /// <summary>
    /// Defender is the town's hero, Raider the one sent on raids (0 and 1, as CreateHero tests).
    /// </summary>
    public enum HeroType
    {
        Defender,
        Raider,
    }

    public HeroStats Stats { get; private set; }

    public HeroType Type { get; private set; }

    public void Setup(EntityDefinition definition, HeroStats stats, HeroType type)
    {
        Stats = stats;
        Type = type;
        base.Setup(definition);
    }

    /// <summary>
    /// Whether the next level's cost can be paid, with the discount in percent and, if asked,
    /// premium currency covering the shortfall. False at the highest level.
    /// </summary>
    public bool CanAffordUpgradeWithResources(int discountPercent, bool supplementDeficitWithPC)
    {
        return !Stats.IsMaxLevel() &&
            mWorld.ResourceManager.CanSpendResources(GetUpgradeResourceCount(), discountPercent, supplementDeficitWithPC);
    }

    /// <summary>
    /// Spends the next level's cost (premium currency covers any shortfall) and levels the stats
    /// up. Returns false, spending nothing, when the hero is at the highest level or the cost
    /// cannot be paid.
    /// </summary>
    public bool UpgradeWithResources(int discountPercent)
    {
        ResourceCount cost = GetUpgradeResourceCount();
        if (Stats.IsMaxLevel() || !mWorld.ResourceManager.CanSpendResources(cost, discountPercent, true))
        {
            return false;
        }

        SpentResourcesReceipt receipt = mWorld.ResourceManager.SpendResources(cost, discountPercent, true);
        return Stats.UpgradeWithResources(Type, receipt, discountPercent);
    }

    /// <summary>
    /// Shows this hero's label (name, level and bars), taking one from the hero label manager if
    /// the hero has none yet. Returns the manager, or null when the UI has none.
    /// </summary>
    public UiHeroLabelManager GetHeroLabel()
    {
        UiHeroLabelManager manager = FindHeroLabelManager();
        if (manager != null)
        {
            manager.Show(this);
        }
        return manager;
    }

    public void ShowHealth()
    {
        UiHeroLabelManager manager = GetHeroLabel();
        if (manager != null)
        {
            manager.ShowHealth(this);
        }
    }

    public void ShowStamina()
    {
        UiHeroLabelManager manager = GetHeroLabel();
        if (manager != null)
        {
            manager.ShowStamina(this);
        }
    }

    /// <summary>
    /// The label stays, showing name and level only.
    /// </summary>
    public void HideBars()
    {
        UiHeroLabelManager manager = GetHeroLabel();
        if (manager != null)
        {
            manager.HideBars(this);
        }
    }

    /// <summary>
    /// A despawned hero gives its label back.
    /// </summary>
    public override void Despawn(UnitDespawnOptions despawnOptions = UnitDespawnOptions.None)
    {
        UiHeroLabelManager manager = FindHeroLabelManager();
        if (manager != null)
        {
            manager.Reset(this);
        }
        base.Despawn(despawnOptions);
    }

    private static UiHeroLabelManager FindHeroLabelManager()
    {
        GameObject contentManager = GameObject.Find("UIContentManager");
        if (contentManager == null)
        {
            return null;
        }

        GameObject labels = contentManager.GetComponent<UiContentManager>().GetUiContent(UiContentManager.UiContentId.CONTENT_HERO_LABEL_MANAGER);
        return labels != null ? labels.GetComponent<UiHeroLabelManager>() : null;
    }
}
