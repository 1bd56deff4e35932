/*
 * Keeps references to the game's UI screens, HUDs, popups and other UI objects, plus one material,
 * and resolves them by UiContentId so callers need no direct field access. Nothing here sets the
 * public fields, so each GameObject must be assigned on the component. GetUiContent maps an id to
 * its field through a switch. The generic overload reuses that lookup, then takes a component of
 * the requested type off the result. Adding new content takes three matching edits: a field, an
 * enum value and a switch case.
 */
using UnityEngine;

namespace TorviVia
{	
	public class UiContentManager : MonoBehaviour 
	{
		/// <summary>
		/// Unity serializes public GameObject fields, and they are filled in on the component; any
		/// left unassigned stay null, and GetUiContent then returns null for that id just as it
		/// does for an unknown one.
		/// </summary>
		public GameObject RaidResults;
		public GameObject DefenseResults;
		/// <summary>
		/// DecoySelectionScreen has no matching UiContentId and no switch case, so GetUiContent
		/// cannot return it; only code that reads the field directly reaches it.
		/// </summary>
		public GameObject DecoySelectionScreen;
		public GameObject HeroHub;
		public GameObject RescueMissionSelection;
		public GameObject PlayNowScreen;
		public GameObject Store;
		public GameObject WorldBuildingSelectionUi;
		public GameObject WorldPopEatenIndicator;
		public GameObject WorldFlyTextManager;
		public GameObject WorldFlyIconManager;
		public GameObject BuildHud;
		public GameObject BunkerAmmoHud;
		public GameObject NonInteractiveMessaging;
		public GameObject SpellHud;
		public GameObject RaidHud;
		public GameObject RaidHudSelection;
		public GameObject RaidReplayHud;
		public GameObject MissionReplayHud;
		public GameObject ModeTransitionOverlay;
		public GameObject PopupCharacter;
		public GameObject PopupGeneric;
		public GameObject PopupSpendPremiumCurrencyConfirmation;
		public GameObject PopupLower;
		public GameObject PopupInfoBuildingBasic;
		public GameObject PopupInfoBuildingStorage;
		public GameObject PopupInfoBuildingPumpjack;
		public GameObject PopupUpgradeInfoTownHall;
		public GameObject PopupUpgradeInfoSupportBuilding;
		public GameObject PopupUpgradeInfoWeapon;
		public GameObject PopupUpgradeInfoResourceBuilding;
		public GameObject PopupUpgradeInfoDecoyBuilding;
		public GameObject PopupUpgradeInfoTrapBuilding;
		public GameObject PopupUpgradeInfoTrap;
		public GameObject PopupUpgradeInfoRaidBuilding;
		public GameObject PopupUpgradeInfoUnit;
		public GameObject PopupInsufficientPremiumCurrency;
		public GameObject PopupInsufficientResources;
		public GameObject PopupPurchaseConfirmation;
		public GameObject PopupBuildersBusy;
        public GameObject PopupStoreRewards;
        public GameObject PopupRateApp;
		public GameObject HeroLabelManager;	
		public GameObject InboxScreen;		
		public GameObject InboxLoader;	
		public GameObject ObjectiveHud;	
		public GameObject HeroHud;
		public GameObject Settings;
		public GameObject SettingsScreenContainer;
		public GameObject SelectionContextMenuGo;	
		public GameObject StartScreenCoverGo;
		public GameObject UnitTrainingMenu;
		public GameObject UnitResearchMenu;
		public GameObject RaidTroopToolbar;
		public GameObject TownHallShield;
		public GameObject ScrimManagerController;
		public GameObject ModeTransitionFeedbackLabel;
		public GameObject NameYourself;
		public GameObject UnderAttack;
		public GameObject MissedAttacks;
		public GameObject ObjectivesList;
		/// <summary>
		/// GrayscaleMaterial sits outside the id lookup and is read through GetUiGrayscaleMaterial
		/// or the field itself.
		/// </summary>
		public Material GrayscaleMaterial;
		
		/// <summary>
		/// Values take implicit integers from zero in declaration order, so CONTENT_RAID_RESULTS is
		/// 0 and CONTENT_HERO_HUB is 2; inserting a value anywhere but the end renumbers every
		/// value after it, which matters to anything that keeps these ids as integers.
		/// </summary>
		public enum UiContentId
		{
			CONTENT_RAID_RESULTS,
			CONTENT_DEFENSE_RESULTS,
			CONTENT_HERO_HUB,
			CONTENT_RESCUEMISSION_SELECTION,
			CONTENT_PLAY_NOW,
			CONTENT_STORE,
			CONTENT_WORLD_BUILDING_SELECTION_UI,
			CONTENT_WORLD_POPULATION_EATEN_INDICATOR,
			CONTENT_WORLD_FLY_TEXT_MANAGER,
			CONTENT_WORLD_FLY_ICON_MANAGER,
			CONTENT_HUD_BUILD,
			CONTENT_HUD_BUNKER_AMMO,
			CONTENT_HUD_HERO,
			CONTENT_HUD_NONINTERACTIVE_MESSAGING,
			CONTENT_HUD_SPELLS,
			CONTENT_HUD_OBJECTIVE,
			CONTENT_HUD_RAID,
			CONTENT_HUD_RAID_SELECTION,
			CONTENT_HUD_RAID_REPLAY,
			CONTENT_HUD_MISSION_REPLAY,
			CONTENT_OVERLAY_MODETRANSITION,
			CONTENT_POPUP_CHARACTER,
			CONTENT_POPUP_GENERIC,
			CONTENT_POPUP_LOWER,
			CONTENT_POPUP_INFO_BUILDING_BASIC,
			CONTENT_POPUP_INFO_BUILDING_STORAGE,
			CONTENT_POPUP_INFO_BUILDING_PUMPJACK,
			
			CONTENT_POPUP_UPGRADE_INFO_TOWN_HALL,
			CONTENT_POPUP_UPGRADE_INFO_SUPPORT_BUILDING,
			CONTENT_POPUP_UPGRADE_INFO_WEAPON,
			CONTENT_POPUP_UPGRADE_INFO_RESOURCE_BUILDING,
			CONTENT_POPUP_UPGRADE_INFO_DECOY_BUILDING,
			CONTENT_POPUP_UPGRADE_INFO_TRAP_BUILDING,
			CONTENT_POPUP_UPGRADE_INFO_TRAP,
			CONTENT_POPUP_UPGRADE_INFO_RAID_BUILDING,
			CONTENT_POPUP_UPGRADE_INFO_UNIT,
			
			CONTENT_POPUP_INSUF_PREM_CURRENCY,
			CONTENT_POPUP_INSUF_RESOURCES,
			CONTENT_POPUP_PURCHASE_CONF,
			CONTENT_POPUP_SPEND_PREMIUM_CURRENCY_CONFIRMATION,
			CONTENT_POPUP_BUILDERS_BUSY,
			CONTENT_POPUP_STORE_REWARDS,
            CONTENT_POPUP_RATE_APP,
			CONTENT_HERO_LABEL_MANAGER,
			CONTENT_INBOX,
			CONTENT_INBOX_LOADER,
			CONTENT_SETTINGS,
			CONTENT_SETTINGS_SCREEN_CONTAINER,
			CONTENT_SELECTION_CONTEXT_MENU,
			CONTENT_START_SCREEN_COVER,
			CONTENT_UNIT_TRAINING_MENU,
			CONTENT_UNIT_RESEARCH_MENU,
			CONTENT_RAID_TROOP_TOOLBAR,
			CONTENT_TOWNHALL_SHIELD,
			CONTENT_SCRIM_MANAGER,
			CONTENT_LABEL_MODE_TRANSITION_FEEDBACK,
			CONTENT_NAMEYOURSELF,
			CONTENT_UNDER_ATTACK,
			CONTENT_MISSED_ATTACKS,
			CONTENT_OBJECTIVES_LIST
		};

		/// <summary>
		/// Nested subclass that closes EnumUtils over UiContentId and adds no members of its own.
		/// </summary>
		public class UiContentIdUtil : EnumUtils<UiContentId> { }

		/// <summary>
		/// Each declared UiContentId value has exactly one case here, mapping it to one field. The
		/// cases follow their own order rather than the enum's, so a new id needs its case added by
		/// hand; until then it falls through to the null return.
		/// </summary>
		public GameObject GetUiContent(UiContentId id)
		{
			switch (id)
			{
				case UiContentId.CONTENT_RAID_RESULTS: return RaidResults;
				case UiContentId.CONTENT_DEFENSE_RESULTS: return DefenseResults;
				case UiContentId.CONTENT_HERO_HUB: return HeroHub;
				case UiContentId.CONTENT_RESCUEMISSION_SELECTION: return RescueMissionSelection;
				case UiContentId.CONTENT_PLAY_NOW: return PlayNowScreen;
				case UiContentId.CONTENT_STORE: return Store;
				case UiContentId.CONTENT_HUD_BUILD: return BuildHud;
				case UiContentId.CONTENT_HUD_BUNKER_AMMO: return BunkerAmmoHud;
				case UiContentId.CONTENT_HUD_NONINTERACTIVE_MESSAGING: return NonInteractiveMessaging;
				case UiContentId.CONTENT_HUD_SPELLS: return SpellHud;
				case UiContentId.CONTENT_HUD_RAID: return RaidHud;
				case UiContentId.CONTENT_HUD_RAID_SELECTION: return RaidHudSelection;
				case UiContentId.CONTENT_HUD_RAID_REPLAY: return RaidReplayHud;
				case UiContentId.CONTENT_HUD_MISSION_REPLAY: return MissionReplayHud;
				case UiContentId.CONTENT_OVERLAY_MODETRANSITION: return ModeTransitionOverlay;
				case UiContentId.CONTENT_POPUP_CHARACTER: return PopupCharacter;
				case UiContentId.CONTENT_POPUP_GENERIC: return PopupGeneric;
				case UiContentId.CONTENT_POPUP_SPEND_PREMIUM_CURRENCY_CONFIRMATION: return PopupSpendPremiumCurrencyConfirmation;
				case UiContentId.CONTENT_POPUP_LOWER: return PopupLower;
				case UiContentId.CONTENT_POPUP_INFO_BUILDING_BASIC: return PopupInfoBuildingBasic;
				case UiContentId.CONTENT_POPUP_INFO_BUILDING_STORAGE: return PopupInfoBuildingStorage;
				case UiContentId.CONTENT_POPUP_INFO_BUILDING_PUMPJACK: return PopupInfoBuildingPumpjack;
				case UiContentId.CONTENT_POPUP_UPGRADE_INFO_TOWN_HALL: return PopupUpgradeInfoTownHall;
				case UiContentId.CONTENT_POPUP_UPGRADE_INFO_SUPPORT_BUILDING: return PopupUpgradeInfoSupportBuilding;
				case UiContentId.CONTENT_POPUP_UPGRADE_INFO_WEAPON: return PopupUpgradeInfoWeapon;
				case UiContentId.CONTENT_POPUP_UPGRADE_INFO_RESOURCE_BUILDING: return PopupUpgradeInfoResourceBuilding;
				case UiContentId.CONTENT_POPUP_UPGRADE_INFO_DECOY_BUILDING: return PopupUpgradeInfoDecoyBuilding;
				case UiContentId.CONTENT_POPUP_UPGRADE_INFO_TRAP_BUILDING: return PopupUpgradeInfoTrapBuilding;
				case UiContentId.CONTENT_POPUP_UPGRADE_INFO_TRAP: return PopupUpgradeInfoTrap;
				case UiContentId.CONTENT_POPUP_UPGRADE_INFO_RAID_BUILDING: return PopupUpgradeInfoRaidBuilding;
				case UiContentId.CONTENT_POPUP_UPGRADE_INFO_UNIT: return PopupUpgradeInfoUnit;															
				case UiContentId.CONTENT_POPUP_INSUF_PREM_CURRENCY: return PopupInsufficientPremiumCurrency;
				case UiContentId.CONTENT_POPUP_INSUF_RESOURCES: return PopupInsufficientResources;
				case UiContentId.CONTENT_POPUP_PURCHASE_CONF: return PopupPurchaseConfirmation;
                case UiContentId.CONTENT_POPUP_BUILDERS_BUSY: return PopupBuildersBusy;
				case UiContentId.CONTENT_POPUP_STORE_REWARDS: return PopupStoreRewards;
                case UiContentId.CONTENT_POPUP_RATE_APP: return PopupRateApp;
                case UiContentId.CONTENT_WORLD_BUILDING_SELECTION_UI: return WorldBuildingSelectionUi;
				case UiContentId.CONTENT_WORLD_POPULATION_EATEN_INDICATOR: return WorldPopEatenIndicator;
				case UiContentId.CONTENT_WORLD_FLY_TEXT_MANAGER: return WorldFlyTextManager;
				case UiContentId.CONTENT_WORLD_FLY_ICON_MANAGER: return WorldFlyIconManager;
				case UiContentId.CONTENT_HERO_LABEL_MANAGER: return HeroLabelManager;
				case UiContentId.CONTENT_INBOX: return InboxScreen;
				case UiContentId.CONTENT_INBOX_LOADER: return InboxLoader;
				case UiContentId.CONTENT_HUD_OBJECTIVE: return ObjectiveHud;	
				case UiContentId.CONTENT_HUD_HERO: return HeroHud;
				case UiContentId.CONTENT_SETTINGS: return Settings;
				case UiContentId.CONTENT_SETTINGS_SCREEN_CONTAINER: return SettingsScreenContainer;
				case UiContentId.CONTENT_SELECTION_CONTEXT_MENU: return SelectionContextMenuGo;	
				case UiContentId.CONTENT_START_SCREEN_COVER: return StartScreenCoverGo;
				case UiContentId.CONTENT_UNIT_TRAINING_MENU: return UnitTrainingMenu;
				case UiContentId.CONTENT_UNIT_RESEARCH_MENU: return UnitResearchMenu;
				case UiContentId.CONTENT_RAID_TROOP_TOOLBAR: return RaidTroopToolbar;
				case UiContentId.CONTENT_TOWNHALL_SHIELD: return TownHallShield;
				case UiContentId.CONTENT_SCRIM_MANAGER: return ScrimManagerController;
				case UiContentId.CONTENT_LABEL_MODE_TRANSITION_FEEDBACK: return ModeTransitionFeedbackLabel;
				case UiContentId.CONTENT_NAMEYOURSELF: return NameYourself;
				case UiContentId.CONTENT_UNDER_ATTACK: return UnderAttack;
				case UiContentId.CONTENT_MISSED_ATTACKS: return MissedAttacks;
				case UiContentId.CONTENT_OBJECTIVES_LIST: return ObjectivesList;
			}
			// Reached only for an integer cast to UiContentId that matches no declared value, or
			// for an id whose case is missing; callers must be ready for null here as well as from
			// unassigned fields.
			return null;
		}

		/// <summary>
		/// Looks up the object by id, then fetches a component of type T on that GameObject; for
		/// example, GetUiContent&lt;Transform&gt;(UiContentId.CONTENT_STORE) returns the Transform
		/// of the object in the Store field.
		/// </summary>
		public T GetUiContent<T>(UiContentId id) where T : Component
		{
			// Calls the non-generic overload, so both lookups always agree on which object an id
			// names.
			GameObject go = this.GetUiContent( id );
			// With a GameObject operand, the comparison uses Unity's overloaded equality, so a
			// destroyed GameObject also counts as null and gives null instead of a call on a dead
			// object; GetComponent likewise yields null when the object has no T.
			return ( null != go ) ? go.GetComponent<T>() : null;
		}

		/// <summary>
		/// Returns the field as is, with no null check, so an unassigned material comes back null
		/// to the caller.
		/// </summary>
		public Material GetUiGrayscaleMaterial()
		{
			return GrayscaleMaterial;
		}
	}
}
