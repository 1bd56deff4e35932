/*
 * Static helpers for building missions. They pick the unit level to spawn for the current town
 * hall level, expand a template-name-to-count dictionary into a flat list of definitions, split
 * that list across waves by size weights, and choose spawn points on the map border.
 * GenerateWaveSizeMap is meant to run first, and AddUnitsToWave then drains one shared unit list
 * wave by wave. Spawn points are laid out for the high-y edge and rotated for East, South or West,
 * except road spawns, which use the gate coordinates directly. The region fields below are filled
 * lazily by InitializeConstants, so every reader calls it first, and every random draw goes
 * through world.AIEngine.RandomRange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia {
    public class MissionUtil {

        // Constants defining the spawn regions of the world. The world is split up into 5 equal regions, the widths of which is
        // POS_SIZE_X
        private static float POS_OFFSET_FAR;
        /// <summary>
        /// Half a medium band, width / 10. A near spawn lies within this distance either side of
        /// the center x, so the whole near region spans one fifth of the width.
        /// </summary>
        private static float POS_SIZE_NEAR;
        /// <summary>
        /// Distance from the center to the near/medium boundary. It starts at 0 and
        /// InitializeConstants sets it to POS_SIZE_NEAR, which is 10 for a 100-wide world.
        /// </summary>
        private static float POS_OFFSET_MEDIUM = 0;
        /// <summary>
        /// Width of the medium band on each side of the center, width / 5. For width 100, medium
        /// offsets run from 10 to 30.
        /// </summary>
        private static float POS_SIZE_MEDIUM;
        /// <summary>
        /// Same width / 5 as medium. Far offsets start at POS_OFFSET_FAR (3/10 of the width, 30 for
        /// width 100) and end at the half-width, 50.
        /// </summary>
        private static float POS_SIZE_FAR;

        /// <summary>
        /// Width / 6, the span of one clock-position slot. Six slots cover each edge, and the same
        /// value is also used along y.
        /// </summary>
        private static float POS_SIZE_SIXTH;

        // Spawn locations in the far regions have an adjustable depth, want to keep the survivors more on the outer edges
        private static float POS_DEPTH;

        /// <summary>
        /// Makes InitializeConstants compute the fields only once, for the lifetime of the static
        /// class, from whichever world is passed first. A later world of another width keeps the
        /// earlier values.
        /// </summary>
        private static bool mIsInitialized = false;

        /// <summary>
        /// Sets the JumpPointsActive flag on the perimeter-wall gate for the given side. Nothing
        /// else is touched.
        /// </summary>
        public static void SetJumpPointsActive(bool active, Direction direction, World world) {
            world.PerimeterWall.GetGate(direction).JumpPointsActive = active;
        }

        /// <summary>
        /// Returns the highest-level definition of the template that the current town hall level
        /// allows, falling back to level 1 unless told not to.
        /// </summary>
        public static UnitDefinition FindUnitDefinitionToSpawn(UnitTemplate template, int currentTownHallLevel, bool defaultToLevelOne = true) {
            // Starting from level 1 means that, with defaultToLevelOne true, the template still
            // yields its level-1 definition even when that level's town hall requirement is above
            // currentTownHallLevel.
            UnitDefinition bestDefinition = template.FindDefinitionByLevel(1);

            // Only when the caller turns the fallback off does an unmet level-1 requirement
            // produce null.
            if (!defaultToLevelOne && bestDefinition.TownHallLevelForMissions > currentTownHallLevel) {
                return null;
            }

            // Scans every definition, in any order, and keeps the highest Level whose requirement
            // is met. For example, levels 1, 2, 3 needing town hall 1, 3, 5 give level 2 at town
            // hall 4. Of two equal levels, the one found first wins.
            foreach (UnitDefinition definition in template.UnitDefinitions) {
                if (definition.Level > bestDefinition.Level && definition.TownHallLevelForMissions <= currentTownHallLevel) {
                    bestDefinition = definition;
                }
            }
            return bestDefinition;
        }

        /// <summary>
        /// Turns a position name and a side into a grid point. "Road" sits at the gate. "Near",
        /// "Medium" and "Far" take a random band left or right of the center near the high-y edge.
        /// The clock names "11" to "10:30" pick one of 24 sixth-wide slots that run clockwise
        /// around the four edges. Any other name keeps the default point.
        /// </summary>
        public static Vector2 GetSpawnLocation(Direction direction, string positionString) {
            World world = World.Instance;
            // Must run before any POS_ field is read below, because the fields start unset.
            InitializeConstants (world);
            Vector2 centerCell = world.GetCenterCell();
            float x = centerCell.x;
            // Default for an unrecognised position string: the center x, half a tile below the
            // high-y edge. It is still rotated later.
            float y = world.HeightInTiles - 0.5f;

            // Road spawns already use the gate for the requested side, so they skip the rotation
            // step at the end.
            bool isRoadSpawn = false;

            switch(positionString) {
                case "Road":
                    isRoadSpawn = true;
                    // Each side puts the point 0.1 tile inside that edge, lined up with the wall's
                    // GateX or GateY. A direction not listed here leaves the default point
                    // unchanged.
                    switch(direction) {
                        case Direction.North:
                            x = world.PerimeterWall.GateX;
                            y = world.HeightInTiles - 0.1f;
                            break;
                        case Direction.East:
                            y = world.PerimeterWall.GateY;
                            x = world.WidthInTiles - 0.1f;
                            break;
                        case Direction.South:
                            x = world.PerimeterWall.GateX;
                            y = 0.1f;
                            break;
                        case Direction.West:
                            y = world.PerimeterWall.GateY;
                            x = 0.1f;
                            break;
                        default:
                            break;
                    }
                    break;
                // Breadth comes from GetPosBreadthValue. Depth is 0.01 to POS_DEPTH below the top,
                // so y stays under HeightInTiles, for example 97 to 99.99 for height 100.
                case "Near":
                    x = GetPosBreadthValue(centerCell.x, 0, POS_SIZE_NEAR, world);
                    y = world.HeightInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "Medium":
                    x = GetPosBreadthValue(centerCell.x, POS_OFFSET_MEDIUM, POS_SIZE_MEDIUM, world);
                    y = world.HeightInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "Far":
                    x = GetPosBreadthValue(centerCell.x, POS_OFFSET_FAR, POS_SIZE_FAR, world);
                    y = world.HeightInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                // Slots on the high-y edge run left to right. "11" covers x from 0 to W/6, and
                // each half hour moves one sixth further, up to "1:30" in the last sixth. For
                // width 120, "12" lies at x 40 to 60.
                case "11":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH);
                    y = world.HeightInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "11:30":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH;
                    y = world.HeightInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "12":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*2;
                    y = world.HeightInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "12:30":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*3;
                    y = world.HeightInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "1":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*4;
                    y = world.HeightInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "1:30":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*5;
                    y = world.HeightInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                // Slots "2" to "4:30" lie within POS_DEPTH of x = WidthInTiles. Their y steps down
                // from the top sixth to the bottom one, continuing clockwise from "1:30".
                case "2":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*5;
                    x = world.WidthInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "2:30":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*4;
                    x = world.WidthInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "3":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*3;
                    x = world.WidthInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "3:30":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*2;
                    x = world.WidthInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "4":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH;
                    x = world.WidthInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                case "4:30":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH);
                    x = world.WidthInTiles - world.AIEngine.RandomRange(0.01f, POS_DEPTH);
                    break;
                // Slots "5" to "7:30" lie within POS_DEPTH of y = 0, with x stepping from the
                // right sixth back to the left one.
                case "5":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*5;
                    y = world.AIEngine.RandomRange(0f, POS_DEPTH);
                    break;
                case "5:30":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*4;
                    y = world.AIEngine.RandomRange(0f, POS_DEPTH);
                    break;
                case "6":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*3;
                    y = world.AIEngine.RandomRange(0f, POS_DEPTH);
                    break;
                case "6:30":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*2;
                    y = world.AIEngine.RandomRange(0f, POS_DEPTH);
                    break;
                case "7":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH;
                    y = world.AIEngine.RandomRange(0f, POS_DEPTH);
                    break;
                case "7:30":
                    x = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH);
                    y = world.AIEngine.RandomRange(0f, POS_DEPTH);
                    break;
                // Slots "8" to "10:30" lie within POS_DEPTH of x = 0, with y stepping up from the
                // bottom sixth, which closes the loop back at "11". The y ranges reuse the
                // width-based sixth.
                case "8":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH);
                    x = world.AIEngine.RandomRange (0f, POS_DEPTH);
                    break;
                case "8:30":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH;
                    x = world.AIEngine.RandomRange (0f, POS_DEPTH);
                    break;
                case "9":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*2;
                    x = world.AIEngine.RandomRange (0f, POS_DEPTH);
                    break;
                case "9:30":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*3;
                    x = world.AIEngine.RandomRange (0f, POS_DEPTH);
                    break;
                case "10":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*4;
                    x = world.AIEngine.RandomRange (0f, POS_DEPTH);
                    break;
                case "10:30":
                    y = world.AIEngine.RandomRange (0f, POS_SIZE_SIXTH) + POS_SIZE_SIXTH*5;
                    x = world.AIEngine.RandomRange (0f, POS_DEPTH);
                    break;
            }

            // Only rotating spawn points for now. 
            if (isRoadSpawn == false) {
                // The layout above is for North, and these turns map it onto the other sides,
                // clock slots and unknown names included. East takes (x, y) to (y, H - x), South
                // to (W - x, H - y) and West to (W - y, x). With W = H = 100, the North point (20,
                // 98) becomes (98, 80), (80, 2) and (2, 20). Mixing W and H relies on a square
                // world.
                if (direction == Direction.East) {
                    float temp = x;
                    x = y;
                    y = world.HeightInTiles - temp;
                }
                else if (direction == Direction.South) {
                    x = world.WidthInTiles - x;
                    y = world.HeightInTiles - y;
                }
                else if (direction == Direction.West) {
                    float temp = y;
                    y = x;
                    x = world.WidthInTiles - temp;
                }
            }

            Vector2 worldPoint = new Vector2 (x, y);
            if (!world.IsPointInsideWorld(worldPoint)) {
                // Something isn't right here.
            }
            return worldPoint;
        }

        /// <summary>
        /// Draws a distance between centerOffset and centerOffset + sectionBreadth, then picks a
        /// side with a second draw: 0 from RandomRange(0, 2) adds the distance to worldCenter,
        /// anything else subtracts it. For "Far" at width 100 (offset 30, breadth 20), the point
        /// lands 30 to 50 tiles either side of the center.
        /// </summary>
        private static float GetPosBreadthValue(float worldCenter, float centerOffset, float sectionBreadth, World world) {
            float ret = world.AIEngine.RandomRange(centerOffset, centerOffset + sectionBreadth);

            if (world.AIEngine.RandomRange(0, 2) == 0) {
                return worldCenter + ret;
            }
            return worldCenter - ret;
        }

        /// <summary>
        /// Places a point just outside a gate. It starts at the center cell, heads toward the
        /// gate's entrance cell and goes past it by PerimeterWall.StartX - 0.5 tiles, then slides
        /// sideways by up to 5 tiles either way.
        /// </summary>
        public static Vector2 GetWorldEdgeLocation(Direction direction, World world) {
            BuildingBase gate = world.PerimeterWall.GetGate(direction);
            Vector2 gateLocation = gate.EntityState.EntranceCell;
            Vector2 centerCell = world.GetCenterCell();
            Vector2 vectorFromCenterToGate = gateLocation - centerCell;
            float magnitude = vectorFromCenterToGate.magnitude;
            // With center (50, 50), entrance (50, 90) and StartX 5, the distance is 40, so the
            // point is (50, 50) + (0, 1) * 44.5 = (50, 94.5).
            Vector2 worldPoint = centerCell + vectorFromCenterToGate.normalized*(magnitude + world.PerimeterWall.StartX - .5f);

            float randomOffsetMagnitude = world.AIEngine.RandomRange(-5.0f, 5.0f);
            // (-v.y, v.x) is v turned a quarter turn and has the same length, so dividing by
            // magnitude leaves a sideways vector of length |randomOffsetMagnitude|. In the example
            // above, a draw of 2.5 gives (-2.5, 0), for (47.5, 94.5). The division expects the
            // entrance cell to differ from the center.
            Vector2 offsetDirection = new Vector2(-vectorFromCenterToGate.y, vectorFromCenterToGate.x)*randomOffsetMagnitude/magnitude;

            worldPoint += offsetDirection;

            if (!world.IsPointInsideWorld(worldPoint)) {
                // Something isn't right here.
            }
            return worldPoint; 
        }

        /// <summary>
        /// Expands a template-name-to-count dictionary into a flat list with one entry per unit to
        /// spawn. Names with no template are skipped, and each template contributes its best
        /// definition for the town hall level, with the level-1 fallback. The same definition
        /// object is added count times, so a value of 3 gives three references to one definition.
        /// </summary>
        public static List<UnitDefinition> GetUnitDefintionsFromJson(Dictionary<string, object> dictionary, int currentTownHallLevel) {
            List<UnitDefinition> defintions = new List<UnitDefinition>();
            foreach(KeyValuePair<string, object> kvp in dictionary) {
                string templateName = kvp.Key;
                UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName(templateName);
                if (template == null) {
                    continue;
                }

                // Convert.ToInt32 accepts boxed numbers and numeric strings, rounds a fractional
                // double to the nearest integer (halves go to the even one), and throws for values
                // it can't convert. A zero or negative count adds nothing in the loop below.
                int numUnits = Convert.ToInt32(kvp.Value);
                UnitDefinition bestDefinition = FindUnitDefinitionToSpawn(template, currentTownHallLevel);
                if (bestDefinition == null) {
                    continue;
                }
                for (int i = 0; i < numUnits; i++) {
                    defintions.Add(bestDefinition);
                }
            }
            return defintions;
        }

        // Generates a map that represents the number of units which should be distributed to a wave category (for example "small", "medium", "large")
        // This way we can take a prefab dictionary full of unit definitions and distribute them to all our waves so that we don't 
        // just have a bunch of tiny waves with a huge one at the end (which is what our old system did). 
        // Theory: 
        //  "Tiny" = potentialTotal / total
        //  "Small" = potentialTotal / total * 2
        //  "Medium" = potentialTotalf / total * 3
        //  "Large" = potentialTotal / total * 4
        //  "Huge" = potentialTotal / total * 5
        public static Dictionary<MissionWaveEvent.WaveSize, int> GenerateWaveSizeMap(List<MissionWaveEvent> eventList, MissionWaveEvent.WaveType type, int totalUnitCount) {
            // Sums the weights (Tiny 1 up to Huge 5) of only the events whose Type matches. Events
            // of the other type and sizes outside the switch add nothing.
            int potentialTotalUnits = 0;
            foreach(MissionWaveEvent waveEvent in eventList) {
                if (waveEvent.Type != type) {
                    continue;
                }

                switch(waveEvent.SizeCategory) {
                    case MissionWaveEvent.WaveSize.Tiny:
                        potentialTotalUnits += 1;
                    break;

                    case MissionWaveEvent.WaveSize.Small:
                        potentialTotalUnits += 2;
                    break;

                    case MissionWaveEvent.WaveSize.Medium:
                        potentialTotalUnits += 3;
                    break;

                    case MissionWaveEvent.WaveSize.Large:
                        potentialTotalUnits += 4;
                    break;

                    case MissionWaveEvent.WaveSize.Huge:
                        potentialTotalUnits += 5;
                    break;

                    default:
                        break;
                }
            }
            // Units per weight point. For example, Small, Medium and Huge events give 2 + 3 + 5 =
            // 10 points; with 23 units that is 2.3, so the map becomes Tiny 2, Small 4, Medium 6,
            // Large 9, Huge 11. Flooring means these three waves take 21 of the 23 units. With no
            // matching events, the divisor is 0.
            float numUnitsPerPotentialUnit = (float) totalUnitCount / (float) potentialTotalUnits;
            Dictionary<MissionWaveEvent . WaveSize, int> waveSizeMap = new Dictionary<MissionWaveEvent.WaveSize, int>();
            // Every size gets at least 1 even when the ratio floors to 0, so small totals can ask
            // for more units than exist, and AddUnitsToWave stops when the list runs out. All five
            // sizes are filled, so any event's SizeCategory is a valid key.
            waveSizeMap[MissionWaveEvent.WaveSize.Tiny] = Mathf.Max(Mathf.FloorToInt(numUnitsPerPotentialUnit), 1);
            waveSizeMap[MissionWaveEvent.WaveSize.Small] = Mathf.Max(Mathf.FloorToInt(numUnitsPerPotentialUnit * 2), 1);
            waveSizeMap[MissionWaveEvent.WaveSize.Medium] = Mathf.Max(Mathf.FloorToInt(numUnitsPerPotentialUnit * 3), 1);
            waveSizeMap[MissionWaveEvent.WaveSize.Large] = Mathf.Max(Mathf.FloorToInt(numUnitsPerPotentialUnit * 4), 1);
            waveSizeMap[MissionWaveEvent.WaveSize.Huge] = Mathf.Max(Mathf.FloorToInt(numUnitsPerPotentialUnit * 5), 1);

            return waveSizeMap;
        }

        // Randomly adds units in list passed in to the passed in wave's list. The number of units
        // it picks is determined from the wave size of the passed in wave event. The wave event size map is a collection
        // of wave sizes mapped to the number of units which should exist for that wave. 
        public static int AddUnitsToWave(MissionWaveEvent waveEvent, Dictionary<MissionWaveEvent.WaveSize, int> waveSizeMap, List<UnitDefinition> unitsToAdd) {
            // Draws without replacement: each pick is removed from unitsToAdd, so the caller's
            // list shrinks and can be shared by successive waves until it is empty. The return
            // value counts the units actually moved, which is below the map value once the list
            // runs out.
            World world = World.Instance;
            int numUnitsAdded = 0;
            // The indexer throws KeyNotFoundException if the map lacks this size. Maps from
            // GenerateWaveSizeMap hold all five sizes.
            int numUnitsToAdd = waveSizeMap[waveEvent.SizeCategory];
            for (int i = 0; i < numUnitsToAdd; i++) {
                if (unitsToAdd.Count <= 0) {
                    break;
                }
                // A random index into the current list. RemoveAt shifts the later items down, and
                // the next draw uses the new Count.
                int randomIndex = world.AIEngine.RandomRange(0, unitsToAdd.Count);
                waveEvent.AddUnit(unitsToAdd[randomIndex]);
                unitsToAdd.RemoveAt(randomIndex);
                numUnitsAdded++;
            }
            return numUnitsAdded;
        }

        // drawing spawn region bounds, don't call
        public static void DebugDrawSpawnRegions() {
            World world = World.Instance;

            // Needs the POS_ fields, so it initialises them the same way GetSpawnLocation does.
            // Every line below stays for 3.5 seconds with depth testing off.
            InitializeConstants (world);     

            // A white rectangle inset POS_DEPTH from every edge. Its inner side marks how deep the
            // edge spawns can reach.
            Vector2 topLeftWorldPos = new Vector2(POS_DEPTH, POS_DEPTH);
            Vector2 bottomLeftWorldPos = new Vector2(POS_DEPTH, world.HeightInTiles - POS_DEPTH);
            Vector2 topRightWorldPos = new Vector2(world.WidthInTiles - POS_DEPTH, POS_DEPTH);
            Vector2 bottomRightWorldPos = new Vector2(world.WidthInTiles - POS_DEPTH, world.HeightInTiles - POS_DEPTH);

            Debug.DrawLine (world.GridToWorldPosition (topLeftWorldPos), world.GridToWorldPosition (topRightWorldPos), Color.white, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (topRightWorldPos), world.GridToWorldPosition (bottomRightWorldPos), Color.white, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (bottomLeftWorldPos), world.GridToWorldPosition (bottomRightWorldPos), Color.white, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (bottomLeftWorldPos), world.GridToWorldPosition (topLeftWorldPos), Color.white, 3.5f, false);

            Color outsideColor = Color.yellow;

            Vector2 centerCell = world.GetCenterCell();

            // Yellow ticks at center x plus or minus POS_OFFSET_FAR, the medium/far boundary, on
            // the y = 0 and y = HeightInTiles edges. Each tick runs POS_DEPTH in from its edge.
            Debug.DrawLine (world.GridToWorldPosition (centerCell.x - POS_OFFSET_FAR, 0f), world.GridToWorldPosition (centerCell.x - POS_OFFSET_FAR, POS_DEPTH), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (centerCell.x + POS_OFFSET_FAR, 0f), world.GridToWorldPosition (centerCell.x + POS_OFFSET_FAR, POS_DEPTH), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (centerCell.x - POS_OFFSET_FAR, world.HeightInTiles), world.GridToWorldPosition (centerCell.x - POS_OFFSET_FAR, world.HeightInTiles - POS_DEPTH), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (centerCell.x + POS_OFFSET_FAR, world.HeightInTiles), world.GridToWorldPosition (centerCell.x + POS_OFFSET_FAR, world.HeightInTiles - POS_DEPTH), outsideColor, 3.5f, false);

            // The same ticks at plus or minus POS_OFFSET_MEDIUM, the near/medium boundary.
            Debug.DrawLine (world.GridToWorldPosition (centerCell.x - POS_OFFSET_MEDIUM, 0f), world.GridToWorldPosition (centerCell.x - POS_OFFSET_MEDIUM, POS_DEPTH), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (centerCell.x + POS_OFFSET_MEDIUM, 0f), world.GridToWorldPosition (centerCell.x + POS_OFFSET_MEDIUM, POS_DEPTH), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (centerCell.x - POS_OFFSET_MEDIUM, world.HeightInTiles), world.GridToWorldPosition (centerCell.x - POS_OFFSET_MEDIUM, world.HeightInTiles - POS_DEPTH), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (centerCell.x + POS_OFFSET_MEDIUM, world.HeightInTiles), world.GridToWorldPosition (centerCell.x + POS_OFFSET_MEDIUM, world.HeightInTiles - POS_DEPTH), outsideColor, 3.5f, false);

            // The same two boundaries, measured along y from the center, on the x = 0 and x =
            // WidthInTiles edges, where rotated East and West spawns land.
            Debug.DrawLine (world.GridToWorldPosition (0, centerCell.y - POS_OFFSET_FAR), world.GridToWorldPosition (POS_DEPTH, centerCell.y - POS_OFFSET_FAR), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (0, centerCell.y + POS_OFFSET_FAR), world.GridToWorldPosition (POS_DEPTH, centerCell.y + POS_OFFSET_FAR), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (world.WidthInTiles, centerCell.y - POS_OFFSET_FAR), world.GridToWorldPosition (world.WidthInTiles - POS_DEPTH, centerCell.y - POS_OFFSET_FAR), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (world.WidthInTiles, centerCell.y + POS_OFFSET_FAR), world.GridToWorldPosition (world.WidthInTiles - POS_DEPTH, centerCell.y + POS_OFFSET_FAR), outsideColor, 3.5f, false);

            Debug.DrawLine (world.GridToWorldPosition (0, centerCell.y - POS_OFFSET_MEDIUM), world.GridToWorldPosition (POS_DEPTH, centerCell.y - POS_OFFSET_MEDIUM), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (0, centerCell.y + POS_OFFSET_MEDIUM), world.GridToWorldPosition (POS_DEPTH, centerCell.y + POS_OFFSET_MEDIUM), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (world.WidthInTiles, centerCell.y - POS_OFFSET_MEDIUM), world.GridToWorldPosition (world.WidthInTiles - POS_DEPTH, centerCell.y - POS_OFFSET_MEDIUM), outsideColor, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (world.WidthInTiles, centerCell.y + POS_OFFSET_MEDIUM), world.GridToWorldPosition (world.WidthInTiles - POS_DEPTH, centerCell.y + POS_OFFSET_MEDIUM), outsideColor, 3.5f, false);

            Color sixthWidthLineColor = Color.cyan;

            // Multiples 2 to 5 of the sixth width. Together with POS_SIZE_SIXTH itself, they are
            // the five inner boundaries between the six clock slots on each edge, drawn in cyan
            // below.
            float farthestSixthWidth = POS_SIZE_SIXTH * 4;
            float middleSixthWidth = POS_SIZE_SIXTH * 2;
            float secondSixthWidth = POS_SIZE_SIXTH * 3;
            float nearestSixthWidth = POS_SIZE_SIXTH * 5;

            // Far left column
            Debug.DrawLine (world.GridToWorldPosition (POS_SIZE_SIXTH, 0f), world.GridToWorldPosition (POS_SIZE_SIXTH, POS_DEPTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (middleSixthWidth, 0f), world.GridToWorldPosition (middleSixthWidth, POS_DEPTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (secondSixthWidth, 0f), world.GridToWorldPosition (secondSixthWidth, POS_DEPTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (farthestSixthWidth, 0f), world.GridToWorldPosition (farthestSixthWidth, POS_DEPTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (nearestSixthWidth, 0f), world.GridToWorldPosition (nearestSixthWidth, POS_DEPTH), sixthWidthLineColor, 3.5f, false);

            // Far right column
            Debug.DrawLine (world.GridToWorldPosition (POS_SIZE_SIXTH, world.HeightInTiles), world.GridToWorldPosition (POS_SIZE_SIXTH, world.HeightInTiles - POS_DEPTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (middleSixthWidth, world.HeightInTiles), world.GridToWorldPosition (middleSixthWidth, world.HeightInTiles - POS_DEPTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (secondSixthWidth, world.HeightInTiles), world.GridToWorldPosition (secondSixthWidth, world.HeightInTiles - POS_DEPTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (farthestSixthWidth, world.HeightInTiles), world.GridToWorldPosition (farthestSixthWidth, world.HeightInTiles - POS_DEPTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (nearestSixthWidth, world.HeightInTiles), world.GridToWorldPosition (nearestSixthWidth, world.HeightInTiles - POS_DEPTH), sixthWidthLineColor, 3.5f, false);

            // Far left row
            Debug.DrawLine (world.GridToWorldPosition (0, POS_SIZE_SIXTH), world.GridToWorldPosition (POS_DEPTH, POS_SIZE_SIXTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (0, middleSixthWidth), world.GridToWorldPosition (POS_DEPTH, middleSixthWidth), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (0, secondSixthWidth), world.GridToWorldPosition (POS_DEPTH, secondSixthWidth), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (0, farthestSixthWidth), world.GridToWorldPosition (POS_DEPTH, farthestSixthWidth), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (0, nearestSixthWidth), world.GridToWorldPosition (POS_DEPTH, nearestSixthWidth), sixthWidthLineColor, 3.5f, false);

            // Far right row
            Debug.DrawLine (world.GridToWorldPosition (world.WidthInTiles, POS_SIZE_SIXTH), world.GridToWorldPosition (world.WidthInTiles - POS_DEPTH, POS_SIZE_SIXTH), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (world.WidthInTiles, middleSixthWidth), world.GridToWorldPosition (world.WidthInTiles - POS_DEPTH, middleSixthWidth), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (world.WidthInTiles, secondSixthWidth), world.GridToWorldPosition (world.WidthInTiles - POS_DEPTH, secondSixthWidth), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (world.WidthInTiles, farthestSixthWidth), world.GridToWorldPosition (world.WidthInTiles - POS_DEPTH, farthestSixthWidth), sixthWidthLineColor, 3.5f, false);
            Debug.DrawLine(world.GridToWorldPosition (world.WidthInTiles, nearestSixthWidth), world.GridToWorldPosition (world.WidthInTiles - POS_DEPTH, nearestSixthWidth), sixthWidthLineColor, 3.5f, false);

        }

        // drawing single point, don't call
        public static void DebugDrawSpawnPoint(Vector2 point) {
            World world = World.Instance;
            // Draws a green X two tiles across, centred on point: the two diagonals of the square
            // from point - 1 to point + 1.
            Debug.DrawLine (world.GridToWorldPosition (point - Vector2.one), world.GridToWorldPosition (point + Vector2.one), Color.green, 3.5f, false);
            Debug.DrawLine (world.GridToWorldPosition (point.x - 1, point.y + 1), world.GridToWorldPosition (point.x + 1, point.y - 1), Color.green, 3.5f, false);

        }

        // Fair warning, this is assuming square worlds
        private static void InitializeConstants(World world) {
            // The flag is set before the fields are filled and nothing clears it. For width 100
            // the results are: medium and far 20, near 10, medium offset 10, far offset 30, sixth
            // about 16.67, depth 3.
            if (mIsInitialized == false) {
                mIsInitialized = true;
                // Order matters here, since each later field reads the ones set just before it;
                // for example, POS_OFFSET_FAR = 10 + 20 at width 100.
                POS_SIZE_FAR = POS_SIZE_MEDIUM = (float)world.GetWidthInTiles() / 5;
                POS_SIZE_NEAR = POS_SIZE_MEDIUM / 2;
                POS_OFFSET_MEDIUM = POS_SIZE_NEAR;
                POS_OFFSET_FAR = POS_OFFSET_MEDIUM + POS_SIZE_MEDIUM;
                POS_SIZE_SIXTH = (float)world.GetWidthInTiles() / 6;
                POS_DEPTH = 3.0f;
            }
        }
    }
}
