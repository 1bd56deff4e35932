/// <summary>
/// Telemetry event ids; the factory sends the numeric value as the event Id. Numbered from 1000
/// so that no id equals a SynergyTrackingEventType value, since NimbleTelemetrySDK treats an event
/// whose Id is one of those as a standard Nimble event.
/// </summary>
public enum SundownTelemetryEventId
{
    DefenseMissionStart = 1000,
    DefenseMissionResult,
    DefenseMissionResources,
    DefenseMissionPremiumCurrency,
    DecoysRestocked,
    BuildingConstructionStarted,
    BuildingConstructionCanceled,
    BuildingConstructionCompleted,
    BuildingUpgradeStarted,
    BuildingUpgradeCanceled,
    BuildingUpgradeCompleted,
    BuildingBoosted,
    ObjectiveCompleted,
    HeroUpgraded,
    CollectResources,
    CollectPremiumCurrency,
    GateOpened,
    RefillHeroStamina,
    RaidStarted,
    RaidResults,
    RaidUnitTrainingStarted,
    RaidUnitTrainingCanceled,
    RaidUnitTrainingComplete,
    RaidUnitResearchStarted,
    RaidUnitResearchCanceled,
    RaidUnitResearchComplete,
    RaidCompleteAllTraining,
    RaidBunkerBroken,
    RaiderInfo,
    RaideeInfo,
    RaidGameplay,
    RaidSearchAgain,
}
