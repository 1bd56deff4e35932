/*
 * A game mode for trying out units in a stripped-down world. On activation it clears the troops,
 * removes a filtered set of buildings, places an immortal Barricade and an immortal zombie
 * attractor, and registers debug menu buttons. Picking a unit from the menu spawns either every
 * level in a diagonal row or one chosen level. All AI agents are switched off, so displayed units
 * idle and face the mouse until click orders set their targets and destinations directly. Click
 * orders, level buttons and double-click jumps work only in single-level mode.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;
using System;
using TorviVia;

public class TestbedMode : GameModeBase
{
    /// <summary>
    /// Placement origin for spawned units, set in Start from the world size as 7 tiles below the
    /// centre on each axis; a 60 by 60 tile world gives (23, 23).
    /// </summary>
    private static float UNIT_PLACEMENT_POS_X;
    private static float UNIT_PLACEMENT_POS_Y;
    private static float JUMP_TIME = 0.8f; // amount of time the unit stays in the air
    /// <summary>
    /// Source key for the speed boost, so the effect applied in SetupUnitForDisplay and
    /// DEBUG_ToggleSpeedBoost can be removed again by the same key.
    /// </summary>
    private static string EFFECT_SOURCE_MOVESPEED = "testbedMS";
    private static float MOVESPEED_BOOST = 2;

    // World
    private World mWorld;

    // Test Lists
    private List<UnitBase> mDisplayedUnits;

    /// <summary>
    /// True spawns every level of the chosen unit in a row. False spawns only mDisplayedUnitLevel
    /// and enables the level buttons, click orders and jumping.
    /// </summary>
    private bool mIsDisplayingAllUnitLevels = true;
    private int mDisplayedUnitLevel = 1;
    /// <summary>
    /// Set by a double click in OnClick and consumed on the next Update, which starts the jump for
    /// every displayed unit.
    /// </summary>
    private bool mShouldJump;
    private bool mSpeedBoostEnabled;
    /// <summary>
    /// World.FrameCount of the last handled click, compared against the current frame to detect a
    /// double click.
    /// </summary>
    private int mLastClickFrame;
    /// <summary>
    /// Immortal building created on activation; OnClick orders attacks only on a building whose ID
    /// matches it.
    /// </summary>
    private BuildingBase mDummyTarget;

    private UiContentManager mUiContentManager;
    private ModeTransitionOverlay mTransitionOverlay;
    private UiInputProxy mUiInputProxy;

    #region Accessors

    public override GameModeType GetGameModeType()
    {
        return GameModeType.Testbed;
    }

    public override string GetGameModeString()
    {
        return "Testbed";
    }

    public override bool IsNightNow()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so night stays off until nightUnlocked
        // is set to a nonzero value.
        if(PlayerPrefs.GetInt("nightUnlocked") == 0)
            return false;

        bool isNightNow = DayNightUtil.IsNightNow();
        if(PlayerPrefs.GetInt("forceday") > 0)
            isNightNow = false;
        // Checked after forceday, so when both prefs are set the result is night.
        if(PlayerPrefs.GetInt("forcenight") > 0)
            isNightNow = true;
        return isNightNow;
    }

    #endregion

    #region Unity Callbacks

    protected override void Start()
    {
        mWorld = World.Instance;
        mUiContentManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>();
        mTransitionOverlay = mUiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_OVERLAY_MODETRANSITION).GetComponent<ModeTransitionOverlay>();

        // Until Start runs, the static origin stays at (0, 0), and every placement in OnActivated
        // and LoadUnit is an offset from it.
        UNIT_PLACEMENT_POS_X = (mWorld.WidthInTiles) / 2.0f - 7.0f;
        UNIT_PLACEMENT_POS_Y = (mWorld.HeightInTiles) / 2.0f - 7.0f;

        base.Start();
    }

    protected override void OnActivated()
    {
        // Unsubscribed in BeforeTransition.
        mTransitionOverlay.ShowComplete += ModeTransitionOverlay_ShowComplete;

        // Clear world
        mWorld.AttackerTroops.Clear();
        mWorld.DefenderTroops.Clear();
        mWorld.Horde.Clear();
        List<BuildingBase> walls = mWorld.BuildingList.FilterBuildings(EntityType.All, EntityType.Wall | EntityType.Bunker | EntityType.Gate | EntityType.MainRoad | EntityType.SecondaryRoad);
        foreach(BuildingBase wall in walls)
            mWorld.BuildingList.RemoveBuilding(wall);

        // create dummy building to attack
        BuildingFactory buildingFactory = GameObject.Find("BuildingFactory").GetComponent<BuildingFactory>();
        // Placed 8 tiles below the unit origin on both axes and flagged Immortal, so units can
        // keep attacking it.
        mDummyTarget = buildingFactory.CreateCompletedBuilding("Barricade", 5, new Vector2(UNIT_PLACEMENT_POS_X - 8, UNIT_PLACEMENT_POS_Y - 8), EntityGroup.Build);
        mWorld.BuildingList.AddBuilding(mDummyTarget);
        mDummyTarget.EntityState.Immortal = true;

        // create dummy zombie attractor
        UnitDefinition zombieAttractorDef = UnitTemplateModel.Instance().GetTemplateByName("ZombieAttractorMobile").FindDefinitionByLevel(1);
        // The attractor sits 10 and 4 tiles below the origin and joins the defender troops, which
        // is where OnClick looks for defenders to target.
        UnitBase zombieAttractor = mWorld.UnitFactory.CreateUnit(zombieAttractorDef, new Vector2(UNIT_PLACEMENT_POS_X - 10, UNIT_PLACEMENT_POS_Y - 4), EntityGroup.Defend);
        zombieAttractor.EntityState.Immortal = true;
        mWorld.DefenderTroops.AddUnit(zombieAttractor);

        // show what's to be tested
        ModeTransitionOverlay_ShowComplete(this, EventArgs.Empty);
        RegisterStandardDebugButtons();

        mUiInputProxy = GameObject.Find("UIInputProxy").GetComponent<UiInputProxy>();
        // GetComponent gives null when the object lacks the component; OnDeactivated makes the
        // same check before unsubscribing.
        if (mUiInputProxy != null) {
            mUiInputProxy.OnClickEvent += this.OnClick;
        }
    }

    void Update()
    {
        // if unit doesn't have an agent, then just rotate it to the mouse
        if(mDisplayedUnits != null && mDisplayedUnits.Count > 0)
        {
            // The mouse position is converted from screen to world to grid coordinates once per
            // frame and shared by all units.
            Vector2 mousePosition = mWorld.WorldToGridPosition(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            foreach(UnitBase unit in mDisplayedUnits)
            {
                // Only idle, non-aggressive units turn toward the mouse, so units walking or
                // attacking after a click keep their own facing.
                if(!unit.EntityState.Aggressive && unit.UnitSpriteState.CurrentAnimationType == EntityAnimationSetDefinition.EntityAnimationType.Idle)
                    unit.EntityState.AnimationState.SetFacingDirectionByGridPositions(unit.EntityState.CurrentCell, mousePosition);
            }
        }

        // handle jumping
        if(mShouldJump && mDisplayedUnits != null && mDisplayedUnits.Count > 0)
        {
            foreach(UnitBase unit in mDisplayedUnits)
            {
                // Units already mid-jump are skipped, so their jump timer is not restarted.
                if(!unit.EntityState.Jumping)
                    SetupJumpParameters(unit);
            }

            // Cleared after a single pass, so one double click gives one jump.
            mShouldJump = false;
        }
    }

    protected override void OnDeactivated()
    {
        UnregisterStandardDebugButtons();

        if (mUiInputProxy != null)
            mUiInputProxy.OnClickEvent -= this.OnClick;
    }

    #endregion

    #region Debug Buttons

    // debug buttons that persist for the entire scene
    private void RegisterStandardDebugButtons()
    {
        // units
        foreach(UnitTemplate template in UnitTemplateModel.Instance().GetSortedTemplateList(EntityType.Unit))
        {
            // A template gets a Set Unit button only when its highest-level definition is a unit.
            // The button text is the template name, which DEBUG_LoadUnit passes on to LoadUnit.
            if(template.GetHighestLevelDefinition().IsOfType(EntityType.Unit))
                DebugMenu.Instance.RegisterDebugMenuItem("Set Unit", template.Name, new DebugMenu.DebugCallback(DEBUG_LoadUnit));
        }

        DebugMenu.Instance.RegisterDebugMenuItem("Formation Mode", "Toggle", new DebugMenu.DebugCallback(DEBUG_ToggleFormationMode));
        DebugMenu.Instance.RegisterDebugMenuItem("Speed Boost", "Toggle", new DebugMenu.DebugCallback(DEBUG_ToggleSpeedBoost));
        DebugMenu.Instance.RegisterDebugMenuItem("Testbed", "Kill Units", new DebugMenu.DebugCallback(DEBUG_KillUnits));
    }
    
    // unregister standard debug buttons
    private void UnregisterStandardDebugButtons()
    {
        // This loop walks the template dictionary instead of the sorted list, applies the same
        // highest-level unit test, and uses each key as the button text.
        foreach(KeyValuePair<string, UnitTemplate> entry in UnitTemplateModel.Instance().Templates)
        {
            if(entry.Value.GetHighestLevelDefinition().IsOfType(EntityType.Unit))
                DebugMenu.Instance.UnregisterDebugMenuItem("Set Unit", entry.Key);
        }

        DebugMenu.Instance.UnregisterDebugMenuItem("Formation Mode", "Toggle");
        DebugMenu.Instance.UnregisterDebugMenuItem("Speed Boost", "Toggle");
        DebugMenu.Instance.UnregisterDebugMenuItem("Testbed", "Kill Units");
    }

    // debug buttons that persist for the unit loaded
    private void RegisterAnimationDebugButtons()
    {
        if(mDisplayedUnits != null && mDisplayedUnits.Count > 0)
        {
            // The animation set comes from the first displayed unit only, even when several levels
            // are on screen.
            EntityAnimationSetDefinition animSetDef = EntityAnimationModel.Instance().EntityAnimationSets[mDisplayedUnits[0].EntityDefinition.AnimationSetId];

            foreach(EntityAnimationSetDefinition.EntityAnimationType animType in System.Enum.GetValues(typeof(EntityAnimationSetDefinition.EntityAnimationType)))
            {
                // No button is made for None, walking, running, attack or jump types, nor for
                // types whose set has no main parameters. The button text is the type's sprite
                // string, which DEBUG_SetUnitAnimation switches on.
                if( animType != EntityAnimationSetDefinition.EntityAnimationType.None
                    && animType != EntityAnimationSetDefinition.EntityAnimationType.WalkHappy
                    && animType != EntityAnimationSetDefinition.EntityAnimationType.WalkSad
                    && animType != EntityAnimationSetDefinition.EntityAnimationType.Walk
                    && animType != EntityAnimationSetDefinition.EntityAnimationType.Run
                    && animType != EntityAnimationSetDefinition.EntityAnimationType.Attack
                    && animType != EntityAnimationSetDefinition.EntityAnimationType.Jump
                    && animSetDef.GetMainAnimationParameters(animType) != null)
                {
                    DebugMenu.Instance.RegisterDebugMenuItem("Set Anim", EntityAnimationSetDefinition.GetSpriteStringForType(animType), new DebugMenu.DebugCallback(DEBUG_SetUnitAnimation));
                }
            }
        }
    }

    private void UnregisterAnimationDebugButtons()
    {
        foreach(EntityAnimationSetDefinition.EntityAnimationType animType in System.Enum.GetValues(typeof(EntityAnimationSetDefinition.EntityAnimationType)))
        {
            // Every type except None is unregistered, so any button a unit registered is always
            // removed.
            if(animType != EntityAnimationSetDefinition.EntityAnimationType.None)
                DebugMenu.Instance.UnregisterDebugMenuItem("Set Anim", EntityAnimationSetDefinition.GetSpriteStringForType(animType));
        }
    }

    private void RegisterLevelDebugButtons()
    {
        if(mDisplayedUnits != null && mDisplayedUnits.Count > 0)
        {
            UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(mDisplayedUnits[0].EntityDefinition.Name);
            // One Set Level button is made per definition, numbered from 1; a template with 5
            // definitions gets buttons 1 to 5.
            for(int i = 1; i <= template.UnitDefinitions.Count; i++)
                DebugMenu.Instance.RegisterDebugMenuItem("Set Level", i.ToString(), new DebugMenu.DebugCallback(DEBUG_SetUnitLevel));
        }
    }

    private void UnregisterLevelDebugButtons()
    {
        // Removes labels 1 to 15 without checking which ones were registered.
        for(int i = 1; i <= 15; i++)
            DebugMenu.Instance.UnregisterDebugMenuItem("Set Level", i.ToString());
    }

    #endregion

    private void ModeTransitionOverlay_ShowComplete(object sender, EventArgs e)
    {

    }

    public override void BeforeTransition()
    {
        base.BeforeTransition();

        // Pairs with the subscription made in OnActivated.
        mTransitionOverlay.ShowComplete -= ModeTransitionOverlay_ShowComplete;
    }

    private void DEBUG_SetUnitLevel(DebugMenuButtonInfo buttonInfo)
    {
        // Ignored in all-levels mode. The button text is parsed back into a level, so button "3"
        // reloads the same unit at level 3.
        if(!mIsDisplayingAllUnitLevels && mDisplayedUnits != null && mDisplayedUnits.Count > 0)
            LoadUnit(mDisplayedUnits[0].EntityDefinition.Name, Convert.ToInt32(buttonInfo.Text));
    }

    private void DEBUG_LoadUnit(DebugMenuButtonInfo buttonInfo)
    {
        // Loads level 1 of the template named by the button.
        LoadUnit(buttonInfo.Text);
    }

    private void LoadUnit(string unitName, int level = 1)
    {
        // Buttons for the previous unit are removed first and rebuilt at the end for the new one.
        UnregisterAnimationDebugButtons();
        UnregisterLevelDebugButtons();

        if(mDisplayedUnits == null)
            mDisplayedUnits = new List<UnitBase>();
        // CleanupDisplayedUnits clears every attacker troop, not only the displayed units, before
        // the new ones spawn.
        CleanupDisplayedUnits();
        mDisplayedUnitLevel = level;
        UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(unitName);

        float xPos = UNIT_PLACEMENT_POS_X;
        float yPos = UNIT_PLACEMENT_POS_Y;

        // create either all the unit levels or just the single level
        if(mIsDisplayingAllUnitLevels)
        {
            int i = 0;
            foreach(UnitDefinition definition in template.UnitDefinitions)
            {
                Vector2 cell = new Vector2(xPos, yPos);
                UnitBase unit = mWorld.UnitFactory.CreateUnit(definition, cell, EntityGroup.Raider, World.GameFramesPerSecond * i);
                mWorld.AttackerTroops.AddUnit(unit, UnitSpawnOptions.PlaySpawnSfx);
                mDisplayedUnits.Add(unit);
                // Each next level is shifted 4 tiles along x and back 4 along y, giving a diagonal
                // row: origin, (+4, -4), (+8, -8), and so on.
                xPos += 4;
                yPos -= 4;

                // The spawn cell is passed so the unit's target and destination stay on the cell
                // it was created at.
                SetupUnitForDisplay(unit, cell);
            }
        }
        else
        {
            // Uses mDisplayedUnitLevel, which was just set from the level argument.
            UnitDefinition definition = template.FindDefinitionByLevel(mDisplayedUnitLevel);
            Vector2 cell = new Vector2(xPos, yPos);
            UnitBase unit = mWorld.UnitFactory.CreateUnit(definition, cell, EntityGroup.Raider);
            mWorld.AttackerTroops.AddUnit(unit, UnitSpawnOptions.PlaySpawnSfx);
            mDisplayedUnits.Add(unit);

            SetupUnitForDisplay(unit, cell);
        }

        // debug
        RegisterAnimationDebugButtons();
        // Level buttons exist only in single-level mode, matching the guard in DEBUG_SetUnitLevel.
        if(!mIsDisplayingAllUnitLevels)
            RegisterLevelDebugButtons();
    }

    private void SetupUnitForDisplay(UnitBase unit, Vector2 cell)
    {
        // Each agent is switched to its null or none variant. Target, destination and aggression
        // are then set directly by this class, in OnClick.
        unit.EntityState.AgentStrategy.ChangeAgent((int)StrategyAgent.STRATEGY_NULL);
        unit.EntityState.AgentTarget.ChangeAgent((int)TargetAgent.TARGET_NULL);
        unit.EntityState.AgentDestination.ChangeAgent((int)DestinationAgent.DESTINATION_NULL);
        unit.EntityState.AgentCollision.ChangeAgent((int)CollisionAgent.COLLISION_NONE);

        // Target and destination both point at the spawn cell, so the unit starts with nowhere to
        // go.
        unit.EntityState.TargetEntity = null;
        unit.EntityState.CurrentTargetCell = cell;
        unit.EntityState.CurrentDestinationCell = cell;
        unit.EntityState.ImpassibleEntityTypes = EntityType.Bunker | EntityType.Gate;
        unit.EntityState.DestructableEntityTypes = EntityType.Building | EntityType.Wall | EntityType.Barricade;

        // Team and aggression are set here on top of whatever the factory assigned for the Raider
        // group.
        unit.Team = EntityTeam.Raider;
        unit.TeamsAggressiveAgainst = EntityTeam.Town;

        // Units spawned while the boost toggle is on get it too, under the same source key the
        // toggle later removes.
        if(mSpeedBoostEnabled)
            unit.EntityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(EFFECT_SOURCE_MOVESPEED, MOVESPEED_BOOST);
    }

    private void DEBUG_SetUnitAnimation(DebugMenuButtonInfo buttonInfo)
    {
        if(mDisplayedUnits != null && mDisplayedUnits.Count > 0)
        {
            foreach(UnitBase unit in mDisplayedUnits)
            {
                // All three states are reset first, so at most one of firing, dancing or
                // interacting ends up on. Any other button text, such as an idle type, leaves all
                // three off.
                unit.EntityState.AttackingState = EntityState.AttackState.Ready;
                unit.EntityState.AnimationState.IsDancing = false;
                unit.EntityState.AnimationState.IsInteracting = false;

                switch(buttonInfo.Text)
                {
                    case "attack":
                        unit.EntityState.AttackingState = EntityState.AttackState.Firing;
                        break;
                    case "dance":
                        unit.EntityState.AnimationState.IsDancing = true;
                        break;
                    case "interaction":
                        unit.EntityState.AnimationState.IsInteracting = true;
                        break;
                }
            }
        }
    }

    private void SetupJumpParameters(UnitBase unit)
    {
        // Duration and timer both start at JUMP_TIME, 0.8 seconds, with fixed gravity 3 and
        // velocity 0.1.
        unit.EntityState.JumpDuration = JUMP_TIME;
        unit.EntityState.JumpGravity = 3;
        unit.EntityState.JumpVelocity = 0.1f;
        unit.EntityState.JumpTimer = JUMP_TIME;

        // Only zombie units play the jump sound.
        if(unit.IsOfType(EntityType.Zombie))
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.GameplayZombieJump);
    }

    private void DEBUG_ToggleFormationMode(DebugMenuButtonInfo buttonInfo)
    {
        // Level buttons are removed before the flip, and re-added only when the toggle switches
        // into single-level mode.
        UnregisterLevelDebugButtons();

        mIsDisplayingAllUnitLevels = !mIsDisplayingAllUnitLevels;
        if(mDisplayedUnits != null && mDisplayedUnits.Count > 0)
        {
            string unitName = mDisplayedUnits[0].EntityDefinition.Name;
            // The current unit is reloaded at level 1 in the new layout.
            LoadUnit(unitName);
        }

        if(!mIsDisplayingAllUnitLevels)
            RegisterLevelDebugButtons();
    }

    private void DEBUG_ToggleSpeedBoost(DebugMenuButtonInfo buttonInfo)
    {
        // The flag also decides whether units spawned later get the boost in SetupUnitForDisplay.
        mSpeedBoostEnabled = !mSpeedBoostEnabled;

        if(mDisplayedUnits != null && mDisplayedUnits.Count > 0)
        {
            if(mSpeedBoostEnabled)
            {
                foreach(UnitBase unit in mDisplayedUnits)
                {
                    unit.EntityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(EFFECT_SOURCE_MOVESPEED, MOVESPEED_BOOST);
                }
            }
            else
            {
                foreach(UnitBase unit in mDisplayedUnits)
                {
                    // Removal uses the same source key that the boost was applied with.
                    unit.EntityState.EntityEffectManager.RemoveEffect(EFFECT_SOURCE_MOVESPEED);
                }
            }
        }
    }

    private void DEBUG_KillUnits(DebugMenuButtonInfo info)
    {
        if(mDisplayedUnits == null)
            return;

        // Each displayed unit is killed with a new EffectSource before the list and the attacker
        // troops are cleared.
        foreach(UnitBase unit in mDisplayedUnits)
            unit.EntityState.Kill(new EffectSource());

        CleanupDisplayedUnits();
    }

    private void CleanupDisplayedUnits()
    {
        // mDisplayedUnits must be non-null here: LoadUnit creates it before calling this, and
        // DEBUG_KillUnits returns early when it is null.
        mDisplayedUnits.Clear();
        mWorld.AttackerTroops.Clear();
    }

    public void OnClick()
    {
        // Clicks do nothing in all-levels mode or when no unit is loaded.
        if(!mIsDisplayingAllUnitLevels && mDisplayedUnits != null && mDisplayedUnits.Count > 0)
        {
            // A click within 20 frames of the last handled one counts as a double click; frames
            // 100 then 115 give 15 and set mShouldJump, and Update then performs the jump.
            if(World.FrameCount - mLastClickFrame <= 20)
                mShouldJump = true;

            // The click position is snapped to a grid cell. Orders are given below only when
            // GUIUtility.hotControl is 0, meaning no IMGUI control holds the mouse.
            Vector3 cursorPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector2 cursorCell = mWorld.SnapPositionToGrid(mWorld.WorldToGridPosition(cursorPos));

            // if we're not clicking on the UI then we assume we're using the mouse to order units around
            if(GUIUtility.hotControl == 0)
            {
                // don't target roads, you can't die from roads
                List<BuildingBase> buildingsInRange = mWorld.BuildingList.FindBuildings(cursorCell, EntityType.All, EntityType.MainRoad | EntityType.SecondaryRoad | EntityType.TertiaryRoad);
                // Only when no non-road building is at the cell does the click look for defenders
                // within 1.5 tiles; the first one found becomes the target.
                if(buildingsInRange.Count == 0)
                {
                    List<UnitBase> defenderTroopsInRange = mWorld.FindActiveUnitsInRange(cursorCell, 1.5f, UnitCategory.DefenderTroops);

                    // if we clicked on a defender troop, then target the defender troop
                    if(defenderTroopsInRange.Count > 0)
                    {
                        UnitBase defender = defenderTroopsInRange[0];
                        foreach(UnitBase unit in mDisplayedUnits)
                        {
                            unit.EntityState.TargetEntity = defender;
                            // Destination and target cell both take the defender's target cell for
                            // this particular unit, so different units may get different cells.
                            unit.EntityState.CurrentDestinationCell = unit.EntityState.CurrentTargetCell = defender.GetTargetCell(unit);
                            unit.EntityState.Aggressive = true;
                        }
                    }
                    // no defender troop so just go to that spot
                    else
                    {
                        foreach(UnitBase unit in mDisplayedUnits)
                        {
                            // A plain move clears the target and turns aggression off, so Update
                            // turns the unit toward the mouse again once it is idle.
                            unit.EntityState.CurrentDestinationCell = cursorCell;
                            unit.EntityState.TargetEntity = null;
                            unit.EntityState.Aggressive = false;
                        }
                    }
                }
                else
                {
                    foreach(BuildingBase building in buildingsInRange)
                    {
                        // target the dummy building -- we don't care much what building it really is
                        if(building.ID == mDummyTarget.ID)
                        {
                            // Buildings other than the dummy are skipped, so clicking them gives
                            // no order.
                            foreach(UnitBase unit in mDisplayedUnits)
                            {
                                unit.EntityState.TargetEntity = mDummyTarget;
                                // Each unit heads for whichever of the dummy's target cells is
                                // closest to it.
                                unit.EntityState.CurrentDestinationCell = unit.EntityState.CurrentTargetCell = mDummyTarget.GetClosestTargetCell(unit);
                                unit.EntityState.Aggressive = true;
                            }
                        }
                    }
                }
            }

            // Recorded for every click that passed the mode check, including clicks on UI
            // controls.
            mLastClickFrame = World.FrameCount;
        }
    }
}
