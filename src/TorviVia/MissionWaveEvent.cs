/*
 * Holds one mission wave: its fixed type, its size category, spawn point, spawn delay, and the
 * queue of unit definitions still to spawn. MissionUtil.AddUnitsToWave fills the queue. Callers
 * read NextUnit, take spawned units out with RemoveUnits, which stamps the frame, and can pace
 * spawns with FramesPerSpawn and LastSpawnFrame. The wave counts as complete once the queue is
 * empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TorviVia {

    public class MissionWaveEvent {
        public enum WaveType {
            Survivor,
            Zombie
        }

        public enum WaveSize {
            Tiny,
            Small,
            Medium,
            Large,
            Huge
        }

        private Vector2 mSpawnLocation;
        private TimeSpan mSpawnDelay;
        private List<UnitDefinition> mUnits = new List<UnitDefinition>();
        private int mLastSpawnFrame = 0;
        private MissionWaveEvent.WaveType mType;
        /// <summary>
        /// Medium until SizeCategory is set. GenerateWaveSizeMap weighs this value and
        /// AddUnitsToWave uses it as its map key.
        /// </summary>
        private WaveSize mSize = WaveSize.Medium;
        
        private readonly int FRAMES_PER_UNIT_SPAWN = 10;

        public MissionWaveEvent(WaveType type) {
            mType = type;
        }

        public void AddUnit(UnitDefinition unit) {
            mUnits.Add(unit);
        }

        public void AddUnits(List<UnitDefinition> units) {
            mUnits.AddRange(units);
        }

        /// <summary>
        /// List.Remove drops the first equal entry for each item, so queue duplicates go one per
        /// listed unit. The frame is stamped whenever the argument is non-empty, even if nothing
        /// matched.
        /// </summary>
        public void RemoveUnits(List<UnitDefinition> units) {
            foreach (UnitDefinition unit in units) {
                mUnits.Remove(unit);
            }
            if (units.Count > 0) {
                mLastSpawnFrame = World.FrameCount;
            }
        }

        public Vector2 SpawnLocation {
            get {
                return mSpawnLocation;
            }
            set {
                mSpawnLocation = value;
            }
        }

        public TimeSpan SpawnDelay {
            get {
                return mSpawnDelay;
            }
            set {
                mSpawnDelay = value;
            }
        }

        public int FramesPerSpawn {
            get {
                return FRAMES_PER_UNIT_SPAWN;
            }
        }

        /// <summary>
        /// The front of the queue, or null once the wave is complete. It is not removed here.
        /// </summary>
        public UnitDefinition NextUnit {
            get {
                if (mUnits.Count > 0) {
                    return mUnits[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made through it alter the queue and IsComplete.
        /// </summary>
        public List<UnitDefinition> Units {
            get {
                return mUnits;
            }
        }

        public WaveType Type {
            get {
                return mType;
            }
        }

        public WaveSize SizeCategory {
            get {
                return mSize;
            }
            set {
                mSize = value;
            }
        } 

        public bool IsComplete {
            get {
                return mUnits.Count == 0;
            }
        }

        public int LastSpawnFrame {
            get {
                return mLastSpawnFrame;
            }
        }
    }
}
